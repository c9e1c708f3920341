/*
 * Wraps a message store entry ID with the MAPI parent and session it came from, so the store can
 * later be opened through that same session. BuildFromID turns a null ID into null rather than
 * into a wrapper.
 */
using System;
using cemapi;

namespace AMessaging
{
    internal class MAPIMsgStoreID : EntryID, IMAPIMsgStoreID
    {
        MAPI parent;
        IMAPISession session;

        public MAPIMsgStoreID(byte[] id, MAPI parent, IMAPISession session)
            : base(id, session)
        {
            this.parent = parent;
            this.session = session;
        }

        private MAPIMsgStoreID(IEntryID id, MAPI parent, IMAPISession session)
            : base(id, session)
        {
            this.parent = parent;
            this.session = session;
        }

        public static MAPIMsgStoreID BuildFromID(IEntryID id, MAPI parent, IMAPISession session)
        {
            if (id == null)
                return null;

            return new MAPIMsgStoreID(id, parent, session);
        }

        public IMAPIMsgStore OpenMsgStore()
        {
            // Hands the raw ID bytes to the session and wraps the returned store with the same
            // parent and session.
            return new MAPIMsgStore(parent, session.OpenMsgStore(AsByteArray), session);
        }

        public MAPI ParentSession
        {
            get { return this.parent; }
        }

        public bool Equals(IMAPIMsgStoreID id)
        {
            return base.Equals(id);
        }
    }
}
