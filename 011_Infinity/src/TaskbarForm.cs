using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using GapiDrawNet;

namespace Infinity
{
    /// <summary>
    /// Thin bar pinned to the top of the screen. It shows the foreground window's title or the
    /// clock, polled every 500 ms while shown. Taps near the left edge open the start menu; taps
    /// near the right edge act on LastWindow or return to the desktop page.
    /// </summary>
    public class TaskbarForm : Form
    {
        public event EventHandler OnShowForm;
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool UpdateWindow(IntPtr hWnd);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetWindowText(IntPtr hWnd, [Out] StringBuilder lpString, int nMaxCount);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
        #region Prop
        private const uint WS_CHILD = 0x40000000;
        private const uint WS_VISIBLE = 0x10000000;
        private const Int32 WS_EX_ABOVESTARTUP = 0x20000000;
        private const Int32 WS_EX_TOPMOST = 0x00000008;
        private const uint WS_EX_NOACTIVATE = 0x08000000;
        private const uint WS_POPUP = 0x80000000;
        private const uint WS_CAPTION = 0x00C00000;  /* WS_BORDER | WS_DLGFRAME  */
        private const uint WS_BORDER = 0x00800000;
        private const Int32 CS_HREDRAW = 0x0002;
        private const Int32 CS_VREDRAW = 0x0001;

        private const Int32 GWL_STYLE = -16;
        private const Int32 GWL_EXSTYLE = -20;
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;
        private const UInt32 SWP_NOZORDER = 0x0004;
        private const UInt32 SWP_NOREDRAW = 0x0008;
        private const UInt32 SWP_NOACTIVATE = 0x0010;
        private const UInt32 SWP_FRAMECHANGED = 0x0020;
        private const UInt32 SWP_SHOWWINDOW = 0x0040;
        private const UInt32 SWP_HIDEWINDOW = 0x0080;
        private const UInt32 SWP_NOCOPYBITS = 0x0100;
        private const UInt32 SWP_NOOWNERZORDER = 0x0200;
        private const UInt32 SWP_NOSENDCHANGING = 0x0400;

        private const Int32 SW_HIDE = 0;
        private const Int32 SW_SHOWNORMAL = 1;
        private const Int32 SW_SHOW = 5;
        private const Int32 SW_MINIMIZED = 6;
        private const Int32 SW_SHOWNOACTIVATE = 4;

        private const Int32 KEYEVENTF_KEYPRESS = 0x0000;
        private const Int32 KEYEVENTF_KEYUP = 0x0002;
        private const Int32 VK_F4 = 0x73;
        private const Int32 VK_MENU = 0x12;
        private const Int32 VK_LMENU = 0xa4;
        private const Int32 VK_TAB = 0x09;
        private const Int32 VK_F6 = 0x75;
        private const Int32 VK_RWIN = 0x5C;

        private frmMain Mother;
        public CButton btnClose;
        public CButton btnStartmenu;
        private GapiRgbaSurface imgClose;
        private GapiRgbaSurface imgMinimize;
        public CLabel lblTime;
        public CLabel lblTitle;
        private ASubPage sPage = new ASubPage();
        private System.Windows.Forms.Timer tmrUpdate = new System.Windows.Forms.Timer();
        #endregion
        /// <summary>
        /// May be called from any thread. Off the UI thread it re-enters itself through OnShowForm
        /// via Invoke, and any failure there is swallowed.
        /// </summary>
        public void ShowForm()
        {
            if (this.InvokeRequired)
            {
                try { Invoke(OnShowForm); }
                catch { }
            }
            else
            {
                ShowWindow(this.Handle, SW_SHOW);
                // Clearing the title makes the next tick see a change and repaint with fresh text.
                lblTitle.Text = "";
                tmrUpdate.Enabled = true;
            }
        }
        public IntPtr LastWindow = IntPtr.Zero;
        /// <summary>
        /// Stops polling while hidden, so nothing changes behind a hidden window.
        /// </summary>
        public void HideForm()
        {
            ShowWindow(this.Handle, SW_HIDE);
            tmrUpdate.Enabled = false;
        }
        public event EventHandler OnRefresh;
        public TaskbarForm(frmMain Owner)
        {
            OnShowForm += new EventHandler(TaskbarForm_OnShowForm);
            OnRefresh += new EventHandler(TaskbarForm_OnRefresh);
            Mother = Owner;

            // Every element goes into sPage.Sticky, and OnPaint draws the whole bar only through
            // sPage.
            sPage.Sticky.Add(InfinityForm.Taskbar);
            imgClose = ASkin.PNGFromFile("main\\task_close");
            imgMinimize = ASkin.PNGFromFile("main\\task_minimize");
            btnClose = new CButton();
            btnClose.Image = imgMinimize;
            // Positions are in unscaled units. TaskbarHeight / Ratio / 2 - 9 centres an 18-high
            // control vertically, e.g. height 52, ratio 2 gives 52/2/2-9 = 4.
            btnClose.Rectangle = new Rectangle(AScale.FullWidth - 26, Variables.TaskbarHeight / AScale.Ratio / 2 - 9, 26, 18);
            sPage.Sticky.Add(btnClose);
            btnStartmenu = new CButton();
            btnStartmenu.Image = ASkin.PNGFromFile("main\\task_startmenu");
            btnStartmenu.Rectangle = new Rectangle(0, Variables.TaskbarHeight / AScale.Ratio / 2 - 9, 26, 18);
            sPage.Sticky.Add(btnStartmenu);
            lblTitle = new CLabel();
            lblTitle.Text = "";
            lblTitle.VAlign = TextVAlignment.Middle;
            lblTitle.HAlign = TextHAlignment.Left;
            lblTitle.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            // Starts right after the 26-wide start button and ends at FullWidth/2 - 2. With width
            // 240 that is x=27, width 118, ending at 145.
            lblTitle.Rectangle = new Rectangle(27, Variables.TaskbarHeight / AScale.Ratio / 2 - 9, AScale.FullWidth / 2 + 26 - 28, 18);
            lblTitle.Color = CustomColor.GetBrush("TaskbarClock", ASkin.ForeColor2);
            // Only one of title and clock is visible at a time, chosen by TB_ShowWindowName.
            lblTitle.Visible = Variables.TB_ShowWindowName;
            sPage.Sticky.Add(lblTitle);
            lblTime = new CLabel();
            lblTime.Text = DateTime.Now.ToShortTimeString();
            lblTime.VAlign = TextVAlignment.Middle;
            lblTime.HAlign = TextHAlignment.Center;
            lblTime.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            // Clock is 58 wide and centred: x = FullWidth/2 - 29.
            lblTime.Rectangle = new Rectangle(AScale.FullWidth / 2 - 29, Variables.TaskbarHeight / AScale.Ratio / 2 - 9, 58, 18);
            lblTime.Color = CustomColor.GetBrush("TaskbarClock", ASkin.ForeColor2);
            lblTime.Visible = !Variables.TB_ShowWindowName;
            sPage.Sticky.Add(lblTime);

            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = false;
            // Size uses the device width (DFullWidth), while the controls above use the scaled
            // FullWidth.
            this.ClientSize = new System.Drawing.Size(AScale.DFullWidth, Variables.TaskbarHeight);
            this.ControlBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "TaskbarForm";
            this.Text = "Infinity Taskbar";
            this.Resize += new EventHandler(TaskbarForm_Resize);
            this.MouseDown += new MouseEventHandler(TaskbarForm_MouseDown);
            this.MouseUp += new MouseEventHandler(TaskbarForm_MouseUp);
            this.Closing += new CancelEventHandler(TaskbarForm_Closing);
            this.GotFocus += new EventHandler(TaskbarForm_GotFocus);
            this.LostFocus += new EventHandler(TaskbarForm_LostFocus);
            this.ResumeLayout(false);

            /*** TickSection ***********************************************/
            InfinityForm.TaskbarhWnd = this.Handle;
            tmrUpdate.Interval = 500;
            tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            /***************************************************************/
        }
        private void TaskbarForm_OnShowForm(object sender, EventArgs e)
        {
            ShowForm();
        }
        private void TaskbarForm_OnRefresh(object sender, EventArgs e)
        {
            try
            {
                Invalidate();
            }
            catch { }
        }
        public void DoInvalidate()
        {
            // Invoke is called even on the UI thread, so refresh always runs synchronously through
            // OnRefresh. Failures, such as calls before or after the window exists, are ignored.
            try { Invoke(OnRefresh); }
            catch { }
        }
        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            bool refresh = false;

            string LTitle = lblTitle.Text;
            IntPtr win = GetForegroundWindow();
            // The bar itself and the main shell window count as having no title, so the text stays
            // empty there.
            if (win != this.Handle && win != Mother.Handle)
            {
                int len = GetWindowTextLength(win);
                if (len > 0)
                {
                    // Capacity len + 1 leaves room for the terminator that GetWindowText writes.
                    StringBuilder sb = new StringBuilder(len + 1);
                    GetWindowText(win, sb, sb.Capacity);
                    string windowText = sb.ToString();
                    // Cuts the text at the first embedded NUL, if any. Replace differs from the
                    // original string only when a '\0' is present.
                    if (windowText.Replace('\0', 'a') != windowText) windowText = windowText.Substring(0, windowText.IndexOf('\0'));
                    lblTitle.Text = windowText;
                }
                else
                {
                    lblTitle.Text = "";
                }
            }
            else
            {
                lblTitle.Text = "";
            }
            // Repaint only when the title or the minute-resolution clock text actually changed,
            // which avoids a redraw every 500 ms.
            if (lblTitle.Text != LTitle) refresh = true;

            if (lblTime.Text != DateTime.Now.ToShortTimeString())
            {
                lblTime.Text = DateTime.Now.ToShortTimeString();
                refresh = true;
            }
            if (refresh) Invalidate();
        }
        private void TaskbarForm_LostFocus(object sender, EventArgs e)
        {
            // Re-enables the form if it was disabled, so later taps still reach it.
            if (!Enabled) Enabled = true;
        }
        private void TaskbarForm_GotFocus(object sender, EventArgs e)
        {
            // Pushes itself back in z-order on focus, so activating the bar does not cover other
            // windows.
            SendToBack();
        }
        private void TaskbarForm_Closing(object sender, CancelEventArgs e)
        {
            // The bar can only close during application shutdown; every other close request is
            // cancelled.
            if (!InfinityForm.IsClosing) e.Cancel = true;
        }
        private void TaskbarForm_MouseUp(object sender, MouseEventArgs e)
        {
            // The left 75 scaled pixels act as the start-menu zone. Any pending page scroll offset
            // is zeroed first, so the page does not jump when the menu toggles.
            if (e.X < AScale.Scale(75))
            {
                if (Mother.IsYMoving)
                    InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft.Y = 0;
                if (Mother.IsXMoving)
                    InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;

                AControl.Owner.ToggleStartmenu();
                // Focus goes back to the main shell window after toggling.
                SetForegroundWindow(Mother.Handle);
            }
            else if (e.X > (AScale.DFullWidth - AScale.Scale(75)))
            {
                // The window is acted on only if one was recorded and it is not this bar.
                if (LastWindow != IntPtr.Zero && LastWindow != this.Handle)
                    AListWindows.MinimizeClose(LastWindow);
                // If the shell is not already on the desktop page, clears any in-progress drag
                // offset and switches there.
                if (InfinityForm.frmM.CurrentPage.Name != "pDesktop")
                {
                    if (Mother.IsYMoving)
                        InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft.Y = 0;
                    if (Mother.IsXMoving)
                        InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;

                    Mother.ShowPage(InfinityForm.frmM.PageID("pDesktop"), false);
                    return;
                }
            }
            else if (MouseDownCtrl == null) Mother.Taskbar_MouseUp(this, e, false); //Jezeli nie bylo przytrzymania
        }
        private AControl MouseDownCtrl;
        private void TaskbarForm_MouseDown(object sender, MouseEventArgs e)
        {
            MouseDownCtrl = null;
            Rectangle mRect = new Rectangle(e.X, e.Y, 1, 1);

            // A tap on the visible title counts as a start-menu press. btnClose is checked last,
            // so it wins on overlap.
            if (mRect.IntersectsWith(btnStartmenu.DRectangle)
                || (lblTitle.Visible && mRect.IntersectsWith(lblTitle.DRectangle))
                 ) MouseDownCtrl = btnStartmenu;

            if (mRect.IntersectsWith(btnClose.DRectangle))
                MouseDownCtrl = btnClose;
        }
        private void TaskbarForm_Resize(object sender, EventArgs e)
        {
            // Forces the size and top-left position back whenever anything resizes the form.
            this.ClientSize = new System.Drawing.Size(AScale.DFullWidth, Variables.TaskbarHeight);
            this.Location = new System.Drawing.Point(0, 0);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            this.Location = new Point(0, 0);

            // The window style and the extended style are written each through its own index.
            SetWindowLong(this.Handle, GWL_STYLE, WS_POPUP);
            SetWindowLong(this.Handle, GWL_EXSTYLE, WS_EX_ABOVESTARTUP | WS_EX_TOPMOST);
        }

        /// <summary>
        /// Left empty so the background is never erased, which avoids flicker. OnPaint covers the
        /// whole client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // The right-hand button icon follows the state of the current foreground window.
            if (AListWindows.IsMinimize(GetForegroundWindow()))
                btnClose.Image = imgMinimize;
            else
                btnClose.Image = imgClose;
            // --
            GapiSurface gs = new GapiSurface(this.Width, this.Height);
            gs.FillRect(Color.Black);
            // sPage is drawn twice: first through GapiDraw, then with GDI onto the same surface's
            // DC.
            sPage.Draw(gs, e.ClipRectangle);

            IntPtr pScreen, pBuffer;
            pScreen = e.Graphics.GetHdc();
            pBuffer = gs.GetDC();

            using (Graphics gb = Graphics.FromHdc(pBuffer))
            {
                sPage.Draw(gb, e.ClipRectangle);
            }

            // Copies the composed off-screen buffer to the screen in one blit. The DCs are
            // released in reverse order of acquisition, then the surface is freed.
            BitBlt(pScreen, 0, 0, this.Width, this.Height, pBuffer, 0, 0, 0xCC0020/*SRCCOPY*/);

            gs.ReleaseDC(pBuffer);
            e.Graphics.ReleaseHdc(pScreen);
            gs.Dispose();
        }
        [DllImport("coredll.dll")]
        static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);
    }
}
