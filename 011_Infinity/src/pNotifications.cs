/*
 * Builds and drives a pull-down status page: a date bar and a close button pinned over the form,
 * and a stack of collapsible bars for operator and signal, battery, volume mode, pending
 * notifications and running programs. Load creates the bars once, Position lays them out, and
 * PositionAfterCollapse restacks the visible bars whenever one of them changes height. A form
 * timer polls the battery, the phone state in the registry and the notification list, and feeds
 * both the bars and the shared taskbar. It asks for a full repaint only while this page is
 * current, and otherwise only for a taskbar repaint when a taskbar value changed. Show and Hide
 * swap this page with the page that was showing before it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime;
using System.Windows.Forms;
using Microsoft.Win32;
using GapiDrawNet;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using System.Collections;

namespace Infinity
{
	/// <summary>
	/// A page that owns one sub-page, sNotifications. Every bar except the date bar and the close
	/// button lives in that sub-page's Movable list, and their order in that list is their order on
	/// screen.
	/// </summary>
	public class pNotifications : APage
	{
        /// <summary>
        /// The date bar and btnClose are put in the form's TopMost list rather than the sub-page,
        /// so they stay in place while the bars below them move.
        /// </summary>
        public CBar barDate;
        public CBar barOperator;
        public CBar barPower;
        public CBar barVolume;
        public CBar barNotifications;
        public CBar barPrograms;
        public CButton btnClose;
        /// <summary>
        /// A 30-pixel blank control added last, so the stack ends with empty room below the last
        /// bar.
        /// </summary>
        private CSpacer Spacer;
        /// <summary>
        /// The three mode selectors behave like radio buttons, and CVolSelect_MouseUp keeps exactly
        /// one of them selected.
        /// </summary>
        private CBar.CVolSelect volVibration;
        private CBar.CVolSelect volNormal;
        private CBar.CVolSelect volMuted;
        /// <summary>
        /// The System slider runs from 0 to 15 and the Ringer slider from 0 to 5. Each value change
        /// is pushed straight to AVolume.
        /// </summary>
        private CSlider sldSystem;
        private CSlider sldRinger;
        private CLabel lblSystem;
        private CLabel lblRinger;

		/// <summary>
		/// The page id to return to when this page closes. Show sets it and Hide reads it.
		/// </summary>
		int OldPage = 0;

        /// <summary>
        /// Started in the constructor and never stopped here, so the polling also runs while
        /// another page is showing, at a slower rate.
        /// </summary>
        public System.Windows.Forms.Timer tmrUpdate;
        public ASubPage sNotifications = new ASubPage();

		/// <summary>
		/// Only registers the sub-page and starts the timer. The controls are built later by Load,
		/// so every tick handler checks the bar fields for null.
		/// </summary>
		public pNotifications() : base()
		{
			Name = "pNotifications";
			sNotifications.Name = "sNotifications";

			SubPages.Add(sNotifications);

            tmrUpdate = new System.Windows.Forms.Timer();
            tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            tmrUpdate.Enabled = true;
		}

        /// <summary>
        /// One polling pass. It reads each value, stores it in the taskbar and sets Redraw when the
        /// stored value changed, so the taskbar is repainted only when something on it differs from
        /// the last pass.
        /// </summary>
        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // Nothing can be compared or stored until the form has created its taskbar.
            if (InfinityForm.Taskbar == null)
                return;

            // Show sets the interval to 10, so an interval of 100 or less marks the first tick
            // after the page opened. That tick sets ForceFullReload, which is used below to expand
            // a notification bar that has entries.
            bool ForceFullReload = false;
            if (tmrUpdate.Interval <= 100) {ForceFullReload = true; tmrUpdate.Interval = 1000;}
            else tmrUpdate.Interval = 5000;

            // The interval actually used is decided here, by which page is current: every second
            // while this page is visible, every five seconds otherwise.
            if (InfinityForm.frmM.CurrentPage != null && InfinityForm.frmM.CurrentPage.Name == "pNotifications")
                tmrUpdate.Interval = 1000;
            else
                tmrUpdate.Interval = 5000;

            bool Redraw = false;

            int _Power = 0;
            bool _Charging = false;
            // APower.GetPower fills the charge and the charging flag through its ref arguments.
            // Both start at 0 and false in case it leaves them unset.
            APower.GetPower(ref _Power, ref _Charging);

            if (barPower != null)
            {
                // Language entry 0 is the battery caption, and entry 1 is appended in brackets
                // while the device is charging.
                barPower.Text = Variables.Languages[0];
                if (_Charging)
                    barPower.Text += " (" + Variables.Languages[1] + ")";

                barPower.RightText = _Power.ToString() + "% ";
            }
            // The old value is read back from the taskbar before the assignment, so the comparison
            // sees whatever the taskbar property stores.
            int OldPower = InfinityForm.Taskbar.Battery;
            InfinityForm.Taskbar.Battery = _Power;
            if (OldPower != InfinityForm.Taskbar.Battery)
                Redraw = true;

            if (_Charging != InfinityForm.Taskbar.Charging)
            {
                Redraw = true;
                InfinityForm.Taskbar.Charging = _Charging;
            }
            
            if (CTaskbar.imgBattery != null && barPower != null)
            {
                // The battery image is a strip of seven equal frames, and the source rectangle
                // picks the frame at index Taskbar.Battery. For example, with a strip 140 pixels
                // wide, index 2 gives x from 40 to 80? No: 2 × 140 / 7 = 40 up to 3 × 140 / 7 =
                // 60, so the frame spans x 40 to 60.
                barPower.imgRightSrc = new GDRect(InfinityForm.Taskbar.Battery * CTaskbar.imgBattery.Width / 7, 0, (InfinityForm.Taskbar.Battery + 1) * CTaskbar.imgBattery.Width / 7, CTaskbar.imgBattery.Height);

                // The shared taskbar image is attached once and only its source rectangle changes
                // on later ticks. CBar.Dispose checks for this image and does not free it.
                if (barPower.imgRight == null)
                    barPower.imgRight = CTaskbar.imgBattery;
            }

            if (barOperator != null)
            {
                // The registry key is opened read-only and closed again at once. If the key or the
                // value is absent, the operator text becomes empty.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("System\\State\\Phone", false);
                if (rk != null)
                {
                    string OperatorName = (string)rk.GetValue("Current Operator Name", "");
                    if (OperatorName != null)
                        barOperator.Text = OperatorName;
                    else
                        barOperator.Text = "";
                    rk.Close();
                }
                else
                    barOperator.Text = "";
            }
            int OldSignal = InfinityForm.Taskbar.Signal;
            int NetInt = 1;
            bool Connected = false;
            // A second read of the same key collects signal, network and connection state. This
            // part runs even when barOperator is null, because the taskbar needs these values as
            // well.
            RegistryKey PhoneKey = Registry.LocalMachine.OpenSubKey("System\\State\\Phone", false);
            if (PhoneKey != null)
            {
                // The defaults apply when a value is absent: raw signal 200, network available 1
                // and connected 0. Any connected count above zero counts as connected.
                int Signal = (int)PhoneKey.GetValue("Signal Strength Raw", 200);
                NetInt = (int)PhoneKey.GetValue("Cellular System Available", 1);
                Connected = ((int)PhoneKey.GetValue("Cellular System Connected", 0) > 0);
                // Any raw reading above 100, including the default of 200, is stored as signal 39.
                // A missing key gives 39 as well.
                if (Signal > 100)
                    InfinityForm.Taskbar.Signal = 39;
                else
                    InfinityForm.Taskbar.Signal = Signal;

                PhoneKey.Close();
            }
            else
                InfinityForm.Taskbar.Signal = 39;
            if (OldSignal != InfinityForm.Taskbar.Signal)
                Redraw = true;

            if (CTaskbar.imgSignal != null && barOperator != null)
            {
                // The signal image uses the same seven-frame layout as the battery, indexed by the
                // stored signal.
                barOperator.imgRightSrc = new GDRect(InfinityForm.Taskbar.Signal * CTaskbar.imgSignal.Width / 7, 0, (InfinityForm.Taskbar.Signal + 1) * CTaskbar.imgSignal.Width / 7, CTaskbar.imgSignal.Height);

                if (barOperator.imgRight == null)
                    barOperator.imgRight = CTaskbar.imgSignal;
            }

            // OldSignal is reused here to hold the previous network state.
            OldSignal = InfinityForm.Taskbar.NetworkInt;
            InfinityForm.Taskbar.NetworkInt = NetInt;
            if (OldSignal != InfinityForm.Taskbar.NetworkInt)
                Redraw = true;

            bool OldConnected = InfinityForm.Taskbar.Connected;
            InfinityForm.Taskbar.Connected = Connected;
            if (OldConnected != InfinityForm.Taskbar.Connected)
                Redraw = true;

            if (CTaskbar.imgNetwork != null && barOperator != null)
            {
                // The network image is a strip of eleven frames. It is indexed by
                // Taskbar.NetworkOnlyInt, a value the taskbar derives, and it is drawn as the
                // bar's second right-hand image.
                barOperator.imgRightSrc2 = new GDRect(InfinityForm.Taskbar.NetworkOnlyInt * CTaskbar.imgNetwork.Width / 11, 0, (InfinityForm.Taskbar.NetworkOnlyInt + 1) * CTaskbar.imgNetwork.Width / 11, CTaskbar.imgNetwork.Height);

                if (barOperator.imgRight2 == null)
                    barOperator.imgRight2 = CTaskbar.imgNetwork;
            }

            // The notification rows are rebuilt on every tick, on any page, so the taskbar flag
            // below always follows the current list.
            ReloadNotifications();

            // OldConnected is reused here to hold the previous notification flag. The flag is true
            // whenever at least one notification exists.
            OldConnected = InfinityForm.Taskbar.Notifications;
            InfinityForm.Taskbar.Notifications = (ANotifications.Notifications.Count > 0);
            if (OldConnected != InfinityForm.Taskbar.Notifications)
                Redraw = true;

            if (barNotifications != null)
            {
                // On the first tick after Show, a collapsed notification bar that holds rows is
                // opened. The setter also recomputes the bar's height.
                if (ForceFullReload && barNotifications.Movable.Count > 0 && barNotifications.Collapsed)
                    barNotifications.Collapsed = false;
            }

            // The window list is refreshed only while this page is showing. Language entry 5 is
            // the programs caption, followed by the used-memory percentage in brackets.
            if (InfinityForm.frmM.CurrentPage != null && InfinityForm.frmM.CurrentPage.Name == "pNotifications")
            {
                ReloadPrograms();
                if (barPrograms != null)
                    barPrograms.Text = Variables.Languages[5] + " (" + AMemory.UsedRAMPercent() + ")";
            }


            // A visible page is repainted on every pass. Otherwise the taskbar is repainted only
            // when a value shown on it changed.
            if (InfinityForm.frmM.CurrentPage != null && InfinityForm.frmM.CurrentPage.Name == "pNotifications")
                AControl.Owner.DoInvalidate();
            else if (Redraw)
                AControl.Owner.DoInvalidateTaskbar();
        }

		/// <summary>
		/// Opens the page over the previous one. The dock and taskbar are hidden while it shows.
		/// </summary>
		public void Show(int _OldPage)
		{
            btnClose.Visible = true;
            barDate.Visible = true;
			AControl.Owner.HideDock();
			AControl.Owner.HideTaskbar();
			OldPage = _OldPage;
            // The timer is stopped before the interval is changed and then started again, so the
            // next tick comes after about 10 ms. That short interval is what the tick handler
            // reads as its first pass.
            tmrUpdate.Enabled = false;
            tmrUpdate.Interval = 10;
            tmrUpdate.Enabled = true;
		}

        /// <summary>
        /// Keeps barPrograms in step with the open windows by mark and sweep. Each existing row is
        /// marked unfound, each window then claims a matching row or gets a new one, and the
        /// unclaimed rows are removed and disposed. Rows are then sorted by name and laid out top
        /// to bottom.
        /// </summary>
        public void ReloadPrograms()
        {
            if (barPrograms == null)
                return;

            // Asks the owner to refresh AListWindows.windowList, which the loop below reads.
            AControl.Owner.RefreshListWindows();

            int Added = 0;

            // Rows that are not CProgram are skipped by the as-casts, here and in every later
            // loop.
            for (int i = 0; i < barPrograms.Movable.Count; i++)
            {
                CBar.CProgram tmpProgram = (barPrograms.Movable.List[i] as CBar.CProgram);
                if (tmpProgram != null)
                    tmpProgram.Found = false;
            }

            foreach (AListWindows.AWindowIconText inf in AListWindows.windowList)
            {
                bool Found = false;

                for (int i = 0; i < barPrograms.Movable.Count; i++)
                {
                    CBar.CProgram tmpProgram = (barPrograms.Movable.List[i] as CBar.CProgram);
                    // A row is matched on icon file and name, not on handle. A window that got a
                    // new handle keeps its row and just has the handle updated; a row already
                    // taken in this pass is left to the window that found it.
                    if (tmpProgram != null && !tmpProgram.Found && tmpProgram.IconFilename == inf.Icon && tmpProgram.Name == inf.Name)
                    {
                        // The row object stays the same, so its icon and its place in the list
                        // survive a change of handle.
                        if (tmpProgram.Handle != inf.Handle)
                            tmpProgram.Handle = inf.Handle;

                        tmpProgram.Found = true;

                        Found = true;
                        break;
                    }
                }

                if (!Found)
                {
                    // New rows are marked found right away, so the sweep below keeps them.
                    CBar.CProgram add = new CBar.CProgram(inf.Name, inf.Icon, inf.Handle);
                    add.Found = true;
                    barPrograms.Movable.Add(add);
                    Added++;
                }
            }


            // Rows are collected first and removed afterwards, so the list is not changed while it
            // is being indexed.
            ArrayList Remove = new ArrayList();

            for (int i = 0; i < barPrograms.Movable.Count; i++)
            {
                CBar.CProgram tmpProgram = (barPrograms.Movable.List[i] as CBar.CProgram);
                if (tmpProgram != null && !tmpProgram.Found)
                {
                    Remove.Add(tmpProgram);
                }
            }
            foreach (CBar.CProgram tmpProgram in Remove)
            {
                barPrograms.Movable.Remove(tmpProgram);
                // Disposing frees a loaded icon. A load still running sees the Disposed flag and
                // frees its result itself.
                tmpProgram.Dispose();
            }
            Remove.Clear();

            {
                // The sort uses CProgram.CompareTo, which orders rows by Name.
                barPrograms.Movable.Sort();
            }

            for (int i = 0; i < barPrograms.Movable.Count; i++)
            {
                CBar.CProgram tmpProgram = (barPrograms.Movable.List[i] as CBar.CProgram);
                if (tmpProgram != null)
                {
                    // Each row gets a y of its index times its own height. For example, with
                    // 30-pixel rows the third row starts at y 60 inside the bar.
                    tmpProgram.Rectangle = new Rectangle(0, i * tmpProgram.Height, AScale.FullWidth, tmpProgram.Height);
                }
            }
            
            // Assigning Collapsed to itself runs the setter again, which recomputes the bar height
            // from the new rows without changing the state.
            barPrograms.Collapsed = barPrograms.Collapsed;

            // An empty bar is hidden, and PositionAfterCollapse then leaves no gap for it.
            if (barPrograms.Movable.Count < 1)
                barPrograms.Visible = false;
            else
                barPrograms.Visible = true;

            PositionAfterCollapse();
            AControl.Owner.DoInvalidate();
        }

        /// <summary>
        /// Throws away every notification row and creates one per entry in
        /// ANotifications.Notifications, stacked in list order.
        /// </summary>
        public void ReloadNotifications()
        {
            if (barNotifications == null)
                return;

            barNotifications.Movable.Clear();

            int i = 0;
            foreach (ANotifications.SHNOTIFICATIONDATA n in ANotifications.Notifications)
            {
                CBar.CNotification add = new CBar.CNotification(n);
                // Rows are stacked by index times row height, so row 0 is at y 0 and with 30-pixel
                // rows row 1 is at y 30.
                add.Rectangle = new Rectangle(0, i * add.Height, AScale.FullWidth, add.Height);

                barNotifications.Movable.Add(add);
                i++;
            }

            barNotifications.Collapsed = barNotifications.Collapsed;

            if (barNotifications.Movable.Count < 1)
                barNotifications.Visible = false;
            else
                barNotifications.Visible = true;
            
            PositionAfterCollapse();
            AControl.Owner.DoInvalidate();
        }

        /// <summary>
        /// Raises the volume by one step. In normal mode the ringer gains 1 and the system level
        /// goes up to the next multiple of 3. For example, 4 becomes 7 and then 6, and 6 becomes 9.
        /// In muted mode it switches to normal, and in vibration mode it switches to muted.
        /// </summary>
        public void VolUp()
        {
            if (volNormal.Selected)
            {
                sldRinger.Value += 1;

                int v = sldSystem.Value + 3;
                if (v % 3 > 0)
                    v = v - (v % 3);

                sldSystem.Value = v;
            }
            else if (volMuted.Selected)
                CVolSelect_MouseUp(volNormal, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
            else if (volVibration.Selected)
                CVolSelect_MouseUp(volMuted, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);

            // The volume bar is opened so the change can be seen, and the stack is re-laid out for
            // its new height.
            barVolume.Collapsed = false;
            PositionAfterCollapse();
        }

        /// <summary>
        /// Lowers the mode by one step: normal goes to muted and muted goes to vibration. In
        /// vibration mode it only opens the bar.
        /// </summary>
        public void VolDown() 
        {
            if (volNormal.Selected)
                CVolSelect_MouseUp(volMuted, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
            else if (volMuted.Selected)
                CVolSelect_MouseUp(volVibration, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
            
            barVolume.Collapsed = false;
            PositionAfterCollapse();
        }

        /// <summary>
        /// Hides only the two controls that live in the form's TopMost list. The bars in the
        /// sub-page are left as they are.
        /// </summary>
        public void HideBars()
        {
            if (btnClose != null)
                btnClose.Visible = false;

            if (barDate != null)
                barDate.Visible = false;
        }

		public void Hide()
		{
            // When the stored page is this page itself, the desktop page is shown instead.
            if (OldPage == InfinityForm.frmM.PageID("pNotifications"))
                OldPage = InfinityForm.frmM.PageID("pDesktop");

			AControl.Owner.ShowPage(OldPage, false);
		}

		private void btnClose_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			Hide();
		}

		/// <summary>
		/// Builds the sub-page once: it returns early while sNotifications.Loaded is set. The close
		/// button and date bar are created only if they are missing, and are kept in TopMost
		/// without duplicates. Every other bar is created anew.
		/// </summary>
		public override void Load()
		{
			if (sNotifications.Loaded)
				return;

            sNotifications.Movable.Clear(true);
            sNotifications.Sticky.Clear(true);

            if (btnClose == null)
                btnClose = new CButton();
            btnClose.Color = new SolidBrush(Color.White);
            btnClose.Text = Variables.Languages[2];
            btnClose.Image = ASkin.PNGFromFile("notification\\button");
            btnClose.ImagePressed = ASkin.PNGFromFile("notification\\button_p");
            btnClose.MouseUp += new MouseUpHandler(btnClose_MouseUp);
            if (!InfinityForm.frmM.TopMost.Contains(btnClose))
                InfinityForm.frmM.TopMost.Add(btnClose);

            if (barDate == null)
                barDate = new CBar();
            barDate.Text = System.DateTime.Now.ToLongDateString();
            barDate.RightText = System.DateTime.Now.ToShortTimeString();
            // Tapping the date bar closes the page, just like the close button.
            barDate.MouseUp += new MouseUpHandler(btnClose_MouseUp);
            if (!InfinityForm.frmM.TopMost.Contains(barDate))
                InfinityForm.frmM.TopMost.Add(barDate);
            
            // The insertion order below, from operator down to the spacer, is the top-to-bottom
            // order that PositionAfterCollapse uses.
            barOperator = new CBar();
            sNotifications.Movable.Add(barOperator);

            barPower = new CBar();
            sNotifications.Movable.Add(barPower);

            barVolume = new CBar();
            // Language entries 6, 7 and 8 name the normal, vibration and muted modes, so an
            // initial mode of 0, 1 or 2 picks the matching caption.
            barVolume.Text = Variables.Languages[3] + ": " + Variables.Languages[6 + AVolume.InitVolumeMode];
            // ShowCircle false stops this bar from drawing a count badge for its child controls.
            barVolume.ShowCircle = false;

            volVibration = new CBar.CVolSelect(CBar.CVolSelect.VolumeMode.Vibration);
            volVibration.MouseUp += new MouseUpHandler(CVolSelect_MouseUp);
            volVibration.Selected = (AVolume.InitVolumeMode == 1);
            barVolume.Movable.Add(volVibration);

            volMuted = new CBar.CVolSelect(CBar.CVolSelect.VolumeMode.Muted);
            volMuted.MouseUp += new MouseUpHandler(CVolSelect_MouseUp);
            volMuted.Selected = (AVolume.InitVolumeMode == 2);
            barVolume.Movable.Add(volMuted);

            volNormal = new CBar.CVolSelect(CBar.CVolSelect.VolumeMode.Normal);
            volNormal.MouseUp += new MouseUpHandler(CVolSelect_MouseUp);
            volNormal.Selected = (AVolume.InitVolumeMode == 0);
            barVolume.Movable.Add(volNormal);

            lblSystem = new CLabel();
            lblSystem.VAlign = TextVAlignment.Middle;
            lblSystem.Text = Variables.Languages[9] + ":";
            // The labels and sliders are visible only in normal mode. CVolSelect_MouseUp updates
            // this whenever the mode changes.
            lblSystem.Visible = volNormal.Selected;
            barVolume.Movable.Add(lblSystem);

            sldSystem = new CSlider();
            sldSystem.Max = 15;
            sldSystem.Min = 0;
            sldSystem.Value = AVolume.InitSystem;
            sldSystem.Visible = volNormal.Selected;
            sldSystem.ValueChanged += new ValueChangedHandler(sld_ValueChanged);
            barVolume.Movable.Add(sldSystem);

            lblRinger = new CLabel();
            lblRinger.VAlign = TextVAlignment.Middle;
            lblRinger.Text = Variables.Languages[10] + ":";
            lblRinger.Visible = volNormal.Selected;
            barVolume.Movable.Add(lblRinger);

            sldRinger = new CSlider();
            sldRinger.Max = 5;
            sldRinger.Min = 0;
            sldRinger.Value = AVolume.InitRinger;
            sldRinger.Visible = volNormal.Selected;
            sldRinger.ValueChanged += new ValueChangedHandler(sld_ValueChanged);
            barVolume.Movable.Add(sldRinger);
            
            // All three container bars share CBar_MouseUp, which toggles a bar from its header and
            // passes taps below the header to its rows.
            barVolume.MouseUp += new MouseUpHandler(CBar_MouseUp);
            sNotifications.Movable.Add(barVolume);

            barNotifications = new CBar();
            barNotifications.Text = Variables.Languages[4];
            barNotifications.MouseUp += new MouseUpHandler(CBar_MouseUp);
            sNotifications.Movable.Add(barNotifications);

            barPrograms = new CBar();
            barPrograms.Text = Variables.Languages[5] + " (" + AMemory.UsedRAMPercent() + ")";
            barPrograms.MouseUp += new MouseUpHandler(CBar_MouseUp);
            sNotifications.Movable.Add(barPrograms);

            Spacer = new CSpacer();
            Spacer.Rectangle = new Rectangle(0, 0, 1, 30);
            sNotifications.Movable.Add(Spacer);

			// Loaded is set before Position, because Position returns without doing anything on a
			// sub-page that is not loaded.
			sNotifications.Loaded = true;

			Position();
		}

        /// <summary>
        /// Shared by both sliders. It writes both levels each time, whichever slider moved.
        /// </summary>
        private void sld_ValueChanged(object sender)
        {
            AVolume.SetVolume(sldSystem.Value);
            AVolume.SetRingVolume(sldRinger.Value);
        }

        /// <summary>
        /// Toggles the tapped selector and clears the other two when it became selected. When all
        /// three end up unselected, normal is selected again, so exactly one mode always remains.
        /// The chosen mode is then applied through AVolume, and the caption and slider visibility
        /// are updated to match.
        /// </summary>
        private void CVolSelect_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            (sender as CBar.CVolSelect).Selected = !(sender as CBar.CVolSelect).Selected;
            if (sender == volNormal && volNormal.Selected)
            {
                volVibration.Selected = false;
                volMuted.Selected = false;
            }
            if (sender == volVibration && volVibration.Selected)
            {
                volNormal.Selected = false;
                volMuted.Selected = false;
            }
            if (sender == volMuted && volMuted.Selected)
            {
                volVibration.Selected = false;
                volNormal.Selected = false;
            }

            if (!volNormal.Selected && !volMuted.Selected && !volVibration.Selected)
                volNormal.Selected = true;

            if (volNormal.Selected)
            {
                // Each ringer call is tried first. When it returns false, the mode is set through
                // AVolume directly, and for vibration and muted both volume levels are zeroed as
                // well.
                if (!AVolume.SetRingerOn())
                    AVolume.SetVolumeMode(0);

                // Returning to normal restores the levels that the sliders still hold.
                AVolume.SetVolume(sldSystem.Value);
                AVolume.SetRingVolume(sldRinger.Value);

                barVolume.Text = Variables.Languages[3] + ": " + Variables.Languages[6];
            }
            else if (volVibration.Selected)
            {
                if (!AVolume.SetRingerVibrate())
                {
                    AVolume.SetVolume(0);
                    AVolume.SetRingVolume(0);
                    AVolume.SetVolumeMode(1);
                }

                barVolume.Text = Variables.Languages[3] + ": " + Variables.Languages[7];
            }
            else if (volMuted.Selected)
            {
                if (!AVolume.SetRingerOff())
                {
                    AVolume.SetVolume(0);
                    AVolume.SetRingVolume(0);
                    AVolume.SetVolumeMode(2);
                }

                barVolume.Text = Variables.Languages[3] + ": " + Variables.Languages[8];
            }

            // The sliders and labels appear only in normal mode. Re-running the Collapsed setter
            // afterwards recomputes the bar height, because hidden children do not count toward
            // it.
            sldRinger.Visible = volNormal.Selected;
            sldSystem.Visible = volNormal.Selected;
            lblRinger.Visible = volNormal.Selected;
            lblSystem.Visible = volNormal.Selected;

            barVolume.Collapsed = barVolume.Collapsed;
            PositionAfterCollapse();
            AControl.Owner.DoInvalidate();
        }

        /// <summary>
        /// A tap in a bar's header, at or above 31 scaled pixels, toggles the bar when it has rows.
        /// A tap lower down is turned into the rows' own coordinates and delivered to the first row
        /// whose rectangle contains it.
        /// </summary>
        private void CBar_MouseUp(object sender, MouseEventArgs e, bool isMovable)
		{
			CBar s = (sender as CBar);
			const int offset = 31;

			if (e.Y > AScale.Scale(offset))
			{
				// Rows are positioned relative to the area under the header. For example, at scale
				// 1 a tap at y 50 becomes y 19 within the rows.
				int NewY = e.Y - AScale.Scale(offset);

				for (int i = 0; i < s.Movable.Count; i++)
				{
					AControl mv = s.Movable.List[i];
                    // The scan stops at the first null entry in the list.
                    if (mv == null)
                        break;

					if (NewY >= mv.DTop && NewY <= mv.DBottom && e.X >= mv.DLeft && e.X <= mv.DRight)
					{
						// The row receives a new left-click event carrying the translated y.
						mv.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, e.X, NewY, 0), false);
						break;
					}
				}
			}
			else
			{
                if (s.Movable.Count > 0)
                {
                    s.Collapsed = !s.Collapsed;
                    PositionAfterCollapse();
                    AControl.Owner.DoInvalidate();
                }
			}
		}

        /// <summary>
        /// Stacks the visible bars with no gaps, starting at the top of the scroll area, and gives
        /// each one the full width. A hidden bar takes no space, so this must run after any change
        /// to a bar's height or visibility.
        /// </summary>
        public void PositionAfterCollapse()
        {
            int BarY = sNotifications.MovableRect.Top;

            for (int i = 0; i < sNotifications.Movable.Count; i++)
            {
                AControl mv = sNotifications.Movable.List[i];
                if (mv == null)
                    break;

                if (mv.Visible)
                {
                    mv.Width = AScale.FullWidth;
                    mv.Left = 0;
                    mv.Top = BarY;

                    BarY += mv.Height;
                }
            }
        }

		/// <summary>
		/// Lays out the fixed areas: the date bar in the top 30 pixels, the close button in the
		/// bottom 40, and the scroll area between them, from y 31 down to FullHeight − 40. It then
		/// places the volume controls inside their bar.
		/// </summary>
		public override void Position()
		{
			if (!sNotifications.Loaded)
				return;

			sNotifications.MovableRect = new System.Drawing.Rectangle(0, 31, AScale.FullWidth, AScale.FullHeight - 71);
            barDate.Rectangle = new Rectangle(0, 0, AScale.FullWidth, 30);
            btnClose.Rectangle = new Rectangle(0, AScale.FullHeight - 40, AScale.FullWidth, 40);

            // The three selectors are centred at one sixth, one half and five sixths of the width.
            // For example, with a width of 240 and 48-pixel selectors their left edges are 16, 96
            // and 176.
            volVibration.Left = AScale.FullWidth / 6 - volVibration.Width / 2;
            volVibration.Top = 0;
            volMuted.Left = AScale.FullWidth / 2 - volMuted.Width / 2;
            volMuted.Top = 0;
            volNormal.Left = 5 * AScale.FullWidth / 6 - volNormal.Width / 2;
            volNormal.Top = 0;
            // The two sliders sit one above the other below the selectors, right-aligned with a
            // 10-pixel margin. Each label fills the space from x 10 up to its slider.
            sldSystem.Top = volNormal.Height;
            sldRinger.Top = volNormal.Height + sldSystem.Height;

            sldSystem.Left = AScale.FullWidth - 10 - sldSystem.Width;
            sldRinger.Left = AScale.FullWidth - 10 - sldRinger.Width;

            lblRinger.Rectangle = new Rectangle(10, sldRinger.Top, sldRinger.Left - 10, sldRinger.Height);
            lblSystem.Rectangle = new Rectangle(10, sldSystem.Top, sldSystem.Left - 10, sldSystem.Height);

            PositionAfterCollapse();

		    sNotifications.Positioned = true;
		}

        /// <summary>
        /// A full-width bar with a 31-pixel header that shows a caption, right-hand text and icons,
        /// a count badge and an expand arrow. Its Movable children are drawn below the header only
        /// while it is expanded.
        /// </summary>
        public class CBar : AControl
        {
            /// <summary>
            /// The header images are static. They are built once by the first CBar and shared by
            /// every bar.
            /// </summary>
            private static GapiSurface imgBar;
            private static GapiSurface imgMore;
            private static GapiSurface imgLess;
            private static GapiSurface imgCircle;
            public GapiRgbaSurface imgRight;
            public GapiRgbaSurface imgLeft;
            
            /// <summary>
            /// The setter always recomputes the size: a 31-pixel header, plus, when expanded, the
            /// lowest Bottom among the visible children. For example, children ending at 75 and 105
            /// give a height of 136. Assigning the current value again is used elsewhere to refresh
            /// the height.
            /// </summary>
            public bool Collapsed 
            {
                get { return _Collapsed; }
                set
                {
                    _Collapsed = value;
                    Height = 31;

                    if (!_Collapsed)
                    {
                        int Bottom = 0;

                        for (int i = 0; i < Movable.Count; i++)
                        {
                            AControl mv = Movable.List[i];
                            if (mv == null)
                                break;

                            // Hidden children are left out of the height. The scan stops at the
                            // first null entry.
                            if (Bottom < mv.Bottom && mv.Visible)
                                Bottom = mv.Bottom;
                        }

                        Height += Bottom;
                    }

                    Width = AScale.FullWidth;
                }
            }
            private bool _Collapsed = true;

            public string Text = "";
            public string RightText = "";
            /// <summary>
            /// When a source rectangle has no area, the whole image is drawn instead of a part of
            /// it.
            /// </summary>
            public GDRect imgRightSrc = new GDRect();
            public GDRect imgLeftSrc = new GDRect();

            public GapiRgbaSurface imgRight2;
            public GDRect imgRightSrc2;
            
            /// <summary>
            /// Child positions are relative to the area under the header. The drawing and hit-test
            /// code add the bar's top plus 31 scaled pixels.
            /// </summary>
            public MyArrayList Movable = new MyArrayList();
            public bool ShowCircle = true;

            private static Font Font = new Font("Tahoma", 9, FontStyle.Regular);
            private static Brush Color = new SolidBrush(System.Drawing.Color.White);

            /// <summary>
            /// Each image is built by filling a scaled surface with the skin background and
            /// alpha-blending the PNG over it. A missing PNG leaves a plain surface.
            /// </summary>
            public CBar() : base()
            {
                Height = 31;

                if (imgBar == null)
                {
                    using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\bar"))
                    {
                        imgBar = new GapiSurface(AScale.Scale(240), AScale.Scale(30));
                        imgBar.FillRect(ASkin.BGColor);
                        GDRect rect = new GDRect(0, 0, imgBar.Width, imgBar.Height);
                        if (img != null)
                            imgBar.AlphaBlt(ref rect, img);
                    }
                }

                if (imgMore == null)
                {
                    // The arrow images are 22 pixels wide. Each copies the right-hand slice of the
                    // bar background first, so the arrow blends into the header.
                    using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\more"))
                    {
                        imgMore = new GapiSurface(AScale.Scale(22), AScale.Scale(30));
                        imgMore.FillRect(ASkin.BGColor);
                        GDRect rect = new GDRect(0, 0, imgMore.Width, imgMore.Height);
                        if (imgBar != null)
                            imgMore.Blt(rect, imgBar, new GDRect(imgBar.Width - imgMore.Width, 0, imgBar.Width, imgBar.Height));
                        if (img != null)
                            imgMore.AlphaBlt(ref rect, img);
                    }
                }

                if (imgLess == null)
                {
                    using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\less"))
                    {
                        imgLess = new GapiSurface(AScale.Scale(22), AScale.Scale(30));
                        imgLess.FillRect(ASkin.BGColor);
                        GDRect rect = new GDRect(0, 0, imgLess.Width, imgLess.Height);
                        if (imgBar != null)
                            imgLess.Blt(rect, imgBar, new GDRect(imgBar.Width - imgLess.Width, 0, imgBar.Width, imgBar.Height));
                        if (img != null)
                            imgLess.AlphaBlt(ref rect, img);
                    }
                }

                if (imgCircle == null)
                {
                    using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\circle"))
                    {
                        // The badge image takes the slice just left of the arrow slice, so it sits
                        // between the right-hand text and the arrow.
                        imgCircle = new GapiSurface(AScale.Scale(22), AScale.Scale(30));
                        imgCircle.FillRect(ASkin.BGColor);
                        GDRect rect = new GDRect(0, 0, imgLess.Width, imgLess.Height);
                        if (imgBar != null)
                            imgCircle.Blt(rect, imgBar, new GDRect(imgBar.Width - imgLess.Width - imgCircle.Width, 0, imgBar.Width - imgLess.Width, imgBar.Height));
                        if (img != null)
                            imgCircle.AlphaBlt(ref rect, img);
                    }
                }               
            }

            /// <summary>
            /// Draws the header background, then the badge, then the arrow. The children are drawn
            /// only in the expanded branch, 31 scaled pixels below the header. The left and right
            /// icons come last, centred on the bar's full height.
            /// </summary>
            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                if (imgBar != null)
                    Surface.Blt(new GDRect(DLeft + TopLeft.X, DTop + TopLeft.Y, DRight + TopLeft.X, DTop + TopLeft.Y + AScale.Scale(30)), imgBar);

                if (Movable.Count > 0 && ShowCircle && imgCircle != null && imgLess != null)
                    Surface.BltFast(DRight - imgLess.Width - imgCircle.Width + TopLeft.X, DTop + TopLeft.Y, imgCircle);

                // The collapsed state draws imgLess and the expanded state draws imgMore.
                if (Movable.Count > 0 && Collapsed && imgLess != null)
                    Surface.BltFast(DRight - imgLess.Width + TopLeft.X, DTop + TopLeft.Y, imgLess);
                else if (Movable.Count > 0 && !Collapsed && imgMore != null)
                {
                    Surface.BltFast(DRight - imgMore.Width + TopLeft.X, DTop + TopLeft.Y, imgMore);

                    Point NewPoint = new Point(TopLeft.X, TopLeft.Y + DTop + AScale.Scale(31));
                    for (int i = 0; i < Movable.Count; i++)
                        if (Movable.List[i] != null && Movable.List[i].Visible)
                            Movable.List[i].DrawGfx(Surface, NewPoint);
                }

                if (imgLeft != null)
                {
                    GDRect dest = new GDRect(DLeft + TopLeft.X + AScale.Scale(5), DTop + DHeight / 2 - AScale.Scale(26) / 2 + TopLeft.Y,
                        DLeft + TopLeft.X + AScale.Scale(19), DTop + DHeight / 2 + AScale.Scale(26) / 2 + TopLeft.Y);

                    if (imgLeftSrc.Width > 0 && imgLeftSrc.Height > 0)
                        Surface.AlphaBlt(ref dest, imgLeft, ref imgLeftSrc);
                    else
                        Surface.AlphaBlt(ref dest, imgLeft);
                }

                if (imgRight != null)
                {
                    // When a second right-hand image exists, it takes the rightmost slot from 19
                    // to 5 pixels from the edge, and the first image is moved 14 pixels further
                    // left.
                    int pad = 0;
                    if (imgRight2 != null)
                    {
                        pad = AScale.Scale(14);
                        GDRect dest = new GDRect(DWidth - AScale.Scale(19) + TopLeft.X, DTop + DHeight / 2 - AScale.Scale(18) / 2 + TopLeft.Y,
                            DWidth - AScale.Scale(5) + TopLeft.X, DTop + DHeight / 2 + AScale.Scale(18) / 2 + TopLeft.Y);

                        if (imgRightSrc2.Width > 0 && imgRightSrc2.Height > 0)
                            Surface.AlphaBlt(ref dest, imgRight2, ref imgRightSrc2);
                        else
                            Surface.AlphaBlt(ref dest, imgRight2);
                    }

                    int iHeight = 26;
                    // The first right-hand image is drawn 18 pixels tall when its own height is 18
                    // or 36, and 26 pixels tall otherwise.
                    if (imgRight.Height == 18 || imgRight.Height == 36) iHeight = 18;

                    GDRect dest2 = new GDRect(DWidth - AScale.Scale(25) + TopLeft.X - pad, DTop + DHeight / 2 - AScale.Scale(iHeight) / 2 + TopLeft.Y,
                        DWidth - AScale.Scale(5) + TopLeft.X - pad, DTop + DHeight / 2 + AScale.Scale(iHeight) / 2 + TopLeft.Y);

                    if (imgRightSrc.Width > 0 && imgRightSrc.Height > 0)
                        Surface.AlphaBlt(ref dest2, imgRight, ref imgRightSrc);
                    else
                        Surface.AlphaBlt(ref dest2, imgRight);
                }
            }

            /// <summary>
            /// Writes the child count inside the badge, the caption on the left and RightText
            /// right-aligned, then the children's text when the bar is expanded. The text areas
            /// narrow by 14 pixels for a left icon and by 20 pixels for a right icon.
            /// </summary>
            public override void DrawText(System.Drawing.Graphics Gfx, Point TopLeft)
            {
                if (Movable.Count > 0 && imgCircle != null && imgLess != null && ShowCircle)
                {
                    StringFormat sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Center;
                    Rectangle dest = new Rectangle(DRight - imgLess.Width - imgCircle.Width + TopLeft.X, DTop + TopLeft.Y,
                        imgCircle.Width, imgCircle.Height);
                    Gfx.DrawString(Movable.Count.ToString(), Font, Color, dest, sf);                    
                }

                StringFormat sfText = new StringFormat();
                sfText.LineAlignment = StringAlignment.Center;

                if (Text != null && Text.Length > 0)
                {
                    int pad = 0;
                    if (imgLeft != null)
                        pad += AScale.Scale(14);

                    // The caption starts 5 pixels in, moved further right by the left-icon pad,
                    // and may take three quarters of the width.
                    Rectangle finalRect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(5) + pad, DTop + TopLeft.Y, (3 * DWidth / 4) + pad, AScale.Scale(30));
                    Gfx.DrawString(Text, Font, Color, finalRect, sfText);
                }

                if (RightText != null && RightText.Length > 0)
                {
                    int fWidth = 2 * DWidth / 3 - AScale.Scale(5);
                    if (imgRight != null) fWidth -= AScale.Scale(20);
                    
                    Rectangle finalRect = new Rectangle(DRight - (2 * DWidth / 3) + TopLeft.X, DTop + TopLeft.Y, fWidth, AScale.Scale(30));
                    sfText.Alignment = StringAlignment.Far;
                    Gfx.DrawString(RightText, Font, Color, finalRect, sfText);
                }

                if (Movable.Count > 0 && !Collapsed)
                {
                    for (int i = 0; i < Movable.Count; i++)
                        if (Movable.List[i] != null && Movable.List[i].Visible)
                        {
                            Point NewPoint = new Point(TopLeft.X, TopLeft.Y + DTop + AScale.Scale(31));
                            Movable.List[i].DrawText(Gfx, NewPoint);
                        }
                }
            }

            /// <summary>
            /// Returns the first child whose rectangle, shifted below the header, contains the
            /// touch point. It returns the bar itself when nothing matches or when it reaches an
            /// empty slot in the list.
            /// </summary>
            public AControl GetControl(MouseEventArgs e)
            {
                if (Movable.Count < 1)
                    return this;

                for (int i = 0; i < Movable.List.Length; i++)
                {
                    if (Movable.List[i] == null)
                        return this; 

                    Rectangle ChildRect = new Rectangle(Movable.List[i].DLeft, Movable.List[i].DTop + DTop + AScale.Scale(31), Movable.List[i].DWidth, Movable.List[i].DHeight);
                    Rectangle TouchRect = new Rectangle(e.X, e.Y, 1, 1);
                    if (TouchRect.IntersectsWith(ChildRect))
                        return Movable.List[i];
                }

                return this;
            }

            /// <summary>
            /// The rows in the bar are released with it, and imgRight unless it is the taskbar's
            /// shared battery or signal image. imgRight2 and the static header images are left as
            /// they are.
            /// </summary>
            public override void Dispose()
            {
                // Clear(true) is also what Load uses to release the sub-page's own lists.
                Movable.Clear(true);
                if (imgRight != null)
                {
                    if (imgRight != CTaskbar.imgBattery && imgRight != CTaskbar.imgSignal)
                        imgRight.Dispose();
                    imgRight = null;
                }
            }
#region Volume Button
            /// <summary>
            /// A 48 × 75 mode button: the mode icon is drawn at the top, with a small checkbox
            /// centred on its bottom edge showing Selected.
            /// </summary>
            internal class CVolSelect : AControl
            {
                /// <summary>
                /// One static surface per mode, built by the first CVolSelect, shared by all of
                /// them and not freed by Dispose.
                /// </summary>
                private static GapiSurface Normal;
                private static GapiSurface Muted;
                private static GapiSurface Vibration;

                public VolumeMode VM;
                public bool Selected;

                public enum VolumeMode
                {
                    Normal = 0,
                    Muted = 1,
                    Vibration = 2
                }

                public CVolSelect(VolumeMode _VM) : base()
                {
                    VM = _VM;
                    Width = 48;
                    Height = 75;

                    if (Normal == null)
                    {
                        using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\normal"))
                        {
                            Normal = new GapiSurface(AScale.Scale(48), AScale.Scale(39));
                            Normal.FillRect(ASkin.BGColor);
                            GDRect rect = new GDRect(0, 0, Normal.Width, Normal.Height);
                            if (img != null)
                                Normal.AlphaBlt(ref rect, img);
                        }
                    }

                    if (Muted == null)
                    {
                        using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\mute"))
                        {
                            Muted = new GapiSurface(AScale.Scale(48), AScale.Scale(39));
                            Muted.FillRect(ASkin.BGColor);
                            GDRect rect = new GDRect(0, 0, Normal.Width, Normal.Height);
                            if (img != null)
                                Muted.AlphaBlt(ref rect, img);
                        }
                    }

                    if (Vibration == null)
                    {
                        using (GapiRgbaSurface img = ASkin.PNGFromFile("notification\\vibration"))
                        {
                            Vibration = new GapiSurface(AScale.Scale(48), AScale.Scale(39));
                            Vibration.FillRect(ASkin.BGColor);
                            GDRect rect = new GDRect(0, 0, Normal.Width, Normal.Height);
                            if (img != null)
                                Vibration.AlphaBlt(ref rect, img);
                        }
                    }
                }
                public override void Dispose()
                {
                }
                public override void DrawText(System.Drawing.Graphics Gfx, Point TopLeft)
                {
                }
                public override void DrawGfx(GapiSurface Surface, Point TopLeft)
                {
                    if (VM == VolumeMode.Normal && Normal != null)
                        Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Normal);
                    else if (VM == VolumeMode.Vibration && Vibration != null)
                        Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Vibration);
                    else if (VM == VolumeMode.Muted && Muted != null)
                        Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Muted);

                    if (Selected && SharedGraphics.CheckboxSmallTrue != null)
                        Surface.BltFast(DLeft + TopLeft.X + DWidth / 2 - SharedGraphics.CheckboxSmallTrue.Width / 2, DBottom + TopLeft.Y - SharedGraphics.CheckboxSmallTrue.Height,
                            SharedGraphics.CheckboxSmallTrue);
                    else if (!Selected && SharedGraphics.CheckboxSmallFalse != null)
                        Surface.BltFast(DLeft + TopLeft.X + DWidth / 2 - SharedGraphics.CheckboxSmallFalse.Width / 2, DBottom + TopLeft.Y - SharedGraphics.CheckboxSmallFalse.Height,
                            SharedGraphics.CheckboxSmallFalse);
                }
            }
            #endregion
            #region Program Button
            /// <summary>
            /// One row in the running-programs list. It is matched to a window by icon file and
            /// name and keyed to it by Handle. Its icon is loaded on a background thread the first
            /// time the row is drawn.
            /// </summary>
            internal class CProgram: AControl, IComparable
            {
                private GapiSurface Icon;
                public string IconFilename = "";
                public IntPtr Handle = IntPtr.Zero;
                private static StringFormat sf;
                /// <summary>
                /// IsLoadThread is static, so at most one icon load runs at a time across all rows.
                /// Other rows wait for later repaints to start theirs.
                /// </summary>
                private static System.Threading.Thread LoadThread;
                /// <summary>
                /// AlreadyTried makes each row attempt its load only once, even when no icon comes
                /// back.
                /// </summary>
                private bool AlreadyTried = false;
                private bool Disposed = false;
                public bool Found;

                [DllImport("coredll.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
                public extern static bool SetForegroundWindow(IntPtr hWnd);

                public CProgram(string _Name, string _Icon, IntPtr _Handle) : base()
                {
                    Handle = _Handle;
                    Name = _Name;
                    IconFilename = _Icon;

                    if (sf == null)
                    {
                        sf = new StringFormat();
                        sf.LineAlignment = StringAlignment.Center;
                    }

                    Height = 30;
                    MouseUp += new MouseUpHandler(CProgram_MouseUp);
                }

                /// <summary>
                /// A tap in the right-hand strip, the width of the close image plus 20 pixels,
                /// closes the window and rebuilds the list. Any other tap hides the page and brings
                /// the window to the front. A row with no handle ignores taps.
                /// </summary>
                void CProgram_MouseUp(object sender, MouseEventArgs e, bool Movable)
                {
                    if (Handle != IntPtr.Zero)
                    {
                        if (e.X >= ((AControl)sender).DWidth - AScale.Scale(20) - SharedGraphics.Close.Width)
                        {
                            AListWindows.Close(Handle);
                            Notifications.ReloadPrograms(); 
                            AControl.Owner.DoInvalidate();
                        }
                        else
                        {
                            Notifications.Hide();
                            SetForegroundWindow(Handle);
                        }
                    }
                }

                /// <summary>
                /// Runs under the same lock as the end of DoLoad, so an icon is either kept by the
                /// row or freed by the loader, never left behind.
                /// </summary>
                public override void Dispose()
                {
                    lock (this)
                    {
                        Disposed = true;
                        if (Icon != null)
                        {
                            Icon.Dispose();
                            Icon = null;
                        }
                    }
                }

                private static bool IsLoadThread = false;
                /// <summary>
                /// Runs on the loader thread. It loads the icon, clears the shared busy flag and
                /// asks for a repaint so the icon appears.
                /// </summary>
                public void DoLoad()
                {
                    if (Icon == null)
                    {
                        GapiSurface Loaded = ASkin.IconFromFile(IconFilename);
                        // A row disposed meanwhile takes no icon: the loader frees it instead.
                        lock (this)
                            if (Disposed) { if (Loaded != null) Loaded.Dispose(); }
                            else Icon = Loaded;
                    }

                    AlreadyTried = true;

                    IsLoadThread = false;

                    // Exceptions from the repaint request are swallowed, so they cannot escape the
                    // loader thread.
                    try
                    {
                        AControl.Owner.DoInvalidate();
                    }
                    catch { }
                }

                public override void DrawGfx(GapiSurface Surface, Point TopLeft)
                {
                    // The load is started from drawing, which is how rows added by ReloadPrograms
                    // get their icons without blocking the list.
                    if (!AlreadyTried && Icon == null && !IsLoadThread)
                    {
                        IsLoadThread = true;
                        LoadThread = new System.Threading.Thread(DoLoad);
                        LoadThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                        LoadThread.Start();
                    }

                    if (Icon != null)
                    {
                        GDRect dest = new GDRect(DLeft + TopLeft.X + AScale.Scale(10), DTop + TopLeft.Y, DLeft + TopLeft.X + AScale.Scale(40), DTop + TopLeft.Y + AScale.Scale(30));
                        BltFX fx = new BltFX();
                        // The icon is stretched into a 30 × 30 box 10 pixels from the left, with
                        // the source colour key applied.
                        Surface.Blt(dest, Icon, new GDRect(0, 0, Icon.Width, Icon.Height), BltOptions.KeySource, ref fx);
                    }

                    Surface.BltFast(DRight + TopLeft.X - SharedGraphics.Close.Width - AScale.Scale(20), DTop + TopLeft.Y, SharedGraphics.Close);
                }

                public override void DrawText(System.Drawing.Graphics Gfx, Point TopLeft)
                {
                    // The name starts 43 pixels in, after the icon, and stops 56 pixels plus the
                    // close image's width short of the right edge.
                    Rectangle dest = new Rectangle(DLeft + TopLeft.X + AScale.Scale(43), DTop + TopLeft.Y, DWidth - SharedGraphics.Close.Width - AScale.Scale(56), DHeight);
                    Gfx.DrawString(Name, CBar.Font, ASkin.ForeColor, dest, sf);
                }

                /// <summary>
                /// Orders rows by Name for ReloadPrograms' sort. Comparing to anything that is not
                /// a CProgram throws an ArgumentException.
                /// </summary>
                public int CompareTo(object obj)
                {
                    if (obj is CProgram)
                    {
                        CProgram temp = (CProgram)obj;
                        return this.Name.CompareTo(temp.Name);
                    }
                    throw new ArgumentException("object is not valid");
                }
            }
#endregion
            #region Notification Button
            /// <summary>
            /// One row in the notifications list. It holds the notification data it was built from,
            /// with its title and HTML body reduced to plain text for display.
            /// </summary>
            internal class CNotification : AControl
            {
                public ANotifications.SHNOTIFICATIONDATA shInfo;
                public string Description = "";
                private static StringFormat sf;

                public CNotification(ANotifications.SHNOTIFICATIONDATA _shInfo) : base()
                {
                    shInfo = _shInfo;

                    Name = ANotifications.StripHTML(shInfo.pszTitle);
                    Description = ANotifications.StripHTML(shInfo.pszHTML);

                    Height = 30;

                    if (sf == null)
                    {
                        sf = new StringFormat();
                        sf.LineAlignment = StringAlignment.Center;
                    }

                    MouseUp += new MouseUpHandler(CNotification_MouseUp);
                }

                /// <summary>
                /// The same right-hand close strip as a program row: tapping there dismisses the
                /// notification through ANotifications, and tapping anywhere else shows it.
                /// </summary>
                void CNotification_MouseUp(object sender, MouseEventArgs e, bool Movable)
                {
                    if (e.X >= ((AControl)sender).DWidth - AScale.Scale(20) - SharedGraphics.Close.Width)
                    {
                        ANotifications.Close(shInfo);
                    }
                    else
                    {
                        ANotifications.Show(shInfo);
                    }
                }

                public override void Dispose()
                {
                }

                public override void DrawGfx(GapiSurface Surface, Point TopLeft)
                {
                    Surface.BltFast(DRight + TopLeft.X - SharedGraphics.Close.Width - AScale.Scale(20), DTop + TopLeft.Y, SharedGraphics.Close);
                }

                private static Font FontBig = new Font("Tahoma", 9f, System.Drawing.FontStyle.Bold);
                private static Font FontSmall = new Font("Tahoma", 8f, System.Drawing.FontStyle.Regular);

                /// <summary>
                /// Splits the row into two halves: the title in bold on the upper half and the
                /// description in the smaller font on the lower half. Both leave room on the right
                /// for the close image.
                /// </summary>
                public override void DrawText(Graphics Gfx, Point TopLeft)
                {
                    Rectangle dest = SRectangle(TopLeft);
                    dest.X += AScale.Scale(5);
                    dest.Width -= AScale.Scale(25) + SharedGraphics.Close.Width;
                    dest.Height /= 2;
                    Gfx.DrawString(Name, FontBig, ASkin.ForeColor, dest, sf);

                    dest.Y += dest.Height;
                    Gfx.DrawString(Description, FontSmall, ASkin.ForeColor, dest, sf);
                }
            }
            #endregion
        }
	}
}
