using System;
using System.Drawing;
using cemapi;

namespace AMessaging
{
    /// <summary>
    /// Base of the MAPI object wrappers: the entry id and display name are read from the
    /// wrapped object's properties on each access.
    /// </summary>
    public abstract class MAPIProp : IMAPIProp
    {
        protected cemapi.IMAPIProp instance;
        protected IMAPISession session;

        public MAPIProp(cemapi.IMAPIProp instance, IMAPISession session)
        {
            this.instance = instance;
            this.session = session;
        }

        public abstract void Dispose();

        public IEntryID EntryID
        {
            get
            {
                PropTags[] props = { PropTags.PR_ENTRYID };
                return new EntryID(instance.GetProps(props)[0].AsBinary, session);
            }
        }

        public string DisplayName
        {
            get
            {
                PropTags[] props = { PropTags.PR_DISPLAY_NAME };
                return instance.GetProps(props)[0].AsString;
            }
        }

        /// <summary>
        /// No store offers an icon.
        /// </summary>
        public Icon Icon
        {
            get { return null; }
        }
    }
}
