using System;
using cemapi;

namespace AMessaging
{
    /// <summary>
    /// A message. Its properties are read from the store when PopulateProperties runs and on
    /// each access before that.
    /// </summary>
    public class MAPIMessage : MAPIProp, IMAPIMessage
    {
        private IMessage msg;
        private IMAPIMessageID msgId;

        public MAPIMessage(IMessage msg, IMAPIMessageID msgId)
            : base(msg, ((EntryID)msgId).Session)
        {
            this.msg = msg;
            this.msgId = msgId;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Attachments are not offered by the SMS store.
        /// </summary>
        public IAttach OpenAttach(int attachNum)
        {
            throw new NotSupportedException("Messages have no attachments.");
        }

        public void PopulateProperties(EMessageProperties properties)
        {
        }

        private IPropValue Prop(PropTags tag)
        {
            PropTags[] props = { tag };
            return msg.GetProps(props)[0];
        }

        public string Subject
        {
            get { return Prop(PropTags.PR_SUBJECT).AsString; }
        }

        public DateTime LocalDeliveryTime
        {
            get { return Prop(PropTags.PR_MESSAGE_DELIVERY_TIME).AsDateTime.ToLocalTime(); }
        }

        public EMessageFlags Flags
        {
            get { return (EMessageFlags)Prop(PropTags.PR_MESSAGE_FLAGS).AsUInt32; }
            set { msg.SetProps(PropTags.PR_MESSAGE_FLAGS, (uint)value); }
        }

        /// <summary>
        /// Null for a message sent from this device.
        /// </summary>
        public IMAPIContact Sender
        {
            get
            {
                if ((Flags & EMessageFlags.MSGFLAG_FROMME) == EMessageFlags.MSGFLAG_FROMME)
                    return null;
                return new MAPIContact(Prop(PropTags.PR_SENDER_EMAIL_ADDRESS).AsString, Prop(PropTags.PR_SENDER_NAME).AsString, msgId.ParentStore);
            }
        }

        public IMAPIContact[] Recipients
        {
            get
            {
                IMAPITable table = msg.GetRecipientTable();
                PropTags[] props = { PropTags.PR_EMAIL_ADDRESS, PropTags.PR_DISPLAY_NAME };
                table.SetColumns(props);
                SRow[] rows = table.QueryRows((int)table.GetRowCount());
                IMAPIContact[] ret = new IMAPIContact[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                    ret[i] = new MAPIContact(rows[i].propVals[0].AsString, rows[i].propVals[1].AsString, msgId.ParentStore);
                return ret;
            }
        }
    }

    public class MAPIMessageID : EntryID, IMAPIMessageID
    {
        private IMAPIFolderID parentFolder;
        private IMAPIMsgStore parentStore;

        public MAPIMessageID(byte[] id, IMAPIFolderID parentFolder, IMAPIMsgStore parentStore)
            : base(id, ((MAPIMsgStore)parentStore).Session)
        {
            this.parentFolder = parentFolder;
            this.parentStore = parentStore;
        }

        public IMAPIMessage OpenMessage()
        {
            return new MAPIMessage(((MAPIMsgStore)parentStore).OpenMessage(AsByteArray), this);
        }

        public IMAPIFolderID ParentFolder
        {
            get { return parentFolder; }
        }

        public IMAPIMsgStore ParentStore
        {
            get { return parentStore; }
        }

        public bool Equals(IMAPIMessageID id)
        {
            return base.Equals(id);
        }
    }
}
