/*
 * Loads SMS messages from a MAPI message store into a static list of contacts, shows them as
 * per-contact groups on the pSMS page, and keeps them current as store events arrive. LoadMessages
 * picks the store, attaches SMSStore_MessageEvent, seeds Contacts from ContactList.Contacts, and
 * starts two threads that run ReadFolders on the received and sent folders. Both ReadFolders and
 * the event handler match each message to a contact through CompareContacts, create a new CContact
 * when no contact matches, and pass the change to UpdateMessageView. UpdateMessageView rebuilds
 * the group list on the sSMS subpage and can add one message bubble to the open conversation. The
 * shared state is Contacts, the NullMessages list of subjectless new messages, and the
 * UpdatingView flag claimed under ViewLock. Show, ShowContact and LoadMessages each create the
 * page on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.WindowsMobile.PocketOutlook;


using AMessaging;

namespace Infinity
{
    /// <summary>
    /// Holds only static members, so the loader threads, the store event handler and the page all
    /// work on the same state.
    /// </summary>
    public class SMS
    {
        /// <summary>
        /// The one page instance, created the first time any entry point needs it and added to the
        /// form's Pages just then.
        /// </summary>
        public static pSMS pSMS = null;
        /// <summary>
        /// The working contact list, rebuilt by LoadMessages and grown with contacts made from
        /// unmatched numbers; ReadFolders takes its lock while copying it or adding to it.
        /// </summary>
        public static ArrayList Contacts = new ArrayList();

        public static MAPI MAPI;
        /// <summary>
        /// Stays null until LoadMessages finds a store whose display name contains "sms" in any
        /// letter case.
        /// </summary>
        public static IMAPIMsgStore SMSStore;

        /// <summary>
        /// A busy flag polled every 100 ms by the event handler before it touches NullMessages, and
        /// cleared after each change.
        /// </summary>
        private static bool NullMessagesUpdating = false;
        /// <summary>
        /// Messages reported as created while they still had no subject; each is kept until a
        /// modified event for the same entry ID brings a subject.
        /// </summary>
        private static ArrayList NullMessages = new ArrayList();

        /// <summary>
        /// Clears the sSMS loaded and positioned flags before Load, then opens the page on subpage
        /// 0.
        /// </summary>
        public static void Show()
        {
            if (pSMS == null)
            {
                pSMS = new pSMS();
                InfinityForm.frmM.Pages.Add(pSMS);
            }

            // When pSMS is already the current page, nothing is reset or reloaded.
            if (InfinityForm.frmM.CurPage == InfinityForm.frmM.PageID("pSMS"))
                return;
            
            pSMS.sSMS.Loaded = false;
            pSMS.sSMS.Positioned = false;

            pSMS.CurSPage = 0;
            pSMS.Load();

            pSMS.Show();
            
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pSMS"), 0);
        }

        /// <summary>
        /// If the page isn't current, the sSMSView subpage index is selected before the contact
        /// goes to pSMS.ShowContact, so the page opens on that conversation.
        /// </summary>
        public static void ShowContact(CContact _Contact)
        {
            if (pSMS == null)
            {
                pSMS = new pSMS();
                InfinityForm.frmM.Pages.Add(pSMS);
            }

            if (InfinityForm.frmM.CurPage != InfinityForm.frmM.PageID("pSMS"))
            {
                pSMS.CurSPage = pSMS.SubPageID("sSMSView");
            }

            pSMS.ShowContact(_Contact);
        }

        /// <summary>
        /// Set while UpdateMessageView edits sSMS.Movable; callers claim it only inside a lock on
        /// ViewLock.
        /// </summary>
        public static bool UpdatingView = false;
        static readonly object ViewLock = new object();
        /// <summary>
        /// Returns without loading if the MAPI object can't be built or no SMS store is found, and
        /// in both cases it attaches no handler and starts no thread.
        /// </summary>
        public static void LoadMessages()
        {
            if (pSMS == null)
            {
                pSMS = new pSMS();
                InfinityForm.frmM.Pages.Add(pSMS);
            }

            try
            {
                if (MAPI == null)
                {
                    MAPI = new MAPI();
                }
            }
            catch { return; }

            foreach (IMAPIMsgStore MsgStore in MAPI.MessageStores)
            {
                // A name contains "sms" exactly when removing "sms" changes the lowercased name;
                // "SMS" becomes "" and so matches. The first matching store wins.
                if (MsgStore.DisplayName.ToLower().Replace("sms", "") != MsgStore.DisplayName.ToLower())
                {
                    SMSStore = MsgStore;
                    break;
                }
            }

            if (SMSStore == null) return;
            
            // The mask is set before the handler is attached, so only new, created, deleted,
            // modified, moved and copied events reach SMSStore_MessageEvent.
            SMSStore.EventNotifyMask = (EEventMask.fnevNewMail | EEventMask.fnevObjectCreated | EEventMask.fnevObjectDeleted | EEventMask.fnevObjectModified | EEventMask.fnevObjectMoved | EEventMask.fnevObjectCopied);

            SMSStore.MessageEvent += new MessageEventHandler(SMSStore_MessageEvent);

            // Each call discards earlier contents and copies the current ContactList.Contacts.
            Contacts.Clear();

            foreach (CContact Contact in ContactList.Contacts)
            {
                Contacts.Add(Contact);
            }

            // Received and sent folders load on two background threads at BelowNormal priority,
            // which favours the UI thread. Both threads share Contacts, read and added to under its
            // lock, and otherwise coordinate only through pSMS.IsSMSLoading and UpdatingView.
            LoadRcvdThread = new System.Threading.Thread(new System.Threading.ThreadStart(DoLoadRcvdMessages));
            LoadRcvdThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            LoadRcvdThread.Start();

            LoadSentThread = new System.Threading.Thread(new System.Threading.ThreadStart(DoLoadSentMessages));
            LoadSentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            LoadSentThread.Start();
        }


        public static System.Threading.Thread LoadRcvdThread;
        public static System.Threading.Thread LoadSentThread;

        /// <summary>
        /// Runs on LoadRcvdThread and walks the receive folder and its subfolders.
        /// </summary>
        private static void DoLoadRcvdMessages()
        {
            ReadFolders(SMSStore.ReceiveFolder.OpenFolder());
        }
        /// <summary>
        /// Runs on LoadSentThread and walks the sent folder and its subfolders.
        /// </summary>
        private static void DoLoadSentMessages()
        {
            ReadFolders(SMSStore.SentMailFolder.OpenFolder());
        }

        /// <summary>
        /// Entry IDs are equal only when the lengths match and every byte matches; two empty arrays
        /// count as equal.
        /// </summary>
        private static bool CompareBytes(byte[] b1, byte[] b2)
        {
            if (b1.Length != b2.Length) return false;
            for(int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies one store event to Contacts. A modified event can change read state, time or
        /// text, a deleted event removes the message, and a created event adds the message to the
        /// first matching contact or to a new contact. Then the open conversation is refreshed and
        /// the window invalidated.
        /// </summary>
        private static void SMSStore_MessageEvent(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask messageFlags)
        {
            AMessage DeletedMessage = null;
            // A deleted message can no longer be opened: only its entry ID is compared.
            bool Deleted = (messageFlags == EEventMask.fnevObjectDeleted);
            // Deleted events carry no openable message, so NewMessage is null and every later use
            // of it is guarded by Deleted.
            IMAPIMessage NewMessage = Deleted ? null : newMessageID.OpenMessage();
            // A message created without a subject is parked in NullMessages and handled when a
            // modified event later gives it one.
            if (messageFlags == EEventMask.fnevObjectCreated)
            {
                if (NewMessage.Subject == null || NewMessage.Subject.Length < 1)
                {
                    while (NullMessagesUpdating)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    NullMessagesUpdating = true;
                    NullMessages.Add(NewMessage);
                    NullMessagesUpdating = false;
                    return;
                }
            }

            // A modified event with a subject whose entry ID is parked is turned into a created
            // event below, so the message is added the first time it has text.
            if (messageFlags == EEventMask.fnevObjectModified)
            {
                if (NewMessage.Subject != null && NewMessage.Subject.Length > 0)
                {
                    while (NullMessagesUpdating)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    NullMessagesUpdating = true;
                    IMAPIMessage NullMatch = null;
                    
                    foreach (IMAPIMessage NullMessage in NullMessages)
                    {
                        if (CompareBytes(NullMessage.EntryID.AsByteArray, NewMessage.EntryID.AsByteArray))
                        {
                            // The rest of the handler treats this message as newly created.
                            messageFlags = EEventMask.fnevObjectCreated;
                            NullMatch = NullMessage;
                            break;
                        }   
                    }
                    if (NullMatch != null)
                    {
                        NullMessages.Remove(NullMatch);
                    }
                    NullMessagesUpdating = false;
                }
            }

            // Events for messages that still have no subject change nothing.
            if (!Deleted && (NewMessage.Subject == null || NewMessage.Subject.Length < 1))
            {
                return;
            }

            // Deleted messages can't be read, so both flags are false for them.
            bool IsRead = !Deleted && ((NewMessage.Flags & EMessageFlags.MSGFLAG_READ) == EMessageFlags.MSGFLAG_READ);
            bool FromMe = !Deleted && ((NewMessage.Flags & EMessageFlags.MSGFLAG_FROMME) == EMessageFlags.MSGFLAG_FROMME);

            bool ContactMatch = false;
            bool Updated = false;
            // Stops at the first contact that holds this entry ID, or for a created message at the
            // first contact whose number or name matches.
            foreach (CContact Contact in Contacts)
            {
                bool MessageMatch = false;
                foreach (AMessage CM in Contact.Messages)
                {
                    if (CompareBytes(CM.EntryID.AsByteArray, newMessageID.AsByteArray))
                    {
                        // Only one change is applied per event, tested in this order: read state,
                        // then delivery time, then text. A read-state change only adjusts
                        // UnreadMessages, for example read to unread adds one, and it doesn't set
                        // Updated.
                        if (messageFlags == EEventMask.fnevObjectModified)
                        {  
                            if (CM.Read != IsRead)
                            {
                                if (CM.Read && !IsRead)
                                {
                                    CM.Read = false;
                                    Contact.UnreadMessages++;
                                }
                                else if (!CM.Read && IsRead == true)
                                {
                                    CM.Read = true;
                                    Contact.UnreadMessages--;
                                }
                            }
                            else if (CM.Time != NewMessage.LocalDeliveryTime)
                            {
                                CM.Time = NewMessage.LocalDeliveryTime;
                                Updated = true;
                                UpdateMessageView(Contact, null, false);
                            }
                            else if (CM.Message != NewMessage.Subject)
                            {
                                CM.Message = NewMessage.Subject;
                                Updated = true;
                                UpdateMessageView(Contact, null, false);
                            }
                        }
                        else if (messageFlags == EEventMask.fnevObjectDeleted)
                        {
                            // An unread message being deleted lowers the unread count; the message
                            // itself is removed after the inner loop ends, because the list is
                            // still being enumerated here.
                            if (CM.Read == false) Contact.UnreadMessages--;
                            DeletedMessage = CM;
                        }

                        MessageMatch = true;
                        break;
                    }
                }

                if (MessageMatch)
                {
                    if (DeletedMessage != null)
                    {
                        Contact.Messages.Remove(DeletedMessage);
                        DeletedMessage = null;
                        Updated = true;
                        // The group is refreshed only while messages remain, since
                        // UpdateMessageView reads Messages[0].
                        if (Contact.Messages.Count > 0) UpdateMessageView(Contact, null, false);
                    }
                    break;
                }
                else if (messageFlags == EEventMask.fnevObjectCreated)
                {
                    // A sent message is matched on its recipients, and the first matching
                    // recipient decides the contact.
                    if (FromMe)
                    {
                        for (int i = 0; i < NewMessage.Recipients.Length; i++)
                        {
                            if (NewMessage.Recipients[i] == null) continue;
                            if (CompareContacts(Contact, NewMessage.Recipients[i]))
                            {
                                AMessage AM = new AMessage(NewMessage);
                                // The message is placed at the front, and UpdateMessageView sorts
                                // the list again.
                                Contact.Messages.Insert(0, AM);

                                if (!AM.Read)
                                {
                                    // If this contact's conversation is open, the message is
                                    // marked read in the store instead of raising the unread
                                    // count.
                                    if (InfinityForm.frmM.CurrentSubpage.Name == "sSMSView" && Contact == Infinity.pSMS.Contact)
                                    {
                                        NewMessage.Flags |= EMessageFlags.MSGFLAG_READ;
                                    }
                                    else
                                    {
                                        Contact.UnreadMessages++;
                                    }
                                }
                                ContactMatch = true;
                                Updated = true;
                                UpdateMessageView(Contact, null, false);
                                break;
                            }
                        }
                    }
                    else if (NewMessage.Sender != null && CompareContacts(Contact, NewMessage.Sender))
                    {
                        AMessage AM = new AMessage(NewMessage);
                        Contact.Messages.Insert(0, AM);

                        if (!AM.Read)
                        {
                            if (InfinityForm.frmM.CurrentSubpage.Name == "sSMSView" && Contact == Infinity.pSMS.Contact)
                            {
                                NewMessage.Flags |= EMessageFlags.MSGFLAG_READ;
                            }
                            else
                            {
                                Contact.UnreadMessages++;
                            }
                        }

                        Updated = true;
                        
                        ContactMatch = true;
                        UpdateMessageView(Contact, null, false);
                        break;
                    }
                }
            }

            // A created message that matched no contact gets a new contact, built from the sender
            // when the sender has a name and otherwise from the first recipient.
            if (messageFlags == EEventMask.fnevObjectCreated && ContactMatch == false)
            {
                AMessage AM = new AMessage(NewMessage);
				Contact PContact = new Contact();

                if (AM.Sender.Name.Length > 0)
                {
                    PContact.MobileTelephoneNumber = AM.Sender.AsPOOM().Address;
                }
                else if (AM.Recipients.Length > 0)
                {
                    PContact.MobileTelephoneNumber = AM.Recipients[0].AsPOOM().Address;
                }

                CContact NewContact = new CContact(PContact);

                if (AM.Sender.Name.Length > 0)
                {
                    NewContact.FileAs = AM.Sender.Name;
                }
                else if (AM.Recipients.Length > 0)
                {
                    NewContact.FileAs = AM.Recipients[0].Name;
                }


                NewContact.Messages.Add(AM);
                if (!AM.Read)
                {
                    NewContact.UnreadMessages++;
                }



                Contacts.Add(NewContact);
                Updated = true;

                UpdateMessageView(NewContact, null, false);
            }

            if (Updated == true)
            {

                // When the open conversation is on screen, it is redrawn through pSMS.ShowContact,
                // because the event path passes CheckView false and so adds no bubble itself.
                if (InfinityForm.frmM.CurrentPage.Name == "pSMS" && InfinityForm.frmM.CurrentSubpage.Name == "sSMSView")
                {
                    pSMS.ShowContact(Infinity.pSMS.Contact);
                }

            }

            // Runs for every event, whether or not anything changed.
            AControl.Owner.DoInvalidate();
        }


        /// <summary>
        /// Returns true when a number can be taken from the address. An address without both "&lt;"
        /// and "&gt;" stays as it is and passes only if, with spaces removed and "+" turned to
        /// "00", it parses as Int64. Otherwise the text between the first "&lt;" and the next
        /// "&gt;" replaces it, so "Name &lt;+441234&gt;" becomes "+441234".
        /// </summary>
        private static bool GetNumber(ref string FullAddress)
        {
            if (FullAddress.Replace("<", "") == FullAddress || FullAddress.Replace(">", "") == FullAddress)
            {
                try
                {
                    Convert.ToInt64(FullAddress.Replace(" ", "").Replace("+", "00"));
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            try
            {
                string tmpAddress = FullAddress.Substring(FullAddress.IndexOf("<") + 1);
                string Address = tmpAddress.Substring(0, tmpAddress.IndexOf(">"));
                FullAddress = Address;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Contacts are equal when their FileAs values match, ignoring letter case.
        /// </summary>
        private static bool CompareContacts(CContact c, CContact i)
        {
            if (c.FileAs.ToLower() == i.FileAs.ToLower())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true when the names match ignoring case, or when the address number and one of
        /// the contact's numbers end the same way. Any exception counts as no match.
        /// </summary>
        private static bool CompareContacts(CContact c, IMAPIContact i)
        {
            try
            {
                if (c.FileAs.ToLower() == i.Name.ToLower())
                {
                    return true;
                }

                string tmpAddress = i.FullAddress;
                // When no number can be taken from FullAddress, the display name is tried as the
                // number.
                if (!GetNumber(ref tmpAddress)) tmpAddress = i.Name;
                // Normalising "+44 7700 900123" gives "00447700900123", and removing the first
                // five characters leaves "700900123". Every number with a leading "00" and more
                // than five characters loses five characters, whatever the length of its country
                // code.
                string address = tmpAddress.Replace(" ", "").Replace("+", "00");
                if (address.StartsWith("00") && address.Length > 5)
                {
                    address = address.Substring(5);
                }
                // An empty address matches no number.
                if (address.Length < 1) return false;

                foreach (string n in c.Numbers)
                {
                    bool Failed = false;
                    string number = n.Replace(" ", "").Replace("+", "00");
                    if (number.StartsWith("00") && number.Length > 5)
                    {
                        number = number.Substring(5);
                    }
                    // The shorter number is aligned against the tail of the longer one.
                    // "700900123" against "07700900123" gives Diff = 2 and compares the last nine
                    // characters.
                    string longer = address;
                    string shorter = number;
                    if (address.Length < number.Length)
                    {
                        longer = number;
                        shorter = address;
                    }
                    // Empty stored numbers are skipped, so they can't match everything.
                    if (shorter.Length >= 1 && longer.Length >= 1)
                    {
                        int Diff = (longer.Length - shorter.Length);

                        for (int s = shorter.Length - 1; s >= 0; s--)
                        {
                            if (shorter.Substring(s, 1).ToLower() != longer.Substring(s + Diff, 1).ToLower())
                            {
                                // The numbers agree only when no character differs, so a shorter
                                // number matches any longer number ending with it.
                                Failed = true;
                                break;
                            }
                        }

                        if (Failed == false)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads at most Variables.MaxLoadedSMS messages, newest first, then recurses into each
        /// subfolder on the same thread. An exception anywhere in the message loop ends this folder
        /// and also skips its subfolders.
        /// </summary>
        private static void ReadFolders(IMAPIFolder folder)
        {
            folder.SortMessagesByDeliveryTime(TableSortOrder.TABLE_SORT_DESCEND);
            try
            {

                foreach (IMAPIMessage msg in folder.GetNextMessages(Variables.MaxLoadedSMS))
                {
                    // Each message waits, checking every 20 ms, until the page finishes loading.
                    while (pSMS.IsSMSLoading)
                    {
                        System.Threading.Thread.Sleep(20);
                    }

                    // Subject, delivery time and sender are fetched before the reads below use
                    // them.
                    msg.PopulateProperties(EMessageProperties.Subject | EMessageProperties.DeliveryTime | EMessageProperties.Sender);

                    IMAPIContact Sender = msg.Sender;
                    IMAPIContact[] Recipients = msg.Recipients;
                    // Line breaks are normalised to CRLF, so "a\nb" and "a\r\nb" both become
                    // "a\r\nb"; this text only decides whether the message has content.
                    string Subject = (msg.Subject ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
                    DateTime LocalTime = msg.LocalDeliveryTime;

                    // A message with recipients but no sender gets an empty placeholder sender, so
                    // the next test doesn't drop it.
                    if (Sender == null && Recipients.Length > 0)
                    {
                        Sender = new MAPIContact("", "", SMSStore);
                    }

                    if (Sender != null && Subject != null && Subject.Length > 0)
                    {
                        AMessage AM = new AMessage(msg);
                        bool ContactMatch = false;

                        bool FromMe = ((msg.Flags & EMessageFlags.MSGFLAG_FROMME) == EMessageFlags.MSGFLAG_FROMME);
                        // A copy, taken under the lock: the other folder's thread adds unknown senders
                        // to Contacts meanwhile, which would end this enumeration.
                        object[] Known;
                        lock (Contacts) Known = Contacts.ToArray();
                        foreach (CContact Contact in Known)
                        {
                            if (FromMe)
                            {
                                bool match = false;
                                for (int i = 0; i < Recipients.Length; i++)
                                {
                                    if (CompareContacts(Contact, Recipients[i]))
                                    {
                                        match = true;
                                        Contact.Messages.Add(AM);
                                        if (!AM.Read)
                                        {
                                            Contact.UnreadMessages++;
                                        }
                                        UpdateMessageView(Contact, AM, true);

                                        ContactMatch = true;
                                        break;
                                    }
                                }
                                if (match) break;
                            }
                            else
                            {
                                // A received message whose sender has an empty address matches no
                                // contact and falls through to the new-contact path.
                                if (AM.Sender.FullAddress.Length > 0)
                                {
                                    if (CompareContacts(Contact, AM.Sender))
                                    {
                                        Contact.Messages.Add(AM);
                                        if (!AM.Read)
                                        {
                                            Contact.UnreadMessages++;
                                        }
                                        UpdateMessageView(Contact, AM, true);

                                        ContactMatch = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // If building the Contact throws, CContact receives null, and FileAs is
                        // still taken from the sender or the first recipient.
                        if (!ContactMatch)
                        {
                            Contact PContact = null;
                            try
                            {
                                PContact = new Contact();
                                if (AM.Sender.Name.Length > 0)
                                {
                                    PContact.MobileTelephoneNumber = AM.Sender.AsPOOM().Address;
                                }
                                else if (AM.Recipients.Length > 0)
                                {
                                    PContact.MobileTelephoneNumber = AM.Recipients[0].AsPOOM().Address;
                                }
                            }
                            catch
                            {
                                PContact = null;
                            }

                            CContact NewContact = new CContact(PContact);

                            if (AM.Sender.Name.Length > 0)
                            {
                                NewContact.FileAs = AM.Sender.Name;
                            }
                            else if (AM.Recipients.Length > 0)
                            {
                                NewContact.FileAs = AM.Recipients[0].Name;
                            }

                            NewContact.Messages.Add(AM);
                            if (!AM.Read)
                            {
                                NewContact.UnreadMessages++;
                            }

                            // Adding under the lock pairs with the copy taken above.
                            lock (Contacts) Contacts.Add(NewContact);

                            UpdateMessageView(NewContact, AM, true);
                        }
                    }
                }
            }
            catch
            {
                return;
            }


            // Subfolders are read only after all of this folder's messages, depth first.
            IMAPIFolderID[] Folders = folder.GetSubFolders(folder.NumSubFolders);
            foreach (IMAPIFolderID _folder in Folders)
            {
                ReadFolders(_folder.OpenFolder());
            }
        }

        /// <summary>
        /// Claims UpdatingView, finds this contact's group on sSMS or adds one, sets its last date
        /// and text from the first message after sorting, and sorts the groups. Then it either
        /// repositions sSMS or, for loader calls (CheckView true) whose contact is open in
        /// sSMSView, appends a measured bubble to that conversation.
        /// </summary>
        private static void UpdateMessageView(CContact Contact, AMessage Message, bool CheckView)
        {
            if (pSMS == null) return;

            // Writers wait for each other through UpdatingView, tested and set as one step under
            // the lock so that two loader threads never both pass. Loader calls also wait while
            // the page is loading.
            for (bool Claimed = false; !Claimed; )
            {
                lock (ViewLock)
                    if (!(UpdatingView || (CheckView && Infinity.pSMS.IsSMSLoading)))
                        Claimed = UpdatingView = true;
                if (!Claimed) System.Threading.Thread.Sleep(20);
            }

            ASubPage S = pSMS.sSMS;

            // An empty list gets a spacer first, before any group is added.
            if (S.Movable.Count < 1)
            {
                S.Movable.Add(new CSpacer());
            }

            bool ContactMatched = false;
            for (int i = 0; i < S.Movable.Count; i++)
            {
                AControl C = S.Movable.List[i];
                if (C == null) continue;
                // Spacers and other non-group controls are skipped.
                if (C is pSMS.CMessageGroup)
                {
                    if (CompareContacts(Contact, ((pSMS.CMessageGroup)C).Contact))
                    {
                        ((pSMS.CMessageGroup)C).Contact.Messages.Sort();
                        ((pSMS.CMessageGroup)C).LastDate = ((AMessage)(Contact.Messages[0])).Time;
                        ((pSMS.CMessageGroup)C).LastMessage = ((AMessage)(Contact.Messages[0])).Message;
                        ContactMatched = true;
                        break;
                    }
                }
            }
            if (!ContactMatched)
            {

                // LastDate and LastMessage come from whichever message sorts first.
                Contact.Messages.Sort();
                pSMS.CMessageGroup AMG = new pSMS.CMessageGroup(Contact);
                AMG.LastDate = ((AMessage)(Contact.Messages[0])).Time;
                AMG.LastMessage = ((AMessage)(Contact.Messages[0])).Message;
                AMG.MouseUp += new MouseUpHandler(pSMS.CMessageGroup_MouseUp);
                S.Movable.Add(AMG);
            }

            S.Movable.Sort();

            // The claim is released before repositioning and drawing, so those steps run without
            // holding it.
            UpdatingView = false;
            if (InfinityForm.frmM.CurrentSubpage.Name == "sSMS")
            {
                pSMS.Position();
                AControl.Owner.DoInvalidate();
            }
            else if (InfinityForm.frmM.CurrentSubpage.Name == "sSMSView")
            {
                if (CheckView && CompareContacts(Infinity.pSMS.Contact, Contact))
                {

                    // From here S refers to the open conversation subpage, not sSMS.
                    S = InfinityForm.frmM.CurrentSubpage;
                    pSMS.CMessage AMG = new pSMS.CMessage();
                    AMG.Message = Message.Message;
                    AMG.IsSender = Message.IsFromMe;
                    AMG.Time = Message.Time;
                    AMG.EntryID = Message.EntryID;

                    using (System.Drawing.Graphics dc = AControl.Owner.CreateGraphics())
                    {
                        // Width is the text width plus 14 scaled units, raised to the timestamp
                        // width when that is wider. Today's messages show only the time, and older
                        // ones show the date and time.
                        AMG.DWidth = (int)dc.MeasureString(AMG.Message, pSMS.CMessage.Font).Width + AScale.Scale(14);
                        string DT = AMG.Time.ToShortDateString() + " " + AMG.Time.ToLongTimeString();
                        if (AMG.Time.ToShortDateString() == DateTime.Now.ToShortDateString())
                        {
                            DT = AMG.Time.ToLongTimeString();
                        }
                        int Test = (int)dc.MeasureString(DT, pSMS.CMessage.SmallFont).Width + AScale.Scale(14);
                        if (Test > AMG.DWidth) AMG.DWidth = Test;
                        if (AMG.Width > AScale.FullWidth - 50) AMG.Width = AScale.FullWidth - 50;
                        // Height is the text wrapped to the full width less 64 scaled units, plus
                        // 14 scaled units, plus the height of one line in the small font for the
                        // timestamp.
                        AMG.DHeight = SharedFunctions.GetTextHeight(dc, AMG.Message, pSMS.CMessage.Font, AScale.DFullWidth - AScale.Scale(64), false) + AScale.Scale(14) + SharedFunctions.GetTextHeight(dc, "123", pSMS.CMessage.SmallFont, AScale.DFullWidth, false);
                    }

                    S.Movable.Add(AMG);
                    S.Movable.Sort();
                    // LastHeight records the height of the bubble just added.
                    pSMS.LastHeight = AMG.DHeight;
                    InfinityForm.frmM.CurrentPage.Position();
                    AControl.Owner.DoInvalidate();
                }
            }
        }
    }
}
