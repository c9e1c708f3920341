using System;
using cemapi;

namespace AMessaging
{
    /// <summary>
    /// The raw bytes of a MAPI entry id and the session it belongs to. Two ids are equal when
    /// their bytes are.
    /// </summary>
    public class EntryID : IEntryID
    {
        private byte[] id;
        private IMAPISession session;

        public EntryID(byte[] id, IMAPISession owner)
        {
            this.id = id;
            this.session = owner;
        }

        public EntryID(IEntryID id, IMAPISession owner)
            : this(id.AsByteArray, owner)
        {
        }

        public IMAPISession Session
        {
            get { return session; }
        }

        public byte[] AsByteArray
        {
            get { return id; }
        }

        public bool Equals(IEntryID other)
        {
            if (other == null || other.AsByteArray.Length != id.Length)
                return false;
            for (int i = 0; i < id.Length; i++)
                if (id[i] != other.AsByteArray[i])
                    return false;
            return true;
        }
    }
}
