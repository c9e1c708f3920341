/*
 * Holds one message as plain fields, copied either from a MAPI message or from given text,
 * direction and time, and orders messages by time with the newest first.
 */
using System;


namespace Infinity
{
    public class AMessage: IComparable
    {
        public AMessaging.IEntryID EntryID;
        public AMessaging.IMAPIContact Sender;
        public AMessaging.IMAPIContact[] Recipients;
        public string Message;
        public DateTime Time;
        public bool Read;
        public bool IsFromMe;
        public AMessaging.IMAPIMessage MAPIMessage;

        public AMessage(AMessaging.IMAPIMessage msg)
        {
            MAPIMessage = msg;
            EntryID = msg.EntryID;
            Sender = msg.Sender;
            if (Sender == null)
            {
                // Sender is never null after this constructor; a missing sender becomes an empty
                // contact in the SMS store.
                Sender = new AMessaging.MAPIContact("", "", SMS.SMSStore);
            }
            Recipients = msg.Recipients;
            // Line ends become CRLF: "a\r\nb\nc" turns into "a\nb\nc" and then "a\r\nb\r\nc";
            // folding CRLF first keeps existing pairs from becoming "\r\r\n".
            Message = msg.Subject.Replace("\r\n", "\n").Replace("\n", "\r\n");
            Time = msg.LocalDeliveryTime;
            Read = (msg.Flags & AMessaging.EMessageFlags.MSGFLAG_READ) == AMessaging.EMessageFlags.MSGFLAG_READ;
            IsFromMe = (msg.Flags & AMessaging.EMessageFlags.MSGFLAG_FROMME) == AMessaging.EMessageFlags.MSGFLAG_FROMME;
        }

        /// <summary>
        /// EntryID, Sender, Recipients and MAPIMessage stay null and Read stays false here.
        /// </summary>
        public AMessage(string _Message, bool _IsFromMe, DateTime _Time)
        {
            Message = _Message;
            IsFromMe = _IsFromMe;
            Time = _Time;
        }

        public int CompareTo(object obj)
        {
            if (obj is AMessage)
            {
                AMessage Temp = (AMessage)obj;
                // The arguments are reversed, so a later Time sorts before an earlier one.
                return DateTime.Compare(Temp.Time, Time);
            }
            throw new ArgumentException("object is not valid");
        }
    }
}
