using System;
using cemapi;

namespace AMessaging
{
    /// <summary>
    /// A message store. Events of the kinds in EventNotifyMask reach MessageEvent.
    /// </summary>
    public class MAPIMsgStore : MAPIProp, IMAPIMsgStore
    {
        private MAPI parent;
        private IMsgStore msgStore;
        private EEventMask eventMask;

        public event MessageEventHandler MessageEvent;

        public MAPIMsgStore(MAPI parent, IMsgStore msgStore, IMAPISession session)
            : base(msgStore, session)
        {
            this.parent = parent;
            this.msgStore = msgStore;
        }

        public override void Dispose()
        {
        }

        public IMAPISession Session
        {
            get { return session; }
        }

        public IMAPIFolder OpenFolder(IMAPIFolderID id)
        {
            return new MAPIFolder(this, msgStore.OpenEntryAsFolder(id.AsByteArray), id);
        }

        internal IMessage OpenMessage(byte[] id)
        {
            return msgStore.OpenEntryAsMessage(id);
        }

        public IMAPIFolderID ReceiveFolder
        {
            get { return new MAPIFolderID(msgStore.GetReceiveFolder(), this); }
        }

        public IMAPIFolderID SentMailFolder
        {
            get
            {
                PropTags[] props = { PropTags.PR_IPM_SENTMAIL_ENTRYID };
                return new MAPIFolderID(msgStore.GetProps(props)[0].AsBinary, this);
            }
        }

        public EEventMask EventNotifyMask
        {
            get { return eventMask; }
            set
            {
                eventMask = value;
                msgStore.Advise(value, new AdviseSink(OnEvent));
            }
        }

        private void OnEvent(byte[] newID, byte[] oldID, EEventMask mask)
        {
            if (MessageEvent == null)
                return;
            IMessage msg = msgStore.OpenEntryAsMessage(newID);
            PropTags[] props = { PropTags.PR_PARENT_ENTRYID };
            IMAPIFolderID folder = msg == null ? null : new MAPIFolderID(msg.GetProps(props)[0].AsBinary, this);
            MessageEvent(new MAPIMessageID(newID, folder, this), new MAPIMessageID(oldID, folder, this), mask);
        }
    }
}
