/*
 * Declares the public model of a messaging layer over CE MAPI: flag enums for message properties,
 * notifications and message state, and interfaces for stores, folders, messages, contacts,
 * attachments and their entry IDs. IDs are the handles passed between these types. The message,
 * folder and store ID interfaces each have an Open method that yields the live object, and live
 * folders and messages point back to their parents through ID properties. MAPI logs on once in its
 * constructor. Each read of MessageStores queries the session's store table for entry IDs and
 * opens every store it lists.
 */
using System;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using OpenNETCF.Runtime.InteropServices.ComTypes;

namespace AMessaging
{
    /// <summary>
    /// Bit flags that are combined into one value for IMAPIMessage.PopulateProperties.
    /// </summary>
    [Flags()]
    public enum EMessageProperties : int
    {
        Body = 0x00000001,
        Subject = 0x00000002,
        DeliveryTime = 0x00000004,
        Sender = 0x00000008,
        Status = 0x00000010,
    }

    /// <summary>
    /// Declared as uint so the top flag, 0x80000000, fits. The same type serves as a store's
    /// EventNotifyMask and as the flags argument of MessageEventHandler and FolderEventHandler.
    /// </summary>
    [Flags()]
    public enum EEventMask : uint
    {
        fnevCriticalError = 0x00000001,
        fnevNewMail = 0x00000002,
        fnevObjectCreated = 0x00000004,
        fnevObjectDeleted = 0x00000008,
        fnevObjectModified = 0x00000010,
        fnevObjectMoved = 0x00000020,
        fnevObjectCopied = 0x00000040,
        fnevSearchComplete = 0x00000080,
        fnevTableModified = 0x00000100,
        fnevStatusObjectModified = 0x00000200,
        fnevReservedForMapi = 0x40000000,
        fnevExtended = 0x80000000,
    }

    /// <summary>
    /// Message state bits, read and written through IMAPIMessage.Flags and also passed with
    /// NewMessageEventHandler.
    /// </summary>
    [Flags()]
    public enum EMessageFlags : uint
    {
        MSGFLAG_READ = 0x00000001,
        MSGFLAG_UNMODIFIED = 0x00000002,
        MSGFLAG_SUBMIT = 0x00000004,
        MSGFLAG_UNSENT = 0x00000008,
        MSGFLAG_HASATTACH = 0x00000010,
        MSGFLAG_FROMME = 0x00000020,
        MSGFLAG_ASSOCIATED = 0x00000040,
        MSGFLAG_RESEND = 0x00000080,
        MSGFLAG_RN_PENDING = 0x00000100,
        MSGFLAG_NRN_PENDING = 0x00000200,
    }

    /// <summary>
    /// Plain values rather than flags, taken by the IMAPIFolder sort methods.
    /// </summary>
    public enum TableSortOrder : uint
    {
        TABLE_SORT_ASCEND = 0,
        TABLE_SORT_DESCEND = 1,
        TABLE_SORT_COMBINE = 2,
    }

    /// <summary>
    /// Outcome of IMAPIFolder.DeleteFolder.
    /// </summary>
    public enum DeleteFolderResult : uint
    {
        Successful = 0,
        HasSubFolders = 1,
        HasMessages = 2,
    }

    /// <summary>
    /// Common base of stores, folders and messages. It extends IDisposable, so holders of these
    /// objects are expected to dispose them.
    /// </summary>
    public interface IMAPIProp : IDisposable
    {
        IEntryID EntryID { get; }
        string DisplayName { get; }
        Icon Icon { get; }
    }

    /// <summary>
    /// Identifies one message. It compares equal against any entry ID or another message ID, and
    /// can open the message or name its folder and store.
    /// </summary>
    public interface IMAPIMessageID : IEntryID, IEquatable<IEntryID>, IEquatable<IMAPIMessageID>
    {
        IMAPIMessage OpenMessage();
        IMAPIFolderID ParentFolder{ get; }
        IMAPIMsgStore ParentStore { get; }
    }

    public interface IMAPIFolderID : IEntryID, IEquatable<IEntryID>, IEquatable<IMAPIFolderID>
    {
        IMAPIFolder OpenFolder();
        IMAPIMsgStore Parent { get; }
    }

    /// <summary>
    /// Root of every ID type. AsByteArray exposes the raw entry ID bytes.
    /// </summary>
    public interface IEntryID : IEquatable<IEntryID>
    {
        byte[] AsByteArray { get; }
    }

    public interface IMAPIMsgStoreID : IEntryID, IEquatable<IEntryID>, IEquatable<IMAPIMsgStoreID>
    {
        IMAPIMsgStore OpenMsgStore();
        /// <summary>
        /// For stores built by MAPI.MessageStores, this is the MAPI instance that listed them.
        /// </summary>
        MAPI ParentSession { get; }
    }

    public interface IMAPIContact : IEquatable<IMAPIContact>
    {
        string Name { get; }
        string FullAddress { get; }
        /// <summary>
        /// Converts the contact to a Pocket Outlook Recipient.
        /// </summary>
        Recipient AsPOOM();
        IMAPIMsgStore Store { get; }
    }

    public interface IMAPIAttachment
    {
        string FileName { get; }
        int Size { get; }
        IMAPIMessage Message { get; }
        /// <summary>
        /// Two ways to reach the same attachment data: a managed Stream, or a COM IStream from
        /// OpenNETCF.
        /// </summary>
        Stream OpenAttachment(bool writeAccess);
        IStream OpenAttachmentNative(bool writeAccess);
    }

    public delegate void MessageEventHandler(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask messageFlags);
    public delegate void NewMessageEventHandler(IMAPIMessageID newMessageID, EMessageFlags flags);
    public delegate void FolderEventHandler(IMAPIFolderID newFolderID, IMAPIFolderID oldFolderID, EEventMask flags);
    
    /// <summary>
    /// Inside the AMessaging namespace, an unqualified FILETIME resolves to this internal struct
    /// rather than the imported OpenNETCF one, because types in the enclosing namespace take
    /// precedence over using directives.
    /// </summary>
    internal struct FILETIME
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    } 

    public interface IMAPIMsgStore : IMAPIProp
    {
        IMAPIFolderID ReceiveFolder { get; }
        IMAPIFolderID SentMailFolder { get; }
        EEventMask EventNotifyMask { get; set; }
        event MessageEventHandler MessageEvent;
    }

    public interface IMAPIFolder : IMAPIProp, IEquatable<IMAPIFolderID>
    {
        IMAPIMsgStore ParentStore { get; }
        IMAPIFolderID ParentFolder { get; }
        IMAPIFolderID FolderID { get; }
        int NumSubFolders { get; }
        int NumSubItems { get; }
        IMAPIFolderID[] GetSubFolders(int maxNum);
        /// <summary>
        /// SeekMessages, GetNextMessages and MessagesCursor work with integer positions in the
        /// folder's message list, and GetNextMessages returns at most maxNum messages.
        /// </summary>
        void SeekMessages(int position);
        IMAPIMessage[] GetNextMessages(int maxNum);
        int MessagesCursor();
        void SortMessagesByDeliveryTime(TableSortOrder order);
        void SortMessagesBySenderName(TableSortOrder order);
        void SortMessagesBySize(TableSortOrder order);
        void DeleteMessages(IMAPIMessageID[] msgs);
        void DeleteMessage(IMAPIMessageID id);
        void EmptyFolder();
        IMAPIFolder CreateFolder(string name, bool openIfExist);
        DeleteFolderResult DeleteFolder(IMAPIFolderID folderId, bool delSubFolders, bool delMsgs);
        /// <summary>
        /// The moveMsgs flag chooses between moving and copying into destFolder.
        /// </summary>
        void CopyMessages(IMAPIMessageID[] messages, IMAPIFolder destFolder, bool moveMsgs);
    }

    public interface IMAPIMessage : IMAPIProp
    {
        void PopulateProperties(EMessageProperties properties);
        string Subject { get; }
        DateTime LocalDeliveryTime { get; }
        EMessageFlags Flags { get; set; }
        IMAPIContact Sender { get; }
        IMAPIContact[] Recipients { get; }
    }

    /// <summary>
    /// The MAPI session: logs on once and lists the message stores it offers.
    /// </summary>
    public class MAPI
    {
        /// <summary>
        /// Obtained once in the constructor. It is read by MessageStores and handed to every
        /// MAPIMsgStoreID created there.
        /// </summary>
        private cemapi.IMAPISession session;

        /// <summary>
        /// Each MAPI instance performs its own logon and holds its own session.
        /// </summary>
        public MAPI()
        {
            session = cemapi.MAPIFunctions.MAPILogonEx();
        }

        /// <summary>
        /// Builds a new array on every read; nothing is cached.
        /// </summary>
        public IMAPIMsgStore[] MessageStores
        {
            get
            {
                cemapi.IMAPITable table = session.GetMsgStoresTable();
                // Only PR_ENTRYID is requested, so propVals[0] of each row is that store's entry
                // ID.
                cemapi.PropTags[] props = { cemapi.PropTags.PR_ENTRYID };
                table.SetColumns(props);
                // Requests as many rows as the table reports, so all stores come back in one
                // query.
                cemapi.SRow[] rows = table.QueryRows((int)table.GetRowCount());
                IMAPIMsgStore[] ret = new IMAPIMsgStore[rows.Length];
                // Each entry ID is wrapped together with this session and opened at once, so the
                // array holds open stores, not IDs. An empty table yields an empty array.
                for (int i = 0; i < rows.Length; i++)
                    ret[i] = new MAPIMsgStoreID(rows[i].propVals[0].AsBinary, this, session).OpenMsgStore();
                return ret;
            }
        }
    }
}
