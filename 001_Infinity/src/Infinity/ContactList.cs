/*
 * Keeps a single contacts page and a sorted list of contacts read from the Pocket Outlook store.
 * Show and ShowContact both create, load and register the page with the main form on first use and
 * then bring it forward. LoadContacts rebuilds Contacts from scratch each time it is called.
 */
using System;

using Microsoft.WindowsMobile.PocketOutlook;

namespace Infinity
{
    public class ContactList
    {
        public static pContacts pContacts = null;
        public static System.Collections.ArrayList Contacts = new System.Collections.ArrayList();
        private static int LoadedContacts = 0;

        public static void Show()
        {
            if (pContacts == null)
            {
                pContacts = new pContacts();
                pContacts.Load();
                InfinityForm.frmM.Pages.Add(pContacts);
            }
            
            // If the contacts page is already current, nothing is re-shown.
            if (InfinityForm.frmM.CurPage == InfinityForm.frmM.PageID("pContacts"))
            {
                return;
            }
            // The strip is shown once the list is current, as the page being left hides it.
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pContacts"), 0);
            pContacts.Show();
        }

        public static void ShowContact(CContact _Contact)
        {
            if (pContacts == null)
            {
                pContacts = new pContacts();
                pContacts.Load();
                InfinityForm.frmM.Pages.Add(pContacts);

            }
            // When coming from another page, the details sub-page is selected before the contact
            // is filled in.
            if (InfinityForm.frmM.CurPage != InfinityForm.frmM.PageID("pContacts"))
            {
                pContacts.CurSPage = pContacts.SubPageID("sContactDetails");
            }
            pContacts.ShowContact(_Contact);
        }

        public static void LoadContacts()
        {
            if (Contacts == null)
            {
                Contacts = new System.Collections.ArrayList();
            }
            else
            {
                Contacts.Clear();
            }

            OutlookSession oOutlookSession = new OutlookSession();
            foreach (Contact cCont in oOutlookSession.Contacts.Items)
            {
                // Entries without a FileAs value are left out of the list.
                if (cCont.FileAs != null && cCont.FileAs.Length >= 1)
                {
                    CContact myContact = new CContact(cCont);
                    myContact.Cache();
                    Contacts.Add(myContact);
                }
            }
            // A failure while closing the session is swallowed, so the list is still sorted.
            try
            {
                oOutlookSession.Dispose();
            }
            catch
            {
            }
            // Ordering comes from CContact's own comparison, which ArrayList.Sort requires the
            // entries to provide.
            Contacts.Sort();
        }
    }
}
