/*
 * Wraps one cemapi folder so the rest of the program can browse its subfolders and messages, sort
 * and page through them, and create, delete, copy or move entries. Message paging runs over a
 * single contents table that is opened on first use and then kept, so SortMessagesBy...,
 * SeekMessages, MessagesCursor and GetNextMessages all move the same cursor: sort or seek first,
 * then read. The hierarchy table, by contrast, is requested anew on each access. Every id handed
 * out is built from raw entry-id bytes together with the owning store.
 */
using System;
using System.Collections.Generic;
using cemapi;

namespace AMessaging
{
    class MAPIFolder : MAPIProp, IMAPIFolder
    {
        /// <summary>
        /// Id of this folder, supplied by the caller; it is also stamped into every message id that
        /// GetNextMessages builds.
        /// </summary>
        private IMAPIFolderID folderId;
        private cemapi.IMAPIFolder folder;
        /// <summary>
        /// Cached contents table; null until Contents is first read, after which its sort order and
        /// row position persist across calls.
        /// </summary>
        private cemapi.IMAPITable contents;
        private MAPIMsgStore parentStore;

        public MAPIFolder(MAPIMsgStore parentStore, cemapi.IMAPIFolder folder,
            IMAPIFolderID folderId)
            : base(folder, parentStore.Session)
        {
            this.folder = folder;
            this.parentStore = parentStore;
            this.folderId = folderId;
        }

        public override void Dispose()
        {
        }

        #region IMAPIFolder Members

        public IMAPIMsgStore ParentStore { get { return parentStore; } }

        public IMAPIFolderID ParentFolder
        {
            get
            {
                PropTags[] props = { PropTags.PR_PARENT_ENTRYID };
                // Reads the parent's entry id from the folder on every call; nothing is cached.
                return new MAPIFolderID(folder.GetProps(props)[0].AsBinary, parentStore);
            }
        }

        cemapi.IMAPITable Hierarchy
        {
            get
            {
                // Not cached: each read yields a fresh table, so the column set chosen in
                // GetSubFolders applies only to the table it fetched.
                return folder.GetHierarchyTable();
            }
        }

        cemapi.IMAPITable Contents
        {
            get
            {
                if (contents == null)
                {
                    // Columns are fixed once here; GetNextMessages relies on PR_ENTRYID being the
                    // first column, since it reads propVals[0].
                    contents = folder.GetContentsTable();
                    PropTags[] props = { PropTags.PR_ENTRYID, PropTags.PR_MESSAGE_DELIVERY_TIME };
                    contents.SetColumns(props);
                }

                return contents;
            }
        }

        public int NumSubFolders
        {
            get { return (int)Hierarchy.GetRowCount(); }
        }

        public int NumSubItems
        {
            get { return (int)Contents.GetRowCount(); }
        }

        public IMAPIFolderID[] GetSubFolders(int maxNum)
        {
            cemapi.IMAPITable table = Hierarchy;
            PropTags[] props = { PropTags.PR_ENTRYID };
            table.SetColumns(props);

            // The count comes from a separate hierarchy table, because Hierarchy opens a new one
            // per access; it caps maxNum so the array is never larger than the folder's subfolder
            // count.
            int availableFolders = NumSubFolders;
            if (maxNum > availableFolders)
                maxNum = availableFolders;

            IMAPIFolderID[] ret = new IMAPIFolderID[maxNum];
            int read = 0;

            while (maxNum > 0)
            {
                // Rows are fetched ten at a time. For example, maxNum 25 with 30 subfolders asks
                // for 10, 10 and 5 rows, filling slots 0-9, 10-19 and 20-24.
                int request = maxNum > 10 ? 10 : maxNum;
                SRow[] rows = table.QueryRows(request);

                for (int i = 0; i < request; ++i)
                {
                    // propVals[0] is the entry id, the only column set above.
                    ret[i + read] = new MAPIFolderID(rows[i].propVals[0].AsBinary, parentStore);
                }
                read += 10;
                maxNum -= request;
            }
            return ret;
        }

        public void SeekMessages(int position)
        {
            // Opens the contents table first when no other member has yet.
            Contents.SeekRow((uint)position);
        }

        public IMAPIMessage[] GetNextMessages(int maxNum)
        {
            cemapi.IMAPITable table = Contents;

            // Capacity only; the list may end up shorter than maxNum when the table runs out.
            List<IMAPIMessage> ret = new List<IMAPIMessage>(maxNum);

            while (maxNum > 0)
            {
                int request = maxNum > 10 ? 10 : maxNum;
                SRow[] rows = table.QueryRows(request);

                int size = rows.Length;
                // An empty batch means the cursor has reached the end of the table and ends the
                // loop before maxNum is used up. For example, asking for 25 with 12 rows left
                // yields batches of 10 and 2, then an empty one, and returns 12 messages.
                if (size <= 0)
                    break;

                for (int i = 0; i < size; ++i)
                {
                    byte[] idBytes = rows[i].propVals[0].AsBinary;
                    // Each row's entry id is opened as a live message and also wrapped in an id
                    // tied to this folder and store.
                    ret.Add(
                        new MAPIMessage(
                            folder.OpenEntryAsMessage(idBytes),
                                new MAPIMessageID(idBytes, FolderID, parentStore)
                            )
                        );
                }

                // Subtracts what was actually returned, not what was requested, so a short batch
                // leads to another request.
                maxNum -= size;
            }

            return ret.ToArray();
        }

        public int MessagesCursor()
        {
            // Position of the shared contents cursor, moved by SeekMessages and advanced by
            // GetNextMessages.
            return (int)Contents.QueryPosition();
        }

        public void SortMessagesByDeliveryTime(TableSortOrder order)
        {
            // Sorting acts on the cached table, so it changes the order later GetNextMessages
            // calls see.
            Contents.SortRows(PropTags.PR_MESSAGE_DELIVERY_TIME, order);
        }

        public void SortMessagesBySenderName(TableSortOrder order)
        {
            Contents.SortRows(PropTags.PR_SENDER_NAME, order);
        }

        public void SortMessagesBySize(TableSortOrder order)
        {
            Contents.SortRows(PropTags.PR_CONTENT_LENGTH, order);
        }

        public IMAPIFolderID FolderID
        {
            get { return folderId; }
        }

        public void DeleteMessages(IMAPIMessageID[] msgs)
        {
            int len = msgs.Length;
            // Entry ids are gathered into one array so the folder deletes them in a single call.
            byte[][] arr = new byte[len][];

            for (int i = 0; i < len; ++i)
            {
                arr[i] = msgs[i].AsByteArray;
            }

            folder.DeleteMessages(arr);
        }

        public void DeleteMessage(IMAPIMessageID id)
        {
            folder.DeleteMessage(id.AsByteArray);
        }

        public void EmptyFolder()
        {
            folder.EmptyFolder();
        }

        public IMAPIFolder CreateFolder(string name, bool openIfExist)
        {
            cemapi.IMAPIFolder created = folder.CreateFolder(name, openIfExist);

            PropTags[] props = { PropTags.PR_ENTRYID };
            // The new folder's id is read back from its PR_ENTRYID; openIfExist is passed straight
            // to cemapi.
            IMAPIFolderID id = new MAPIFolderID(created.GetProps(props)[0].AsBinary,
                parentStore);
            return new MAPIFolder(parentStore, created, id);
        }

        public DeleteFolderResult DeleteFolder(IMAPIFolderID folderId, bool delSubFolders,
            bool delMsgs)
        {
            // Returns cemapi's result unchanged.
            return folder.DeleteFolder(folderId.AsByteArray, delSubFolders, delMsgs);
        }

        public void CopyMessages(IMAPIMessageID[] messages, IMAPIFolder destFolder, bool moveMsgs)
        {
            byte[][] ids = new byte[messages.Length][];

            for (int i = 0, count = messages.Length; i < count; ++i)
            {
                ids[i] = messages[i].AsByteArray;
            }

            // destFolder must be a MAPIFolder, since its wrapped cemapi folder is taken directly;
            // moveMsgs is passed through to the cemapi call.
            folder.CopyMessages(ids, ((MAPIFolder)destFolder).folder, moveMsgs);
        }
        #endregion

        #region IEquatable<IMAPIFolderID> Members

        public bool Equals(IMAPIFolderID folder)
        {
            // The comparison is delegated to the given id's own Equals against this folder's id.
            return folder.Equals(this.FolderID);
        }

        #endregion
    }
}
