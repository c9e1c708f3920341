/*
 * Shows the device's contacts as a scrolling list grouped under letter headers and, when a row is
 * tapped, a detail view with one row per phone number, the SMS number and an e-mail address. The
 * page owns two subpages: index 0 is the list and index 1 the details, and Load, Position,
 * CacheSubpage and UnCacheSubpage each branch on CurSPage to work on whichever is current.
 * ShowContact stores the chosen contact in the static Contact field, marks the detail subpage as
 * unloaded and asks the owner to show it, so the next detail Load rebuilds the rows for that
 * contact. Tapping a detail row dials, opens SMS or launches a mailto link, tapping the top bar
 * opens the contact's Pocket Outlook dialog, and the back button returns to the page and subpage
 * that were current before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using GapiDrawNet;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.WindowsMobile;
using Microsoft.WindowsMobile.Status;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.Wireless;

namespace Infinity
{
    /// <summary>
    /// Page built on APage; the dock buttons map to LeftButton (refresh) and RightButton (new
    /// contact), and both act only while the list subpage is current.
    /// </summary>
    public class pContacts : APage
    {
        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        #region controls
        /// <summary>
        /// Refresh icon, loaded on the first list Load and handed to the left dock button by
        /// CacheSubpage.
        /// </summary>
        GapiRgbaSurface imgRefresh;
        /// <summary>
        /// Static, so one top bar and one back button are shared by every pContacts instance; both
        /// are created on the first detail Load, which must run before the detail branch of
        /// Position uses them.
        /// </summary>
        static CTopbar barTopbar;
        static CButton btnBack;
        #endregion

        /// <summary>
        /// Page index and subpage index captured by ShowContact before switching, and restored by
        /// the back button.
        /// </summary>
        int LastPage;
        int LastCurPage;

        #region subpages
        ASubPage sContacts = new ASubPage();
        ASubPage sContactDetails = new ASubPage();
        #endregion

        public pContacts()
        {
            Name = "pContacts";
            ShowPageIndicator = false;
            AllowSlide = false;

            //List Subpage
            sContacts.Name = "sContacts";
            // Landscape removes 60 pixels from the width and keeps the full height below the
            // taskbar; portrait keeps the full width and removes 44 from the height. Position
            // recomputes the same rectangles on every layout.
            if (AScale.IsLandscape)
                sContacts.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
            else
                sContacts.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
            // List rows use the scaled value of 38, the same unscaled height the spacer row is
            // given.
            sContacts.ItemHeight = AScale.Scale(38);
            SubPages.Add(sContacts);

            //Contact subpage
            sContactDetails.Name = "sContactDetails";
            // The detail area starts 40 below the taskbar to leave room for the 40-high top bar,
            // so its portrait height shrinks by 84 (40 + 44).
            if (AScale.IsLandscape)
                sContactDetails.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight - 40);
            else
                sContactDetails.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 84);
            SubPages.Add(sContactDetails);
        }

        /// <summary>
        /// Contact being displayed, shared statically: ShowContact sets it, and the detail Load,
        /// the top bar's Cache, the SMS row tap and the top bar tap all read it. While it is null
        /// the top bar draws no photo or name.
        /// </summary>
        public static Infinity.CContact Contact = null;

        /// <summary>
        /// Shows the alphabet strip owned by the main form; UnloadPage hides it again, and
        /// CacheSubpage toggles it per subpage.
        /// </summary>
        public void Show()
        {
            if (InfinityForm.Alphabet != null)
                InfinityForm.Alphabet.Visible = true;
        }

        public override void UnloadPage()
        {
            if (InfinityForm.Alphabet != null)
                InfinityForm.Alphabet.Visible = false;
        }

        /// <summary>
        /// Remembers where the user came from, clears the dock button images so the detail view
        /// shows none, and resets Loaded and Positioned so the detail Load rebuilds rows for the
        /// new contact instead of returning early. The wait cursor stays up for the length of the
        /// ShowPage call.
        /// </summary>
        public void ShowContact(CContact _Contact)
        {
            Cursor.Current = Cursors.WaitCursor;
            LastPage = InfinityForm.frmM.CurPage;
            LastCurPage = InfinityForm.frmM.CurrentPage.CurSPage;
            Contact = _Contact;
            imgLeftButton = null;
            imgRightButton = null;
            sContactDetails.Loaded = false;
            sContactDetails.Positioned = false;
            Owner.ShowPage(InfinityForm.frmM.PageID("pContacts"), SubPageID("sContactDetails"));
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Builds the current subpage once; the Loaded flag makes repeat calls return early until
        /// it is cleared, which ShowContact does for the details. A successful build ends in
        /// Position, which lays out what was built.
        /// </summary>
        public override void Load()
        {
            if (CurSPage == 0)
            {
                if (sContacts.Loaded == true) return;

                if (imgRefresh == null)
                    imgRefresh = ASkin.PNGFromFile("contacts\\refresh");

                sContacts.Movable.Clear(true);
                string Last="";
                // The loop variable hides the static Contact field, so inside the loop Contact is
                // each list entry. A header is added whenever the uppercase first character of
                // FileAs differs from the previous one: "anna", "Alex", "Bob" yields A, anna,
                // Alex, B, Bob. Each letter gets a single header only if contacts with the same
                // initial are adjacent in ContactList.Contacts.
                foreach (CContact Contact in ContactList.Contacts)
                {
                    if (Contact.FileAs.ToUpper().Substring(0, 1) != Last)
                    {
                        Last = Contact.FileAs.ToUpper().Substring(0, 1);
                        CLetter Letter = new CLetter(Last);
                        sContacts.Movable.Add(Letter);
                    }
                    Contact.MouseUp += new MouseUpHandler(CContact_MouseUp);
                    sContacts.Movable.Add(Contact);
                }
                // The spacer row is added after the loop, so it never gets a letter header or a
                // tap handler.
                CContactSpacer Spcr = new CContactSpacer();
                sContacts.Movable.Add(Spcr);
                sContacts.Loaded = true;
            }
            else if (CurSPage == 1)
            {
                if (sContactDetails.Loaded == true) return;
                // The back button and top bar are created and added to the detail subpage's
                // TopMost list only when first needed; later loads reuse them.
                if(btnBack==null)
                {
                    btnBack = new CButton();
                    btnBack.Image = ASkin.PNGFromFile("messaging\\topbar_back");
                    btnBack.ImagePressed = ASkin.PNGFromFile("messaging\\topbar_back_p");
                    btnBack.MouseUp += new MouseUpHandler(btnBack_MouseUp);
                    if (!sContactDetails.TopMost.Contains(btnBack))
                        sContactDetails.TopMost.Add(btnBack);
                }
                if (barTopbar == null)
                {
                    barTopbar = new CTopbar();
                    barTopbar.MouseUp += new MouseUpHandler(barTopbar_MouseUp);
                    if (!sContactDetails.TopMost.Contains(barTopbar))
                        sContactDetails.TopMost.Add(barTopbar);
                }

                // Empties the rows of any earlier contact before the new contact's rows are added.
                sContactDetails.Movable.Clear(true);
                // Cnt is the Pocket Outlook contact held by the static Contact field.
                Contact Cnt = Contact.Contact;
                                
                //Phone Details
                try
                {
                    // Each phone field is checked and added inside its own try block, so a
                    // property that throws skips only its row. Rows come out in a fixed order:
                    // mobile, home, second home, business, second business, car, assistant, radio.
                    // Each label joins the shared phone word at Languages[11] with the kind of
                    // number.
                    if (Cnt.MobileTelephoneNumber != null && Cnt.MobileTelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[20], Cnt.MobileTelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.HomeTelephoneNumber != null && Cnt.HomeTelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[19], Cnt.HomeTelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.Home2TelephoneNumber != null && Cnt.Home2TelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[18], Cnt.Home2TelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.BusinessTelephoneNumber != null && Cnt.BusinessTelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[16], Cnt.BusinessTelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.Business2TelephoneNumber != null && Cnt.Business2TelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[15], Cnt.Business2TelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.CarTelephoneNumber != null && Cnt.CarTelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[17], Cnt.CarTelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.AssistantTelephoneNumber != null && Cnt.AssistantTelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[14], Cnt.AssistantTelephoneNumber));
                }
                catch { }
                try
                {
                    if (Cnt.RadioTelephoneNumber != null && Cnt.RadioTelephoneNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.Phone, Variables.Languages[11] + " " + Variables.Languages[21], Cnt.RadioTelephoneNumber));
                }
                catch { }

                //SMS Details
                try
                {
                    // The SMS number comes from the CContact wrapper, not from Cnt; if it is null,
                    // reading Length throws and the empty catch skips the row.
                    if (Contact.SMSNumber.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.SMS,Variables.Languages[12],Contact.SMSNumber));
                }
                catch { }

                //E-Mail
                try
                {
                    // Only the first non-empty of the three e-mail addresses gets a row, always
                    // with the same label.
                    if (Cnt.Email1Address != null && Cnt.Email1Address.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.EMail, Variables.Languages[13], Cnt.Email1Address));
                    else if (Cnt.Email2Address != null && Cnt.Email2Address.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.EMail, Variables.Languages[13], Cnt.Email2Address));
                    else if (Cnt.Email3Address != null && Cnt.Email3Address.Length > 0)
                        sContactDetails.Movable.Add(new CContactDetail(CContactDetail.DetailType.EMail, Variables.Languages[13], Cnt.Email3Address));
                }
                catch { }
            }
            // Reached only after a subpage has been built; the early returns above skip layout.
            Position();
        }

        /// <summary>
        /// Wired to each contact row in the list; the sender is the tapped CContact itself.
        /// </summary>
        void CContact_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {   
            ShowContact((CContact)sender);
        }

        /// <summary>
        /// Returns to the page and subpage recorded by ShowContact.
        /// </summary>
        void btnBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Owner.ShowPage(LastPage, LastCurPage);
        }

        /// <summary>
        /// DontUpdate is set before ShowDialog and cleared after it returns. DoEvents lets pending
        /// messages run first, and the helper thread is started before the dialog so its delayed
        /// call can happen while the dialog is open.
        /// </summary>
        void barTopbar_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Variables.DontUpdate = true;
            Application.DoEvents();
            new Thread(WaitThread).Start();
            Contact.Contact.ShowDialog();
            Variables.DontUpdate = false;
        }

        /// <summary>
        /// Waits 1.5 seconds on its own thread and then calls the owner's ShowTaskbarWnd, whether
        /// or not the dialog is still showing.
        /// </summary>
        void WaitThread()
        {
            Thread.Sleep(1500);
            Owner.ShowTaskbarWnd();
        }

        /// <summary>
        /// Refresh: on the list subpage it reloads ContactList and rebuilds the rows with the same
        /// grouping as Load, without checking Loaded, then lays them out and redraws. On the detail
        /// subpage it does nothing.
        /// </summary>
        public override void LeftButton()
        {
            if (this.CurrentSubpage != null && this.CurrentSubpage.Name == "sContacts")
            {
                Cursor.Current = Cursors.WaitCursor;

                //Reload Contacts
                ContactList.LoadContacts();
                sContacts.Movable.Clear(true);
                string Last = "";
                foreach (CContact Contact in ContactList.Contacts)
                {
                    if (Contact.FileAs.ToUpper().Substring(0, 1) != Last)
                    {
                        Last = Contact.FileAs.ToUpper().Substring(0, 1);
                        CLetter Letter = new CLetter(Last);
                        sContacts.Movable.Add(Letter);
                    }
                    Contact.MouseUp += new MouseUpHandler(CContact_MouseUp);
                    sContacts.Movable.Add(Contact);
                }
                CContactSpacer Spcr = new CContactSpacer();
                sContacts.Movable.Add(Spcr);
                Position();
                Owner.DoInvalidate();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Adds a contact by starting Pocket Outlook with the "contacts -new" arguments; any
        /// exception from starting the process is swallowed.
        /// </summary>
        public override void RightButton()
        {
            if (this.CurrentSubpage != null && this.CurrentSubpage.Name == "sContacts")
            {
                try
                {
                    System.Diagnostics.Process.Start("\\Windows\\poutlook.exe", "contacts -new");
                }
                catch { }
            }
        }

        /// <summary>
        /// Recomputes the current subpage's rectangle on every call, so a change of orientation is
        /// picked up, then stacks the rows top to bottom at the rectangle's width.
        /// </summary>
        public override void Position()
        {
            if (CurSPage == 0)
            {
                if (AScale.IsLandscape)
                    sContacts.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
                else
                    sContacts.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);

                // Rows are placed one under another: a 28-high letter header followed by two
                // 38-high contacts starts them at Top, Top+28 and Top+66. A null entry ends the
                // layout early and leaves the later rows where they were.
                int Top = sContacts.MovableRect.Top;
                for (int i = 0; i < sContacts.Movable.Count; i++)
                {
                    AControl Control = sContacts.Movable.List[i];
                    if (Control == null) return;
                    Control.Top = Top;
                    Top += Control.Height;
                    Control.Width = sContacts.MovableRect.Width;
                }
            }
            else if(CurSPage==1)
            {
                if (AScale.IsLandscape)
                    sContactDetails.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight - 40);
                else
                    sContactDetails.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 84);

                // The back button is 56 wide and 40 high at the right end of the detail area's
                // width, on the same line as the top bar, which spans the full screen width. In
                // landscape the button therefore ends 60 pixels before the screen edge.
                btnBack.Rectangle = new Rectangle(sContactDetails.MovableRect.Width - 56, ASkin.TaskbarHeight, 56, 40);
                barTopbar.Rectangle = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, 40);
                // The top bar is re-cached after each layout so its image matches its current size
                // and the current contact.
                barTopbar.Cache();
                int Top = sContactDetails.MovableRect.Top;
                for (int i = 0; i < sContactDetails.Movable.Count; i++)
                {
                    AControl Control = sContactDetails.Movable.List[i];
                    if (Control == null) return;
                    Control.Top = Top;
                    Control.Width = sContactDetails.MovableRect.Width;
                    Top += Control.Height;
                    // Detail rows are cached and get their tap handler here, since Load only
                    // creates them.
                    if (Control is pContacts.CContactDetail)
                    {
                        ((CContactDetail)Control).Cache();
                        // Position runs on every load and relayout, so the handler is taken off
                        // before it is attached and each row keeps one.
                        Control.MouseUp -= new MouseUpHandler(CContactDetail_MouseUp);
                        Control.MouseUp += new MouseUpHandler(CContactDetail_MouseUp);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the action from the row's type: e-mail rows launch a mailto: link built from the
        /// address in SecondLine, the SMS row opens the SMS page for the static Contact, and phone
        /// rows dial SecondLine.
        /// </summary>
        void CContactDetail_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            CContactDetail Detail = (CContactDetail)sender;
            if (Detail.DType == CContactDetail.DetailType.EMail)
                Infinity.SharedFunctions.Launch("mailto:" + Detail.SecondLine, "");
            else if (Detail.DType == CContactDetail.DetailType.SMS)
                Infinity.SMS.ShowContact(Contact);
            else if (Detail.DType == CContactDetail.DetailType.Phone)
                Phone.MakeCall(Detail.SecondLine);
        }


        /// <summary>
        /// Sets the dock buttons and the alphabet strip for the current subpage and caches its
        /// rows. The list gets refresh on the left and add on the right; the details get neither,
        /// matching the null images ShowContact sets.
        /// </summary>
        public override void CacheSubpage()
        {
            if (CurSPage == 0)
            {
                if (InfinityForm.Alphabet != null)
                    InfinityForm.Alphabet.Visible = true;
                imgRightButton = SharedGraphics.DockRightAdd;
                imgLeftButton = imgRefresh;
                for (int i = 0; i < sContacts.Movable.Count; i++)
                {
                    AControl Control = sContacts.Movable.List[i];
                    // A null entry ends the loop, leaving any later rows uncached.
                    if (Control == null) break;
                    // Letter headers are skipped; only the contact rows are cached.
                    if (!(Control is CContact)) continue;
                    ((CContact)Control).Cache();
                }
            }
            else if (CurSPage == 1)
            {
                if (InfinityForm.Alphabet != null)
                    InfinityForm.Alphabet.Visible = false;
                imgRightButton = null;
                imgLeftButton = null;
                if(barTopbar!=null) barTopbar.Cache();
                for (int i = 0; i < sContactDetails.Movable.Count; i++)
                {
                    AControl Control = sContactDetails.Movable.List[i];
                    if (Control != null && Control is pContacts.CContactDetail)
                    {
                        ((CContactDetail)Control).Cache();
                    }
                }
            }
        }

        /// <summary>
        /// Frees the drawing resources of each row in the current subpage up to the first null
        /// entry; the detail branch also frees the top bar's cached image. Letter headers and the
        /// spacer have empty Dispose methods, so they hold nothing to free.
        /// </summary>
        public override void UnCacheSubpage()
        {
            if (CurSPage == 0)
            {
                for (int i = 0; i < sContacts.Movable.Count; i++)
                {
                    AControl Control = sContacts.Movable.List[i];
                    if (Control == null) break;
                    Control.Dispose();
                }
            }
            else if (CurSPage == 1)
            {
                for (int i = 0; i < sContactDetails.Movable.Count; i++)
                {
                    AControl Control = sContactDetails.Movable.List[i];
                    if (Control == null) break;
                    Control.Dispose();
                }
                if (barTopbar != null) barTopbar.Dispose();
            }
        }

        /// <summary>
        /// Top bar of the detail view: one pre-rendered surface holding the contact's photo, the
        /// left cap, the bar background and the contact's name. It draws nothing until Cache has
        /// run.
        /// </summary>
        internal class CTopbar:AControl
        {
            /// <summary>
            /// imgLeft is shared by all instances through the static field; imgRight belongs to
            /// each instance and is flattened onto the background colour so it can be blitted
            /// without alpha.
            /// </summary>
            static GapiRgbaSurface imgLeft;
            GapiSurface Cached;
            GapiSurface imgRight;
            static Font Font = new Font("Tahoma", 13, FontStyle.Regular);

            public CTopbar()
            {
                if (imgLeft == null)
                    imgLeft = ASkin.PNGFromFile("messaging\\topbar_left");
                if (imgRight == null)
                {
                    using (GapiRgbaSurface RSurface = ASkin.PNGFromFile("messaging\\topbar_right"))
                    {
                        imgRight = new GapiSurface(1, AScale.Scale(40));
                        imgRight.FillRect(ASkin.BGColor);
                        imgRight.AlphaBlt(RSurface);
                    }
                }
            }

            /// <summary>
            /// Disposes the previous image first, so repeated calls replace the surface rather than
            /// add another. Layers go on in order: background fill, photo at (5,1) scaled, the left
            /// cap over the first 44×40 scaled pixels, then the one-pixel-wide right image blitted
            /// into the area from x=44 to the full width.
            /// </summary>
            public void Cache()
            {
                Dispose();
                Cached = new GapiSurface(this.DWidth, this.DHeight);
                Cached.FillRect(ASkin.BGColor);
                if (Contact != null && Contact.Image != null)
                    Cached.BltFast(AScale.Scale(5), AScale.Scale(1), Contact.Image);
                GDRect Src = new GDRect(0, 0, AScale.Scale(44), AScale.Scale(40));
                Cached.AlphaBlt(ref Src, imgLeft);
                Cached.Blt(new GDRect(AScale.Scale(44),0,this.DWidth,this.DHeight), imgRight);
                
                // The name is drawn with GDI through the surface's device context: a Graphics is
                // made from the HDC, disposed by the using block, and only then is the DC
                // released. Text starts 45 scaled pixels in, just after the cap, and is centred
                // vertically.
                if (Contact != null && Contact.FileAs.Length > 0)
                {
                    IntPtr HDC = Cached.GetDC();
                    using (Graphics Gfx = Graphics.FromHdc(HDC))
                    {
                        StringFormat sf = new StringFormat();
                        sf.LineAlignment = StringAlignment.Center;
                        Gfx.DrawString(Contact.FileAs, Font, ASkin.ForeColor, new Rectangle(AScale.Scale(45), 0, AScale.DFullWidth - AScale.Scale(45), this.DHeight), sf);
                    }
                    Cached.ReleaseDC(HDC);
                }
            }

            /// <summary>
            /// Frees only the cached image; the left and right images stay for the next Cache.
            /// </summary>
            public override void Dispose()
            {
                if (Cached != null)
                {
                    Cached.Dispose();
                    Cached = null;
                }
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                if (Cached != null)
                    Surface.BltFast(this.DLeft + TopLeft.X, this.DTop + TopLeft.Y, Cached);
            }

            /// <summary>
            /// Empty because the name is already painted into the cached image.
            /// </summary>
            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
            }

        }
           

        /// <summary>
        /// Letter header row in the list: a separator strip with the letter in bold white.
        /// </summary>
        internal class CLetter : AControl
        {
            public string Letter = "";
            static Font Font = new Font("Tahoma", 10,FontStyle.Bold);
            static Brush Color = new SolidBrush(System.Drawing.Color.White);
            /// <summary>
            /// Separator shared by every header, created by the first constructor at 240×18 scaled
            /// and flattened onto the background colour so DrawGfx can copy it with BltFast.
            /// </summary>
            static GapiSurface Sep;

            public CLetter(string _Letter)
            {
                Letter = _Letter;
                Name = Letter.ToUpper();
                this.Width = AScale.FullWidth;
                // Unscaled height of 28, shorter than the 38 of a contact row; Position adds it up
                // when stacking rows.
                this.Height = 28;
                if (Sep == null)
                {
                    using (GapiRgbaSurface RSurface = ASkin.PNGFromFile("contacts\\sep"))
                    {
                        Sep = new GapiSurface(AScale.Scale(240), AScale.Scale(18));
                        Sep.FillRect(ASkin.BGColor);
                        Sep.AlphaBlt(RSurface);
                    }
                }
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                // Separator drawn 5 scaled pixels below the row's top.
                Surface.BltFast(this.DLeft + TopLeft.X, this.DTop + TopLeft.Y + AScale.Scale(5), Sep);
            }

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                Rectangle R = this.SRectangle(TopLeft);
                // Letter placed 10 scaled pixels in from the left and centred vertically in the
                // row.
                R.X += AScale.Scale(10);
                Gfx.DrawString(Letter, Font, Color, R, sf);
            }

            /// <summary>
            /// Nothing to free: the separator is static and shared by all headers.
            /// </summary>
            public override void Dispose()
            {
            }
        }
        /// <summary>
        /// One detail row: an action icon, a left cap and a background strip, with a label on the
        /// first line and the number or address on the second. SecondLine is also what the tap
        /// handler dials or mails.
        /// </summary>
        internal class CContactDetail : AControl
        {
            /// <summary>
            /// Images are static and loaded by the first constructor, so all rows share one copy;
            /// the middle and right parts are flattened onto the background colour.
            /// </summary>
            static GapiRgbaSurface imgLeft;
            static GapiRgbaSurface imgCall;
            static GapiRgbaSurface imgSMS;
            static GapiRgbaSurface imgEMail;
            static GapiSurface imgMid;
            static GapiSurface imgRight;
            GapiSurface Cached;
            static Font Font = new Font("Tahoma", 11, FontStyle.Regular);
            static Font SmallFont = new Font("Tahoma", 9, FontStyle.Regular);
            public DetailType DType;
            public string SecondLine = ""; //E-Mail or Telephone Number
            private string FirstLine = "";
            static StringFormat sf;

            public enum DetailType
            {
                Phone = 0,
                SMS = 1,
                EMail = 2
            }

            public CContactDetail(DetailType _DType, string _FirstLine, string _SecondLine)
            {
                FirstLine = _FirstLine;
                SecondLine = _SecondLine;
                DType = _DType;
                this.Height = 45;
                this.Width = AScale.FullWidth;
                if (sf == null)
                {
                    sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;
                }

                if (imgLeft == null)
                    imgLeft = ASkin.PNGFromFile("contacts\\detail_left");
                if (imgCall == null)
                    imgCall = ASkin.PNGFromFile("contacts\\call");
                if (imgSMS == null)
                    imgSMS = ASkin.PNGFromFile("contacts\\sms");
                if (imgEMail == null)
                    imgEMail = ASkin.PNGFromFile("contacts\\email");
                if (imgMid == null)
                {
                    using (GapiRgbaSurface RSurface = ASkin.PNGFromFile("contacts\\detail_mid"))
                    {
                        imgMid = new GapiSurface(1, AScale.Scale(45));
                        imgMid.FillRect(ASkin.BGColor);
                        imgMid.AlphaBlt(RSurface);
                    }
                }
                if (imgRight == null)
                {
                    using (GapiRgbaSurface RSurface = ASkin.PNGFromFile("contacts\\detail_right"))
                    {
                        imgRight = new GapiSurface(AScale.Scale(9), AScale.Scale(45));
                        imgRight.FillRect(ASkin.BGColor);
                        imgRight.AlphaBlt(RSurface);
                    }
                }
            }

            public void Cache()
            {
                return;
            }
            
            public override void Dispose()
            {
                if (Cached != null)
                {
                    Cached.Dispose();
                    Cached = null;
                }
            }

            /// <summary>
            /// If a cached image exists it is copied as it is; otherwise the row is drawn straight
            /// onto the target surface.
            /// </summary>
            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                if (Cached != null)
                {
                    Surface.BltFast(TopLeft.X + this.DLeft, TopLeft.Y + this.DTop, Cached);
                    return;
                }

                // Icon box is 32 scaled pixels square from x=8 to x=40, centred vertically: with
                // DHeight 45 and a scale of 1, 45/2 gives 22 in integer division, so the box spans
                // y=6 to y=38.
                GDRect R = new GDRect(AScale.Scale(8) + TopLeft.X + this.DLeft, this.DHeight / 2 - AScale.Scale(32) / 2 + TopLeft.Y + this.DTop, AScale.Scale(40) + TopLeft.X + this.DLeft, this.DHeight / 2 + AScale.Scale(32) / 2 + TopLeft.Y + this.DTop);
                if (DType == DetailType.Phone)
                    Surface.AlphaBlt(ref R, imgCall);
                else if (DType == DetailType.EMail)
                    Surface.AlphaBlt(ref R, imgEMail);
                else if (DType == DetailType.SMS)
                    Surface.AlphaBlt(ref R, imgSMS);

                // The left cap covers the first 41×45 scaled pixels and is alpha-blended after the
                // icon, so it lies over it; the middle strip fills from x=41 to 9 short of the
                // row's right edge.
                R = new GDRect(TopLeft.X + this.DLeft, TopLeft.Y + this.DTop, AScale.Scale(41) + TopLeft.X + this.DLeft, AScale.Scale(45) + TopLeft.Y + this.DTop);
                Surface.AlphaBlt(ref R, imgLeft);
                Surface.Blt(new GDRect(AScale.Scale(41) + TopLeft.X + this.DLeft, TopLeft.Y + this.DTop, this.DWidth - AScale.Scale(9) + this.DLeft + TopLeft.X, this.DHeight + TopLeft.Y + this.DTop), imgMid);
            }

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                if (this.Cached != null) return;

                Rectangle R = new Rectangle(AScale.Scale(42) + this.DLeft + TopLeft.X, AScale.Scale(5) + TopLeft.Y + this.DTop, this.DWidth - AScale.Scale(42), AScale.Scale(20));
                Gfx.DrawString(FirstLine, Font, ASkin.ForeColor, R, sf);
                R.Y += AScale.Scale(16);
                R.Width -= AScale.Scale(10);
                Gfx.DrawString(SecondLine, SmallFont, ASkin.ForeColor, R, sf);
            }

        }

        internal class CContactSpacer : CContact //Empty Contact at the end of the list (so it can scroll into view)
        {
            public CContactSpacer()
                : base(null)
            {
                this.Width = AScale.FullWidth;
                // Same unscaled 38 height as a contact row, so the list gains one row of blank
                // space after the last contact.
                this.Height = 38;
                this.FileAs = "ZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZ"; 
            }

            public override void Dispose()
            {
            }

            /// <summary>
            /// Empty draw methods leave the spacer row blank.
            /// </summary>
            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
            }

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
            }
        }
    }
}
