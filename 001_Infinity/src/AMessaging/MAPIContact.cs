using System;
using Microsoft.WindowsMobile.PocketOutlook;

namespace AMessaging
{
    /// <summary>
    /// A sender or recipient. FullAddress is the number, or "Name &lt;number&gt;".
    /// </summary>
    public class MAPIContact : IMAPIContact
    {
        private string fullAddress;
        private string name;
        private IMAPIMsgStore store;

        public MAPIContact(string fullAddress, string name, IMAPIMsgStore store)
        {
            this.fullAddress = fullAddress;
            this.name = name;
            this.store = store;
        }

        public string Name
        {
            get { return name; }
        }

        public string FullAddress
        {
            get { return fullAddress; }
        }

        public IMAPIMsgStore Store
        {
            get { return store; }
        }

        /// <summary>
        /// The address without a name part.
        /// </summary>
        public Recipient AsPOOM()
        {
            string address = fullAddress;
            int open = address.IndexOf('<');
            if (open >= 0 && address.IndexOf('>') > open)
                address = address.Substring(open + 1, address.IndexOf('>') - open - 1);
            return new Recipient(name, address.Trim());
        }

        public bool Equals(IMAPIContact c)
        {
            return c != null && c.FullAddress == fullAddress;
        }
    }
}
