/*
 * A folder entry id bound to the message store it came from: the store's session goes to the base
 * EntryID, and opening the folder goes back through the store.
 */
using System;

namespace AMessaging
{
    class MAPIFolderID : EntryID, IMAPIFolderID
    {
        MAPIMsgStore parent;

        public MAPIFolderID(byte[] id, MAPIMsgStore parent)
            : base(id, parent.Session)
        {
            this.parent = parent;
        }

        private MAPIFolderID(IEntryID id, MAPIMsgStore parent)
            : base(id, parent.Session)
        {
            this.parent = parent;
        }

        public static MAPIFolderID BuildFromID(IEntryID id, MAPIMsgStore parent)
        {
            // Null input yields null instead of a wrapped id, so callers can pass an optional
            // entry id straight through.
            return (id == null) ? null : new MAPIFolderID(id, parent);
        }

        #region IMAPIFolderID Members

        public IMAPIMsgStore Parent
        {
            get { return this.parent; }
        }

        public IMAPIFolder OpenFolder()
        {
            // Opening is left to the owning store, which receives this id.
            return this.parent.OpenFolder(this);
        }

        public bool Equals(IMAPIFolderID folder)
        {
            // EntryID's IEntryID comparison decides, so two folder ids are equal when their entry
            // ids are.
            return base.Equals(folder);
        }

        #endregion
    }
}
