/*
 * Runs the launcher's full-screen main window: it composes every frame of the current page into an
 * offscreen GapiDraw back buffer and copies that buffer to the window with BitBlt. A 50 ms startup
 * timer builds the display, wallpapers, widgets, bars and pages one stage at a time while a
 * loading screen is shown. Touch input is hit-tested against control lists in a fixed priority
 * order, and then presses a control, drags a widget, scrolls a subpage vertically or swipes
 * between subpages. Kinetic scrolling and the crossfade between pages run as a loop:
 * CheckInvalidate advances the state and invalidates, OnPaint draws and calls FinishInvalidate,
 * and FinishInvalidate re-enters CheckInvalidate while motion remains, with IsInvalidating keeping
 * only one frame pending. Other threads reach the window through Invoke on the OnRefresh-style
 * events, so every repaint and textbox change runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using GapiDrawNet;
using Microsoft.WindowsCE.Forms;

namespace Infinity
{
    public class frmMain : InfinityForm
    {
        /// <summary>
        /// Minimum time in ms between two crossfade frames; CheckInvalidate sleeps away the rest of
        /// this interval when a frame is requested early.
        /// </summary>
        private const int Anim_FrameDuration = 30;
        /// <summary>
        /// Starting transparency of a crossfade. CheckInvalidate subtracts Anim_TranspSub before
        /// each frame, so 252 becomes 200, 148, 96, 44 and then -8. The new page is therefore drawn
        /// at opacities 55, 107, 159 and 211, and on the fifth frame the snapshots are released and
        /// the live page is painted.
        /// </summary>
        private const int Anim_StartTransp = 255 - 3;
        /// <summary>
        /// Transparency removed per crossfade frame. Together with Anim_StartTransp it fixes the
        /// transition at four blended frames of at least Anim_FrameDuration each.
        /// </summary>
        private const int Anim_TranspSub = 52;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Drives the staged startup in tmrStart_Tick every 50 ms and is disabled once loading
        /// ends. MouseDown, MouseMove and MouseUp ignore input while it is enabled.
        /// </summary>
        private System.Windows.Forms.Timer tmrStart;
        /// <summary>
        /// Fires every 500 ms to update the clock, track the foreground window for the taskbar form
        /// and restore hidden bars.
        /// </summary>
        private System.Windows.Forms.Timer tmrSecond;
        private System.Windows.Forms.Timer tmrNotifications;
        /// <summary>
        /// One-shot 600 ms timer, started when a press lands in the movable area. If it fires
        /// before release, the press becomes a long tap; any real slide or drag disables it first.
        /// </summary>
        private System.Windows.Forms.Timer tmrLongTap;
        /// <summary>
        /// One-shot 600 ms timer, started by pressing the dock. Holding that long jumps to the
        /// desktop, and releasing anywhere disables it.
        /// </summary>
        private System.Windows.Forms.Timer tmrCenterDot;
        private InputPanel sip;

        /// <summary>
        /// While true, OnPaint draws only the loading screen. It is cleared by the final startup
        /// stage, or by the stage counter passing 30.
        /// </summary>
        private bool IsLoading = true;
        private string LoadingString = "Initializing display";

        private int LastFPS = 0;
        private int FPSCount = 0;
        private double FPS = 0;

        /// <summary>
        /// Index of the next startup stage that tmrStart_Tick runs; it is incremented after each
        /// tick.
        /// </summary>
        private int LoadingStage = 0;

        /// <summary>
        /// Screen size the offscreen display was last built for. frmMain_Resize compares it with
        /// the current screen and skips the rebuild when nothing changed.
        /// </summary>
        private Size WindowSize = new Size(0, 0);

        /// <summary>
        /// Offscreen display whose BackBuffer holds the composed frame. It is recreated on resize,
        /// on a working-area width change in OnPaint, and by ReinitDisplay when a DC cannot be
        /// obtained.
        /// </summary>
        public GapiDisplay Display;
        private GapiRgbaSurface TaskbarShadow;
        /// <summary>
        /// Desktop wallpaper, shared statically. In Smart mode it may be wider than the display and
        /// is panned according to the current desktop subpage.
        /// </summary>
        public static GapiSurface Wallpaper = null;
        /// <summary>
        /// Wallpaper drawn behind the lock screen page.
        /// </summary>
        public static GapiSurface WallpaperLock = null;

        private TaskbarForm frmTaskbar;
        
        private AHookThread hookthr;

        private CLabel lblTime;
        public CDock Dock;
        private pStartmenu pStart;
        public static pDesktop pDesktop;
        private pControlPanel pSettings;

        private MainMenu mnuSIP = new MainMenu();

        /// <summary>
        /// Tap point minus the subpage's scroll offset at press time. It stays (0,0) when the press
        /// misses the movable area, and MouseMove only scrolls or swipes when both coordinates are
        /// nonzero.
        /// </summary>
        private Point SlideStart = new Point(0, 0);
        /// <summary>
        /// Position of the pressed movable control at press time; drags add the finger's
        /// displacement to it.
        /// </summary>
        private Point SlidePosStart = new Point(0, 0);
        /// <summary>
        /// Control that received the current press. On release only this control receives
        /// OnMouseUp, so clearing it cancels the click, as long taps and slides do.
        /// </summary>
        private AControl MouseDownCtrl = null;
        private AControl FocusedControl = null;
        /// <summary>
        /// Declared for numeric controls; the press handling here clears CNumeric presses through
        /// the movable list instead.
        /// </summary>
        private CNumeric ANmrMouseDown = null;
        private CDropDown droppedDown = null;
        /// <summary>
        /// True between MouseDown and MouseUp. CheckInvalidate only steps a fling when it is false,
        /// so releasing the finger is what starts kinetic motion.
        /// </summary>
        private bool IsMouseDown = false;

        /// <summary>
        /// Set by MouseMove once a horizontal swipe exceeds the threshold; CheckInvalidate then
        /// settles the subpage onto a page boundary.
        /// </summary>
        public bool IsXMoving = false;
        /// <summary>
        /// Set by MouseMove once a vertical drag exceeds the threshold; after release
        /// CheckInvalidate continues the scroll with decaying speed.
        /// </summary>
        public bool IsYMoving = false;
        /// <summary>
        /// Finger position at the last speed sample.
        /// </summary>
        private Point SpeedPoint = new Point(0, 0);
        /// <summary>
        /// Tick count of the last speed sample. Zero means no sample has been taken yet.
        /// </summary>
        private int LastSpeed = 0;
        /// <summary>
        /// Milliseconds between the last two speed samples, the time base for Speed. Zero makes
        /// fling steps zero.
        /// </summary>
        private int SpeedUnit = 0;
        /// <summary>
        /// Finger movement in pixels over SpeedUnit ms. Vertically it is signed and amplified by
        /// 1.9; horizontally it is an absolute distance.
        /// </summary>
        private double Speed = 0;

        /// <summary>
        /// Each of these events is raised only through Invoke, so its handler runs on the UI thread
        /// even when a worker thread requests the refresh.
        /// </summary>
        public event EventHandler OnRefresh;
        public event EventHandler OnRefreshCheck;
        public event EventHandler OnRefreshTaskbar;
        public event EventHandler OnTextboxRemove;
        public event EventHandler OnRefreshListWindows;

        private APowerManager pwrManager;
        /// <summary>
        /// True while frmMain_Resize rebuilds the display and wallpapers; OnPaint and DoOnPaint
        /// draw nothing meanwhile.
        /// </summary>
        private bool Resizing = false;

        /// <summary>
        /// Snapshot of the page being left, drawn opaque under the new page during a crossfade.
        /// </summary>
        private GapiSurface Anim_OldPage = null;
        /// <summary>
        /// Snapshot of the page being shown, blended over the old one with rising opacity.
        /// </summary>
        private GapiSurface Anim_NewPage = null;
        private int Anim_Transp = 0;
        /// <summary>
        /// Tick count of the previous crossfade frame, used for frame pacing.
        /// </summary>
        private int Anim_LastFrame = 0;

        /// <summary>
        /// True while an invalidation is waiting for its paint. CheckInvalidate returns early while
        /// it is set, so motion advances at most once per painted frame; FinishInvalidate clears
        /// it.
        /// </summary>
        private bool IsInvalidating = false;
        /// <summary>
        /// Region for the next invalidation. It is reset to empty by each CheckInvalidate, and
        /// empty means the whole form.
        /// </summary>
        private Rectangle InvalidateRect = new Rectangle();

        /// <summary>
        /// Time base of the last fling step; each step moves by speed times the ms elapsed since
        /// then.
        /// </summary>
        private int LastSpeedCheck = 0;
        /// <summary>
        /// Time of the last speed decay. Decay is applied at most once per 85 ms, independent of
        /// the frame rate.
        /// </summary>
        private int LastSpeedReduce = 0;
        /// <summary>
        /// Time the clock text width was last measured; OnPaint re-measures after two minutes.
        /// </summary>
        private int LastTimeWidthMeasurement = 0;

        private int LastHibernate = 0;

        private Thread HiberThread = null;

        /// <summary>
        /// Copies the back buffer's device context to the window's device context; every OnPaint
        /// path ends with a full-window SRCCOPY blit.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();
        
        [DllImport("coredll.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// Broadcast handle; a message sent to it reaches all top-level windows.
        /// </summary>
        public const uint HWND_BROADCAST = 0xffff;
        public const uint WM_HIBERNATE = 1023;

        /// <summary>
        /// Releases designer components before the base form disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a borderless, maximized form at the origin with the primary screen's size and DPI
        /// scaling. It creates the input panel and five timers with their intervals and wires the
        /// mouse, resize and closing handlers. The timers remain disabled here; the constructor
        /// starts three of them, and the other two are started by input.
        /// </summary>
        private void InitializeComponent()
        {
            this.sip = new Microsoft.WindowsCE.Forms.InputPanel();
            this.tmrStart = new System.Windows.Forms.Timer();
            this.tmrSecond = new System.Windows.Forms.Timer();
            this.tmrNotifications = new System.Windows.Forms.Timer();
            this.tmrLongTap = new System.Windows.Forms.Timer();
            this.tmrCenterDot = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // sip
            // 
            this.sip.EnabledChanged += new System.EventHandler(this.sip_EnabledChanged);
            // 
            // tmrStart
            // 
            this.tmrStart.Interval = 50;
            this.tmrStart.Tick += new System.EventHandler(this.tmrStart_Tick);
            // 
            // tmrSecond
            // 
            this.tmrSecond.Interval = 500;
            this.tmrSecond.Tick += new System.EventHandler(this.tmrSecond_Tick);
            // 
            // tmrNotifications
            // 
            this.tmrNotifications.Interval = 3000;
            this.tmrNotifications.Tick += new System.EventHandler(this.tmrNotifications_Tick);
            // 
            // tmrLongTap
            // 
            this.tmrLongTap.Interval = 600;
            this.tmrLongTap.Tick += new System.EventHandler(this.tmrLongTap_Tick);
            // 
            // tmrCenterDot
            // 
            this.tmrCenterDot.Interval = 600;
            this.tmrCenterDot.Tick += new System.EventHandler(this.tmrCenterDot_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = Screen.PrimaryScreen.Bounds.Size;
            this.Location = new System.Drawing.Point(0, 0);
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.DoubleBuffered = true;
            this.Name = "frmMain";
            this.Text = "Infinity";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseMove);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// After the designer setup, the handle is read, which creates the window, so Invoke from
        /// other threads has a target from the start. The startup, half-second and notification
        /// timers are started, and the form becomes the static owner that controls use to host
        /// their native textboxes. The refresh events get their UI-thread handlers.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();

            hWnd = this.Handle;

            tmrStart.Enabled = true;
            tmrSecond.Enabled = true;
            tmrNotifications.Enabled = true;

            AControl.Owner = this;

            OnRefresh += new EventHandler(frmMain_OnRefresh);
            OnRefreshTaskbar += new EventHandler(frmMain_OnRefreshTaskbar);
            OnRefreshCheck += new EventHandler(frmMain_OnRefreshCheck);
            OnTextboxRemove += new EventHandler(frmMain_OnTextboxRemove);
            OnRefreshListWindows += new EventHandler(frmMain_OnRefreshListWindows);
        }

        void frmMain_OnRefreshListWindows(object sender, EventArgs e)
        {
            // Rebuilds the window list on the UI thread; RefreshListWindows raises this through
            // Invoke.
            AListWindows.GetWindows();
        }

        /// <summary>
        /// Callable from any thread. Any exception from Invoke is swallowed, so the refresh is then
        /// skipped.
        /// </summary>
        public override void RefreshListWindows()
        {
            try
            {
                Invoke(OnRefreshListWindows);
            }
            catch { }
        }

        /// <summary>
        /// Unfocuses every focused CTextbox in the current subpage's topmost and movable lists.
        /// Both loops stop at the first null entry, the end marker of these lists; the movable loop
        /// leaves the whole method at that point, which is harmless because it runs last.
        /// </summary>
        void frmMain_OnTextboxRemove(object sender, EventArgs e)
        {
            ASubPage CurS = frmM.CurrentSubpage;
            APage CurP = frmM.CurrentPage;
            if (CurS.TopMost.Count > 0)
            {
                for (int i = 0; i < CurS.TopMost.Count; i++)
                {
                    AControl Ctrl = CurS.TopMost.List[i];
                    if (Ctrl == null) break;

                    if (Ctrl is CTextbox)
                    {
                        if (((CTextbox)Ctrl).Focused)
                            ((CTextbox)Ctrl).Focused = false;
                    }
                }
            }
            if (CurS.Movable.Count > 0)
            {
                for (int i = 0; i < CurS.Movable.List.Length; i++)
                {
                    AControl Ctrl = CurS.Movable.List[i];
                    if (Ctrl == null) return;

                    if (Ctrl is CTextbox)
                    {
                        if (((CTextbox)Ctrl).Focused)
                            ((CTextbox)Ctrl).Focused = false;
                    }
                }
            }
        }

        /// <summary>
        /// Decides the same way as DoInval, but on the UI thread. A partial repaint is used only
        /// for a non-empty rectangle, and not on the portrait desktop with Smart wallpaper, where
        /// the panned wallpaper behind the whole screen shifts with the subpage offset.
        /// </summary>
        void frmMain_OnRefreshCheck(object sender, EventArgs e)
        {
            if ((InvalidateRect.Width > 0 && InvalidateRect.Height > 0) &&
                (AScale.IsLandscape || frmM.CurrentPage.Name != "pDesktop" ||
                Variables.WallpaperOption != WallpaperMode.Smart))
                Invalidate(InvalidateRect);
            else
                Invalidate();
        }

        /// <summary>
        /// Safe to call from any thread. Off the UI thread it marshals to CheckInvalidate through
        /// OnRefresh, and a failed Invoke drops the repaint.
        /// </summary>
        public override void DoInvalidate()
        {
            if (InvokeRequired)
            {
                try
                {
                    Invoke(OnRefresh);
                }
                catch { }
            }
            else
                CheckInvalidate();
        }

        /// <summary>
        /// Always goes through Invoke and repaints only the taskbar's rectangle in display units.
        /// </summary>
        public override void DoInvalidateTaskbar()
        {
            try
            {
                Invoke(OnRefreshTaskbar);
            }
            catch { }
        }

        void frmMain_OnRefresh(object sender, EventArgs e)
        {
            CheckInvalidate();
        }

        void frmMain_OnRefreshTaskbar(object sender, EventArgs e)
        {
            Invalidate(Taskbar.DRectangle);
        }

        /// <summary>
        /// Left empty so the form never erases its background; OnPaint covers the window from the
        /// back buffer, which avoids a flash of background colour between frames.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {

        }

        /// <summary>
        /// Stops any kinetic scroll or swipe, so CheckInvalidate falls through to a whole-form
        /// invalidation; a running crossfade still advances by one frame.
        /// </summary>
        private void FullInvalidate()
        {
            IsYMoving = false;
            IsXMoving = false;

            CheckInvalidate();
        }

        /// <summary>
        /// Advances whichever motion is active by one step and invalidates. Crossfade takes
        /// precedence over vertical motion, and vertical over horizontal. It is called from
        /// DoInvalidate, from MouseMove and, through FinishInvalidate, after every paint, which
        /// forms the animation loop.
        /// </summary>
        private void CheckInvalidate()
        {
            int TickCount = Environment.TickCount;
            // A frame is already pending. Its OnPaint will call FinishInvalidate and come back
            // here, so stepping now would advance the motion twice for one painted frame.
            if (IsInvalidating) return;
            InvalidateRect = new Rectangle();
            if (IsAnimating)
            {
                // Frame pacing: if only 12 ms passed since the last frame, it sleeps the remaining
                // 18 ms. This sleep blocks the UI thread.
                if (TickCount - Anim_LastFrame < Anim_FrameDuration)
                    Thread.Sleep(Anim_FrameDuration - (TickCount - Anim_LastFrame));
                Anim_LastFrame = Environment.TickCount;
                IsInvalidating = true;
                // Once transparency reaches zero, both snapshots are released and IsAnimating is
                // cleared before invalidating, so this last frame paints the live page and
                // FinishInvalidate stops the loop.
                Anim_Transp -= Anim_TranspSub;
                if (Anim_Transp <= 0)
                {
                    if (Anim_OldPage != null)
                    {
                        Anim_OldPage.Dispose();
                        Anim_OldPage = null;
                    }
                    if (Anim_NewPage != null)
                    {
                        Anim_NewPage.Dispose();
                        Anim_NewPage = null;
                    }
                    IsAnimating = false;
                }
                DoInval();
                return;
            }

            // While the finger is down, MouseMove has already applied the offset and this branch
            // only repaints the scroll region. After release it steps the fling or springs back
            // from overscroll.
            if (IsYMoving)
            {
                IsInvalidating = true;
                InvalidateRect = frmM.CurrentSubpage.DMovableRect;
                if ((IsYMoving) && (!IsMouseDown))
                {
                    // The step's time base is moved up to the time of the latest speed sample, so
                    // the first step after release covers only the time since that sample.
                    if ((LastSpeedCheck < LastSpeed) || (LastSpeed == 0))
                        LastSpeedCheck = LastSpeed;
                    int NTickCount = System.Environment.TickCount;
                    // Speed is a pixel delta sampled over SpeedUnit ms, so Speed / SpeedUnit is
                    // pixels per ms. For example, Speed 95 over SpeedUnit 50 is 1.9 px/ms, and 30
                    // ms since the last step moves the content 57 px. Without a speed sample yet
                    // (SpeedUnit zero) the step is zero.
                    double y = SpeedUnit == 0 ? 0 : Speed / SpeedUnit * (NTickCount - LastSpeedCheck);
                    // Speed decays to 82 percent at most once per 85 ms. For example 95 becomes
                    // 77.9 and then 63.9, so the fling slows geometrically until a step falls to 5
                    // scaled pixels or less.
                    if (NTickCount - LastSpeedReduce >= 85)
                    {
                        Speed = 0.82 * Speed;
                        LastSpeedReduce = NTickCount;
                    }
                    LastSpeedCheck = NTickCount;
                    // y2 is the vertical offset before this step, and y2 plus DGetNextMovableY is
                    // the content's lower edge. If that edge sits above the area's bottom, the
                    // content is overscrolled upward and is pulled down by at least 30 scaled
                    // pixels per frame until flush, then stops. If y2 is positive, the content is
                    // pulled past its top and is pushed back by at least 30 per frame until zero.
                    int y2 = frmM.CurrentSubpage.MouseMoveTopLeft.Y;
                    if (y2 + frmM.CurrentSubpage.DGetNextMovableY < AScale.Scale(frmM.CurrentSubpage.MovableRect.Bottom))
                    {
                        if (y < AScale.Scale(30))
                            y = AScale.Scale(30);
                        frmM.CurrentSubpage.MouseMoveTopLeft.Y += (int)(y + 0.5);
                        if (frmM.CurrentSubpage.MouseMoveTopLeft.Y + frmM.CurrentSubpage.DGetNextMovableY >=
                            AScale.Scale(frmM.CurrentSubpage.MovableRect.Bottom))
                        {
                            frmM.CurrentSubpage.MouseMoveTopLeft = new Point(0,
                                AScale.Scale(frmM.CurrentSubpage.MovableRect.Bottom) - frmM.CurrentSubpage.DGetNextMovableY);
                            IsYMoving = false;
                        }
                    }
                    else if (y2 > 0)
                    {
                        if (y < AScale.Scale(30))
                            y = AScale.Scale(30);
                        frmM.CurrentSubpage.MouseMoveTopLeft.Y -= (int)(y + 0.5);
                        if (frmM.CurrentSubpage.MouseMoveTopLeft.Y <= 0)
                        {
                            frmM.CurrentSubpage.MouseMoveTopLeft = new Point(0, 0);
                            IsYMoving = false;
                        }
                    }
                    else
                    {
                        // Inside the range the fling step is applied as computed. A positive speed
                        // means the finger moved up, so the offset decreases and the content
                        // scrolls up.
                        frmM.CurrentSubpage.MouseMoveTopLeft.Y -= (int)(y + 0.5);
                        if (y >= 0)
                        {
                            if (y > AScale.Scale(5))
                            {
                                if ((y2 + frmM.CurrentSubpage.DGetNextMovableY <
                                    AScale.Scale(frmM.CurrentSubpage.MovableRect.Bottom)) || (y2 > 0))
                                {
                                    DoInval();
                                    CheckInvalidate();
                                    return;
                                }
                            }
                            // A step of 5 scaled pixels or less in either direction ends the
                            // fling. Larger steps leave IsYMoving set, so FinishInvalidate
                            // requests another frame.
                            if (y <= AScale.Scale(5))
                                IsYMoving = false;
                        }
                        else if (y < 0)
                        {
                            if (y < -AScale.Scale(5))
                            {
                                if ((y2 + frmM.CurrentSubpage.DGetNextMovableY <
                                    AScale.Scale(frmM.CurrentSubpage.MovableRect.Bottom)) || (y2 > 0))
                                {
                                    DoInval();
                                    CheckInvalidate();
                                    return;
                                }
                            }
                            if (y >= -AScale.Scale(5))
                                IsYMoving = false;
                        }
                    }
                }
                DoInval();
                return;
            }
            // After a release, the swipe settles onto a subpage boundary. Speed decays to 90
            // percent per 85 ms, and every step is at least 25 scaled pixels, so settling always
            // finishes.
            if (IsXMoving)
            {
                IsInvalidating = true;
                InvalidateRect = frmM.CurrentSubpage.DMovableRect;
                if ((IsXMoving) && (!IsMouseDown))
                {
                    if ((LastSpeedCheck < LastSpeed) || (LastSpeed == 0))
                        LastSpeedCheck = LastSpeed;
                    int NTickCount = System.Environment.TickCount;
                    double Step = SpeedUnit == 0 ? 0 : Speed / SpeedUnit * (NTickCount - LastSpeedCheck);
                    if (NTickCount - LastSpeedReduce >= 85)
                    {
                        Speed = 0.9 * Speed;
                        LastSpeedReduce = NTickCount;
                    }
                    if (Step < AScale.Scale(25)) Step = AScale.Scale(25);
                    LastSpeedCheck = NTickCount;
                    int x = frmM.CurrentSubpage.MouseMoveTopLeft.X;
                    // x is the horizontal drag offset. Past a quarter of the width, with a
                    // neighbouring subpage on that side, the page slides the rest of the way and
                    // CurSPage changes when a full width is reached; otherwise it springs back to
                    // zero. With a width of 480, a release at -150 moves to the next subpage, and
                    // a release at -100 returns.
                    if (x < 0)
                    {
                        if ((x < -(AScale.DFullWidth / 4)) && (frmM.CurrentPage.CurSPage < frmM.CurrentPage.SubPages.Count - 1))
                        {
                            frmM.CurrentSubpage.MouseMoveTopLeft.X -= (int)(Step + 0.5);
                            if (frmM.CurrentSubpage.MouseMoveTopLeft.X <= -AScale.DFullWidth)
                            {
                                frmM.CurrentPage.CurSPage++;
                                frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;
                                IsXMoving = false;
                            }
                        }
                        else
                        {
                            frmM.CurrentSubpage.MouseMoveTopLeft.X += (int)(Step + 0.5);
                            if (frmM.CurrentSubpage.MouseMoveTopLeft.X >= 0)
                            {
                                frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;
                                IsXMoving = false;
                            }
                        }
                    }
                    else if (x > 0)
                    {
                        if ((x > AScale.DFullWidth / 4) && (frmM.CurrentPage.CurSPage > 0))
                        {
                            frmM.CurrentSubpage.MouseMoveTopLeft.X += (int)(Step + 0.5);
                            if (frmM.CurrentSubpage.MouseMoveTopLeft.X >= AScale.DFullWidth)
                            {
                                frmM.CurrentPage.CurSPage--;
                                frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;
                                IsXMoving = false;
                            }
                        }
                        else
                        {
                            frmM.CurrentSubpage.MouseMoveTopLeft.X -= (int)(Step + 0.5);
                            if (frmM.CurrentSubpage.MouseMoveTopLeft.X <= 0)
                            {
                                frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;
                                IsXMoving = false;
                            }
                        }
                    }
                    else
                        IsXMoving = false;
                }
                DoInval();
                return;
            }
            // No motion or animation: InvalidateRect is still empty, so the whole form is
            // invalidated.
            DoInval();
        }
        
        /// <summary>
        /// Issues the invalidation chosen by CheckInvalidate, partial or whole, using the same rule
        /// as frmMain_OnRefreshCheck. If Invalidate throws, the same decision is retried on the UI
        /// thread through Invoke. If that also fails, IsInvalidating is cleared, because no OnPaint
        /// will come to clear it and the guard in CheckInvalidate would otherwise block every later
        /// frame.
        /// </summary>
        private void DoInval()
        {
            try
            {
                if ((InvalidateRect.Width > 0 && InvalidateRect.Height > 0) &&
                    (AScale.IsLandscape || frmM.CurrentPage.Name != "pDesktop" ||
                    Variables.WallpaperOption != WallpaperMode.Smart))
                    Invalidate(InvalidateRect);
                else
                    Invalidate();
            }
            catch
            {
                try
                {
                    Invoke(OnRefreshCheck);
                }
                catch
                {
                    IsInvalidating = false;
                }
            }
        }

        /// <summary>
        /// Called at the end of every OnPaint path that drew a frame. It releases the pending-frame
        /// guard and, while scrolling, swiping or crossfading continues, immediately requests the
        /// next frame.
        /// </summary>
        private void FinishInvalidate()
        {
            if (IsInvalidating)
            {
                IsInvalidating = false;
                if (IsXMoving || IsYMoving || IsAnimating)
                    CheckInvalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // During a resize the display and wallpapers are being rebuilt, so nothing may be
            // drawn from them. The pending paint still ends, so the next invalidation runs.
            if (Resizing) { IsInvalidating = false; return; }
            
            if (Display != null)
            {
                // When the working area's width no longer matches the offscreen display, the
                // buffer is recreated at the form's size before drawing into it.
                Rectangle ScreenBounds = Screen.PrimaryScreen.WorkingArea;
                if (ScreenBounds.Width != Display.Width)
                {
                    Display.CloseDisplay();
                    Display.CreateOffscreenDisplay(Width, Height);
                }
                if (Display != null)
                {
                    // A wallpaper whose width differs from the display is reloaded at the new
                    // size. A Smart wallpaper is kept, because it is meant to be wider than the
                    // display and panned; the lock wallpaper is always checked.
                    if ((Wallpaper != null) && (Variables.WallpaperOption != WallpaperMode.Smart) && (Wallpaper.Width != Display.Width))
                    {
                        Wallpaper.Dispose();
                        Wallpaper = null;
                        Wallpaper = ASkin.InitWallpaper(Variables.Wallpaper, false, Variables.WallpaperOption);
                    }
                    if ((WallpaperLock != null) && (WallpaperLock.Width != Display.Width))
                    {
                        WallpaperLock.Dispose();
                        WallpaperLock = null;
                        WallpaperLock = ASkin.InitWallpaper(Variables.WallpaperLock, false, Variables.LockedWallpaperOption);
                    }
                }

                // Background choice: wallpaper on the desktop, or black without one or before any
                // page exists; the lock wallpaper on the lock screen when one is loaded; the skin
                // colour on other pages; black otherwise. Only the clip rectangle is copied from a
                // wallpaper.
                if ((frmM.Pages.Count < 1) || (frmM.CurrentPage.Name == "pDesktop"))
                {
                    if (Wallpaper != null)
                    {
                        if (Variables.WallpaperOption != WallpaperMode.Smart)
                        {
                            Display.BackBuffer.BltFast(e.ClipRectangle.Left, e.ClipRectangle.Top, Wallpaper,
                                new GDRect(e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Right, e.ClipRectangle.Bottom));
                        }
                        else if (Variables.WallpaperOption == WallpaperMode.Smart)
                        {
                            // Smart panning gives each subpage an equal share of the extra
                            // wallpaper width and follows the finger during a swipe. With a 960
                            // wide wallpaper, a 480 wide display and three subpages, Each is 240.
                            // Subpage 1 starts at Left 240, and a drag offset of -120 adds 60,
                            // giving 300. A single subpage shows the centre, here 240, and Left is
                            // clamped to the range from 0 to the extra width.
                            int Left = 0;
                            if ((pDesktop != null) && (pDesktop.SubPages.Count > 1))
                            {
                                int Each = (Wallpaper.Width - Display.Width) / (pDesktop.SubPages.Count - 1);
                                Left = (pDesktop.CurSPage * Each);
                                int SPL = pDesktop.SubPages.List[pDesktop.CurSPage].MouseMoveTopLeft.X;
                                if (SPL != 0)
                                {
                                    Left += (int)(((double)Each / Display.Width) * SPL * -1.0 + 0.5);
                                }
                            }
                            else
                            {
                                Left = Wallpaper.Width / 2 - Display.Width / 2;
                            }
                            if (Left < 0)
                                Left = 0;
                            if (Left > Wallpaper.Width - Display.Width)
                                Left = Wallpaper.Width - Display.Width;
                            Display.BackBuffer.Blt(new GDRect(e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Right, e.ClipRectangle.Bottom),
                                Wallpaper, new GDRect(Left + e.ClipRectangle.Left, e.ClipRectangle.Top, Left + e.ClipRectangle.Right, e.ClipRectangle.Bottom));
                        }
                    }
                    else
                        Display.BackBuffer.FillRect(Color.Black);
                }
                else if ((frmM.Pages.Count > 0) && (frmM.CurrentPage.Name == "pLockscreen") && (WallpaperLock != null))
                {
                    Display.BackBuffer.BltFast(e.ClipRectangle.Left, e.ClipRectangle.Top, WallpaperLock,
                        new GDRect(e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Right, e.ClipRectangle.Bottom));
                }
                else if ((frmM.Pages.Count > 0) && (frmM.CurrentPage.Name != "pDesktop") && (frmM.CurrentPage.Name != "pLockscreen"))
                    Display.BackBuffer.FillRect(ASkin.BGColor);
                else
                    Display.BackBuffer.FillRect(Color.Black);
            }
            // Loading screen. Before a display exists the window is filled black; afterwards the
            // loading bar is drawn into the back buffer and the whole buffer is blitted. The stage
            // text and the version label are then drawn with GDI directly on the window, centred
            // in the bottom 40 scaled units and at the top-left respectively.
            if (IsLoading)
            {
                if (Display == null)
                    e.Graphics.FillRectangle(new SolidBrush(Color.Black), Screen.PrimaryScreen.Bounds);
                else
                {
                    if (LoadingBar != null)
                        LoadingBar.DrawGfx(Display.BackBuffer, new Point(0, 0));
                    IntPtr hdc = e.Graphics.GetHdc();
                    IntPtr bufhdc = Display.BackBuffer.GetDC();
                    BitBlt(hdc, 0, 0, Width, Height, bufhdc, 0, 0, 0xCC0020/*SRCCOPY*/);
                    Display.BackBuffer.ReleaseDC(bufhdc);
                    e.Graphics.ReleaseHdc(hdc);
                }
                StringFormat sFormat = new StringFormat();
                sFormat.LineAlignment = StringAlignment.Center;
                sFormat.Alignment = StringAlignment.Center;
                e.Graphics.DrawString(LoadingString, new Font("Tahoma", 8, FontStyle.Regular),
                    new SolidBrush(Color.White), new Rectangle(0, AScale.Scale(AScale.FullHeight - 40), AScale.Scale(AScale.FullWidth), AScale.Scale(40)),
                    sFormat);
                sFormat.Alignment = StringAlignment.Near;
                sFormat.LineAlignment = StringAlignment.Near;
                e.Graphics.DrawString("Infinity " + Variables.Version, new Font("Tahoma", 8, FontStyle.Regular),
                    new SolidBrush(Color.White), new Rectangle(AScale.Scale(3), AScale.Scale(3), AScale.DFullWidth, AScale.Scale(25)),
                    sFormat);
                FinishInvalidate();
                return;
            }
            // Crossfade frame: the old snapshot is drawn opaque and the new one is blended on top
            // at 255 minus Anim_Transp, then the result is blitted. When transparency reaches
            // zero, both snapshots are released here as well as in CheckInvalidate.
            if (IsAnimating)
            {
                if (Anim_OldPage != null)
                    Display.BackBuffer.BltFast(0, 0, Anim_OldPage);
                if (Anim_NewPage != null)
                {
                    BltFastFX fx = new BltFastFX();
                    fx.Opacity = (uint)(255 - Anim_Transp);
                    Display.BackBuffer.BltFast(0, 0, Anim_NewPage, new GDRect(0, 0, Anim_NewPage.Width, Anim_NewPage.Height),
                        BltFastOptions.Opacity, ref fx);
                }
                IntPtr hdc = e.Graphics.GetHdc();
                IntPtr bufhdc = Display.BackBuffer.GetDC();
                BitBlt(hdc, 0, 0, Width, Height, bufhdc, 0, 0, 0xCC0020/*SRCCOPY*/);
                Display.BackBuffer.ReleaseDC(bufhdc);
                e.Graphics.ReleaseHdc(hdc);
                if (Anim_Transp <= 0)
                {
                    if (Anim_OldPage != null)
                    {
                        Anim_OldPage.Dispose();
                        Anim_OldPage = null;
                    }
                    if (Anim_NewPage != null)
                    {
                        Anim_NewPage.Dispose();
                        Anim_NewPage = null;
                    }
                    IsAnimating = false;
                }
                FinishInvalidate();
                return;
            }
            // The clock's text width is re-measured when it is still zero or when more than 120000
            // ms have passed since the last measurement.
            if (Environment.TickCount - LastTimeWidthMeasurement > 120000 || TimeWidth == 0)
            {
                TimeWidth = (int)e.Graphics.MeasureString(DateTime.Now.ToShortTimeString(), new Font("Tahoma", 9, FontStyle.Bold)).Width;
                LastTimeWidthMeasurement = Environment.TickCount;
            }
            IntPtr bmpHdc = IntPtr.Zero;
            // DoOnPaint composes the frame and hands back an open DC on the back buffer. GapiDraw
            // drawing needs that DC released, so an overlay loading bar is drawn in a gap between
            // releasing and reacquiring it. The bar is drawn over its dimmed background snapshot
            // when one exists.
            DoOnPaint(Display.BackBuffer, frmM.CurrentPage, frmM.CurrentSubpage, e.ClipRectangle, ref bmpHdc);
            if ((LoadingBar != null) && (LoadingBar.Visible))
            {
                Display.BackBuffer.ReleaseDC(bmpHdc);
                if (LoadingBarBackground != null)
                    Display.BackBuffer.BltFast(0, 0, LoadingBarBackground);
                LoadingBar.DrawGfx(Display.BackBuffer, new Point(0, 0));
                bmpHdc = Display.BackBuffer.GetDC();
            }
            // The whole form is always copied, whatever the clip, and the DC is released
            // afterwards.
            IntPtr hdc2 = e.Graphics.GetHdc();
            BitBlt(hdc2, 0, 0, Width, Height, bmpHdc, 0, 0, 0xCC0020/*SRCCOPY*/);
            Display.BackBuffer.ReleaseDC(bmpHdc);
            e.Graphics.ReleaseHdc(hdc2);
            FinishInvalidate();
        }

        /// <summary>
        /// Replaces the offscreen display with a new one at WindowSize. It is used when a DC cannot
        /// be obtained from the back buffer, and it forces a garbage collection so memory held by
        /// the old display is reclaimed before drawing resumes.
        /// </summary>
        private void ReinitDisplay()
        {
            Display.CloseDisplay();
            Display.Dispose();
            Display = null;
            Display = new GapiDisplay();
            Display.CreateOffscreenDisplay(WindowSize.Width, WindowSize.Height);
            GC.Collect();
        }

        /// <summary>
        /// Composes one frame of page thisP and subpage thisS onto Surface in two passes: GapiDraw
        /// bitmaps first, then GDI text through a Graphics on the surface's DC. The strips above
        /// and below the movable area are saved before the content is drawn and pasted back
        /// afterwards, so scrolled content cannot overdraw the header or footer. On return, hdc
        /// holds a DC that the caller must release; callers include OnPaint, ShowLoadingBar,
        /// CDropDown_MouseUp and ShowPage. If getting a DC fails, the display is reinitialized and
        /// the method returns early, leaving hdc as it was.
        /// </summary>
        private void DoOnPaint(GapiSurface Surface, APage thisP, ASubPage thisS, Rectangle ClipRectangle, ref IntPtr hdc)
        {
            if (Resizing)
                return;
            // On pages other than the desktop and the editing lock screen, the topmost controls
            // such as the taskbar are drawn before the content; the saved top strip then keeps
            // them intact.
            if (thisP.Name != "pDesktop")
                if (!((thisP.Name == "pLockscreen" && pLockscreen.EditMode)))
                {
                    frmM.DrawTopMost(Surface, ClipRectangle);
                    IntPtr topHdc = IntPtr.Zero;
                    try
                    {
                        topHdc = Surface.GetDC();
                    }
                    catch
                    {
                        ReinitDisplay();
                        return;
                    }
                    using (Graphics gfx = Graphics.FromHdc(topHdc))
                    {
                        frmM.DrawTopMost(gfx, ClipRectangle);
                    }
                    Surface.ReleaseDC(topHdc);
                }

            GapiSurface s = null;
            GapiSurface s2 = null;

            // The area above the movable region is copied into a temporary surface when the region
            // starts below the top and the clip reaches into it. This does not happen on the
            // desktop, on the editing lock screen or in a dropdown. If the allocation fails, s
            // stays null and the strip is simply not restored.
            if (thisS.MovableRect.Y > 0)
            {
                if ((ClipRectangle.Top < thisS.DMovableRect.Y) && (thisP.Name != "pDesktop"))
                    if (!(thisP.Name == "pLockscreen" && pLockscreen.EditMode))
                        if (thisS.Name != "sDropDown")
                        {
                            GDRect fromRect;
                            try
                            {
                                s = new GapiSurface(AScale.DFullWidth, thisS.DMovableRect.Y);
                                fromRect = new GDRect(0, 0, s.Width, s.Height);
                                s.Blt(fromRect, Surface, fromRect);
                            }
                            catch
                            {
                                if (s != null)
                                    try
                                    {
                                        s.Dispose();
                                    }
                                    catch { }
                                s = null;
                            }
                        }
            }
            // With the dock hidden, the area from the movable region's bottom to the screen bottom
            // is saved the same way; with the dock visible, the dock is redrawn later instead.
            if (!Dock.Visible)
            {
                if ((thisP.Name != "pLockscreen") || pLockscreen.EditMode)
                    if (thisS.Name != "sDropDown")
                    {
                        GDRect fromRect;
                            try
                            {
                                s2 = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight - thisS.DMovableRect.Bottom);
                                fromRect = new GDRect(0, thisS.DMovableRect.Bottom, s2.Width, AScale.DFullHeight);
                                s2.Blt(new GDRect(0, 0, s2.Width, s2.Height), Surface, fromRect);
                            }
                            catch
                            {
                                if (s2 != null)
                                    try
                                    {
                                        s2.Dispose();
                                    }
                                    catch { }
                                s2 = null;
                            }
                    }
            }

            // draw
            frmM.Draw(Surface, ClipRectangle);

            // alphabet
            if ((Alphabet != null) && (Alphabet.Visible))
                Alphabet.DrawGfx(Surface, new Point(0, 0));

            // The page indicator is drawn on every subpage except an open dropdown.
            if (thisS.Name != "sDropDown")
                Pages.DrawGfx(Surface, new Point(0, 0));

            // On the desktop and the editing lock screen, topmost controls are drawn after the
            // content, so bars stay above widgets without a saved strip.
            if ((thisP.Name == "pDesktop") || (thisP.Name == "pLockscreen" && pLockscreen.EditMode))
                frmM.DrawTopMost(Surface, ClipRectangle);

            try 
            {
                hdc = Surface.GetDC();
            }
            catch
            {
                ReinitDisplay();
                return;
            }
            // GDI pass for text. The Graphics is disposed in finally, so the DC stays valid for
            // the caller even if drawing throws.
            Graphics gfx2 = Graphics.FromHdc(hdc);
            try
            {
                frmM.Draw(gfx2, ClipRectangle);
                if ((Alphabet != null) && (Alphabet.Visible))
                    Alphabet.DrawText(gfx2, new Point(0, 0));
                if ((thisP.Name == "pDesktop") || (thisP.Name == "pLockscreen" && pLockscreen.EditMode))
                    frmM.DrawTopMost(gfx2, ClipRectangle);
            }
            finally
            {
                gfx2.Dispose();
            }

            // Pasting strips and drawing the dock and shadow are GapiDraw operations, so the DC is
            // released first and reacquired at the end. The branch also runs for ordinary pages
            // whose clip reaches the dock, even when nothing was saved.
            if (s != null || s2 != null || ((frmM.Pages.Count > 0) && (thisP.Name != "pDesktop") && (thisP.Name != "pLockscreen") &&
                (thisS.Name != "sDropDown") && (ClipRectangle.Bottom > Dock.DTop)))
            {
                Surface.ReleaseDC(hdc);
                if (s != null)
                {
                    Surface.BltFast(0, 0, s);
                    s.Dispose();
                    s = null;
                }
                if (s2 != null)
                {
                    Surface.BltFast(0, thisS.DMovableRect.Bottom, s2);
                    s2.Dispose();
                    s2 = null;
                }

                // The dock and the taskbar shadow appear only on ordinary pages, not on the
                // desktop, the lock screen or the notifications page. The dock is shifted by the
                // subpage's offset.
                if ((frmM.Pages.Count > 0) && (thisP.Name != "pDesktop") && (thisP.Name != "pLockscreen") && (thisP.Name != "pNotifications"))
                {
                    if ((ClipRectangle.Bottom > Dock.DTop) && Dock.Visible)
                        Dock.DrawGfx(Surface, thisS.MouseMoveTopLeft);

                    // taskbar shadow
                    GDRect FromRect = new GDRect(0, Taskbar.DBottom, AScale.DFullWidth, Taskbar.DBottom + TaskbarShadow.Height);
                    // Alpha-blends a band of the shadow image's height directly below the taskbar,
                    // across the full width.
                    Surface.AlphaBlt(ref FromRect, TaskbarShadow);
                }

                try
                {
                    hdc = Surface.GetDC();
                }
                catch { ReinitDisplay(); }
            }
        }

        /// <summary>
        /// One-shot: the timer turns itself off. Sliders, notification bars and numerics keep their
        /// press, since holding them is normal use. Otherwise the press is dropped, so the later
        /// release delivers no click, and the page's long-tap action runs.
        /// </summary>
        private void tmrLongTap_Tick(object sender, EventArgs e)
        {
            tmrLongTap.Enabled = false;
            if ((MouseDownCtrl is CSlider) || (MouseDownCtrl is pNotifications.CBar) ||
                (MouseDownCtrl is CNumeric))
                return;
            MouseDownCtrl = null;
            frmM.CurrentPage.LongTap();
        }

        /// <summary>
        /// Holding the dock for 600 ms drops the press and shows the desktop's subpage whose
        /// identifier is "000".
        /// </summary>
        private void tmrCenterDot_Tick(object sender, EventArgs e)
        {
            tmrCenterDot.Enabled = false;
            MouseDownCtrl = null;
            ShowPage(frmM.PageID("pDesktop"), frmM.Pages.List[frmM.PageID("pDesktop")].SubPageID("000"));
        }

        /// <summary>
        /// Runs one startup stage per tick, so the loading screen can repaint between stages. The
        /// progress bar is created on the first tick after the display exists, with Max 7 and Value
        /// 1, and advances once per tick after that. Stages, in order: display, hook thread and
        /// power watcher; wallpapers and shared graphics; widgets and softkeys; taskbar, dock,
        /// clock, page indicator, desktop and taskbar window; start menu; contacts; messages;
        /// alphabet, event watcher and SMS box. The next tick ends loading and stops the timer.
        /// </summary>
        private void tmrStart_Tick(object sender, EventArgs e)
        {
            if ((Display != null) && (LoadingBar == null))
            {
                LoadingBar = new CProgress();
                LoadingBar.Max = 7;
                LoadingBar.Value = 1;
                LoadingBar.Rectangle = new Rectangle(AScale.FullWidth / 2 - LoadingBar.Width / 2, AScale.FullHeight - 44 - LoadingBar.Height, LoadingBar.Width, LoadingBar.Height);
                LoadingBar.ValueChanged += new ValueChangedHandler(LoadingBar_ValueChanged);
                LoadingBar.VisibilityChanged += new VisibilityHandler(LoadingBar_VisibilityChanged);
            }
            else if (LoadingBar != null)
                LoadingBar.Value++;
            if (LoadingStage == 0)
            {
                WindowSize = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
                Display = new GapiDisplay();
                Display.CreateOffscreenDisplay(Width, Height);
                hookthr = new AHookThread(this);
                pwrManager = new APowerManager();
                pwrManager.PowerChanged += new PowerChangedHandler(pwrManager_PowerChanged);
                pwrManager.Start();

                LoadingString = "Loading wallpaper";
            }
            else if (LoadingStage == 1)
            {
                Wallpaper = ASkin.InitWallpaper(Variables.Wallpaper, false, Variables.WallpaperOption);
                SharedGraphics.Load();
                WallpaperLock = ASkin.InitWallpaper(Variables.WallpaperLock, false, Variables.LockedWallpaperOption);

                LoadingString = "Loading widgets";
            }
            else if (LoadingStage == 2)
            {
                AWidgets.LoadWidgets();
                ASoftkeys.LoadSoftkeys();
                LoadingString = "Loading desktop";
            }
            else if (LoadingStage == 3)
            {
                Taskbar = new CTaskbar();
                // Taskbar height is 26 units, unless the configured height equals 18 scaled, in
                // which case it is 18.
                ASkin.TaskbarHeight = 26;
                if (Variables.TaskbarHeight == AScale.Scale(18))
                    ASkin.TaskbarHeight = 18;
                Taskbar.Rectangle = new Rectangle(0, 0, AScale.FullWidth, ASkin.TaskbarHeight);
                Taskbar.MouseUp += new MouseUpHandler(Taskbar_MouseUp);
                frmM.TopMost.Add(Taskbar);
                Dock = new CDock();
                // The dock is a 60-unit column on the right edge in landscape and a 60-unit row
                // along the bottom in portrait; frmMain_Resize repeats this placement.
                if (AScale.IsLandscape)
                    Dock.Rectangle = new Rectangle(AScale.FullWidth - 60, 0, 60, AScale.FullHeight);
                else
                    Dock.Rectangle = new Rectangle(0, (AScale.FullHeight - 60), AScale.FullWidth, 60);
                Dock.MouseUp += new MouseUpHandler(Dock_MouseUp);
                Dock.MouseDown += new MouseDownHandler(Dock_MouseDown);
                frmM.TopMost.Add(Dock);
                lblTime = new CLabel();
                lblTime.Text = DateTime.Now.ToShortTimeString();
                lblTime.VAlign = TextVAlignment.Middle;
                lblTime.HAlign = TextHAlignment.Center;
                lblTime.Font = new Font("Tahoma", 9, FontStyle.Bold);
                // The clock label is 58 units wide and centred on the taskbar, starting 29 units
                // left of the middle.
                lblTime.Rectangle = new Rectangle(AScale.FullWidth / 2 - 29, 0, 58, ASkin.TaskbarHeight);
                lblTime.Color = CustomColor.GetBrush("TaskbarClock", ASkin.ForeColor2);
                frmM.TopMost.Add(lblTime);
                Pages = new CPages();
                Pages.Rectangle = new Rectangle(0, (AScale.FullHeight - 65), AScale.FullWidth, 15);
                TaskbarShadow = ASkin.PNGFromFile("main\\task_shadow");

                pDesktop = new pDesktop();
                pDesktop.Name = "pDesktop";
                frmM.Pages.Add(pDesktop);

                // The taskbar window is shown once and hidden immediately, so it exists before
                // tmrSecond_Tick starts showing it over other applications.
                frmTaskbar = new TaskbarForm(this);
                frmTaskbar.Show();
                frmTaskbar.HideForm();
                LoadingString = "Loading startmenu";
            }
            else if (LoadingStage == 4)
            {
                pStart = new pStartmenu();
                pStart.Load();
                frmM.Pages.Add(pStart);
                LoadingString = "Loading contacts";
            }
            else if ((LoadingStage == 5))
            {
                ContactList.LoadContacts();
                LoadingString = "Loading messages";
            }
            else if ((LoadingStage == 6))
            {
                SMS.LoadMessages();
                LoadingString = "Finishing";
            }
            else if (LoadingStage == 7)
            {
                Alphabet = new CAlphabet();
                Alphabet.Visible = false;
                Alphabet.Rectangle = new Rectangle(AScale.FullWidth - 35, ASkin.TaskbarHeight + 2, 35, AScale.FullHeight - 60 - ASkin.TaskbarHeight - 4);

                MyEvents = new AEvents();
                MyEvents.InCallChanged += new InCallChangedHandler(MyEvents_InCallChanged);
                MyEvents.VolumeModeChanged += new ChangedEventHandler(MyEvents_VolumeModeChanged);
                MyEvents.BTChanged += new ChangedEventHandler(MyEvents_BTChanged);
                MyEvents.Start();

                pSMS.txtSMSSend = new pSMS.CSMSSend();
                pSMS.txtSMSSend.HeightChanged += new HeightChangedHandler(txtSMSSend_HeightChanged);
            }
            else
            {
                LoadingString = "";
                IsLoading = false;
                tmrStart.Enabled = false;
            }
            LoadingStage++;
            FullInvalidate();
            // The counter passing 30 also ends loading, as a second stop besides the final stage.
            if (LoadingStage > 30)
            {
                IsLoading = false;
                tmrStart.Enabled = false;
            }
            // Once loading has finished, a failure message left by the hook is shown once and then
            // cleared.
            if ((!IsLoading) && (AHook.FailureMessage.Length > 0))
            {
                MessageBox.Show(AHook.FailureMessage, "Infinity");
                AHook.FailureMessage = "";
            }
        }

        /// <summary>
        /// When the loading bar is hidden, the dimmed background snapshot taken by ShowLoadingBar
        /// is released.
        /// </summary>
        private void LoadingBar_VisibilityChanged(object sender)
        {
            if ((!LoadingBar.Visible) && (LoadingBarBackground != null))
            {
                LoadingBarBackground.Dispose();
                LoadingBarBackground = null;
            }
        }

        /// <summary>
        /// A Bluetooth change repaints the taskbar on this form and on the taskbar window, since
        /// either may be visible.
        /// </summary>
        void MyEvents_BTChanged(object sender)
        {
            DoInvalidateTaskbar();
            frmTaskbar.DoInvalidate();
        }

        void MyEvents_VolumeModeChanged(object sender)
        {
            DoInvalidateTaskbar();
            frmTaskbar.DoInvalidate();
        }

        /// <summary>
        /// Opens a modal-looking progress overlay. The current screen is rendered into
        /// LoadingBarBackground (background plus DoOnPaint), and a black surface is blended over it
        /// at opacity 128 to darken it by about half. The bar is then centred with the given
        /// maximum and value 0. It does nothing before startup has created the bar.
        /// </summary>
        public override void ShowLoadingBar(int MaxValue)
        {
            if (LoadingBar == null)
                return;
            if (LoadingBarBackground != null)
            {
                LoadingBarBackground.Dispose();
                LoadingBarBackground = null;
            }
            Rectangle ClipRectangle = new Rectangle(0, 0, AScale.DFullWidth, AScale.DFullHeight);
            LoadingBarBackground = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight);
            if ((frmM.Pages.Count < 1) || (frmM.CurrentPage.Name == "pDesktop"))
            {
                if (Wallpaper != null)
                {
                    if (Variables.WallpaperOption != WallpaperMode.Smart)
                    {
                        LoadingBarBackground.BltFast(ClipRectangle.Left, ClipRectangle.Top, Wallpaper,
                            new GDRect(ClipRectangle.Left, ClipRectangle.Top, ClipRectangle.Right, ClipRectangle.Bottom));
                    }
                    else if (Variables.WallpaperOption == WallpaperMode.Smart)
                    {
                        int Left = 0;
                        if ((pDesktop != null) && (pDesktop.SubPages.Count > 1))
                        {
                            int Each = (Wallpaper.Width - Display.Width) / (pDesktop.SubPages.Count - 1);
                            Left = (pDesktop.CurSPage * Each);
                            int SPL = pDesktop.SubPages.List[pDesktop.CurSPage].MouseMoveTopLeft.X;
                            if (SPL != 0)
                            {
                                Left += (int)(((double)Each / Display.Width) * SPL * -1.0 + 0.5);
                            }
                        }
                        else
                        {
                            Left = Wallpaper.Width / 2 - Display.Width / 2;
                        }
                        if (Left < 0)
                            Left = 0;
                        if (Left > Wallpaper.Width - Display.Width)
                            Left = Wallpaper.Width - Display.Width;
                        LoadingBarBackground.Blt(new GDRect(ClipRectangle.Left, ClipRectangle.Top, ClipRectangle.Right, ClipRectangle.Bottom),
                            Wallpaper, new GDRect(Left + ClipRectangle.Left, ClipRectangle.Top, Left + ClipRectangle.Right, ClipRectangle.Bottom));
                    }
                }
            }
            else if ((frmM.Pages.Count > 0) && (frmM.CurrentPage.Name == "pLockscreen") && (WallpaperLock != null))
            {
                LoadingBarBackground.BltFast(ClipRectangle.Left, ClipRectangle.Top, WallpaperLock,
                    new GDRect(ClipRectangle.Left, ClipRectangle.Top, ClipRectangle.Right, ClipRectangle.Bottom));
            }
            else if ((frmM.Pages.Count > 0) && (frmM.CurrentPage.Name != "pDesktop") && (frmM.CurrentPage.Name != "pLockscreen"))
                LoadingBarBackground.FillRect(ASkin.BGColor);
            IntPtr hdc = IntPtr.Zero;
            DoOnPaint(LoadingBarBackground, frmM.CurrentPage, frmM.CurrentSubpage, new Rectangle(0, 0, AScale.DFullWidth, AScale.DFullHeight), ref hdc);
            LoadingBarBackground.ReleaseDC(hdc);
            using (GapiSurface shad = new GapiSurface(LoadingBarBackground.Width, LoadingBarBackground.Height))
            {
                shad.FillRect(Color.Black);
                BltFastFX fx;
                fx = new BltFastFX();
                fx.Opacity = 128;
                LoadingBarBackground.BltFast(0, 0, shad, new GDRect(0, 0, shad.Width, shad.Height),
                    BltFastOptions.Opacity, ref fx);
            }
            // From here on OnPaint draws the dimmed snapshot and the bar instead of the live page;
            // MouseDown and MouseUp ignore input while the bar is visible.
            LoadingBar.Max = MaxValue;
            LoadingBar.Value = 0;
            LoadingBar.Rectangle = new Rectangle(AScale.FullWidth / 2 - LoadingBar.Width / 2, AScale.FullHeight / 2 - LoadingBar.Height / 2, LoadingBar.Width, LoadingBar.Height);
            LoadingBar.Visible = true;
            DoInvalidate();
        }

        /// <summary>
        /// When the value reaches Max, there is a 20 ms pause, the bar is hidden and the whole form
        /// is repainted; otherwise only the bar's rectangle is repainted. Outside startup, pending
        /// messages are pumped first, so paints are processed while the caller keeps the UI thread
        /// busy with its work.
        /// </summary>
        private void LoadingBar_ValueChanged(object sender)
        {
            if ((LoadingBar.Visible) && (LoadingBar.Value >= LoadingBar.Max))
            {
                if (!IsLoading)
                    Application.DoEvents();
                Thread.Sleep(20);
                LoadingBar.Visible = false;
                DoInvalidate();
            }
            else if (LoadingBar.Visible)
            {
                if (!IsLoading)
                    Application.DoEvents();
                try
                {
                    Invalidate(LoadingBar.DRectangle);
                }
                catch
                {
                    DoInvalidate();
                }
            }
        }

        /// <summary>
        /// During a call the hook thread is disabled and an active lock screen is removed; after
        /// the call the hook is re-enabled.
        /// </summary>
        void MyEvents_InCallChanged()
        {
            if (MyEvents.InCall)
            {
                hookthr.Enabled = false;
                if (pLockscreen.IsLocked)
                    Unlock();
            }
            else
            {
                hookthr.Enabled = true;
            }
        }

        /// <summary>
        /// On any power change, textbox focus is cleared whatever TurnedOff says. With auto-lock
        /// enabled, the lock screen is shown and the form is brought to the foreground.
        /// </summary>
        private void pwrManager_PowerChanged(object sender, bool TurnedOff)
        {
            RemoveTextbox();
            if (Variables.AutoLock)
            {
                Lock();
                SetForegroundWindow(hWnd);
            }
        }

        /// <summary>
        /// Arms the dock hold timer, except on the lock screen. MouseUp disarms it, so only a 600
        /// ms hold triggers the jump to the desktop.
        /// </summary>
        private void Dock_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            if (frmM.CurrentPage.Name != "pLockscreen")
                tmrCenterDot.Enabled = true;
        }

        /// <summary>
        /// The dock has three zones. A horizontal dock maps the left 57 scaled pixels to the page's
        /// left button and the right 57 to its right button; a vertical dock uses the top 86 and
        /// the bottom 60. On a 480 wide bottom dock, a tap at x 30 is left, 460 is right and 240 is
        /// the centre.
        /// </summary>
        private void Dock_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if ((Dock.Width >= Dock.Height && e.X < AScale.Scale(57)) || (Dock.Width < Dock.Height && e.Y < AScale.Scale(86)))
            {
                frmM.CurrentPage.LeftButton();
                return;
            }
            else if ((Dock.Width >= Dock.Height && e.X > AScale.DFullWidth - AScale.Scale(57)) || (Dock.Width < Dock.Height && e.Y > AScale.DFullHeight - AScale.Scale(60)))
            {
                frmM.CurrentPage.RightButton();
                return;
            }

            // A centre tap resets any scroll or swipe offset. It then navigates: from the lock
            // screen to the options page, leaving edit mode; from the widget browser to the
            // previous page; from other pages to the desktop; and from the desktop to the start
            // menu at its current subpage, after refreshing its cache.
            if (IsYMoving)
                frmM.CurrentSubpage.MouseMoveTopLeft.Y = 0;
            if (IsXMoving)
                frmM.CurrentSubpage.MouseMoveTopLeft.X = 0;
            if (frmM.CurrentPage.Name == "pLockscreen")
            {
                pLockscreen.EditMode = false;
                ShowPage(frmM.PageID("pOptions"));
            }
            else if (frmM.CurrentPage.Name == "pWidgetBrowser")
            {
                ShowPage(frmM.LastPage);
            }
            else if (frmM.CurrentPage.Name != "pDesktop")
            {
                ShowPage(frmM.PageID("pDesktop"));
            }
            else
            {
                pStart.Check();
                pStart.CacheStartmenu();
                ShowPage(frmM.PageID("pStartmenu"), pStart.CurSPage);
            }
            SetForegroundWindow(Handle);
        }

        /// <summary>
        /// Opens the notifications. When the tap came from the taskbar window shown over another
        /// application, the main form is brought to the front.
        /// </summary>
        public void Taskbar_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Notifications.Show();
            if (sender == frmTaskbar)
                SetForegroundWindow(Handle);
        }

        /// <summary>
        /// Marshals textbox unfocusing to the UI thread; any Invoke failure is ignored.
        /// </summary>
        public override void RemoveTextbox()
        {
            try
            {
                Invoke(OnTextboxRemove);
            }
            catch { }
        }

        /// <summary>
        /// Ignored during startup, behind the loading bar and during a crossfade. A new press
        /// interrupts motion: a swipe already past a quarter width commits its subpage change at
        /// once, any fling stops, and the previous press is forgotten.
        /// </summary>
        private void frmMain_MouseDown(object sender, MouseEventArgs e)
        {
            if ((tmrStart.Enabled) || ((LoadingBar != null) && (LoadingBar.Visible)) || IsAnimating)
                return;
            SlideStart = new Point(0, 0);
            SlidePosStart = new Point(0, 0);
            IsMouseDown = true;
            if (IsXMoving)
            {
                int x = frmM.CurrentSubpage.MouseMoveTopLeft.X;
                if ((x < -(AScale.DFullWidth / 4)) && (frmM.CurrentPage.CurSPage < frmM.CurrentPage.SubPages.Count - 1))
                    frmM.CurrentPage.CurSPage++;
                else if ((x > AScale.DFullWidth / 4) && (frmM.CurrentPage.CurSPage > 0))
                    frmM.CurrentPage.CurSPage--;
            }
            IsXMoving = false;
            IsYMoving = false;
            Speed = 0;
            ASubPage CurS = frmM.CurrentSubpage;
            APage CurP = frmM.CurrentPage;
            MouseDownCtrl = null;
            // The hit area is a 12 scaled pixel square starting 3 pixels up and left of the
            // finger, so near misses still hit. A tap at (100,200) at scale 1 tests (97,197) to
            // (109,209).
            Rectangle MouseRect = new Rectangle(e.X - AScale.Scale(3), e.Y - AScale.Scale(3),
                AScale.Scale(12), AScale.Scale(12));
            // Outside a dropdown, the first hit in this order gets the press and the method
            // returns: the alphabet bar (portrait only), then the form's topmost list, the page's
            // topmost list and the subpage's topmost list. Pressing anything other than a textbox
            // also unfocuses textboxes.
            if (CurS.Name != "sDropDown")
            {
                if ((!AScale.IsLandscape) && (Alphabet != null) && (Alphabet.Visible) &&
                    (MouseRect.IntersectsWith(Alphabet.DRectangle)))
                {
                    Alphabet.OnMouseDown(e, false);
                    Invalidate();
                    MouseDownCtrl = Alphabet;
                    RemoveTextbox();
                    return;
                }
                for (int i = 0; i < frmM.TopMost.Count; i++)
                {
                    AControl Ctrl = frmM.TopMost.List[i];
                    if (Ctrl == null) break;

                    if ((Ctrl.Visible) && (!Ctrl.Disabled) && (MouseRect.IntersectsWith(Ctrl.DRectangle)))
                    {
                        if ((Pages != null) || (Ctrl != Pages))
                        {
                            Ctrl.OnMouseDown(e, false);
                            Invalidate(Ctrl.DRectangle);
                            MouseDownCtrl = Ctrl;
                            if (!(MouseDownCtrl is CTextbox))
                                RemoveTextbox();
                            return;
                        }
                    }
                }
                for (int i = 0; i < CurP.TopMost.Count; i++)
                {
                    AControl Ctrl = CurP.TopMost.List[i];
                    if (Ctrl == null) break;

                    if ((Ctrl.Visible) && (!Ctrl.Disabled) && (MouseRect.IntersectsWith(Ctrl.DRectangle)))
                    {
                        Ctrl.OnMouseDown(e, false);
                        Invalidate(Ctrl.DRectangle);
                        MouseDownCtrl = Ctrl;
                        if (!(MouseDownCtrl is CTextbox))
                            RemoveTextbox();
                        return;
                    }
                }
                for (int i = 0; i < CurS.TopMost.Count; i++)
                {
                    AControl Ctrl = CurS.TopMost.List[i];
                    if (Ctrl == null) break;

                    if ((Ctrl.Visible) && (!Ctrl.Disabled) && (MouseRect.IntersectsWith(Ctrl.DRectangle)))
                    {
                        Ctrl.OnMouseDown(e, false);
                        Invalidate(Ctrl.DRectangle);
                        MouseDownCtrl = Ctrl;
                        if (!(MouseDownCtrl is CTextbox))
                            RemoveTextbox();
                        return;
                    }
                }
            }

            // A press in the scroll area records SlideStart in content coordinates: a tap at
            // (100,200) with the content scrolled by -300 gives (100,500). The first movable
            // control under the finger receives the press with coordinates translated into content
            // space, and the long-tap timer starts.
            if (MouseRect.IntersectsWith(CurS.DMovableRect))
            {
                SlideStart = new Point(e.X - CurS.MouseMoveTopLeft.X, e.Y - CurS.MouseMoveTopLeft.Y);
                if (CurS.Movable.Count > 0)
                {
                    for (int i = 0; i < CurS.Movable.List.Length; i++)
                    {
                        AControl Ctrl = CurS.Movable.List[i];
                        if (Ctrl == null) break;
                        if (Ctrl.Visible && !Ctrl.Disabled && MouseRect.IntersectsWith(new Rectangle(Ctrl.DLeft + CurS.MouseMoveTopLeft.X,
                            Ctrl.DTop + CurS.MouseMoveTopLeft.Y, Ctrl.DWidth, Ctrl.DHeight)))
                        {
                            MouseEventArgs e2 = new MouseEventArgs(e.Button, 1, e.X - CurS.MouseMoveTopLeft.X, e.Y - CurS.MouseMoveTopLeft.Y, 0);
                            Ctrl.OnMouseDown(e2, true);
                            Rectangle UpdateRect = new Rectangle(Ctrl.DLeft + CurS.MouseMoveTopLeft.X, Ctrl.DTop + CurS.MouseMoveTopLeft.Y, Ctrl.DWidth, Ctrl.DHeight);
                            UpdateRect.Intersect(CurS.DMovableRect);
                            Invalidate(Ctrl.SRectangle(CurS.MouseMoveTopLeft));
                            MouseDownCtrl = Ctrl;
                            SlidePosStart = new Point(Ctrl.DLeft, Ctrl.DTop);
                            break;
                        }
                    }
                }
                tmrLongTap.Enabled = true;
            }
            // Sticky controls are tested on every subpage except a dropdown that already has a
            // pressed item. A sticky hit replaces a movable hit as the pressed control.
            if ((CurS.Name != "sDropDown") || (MouseDownCtrl == null))
                if (CurS.Sticky.Count > 0)
                {
                    for (int i = 0; i < CurS.Sticky.Count; i++)
                    {
                        AControl Ctrl = CurS.Sticky.List[i];
                        if (Ctrl == null) break;
                        if (Ctrl.Visible && !Ctrl.Disabled && MouseRect.IntersectsWith(Ctrl.DRectangle))
                        {
                            Ctrl.OnMouseDown(e, false);
                            Invalidate(Ctrl.DRectangle);
                            MouseDownCtrl = Ctrl;
                            break;
                        }
                    }
                }
            if (!(MouseDownCtrl is CTextbox))
                RemoveTextbox();
        }

        private void frmMain_MouseMove(object sender, MouseEventArgs e)
        {
            // A pointer can move without a press (a touch screen cannot), so only a held finger counts.
            if ((tmrStart.Enabled) || IsAnimating || !IsMouseDown)
                return;
            // Move routing, in order: the lock slider while locked, the alphabet bar, nothing else
            // while locked, a pressed slider (repainting its row across the full width), a slider
            // inside a notification bar, widget dragging, edit-mode drag and drop, and finally
            // scrolling or swiping.
            APage CurP = frmM.CurrentPage;
            ASubPage CurS = frmM.CurrentSubpage;
            if ((MouseDownCtrl is pLockscreen.CLockSlider) && (pLockscreen.IsLocked))
            {
                ((pLockscreen.CLockSlider)MouseDownCtrl).MouseMove(e);
                Invalidate(MouseDownCtrl.DRectangle);
                return;
            }
            if (MouseDownCtrl is CAlphabet)
            {
                ((CAlphabet)MouseDownCtrl).MouseMove(e.Y);
                Invalidate();
                return;
            }
            if (pLockscreen.IsLocked)
            {
                return;
            }
            if (MouseDownCtrl is CSlider)
            {
                ((CSlider)MouseDownCtrl).MouseMove(e);
                Invalidate(new Rectangle(CurS.MouseMoveTopLeft.X, MouseDownCtrl.DTop + CurS.MouseMoveTopLeft.Y, AScale.DFullWidth, MouseDownCtrl.DHeight));
                return;
            }
            if (MouseDownCtrl is pNotifications.CBar)
            {
                AControl Ctrl = ((pNotifications.CBar)MouseDownCtrl).GetControl(new MouseEventArgs(MouseButtons.Left, 1,
                    e.X - CurS.MouseMoveTopLeft.X, e.Y - CurS.MouseMoveTopLeft.Y, 0));
                if (Ctrl is CSlider)
                {
                    ((CSlider)Ctrl).MouseMove(e);
                    DoInvalidate();
                    return;
                }
            }
            // Widget drag on the desktop or the editing lock screen. The long-tap timer is
            // cancelled once the finger leaves a 10 scaled pixel box around the press; until then
            // the widget stays put.
            if (APlugin.EditMode && !APlugin.DeleteMode)
                if (MouseDownCtrl != null)
                    if ((CurP.Name == "pDesktop") || ((CurP.Name == "pLockscreen") && pLockscreen.EditMode))
                        if (MouseDownCtrl is APlugin)
                        {
                            if (tmrLongTap.Enabled)
                            {
                                if (e.X > SlideStart.X && e.X - SlideStart.X > AScale.Scale(10))
                                    tmrLongTap.Enabled = false;
                                else if (e.X < SlideStart.X && SlideStart.X - e.X > AScale.Scale(10))
                                    tmrLongTap.Enabled = false;
                                if (e.Y > SlideStart.Y && e.Y - SlideStart.Y > AScale.Scale(10))
                                    tmrLongTap.Enabled = false;
                                else if (e.Y < SlideStart.Y && SlideStart.Y - e.Y > AScale.Scale(10))
                                    tmrLongTap.Enabled = false;
                            }
                            if (!tmrLongTap.Enabled)
                            {
                                int x, y;
                                int gx, gy;
                                y = e.Y - SlideStart.Y;
                                x = e.X - SlideStart.X;
                                // The widget's new position snaps to a 5 scaled pixel grid and is
                                // clamped inside the movable area. Starting at (40,80) and moved
                                // by (13,-7) at scale 1, it lands at (55,75).
                                gx =  (int)(((double)(SlidePosStart.X + x ) / AScale.Scale(5)) + 0.5) * AScale.Scale(5);
                                gy =  (int)(((double)(SlidePosStart.Y + y ) / AScale.Scale(5)) + 0.5) * AScale.Scale(5);
                                if (gx < CurS.DMovableRect.Left)
                                    gx = CurS.DMovableRect.Left;
                                if (gx + MouseDownCtrl.DWidth > CurS.DMovableRect.Right)
                                    gx = CurS.DMovableRect.Right - MouseDownCtrl.DWidth;
                                if (gy < CurS.DMovableRect.Top)
                                    gy = CurS.DMovableRect.Top;
                                if (gy + MouseDownCtrl.DHeight > CurS.DMovableRect.Bottom)
                                    gy = CurS.DMovableRect.Bottom - MouseDownCtrl.DHeight;
                                MouseDownCtrl.DLeft = gx;
                                MouseDownCtrl.DTop = gy;
                                DoInvalidate();
                                return;
                            }
                        }
            // Drag and drop on ordinary pages in edit mode, for a pressed movable control. x and y
            // are the finger's displacement in content space.
            if (CurP.Name != "pDesktop")
                if (!((CurP.Name == "pLockscreen") && pLockscreen.EditMode))
                    if ((CurP.EditMode) && (MouseDownCtrl != null) && CurS.Movable.Contains(MouseDownCtrl))
                    {
                        int y, x;
                        int gx, gy;
                        y = e.Y - SlideStart.Y - CurS.MouseMoveTopLeft.Y;
                        x = e.X - SlideStart.X - CurS.MouseMoveTopLeft.X;
                        gx = (int)(((double)(SlidePosStart.X + x) / AScale.Scale(5)) + 0.5) * AScale.Scale(5);
                        gy = (int)(((double)(SlidePosStart.Y + y) / AScale.Scale(5)) + 0.5) * AScale.Scale(5);
                        // While the long tap is still pending, the page is asked whether a drag
                        // may start; a yes cancels the long tap. After that, the page decides on
                        // each move whether the control follows.
                        if ((!tmrLongTap.Enabled) || CurP.DragNDrop(x, y, false, MouseDownCtrl))
                        {
                            bool CancelClick = false;
                            if (tmrLongTap.Enabled)
                            {
                                CancelClick = true;
                                tmrLongTap.Enabled = false;
                            }
                            else
                                CancelClick = CurP.DragNDrop(x, y, true, MouseDownCtrl);
                            if (CancelClick)
                            {
                                // The control follows in unscaled units. With the finger in the
                                // top or bottom quarter of the area, the content auto-scrolls by
                                // 10 scaled pixels and the control moves with it. The offset is
                                // then clamped between zero and the value that shows the content's
                                // end.
                                MouseDownCtrl.Left = gx / AScale.Ratio;
                                MouseDownCtrl.Top = gy / AScale.Ratio;
                                if (e.Y < CurS.DMovableRect.Top + CurS.DMovableRect.Height / 4)
                                {
                                    CurS.MouseMoveTopLeft.Y += AScale.Scale(10);
                                    if (CurS.MouseMoveTopLeft.Y < 0)
                                        MouseDownCtrl.Top -= 10;
                                }
                                if (e.Y > CurS.DMovableRect.Bottom - CurS.DMovableRect.Height / 4)
                                {
                                    CurS.MouseMoveTopLeft.Y -= AScale.Scale(10);
                                    if (CurS.DMovableRect.Bottom - CurS.MouseMoveTopLeft.Y < CurS.DGetNextMovableY2)
                                        MouseDownCtrl.Top += 10;
                                }
                                if (CurS.DMovableRect.Bottom - CurS.MouseMoveTopLeft.Y > CurS.DGetNextMovableY2)
                                    CurS.MouseMoveTopLeft.Y = CurS.DMovableRect.Bottom - CurS.DGetNextMovableY2;
                                if (0 < CurS.MouseMoveTopLeft.Y)
                                    CurS.MouseMoveTopLeft.Y = 0;
                                DoInvalidate();
                                return;
                            }
                        }
                    }
            // Only presses that began in the scroll area can scroll or swipe. y is the movement
            // since the offset was last applied, because each move adds y to the offset and the
            // next move subtracts it again.
            if ((SlideStart.X != 0) && (SlideStart.Y != 0))
            {
                int y = e.Y - SlideStart.Y - CurS.MouseMoveTopLeft.Y;
                // Vertical scrolling starts only when the content is taller than its area and the
                // finger has moved more than 5 percent of the screen height, for example 32 pixels
                // on a 640 high screen. Starting it cancels the long tap.
                if (!IsXMoving && !IsYMoving)
                    if ((CurS.DGetNextMovableY > CurS.DMovableRect.Bottom) &&
                            ((y >= 0 && y > (int)(0.05 * Screen.PrimaryScreen.Bounds.Height + 0.5)) ||
                            (y < 0 && -y > (int)(0.05 * Screen.PrimaryScreen.Bounds.Height + 0.5))))
                    {
                        IsYMoving = true;
                        tmrLongTap.Enabled = false;
                    }
                if (IsYMoving)
                {
                    int TickCount2 = System.Environment.TickCount;
                    double Y = 0;
                    int TimeDiff = 0;
                    // The speed sample is the finger movement since the previous sample, times
                    // 1.9, and is positive when the finger moves up. The first call finds
                    // LastSpeed zero and stores a zero sample that only sets the time base.
                    if (LastSpeed > 0)
                    {
                        Y = (SpeedPoint.Y - e.Y) * 1.9;
                        TimeDiff = TickCount2 - LastSpeed;
                    }
                    // A new sample replaces the stored one when there is no speed yet; when it
                    // points the same way and is at least as fast, or the stored one is older than
                    // 250 ms; or when it reverses by more than 15 percent of the stored speed.
                    // With Speed 60, a reverse of -6 is ignored and -12 is taken.
                    if (((Speed > 0 && Y > 0 && (Y >= Speed || (Y < Speed && TickCount2 - LastSpeed > 250))) ||
                        (Speed < 0 && Y < 0 && (Y <= Speed || (Y > Speed && TickCount2 - LastSpeed > 250)))) ||
                        (Speed == 0 || ((Speed > 0 && Y < 0 && -1.0 * Y / Speed > 0.15) ||
                                        (Speed < 0 && Y > 0 && Y / (-1.0 * Speed) > 0.15))))
                    {
                        Speed = Y;
                        SpeedUnit = TimeDiff;
                        LastSpeed = TickCount2;
                        SpeedPoint = new Point(e.X, e.Y);
                    }
                    // Once scrolling, the pressed state of every movable control is cleared and
                    // the press is dropped, so releasing the finger clicks nothing.
                    if (MouseDownCtrl != null)
                    {
                        for (int i = 0; i < CurS.Movable.List.Length; i++)
                        {
                            AControl Ctrl = CurS.Movable.List[i];
                            if (Ctrl == null) break;
                            Ctrl.Pressed = false;
                            if (Ctrl is CNumeric)
                                ((CNumeric)Ctrl).Pressed = false;
                        }
                        MouseDownCtrl = null;
                    }
                    CurS.MouseMoveTopLeft.Y += y;
                    if (!IsInvalidating)
                        CheckInvalidate();
                }
                // Horizontal swiping applies only when not scrolling vertically, on pages with
                // more than one subpage that allow sliding. It uses the same 5 percent of screen
                // height as the threshold.
                if (!IsYMoving && (frmM.CurrentPage.SubPages.Count > 1) && (CurP.AllowSlide))
                {
                    int x = e.X - SlideStart.X - CurS.MouseMoveTopLeft.X;
                    if ((!IsYMoving) && (!IsXMoving))
                        if ((x >= 0 && x > (int)(0.05 * Screen.PrimaryScreen.Bounds.Height + 0.5)) ||
                            (x < 0 && -x > (int)(0.05 * Screen.PrimaryScreen.Bounds.Height + 0.5)))
                        {
                            IsXMoving = true;
                            tmrLongTap.Enabled = false;
                        }
                    if (IsXMoving)
                    {
                        int TickCount2 = System.Environment.TickCount;
                        // The horizontal speed is sampled at most every 100 ms, as the absolute
                        // distance travelled since the last sample.
                        if (TickCount2 - LastSpeed > 100)
                        {
                            if (LastSpeed > 0)
                            {
                                Speed = SpeedPoint.X - e.X;
                                if (Speed < 0)
                                    Speed *= -1;
                                SpeedUnit = TickCount2 - LastSpeed;
                            }
                            LastSpeed = TickCount2;
                            SpeedPoint = new Point(e.X, e.Y);
                        }
                        if (MouseDownCtrl != null)
                        {
                            for (int i = 0; i < CurS.Movable.List.Length; i++)
                            {
                                AControl Ctrl = CurS.Movable.List[i];
                                if (Ctrl == null) break;
                                Ctrl.Pressed = false;
                                if (Ctrl is CNumeric)
                                    ((CNumeric)Ctrl).Pressed = false;
                            }
                            MouseDownCtrl = null;
                        }
                        CurS.MouseMoveTopLeft.X += x;
                        if (!IsInvalidating)
                            CheckInvalidate();
                    }
                }
            }
        }

        private void frmMain_MouseUp(object sender, MouseEventArgs e)
        {
            // While locked, a release snaps the lock slider back to the middle of the screen and
            // nothing else is handled.
            if ((tmrStart.Enabled) || ((LoadingBar != null) && (LoadingBar.Visible)) || IsAnimating)
                return;
            if (pLockscreen.IsLocked)
            {
                pLockscreen.CLockSlider.SlideLeft = AScale.FullWidth / 2;
                tmrLongTap.Enabled = false;
                DoInvalidate();
                return;
            }

            ASubPage CurS = frmM.CurrentSubpage;

            Rectangle MouseRect = new Rectangle(e.X, e.Y, 1, 1);
            // At the end of a widget drag (the long tap already cancelled), the press is dropped,
            // so the drop does not also open the widget's options.
            if (APlugin.EditMode && !APlugin.DeleteMode)
                if (!tmrLongTap.Enabled)
                    if (MouseDownCtrl != null)
                        if (MouseRect.IntersectsWith(CurS.DMovableRect))
                            if ((frmM.CurrentPage.Name == "pDesktop") || ((frmM.CurrentPage.Name == "pLockscreen") && pLockscreen.EditMode))
                            {
                                MouseDownCtrl = null;
                            }
            // Completes an edit-mode drag and drop on ordinary pages and drops the press so no
            // click follows.
            if (frmM.CurrentPage.Name != "pDesktop")
                if (!((frmM.CurrentPage.Name == "pLockscreen") && pLockscreen.EditMode))
                    if ((frmM.CurrentPage.EditMode) && (!tmrLongTap.Enabled) &&
                        (MouseDownCtrl != null) && (CurS.Movable.Contains(MouseDownCtrl)))
                    {
                        frmM.CurrentPage.DragNDropOver(MouseDownCtrl);
                        MouseDownCtrl = null;
                    }
            tmrLongTap.Enabled = false;
            tmrCenterDot.Enabled = false;
            // Clearing this lets CheckInvalidate begin stepping a fling on the next frame, which
            // the pending paint requests through FinishInvalidate.
            IsMouseDown = false;
            // The release point is a single pixel, tighter than the press area. Only the pressed
            // control receives the release, and only if the finger is still over it, so sliding
            // off cancels the click. In widget edit mode a tap deletes the widget in delete mode
            // or opens its options; other controls get OnMouseUp with content-space coordinates.
            for (int i = 0; i < CurS.Movable.List.Length; i++)
            {
                AControl Ctrl = CurS.Movable.List[i];
                if (Ctrl == null) break;
                MouseEventArgs e2 = new MouseEventArgs(e.Button, 1, e.X - CurS.MouseMoveTopLeft.X, e.Y - CurS.MouseMoveTopLeft.Y, 0);
                if (Ctrl.Visible && !Ctrl.Disabled && MouseRect.IntersectsWith(new Rectangle(Ctrl.DLeft +
                    CurS.MouseMoveTopLeft.X, Ctrl.DTop + CurS.MouseMoveTopLeft.Y, Ctrl.DWidth, Ctrl.DHeight)) && (MouseDownCtrl == Ctrl))
                {
                    if ((APlugin.EditMode) && (Ctrl is APlugin))
                    {
                        if (APlugin.DeleteMode)
                        {
                            CurS.Movable.Remove(Ctrl);
                            Invalidate();
                            break;
                        }
                        else
                        {
                            WidgetOptions.Show((APlugin)Ctrl);
                            break;
                        }
                    }
                    else
                    {
                        Ctrl.OnMouseUp(e2, true);
                        Invalidate(Ctrl.SRectangle(CurS.MouseMoveTopLeft));
                    }
                    break;
                }
                if (MouseDownCtrl == Ctrl)
                {
                    if (Ctrl.Pressed)
                        Ctrl.Pressed = false;
                }
                else
                    if (Ctrl.Pressed)
                        Ctrl.Pressed = false;
            }
            // Outside a dropdown, the form's and the subpage's topmost controls are released the
            // same way: the pressed one gets OnMouseUp if still under the finger, otherwise it
            // only loses its pressed state and is repainted.
            if (CurS.Name != "sDropDown")
            {
                // topmost on given subpage
                for (int i = 0; i < frmM.TopMost.Count; i++)
                {
                    AControl Ctrl = frmM.TopMost.List[i];
                    if (Ctrl == null) break;
                    if ((Ctrl.Visible) && (!Ctrl.Disabled) && (MouseRect.IntersectsWith(Ctrl.DRectangle)) && (MouseDownCtrl == Ctrl))
                    {
                        Ctrl.OnMouseUp(e, false);
                        Invalidate(Ctrl.DRectangle);
                        break;
                    }
                    if (MouseDownCtrl == Ctrl)
                    {
                        Ctrl.Pressed = false;
                        Invalidate(Ctrl.DRectangle);
                    }
                    else
                        if (Ctrl.Pressed)
                            Ctrl.Pressed = false;
                }
                for (int i = 0; i < CurS.TopMost.Count; i++)
                {
                    AControl Ctrl = CurS.TopMost.List[i];
                    if (Ctrl == null) break;
                    if ((Ctrl.Visible) && (!Ctrl.Disabled) && (MouseRect.IntersectsWith(Ctrl.DRectangle)) && (MouseDownCtrl == Ctrl))
                    {
                        Ctrl.OnMouseUp(e, false);
                        Invalidate(Ctrl.DRectangle);
                        break;
                    }
                    if (MouseDownCtrl == Ctrl)
                    {
                        Ctrl.Pressed = false;
                        Invalidate(Ctrl.DRectangle);
                    }
                    else
                        if (Ctrl.Pressed)
                            Ctrl.Pressed = false;
                }
            }
            // Sticky controls are released last, by the same rule.
            for (int i = 0; i < CurS.Sticky.Count; i++)
            {
                AControl Ctrl = CurS.Sticky.List[i];
                if (Ctrl == null) break;
                if ((Ctrl.Visible) && (!Ctrl.Disabled) && (MouseRect.IntersectsWith(Ctrl.DRectangle)) && (MouseDownCtrl == Ctrl))
                {
                    Ctrl.OnMouseUp(e, false);
                    Invalidate(Ctrl.DRectangle);
                    break;
                }
                if (MouseDownCtrl == Ctrl)
                {
                    Ctrl.Pressed = false;
                    Invalidate(Ctrl.DRectangle);
                }
                else
                    if (Ctrl.Pressed)
                        Ctrl.Pressed = false;
            }
        }
        /// <summary>
        /// The orientation is updated on every resize. The rebuild happens only after loading, with
        /// a display, while not closing and when the screen size actually changed.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            AScale.SetLandscape();
            if (IsLoading)
                return;
            if (Display == null)
                return;
            if (InfinityForm.IsClosing)
                return;
            if ((WindowSize.Height == Screen.PrimaryScreen.Bounds.Height) &&
                    (WindowSize.Width == Screen.PrimaryScreen.Bounds.Width))
            {
                return;
            }
            // With Resizing set, OnPaint and DoOnPaint skip drawing, so the pumped messages cannot
            // paint from the display and wallpapers while they are replaced.
            Resizing = true;
            Application.DoEvents();
            WindowSize = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            if (Wallpaper != null)
            {
                Wallpaper.Dispose();
                Wallpaper = null;
            }
            if (WallpaperLock != null)
            {
                WallpaperLock.Dispose();
                WallpaperLock = null;
            }
            Display.CloseDisplay();
            Display.Dispose();
            Display = null;
            Display = new GapiDisplay();
            Display.CreateOffscreenDisplay(WindowSize.Width, WindowSize.Height);
            GC.Collect();
            // reload graphics
            Wallpaper = ASkin.InitWallpaper(Variables.Wallpaper, false, Variables.WallpaperOption);
            WallpaperLock = ASkin.InitWallpaper(Variables.WallpaperLock, false, Variables.LockedWallpaperOption);
            // After the display and wallpapers are rebuilt, the scroll offset is reset, the bars
            // are laid out again for the new size and every subpage is marked unpositioned, so
            // each one lays itself out again when positioned. The theme page is also reloaded
            // before the current page is positioned.
            frmM.CurrentSubpage.MouseMoveTopLeft = new Point(0, 0);
            if (AScale.IsLandscape)
                Dock.Rectangle = new Rectangle(AScale.FullWidth - 60, 0, 60, AScale.FullHeight);
            else
                Dock.Rectangle = new Rectangle(0, (AScale.FullHeight - 60), AScale.FullWidth, 60);
            frmTaskbar.Size = new Size(AScale.DFullWidth, Variables.TaskbarHeight);
            Taskbar.Rectangle = new Rectangle(0, 0, AScale.FullWidth, Variables.TaskbarHeight / AScale.Ratio);
            lblTime.Rectangle = new Rectangle(0, 0, Taskbar.Width, Taskbar.Height);
            frmTaskbar.lblTime.Rectangle = new Rectangle(0, 0, Taskbar.Width, Taskbar.Height);
            frmTaskbar.btnClose.Rectangle = new Rectangle(AScale.FullWidth - 26, Variables.TaskbarHeight / AScale.Ratio / 2 - 9, 26, 18);
            Alphabet.Rectangle = new Rectangle(AScale.FullWidth - 35, ASkin.TaskbarHeight + 2, 35, AScale.FullHeight - 60 - ASkin.TaskbarHeight - 4);
            for (int i = 0; i < frmM.Pages.Count; i++)
            {
                APage P = frmM.Pages.List[i];
                if (P == null) break;
                for (int j = 0; j < P.SubPages.Count; j++)
                {
                    ASubPage S = P.SubPages.List[j];
                    if (S == null) break;
                    S.Positioned = false;
                }
            }
            if (frmM.CurrentPage.Name == "pTheme")
                   frmM.CurrentPage.Load();
            frmM.CurrentPage.Position();
            // reload paging
            frmM.CurrentPage.CurSPage = frmM.CurrentPage.CurSPage;
            Resizing = false;
            FullInvalidate();
            frmTaskbar.DoInvalidate();
        }

        /// <summary>
        /// Closing is cancelled unless the static IsClosing flag is set. Otherwise it stops the
        /// hook thread and power watcher, aborts the SMS loading threads, disposes the event
        /// watcher and every widget including its static resources, and stops the timers.
        /// </summary>
        private void frmMain_Closing(object sender, CancelEventArgs e)
        {
            if (!IsClosing)
            {
                e.Cancel = true;
                return;
            }
            if (hookthr != null)
            {
                hookthr.Running = false;
                hookthr = null;
            }
            if (SMS.LoadSentThread != null)
            {
                SMS.LoadSentThread.Abort();
                SMS.LoadSentThread = null;
            }
            if (SMS.LoadRcvdThread != null)
            {
                SMS.LoadRcvdThread.Abort();
                SMS.LoadRcvdThread = null;
            }
            if (pSMS.LoadSMSThread != null)
            {
                pSMS.LoadSMSThread.Abort();
                pSMS.LoadSMSThread = null;
            }
            if (pwrManager != null)
            {
                pwrManager.Stop();
                pwrManager = null;
            }
            if (!(MyEvents == null))
            {
                MyEvents.Dispose();
                MyEvents = null;
            }
            foreach(APlugin Widget in AWidgets.Widgets)
            {
                Widget.Dispose();
                Widget.DisposeStatic();
            }
            AWidgets.Widgets.Clear();
            IsInvalidating = false;
            tmrSecond.Enabled = false;
            tmrNotifications.Enabled = false;
            tmrStart.Enabled = false;
        }

        /// <summary>
        /// Collects garbage, then broadcasts WM_HIBERNATE to all top-level windows.
        /// </summary>
        private void DoHiberThread()
        {
            GC.Collect();
            SendMessage((IntPtr)HWND_BROADCAST, WM_HIBERNATE, 0, 0);
        }

        /// <summary>
        /// Remembers the current foreground window before showing the taskbar window, so the
        /// taskbar knows which application it appeared over.
        /// </summary>
        public override void ShowTaskbarWnd()
        {
            frmTaskbar.LastWindow = GetForegroundWindow();
            frmTaskbar.ShowForm();
        }

        /// <summary>
        /// Skipped until pages exist or while updates are suspended. Each half second it hides the
        /// system taskbar and keeps the taskbar window in step with the foreground window.
        /// </summary>
        private void tmrSecond_Tick(object sender, EventArgs e)
        {
            if ((frmM == null) || (frmM.Pages.Count < 1) || (Variables.DontUpdate))
                return;
            Functions.HideTaskbar(Variables.TaskbarHeight);
            IntPtr ForeWnd = GetForegroundWindow();
            // If the taskbar window is in front, it is hidden. If that leaves another application
            // in front, rather than this form, it is shown again and the rest of the tick is
            // skipped.
            if ((frmTaskbar != null) && (ForeWnd == frmTaskbar.Handle))
            {
                // taskbar -> desktop
                frmTaskbar.HideForm();
                ForeWnd = GetForegroundWindow();
                if (ForeWnd != Handle)
                {
                    frmTaskbar.ShowForm();
                    return;
                }
            }
            else if ((hWnd != ForeWnd) && (frmTaskbar != null) && (frmTaskbar.Handle != ForeWnd))
            {
                // other app running -> taskbar shall appear!
                if (frmTaskbar != null)
                {
                    frmTaskbar.ShowForm();
                    frmTaskbar.LastWindow = ForeWnd;
                }
            }
            // The clock text, and the notification date bar when present, are updated only when
            // the short time string changes. The repaint is limited to the clock, or covers the
            // whole form on the notifications page.
            bool Inval = false;
            if (!(lblTime == null))
                if (lblTime.Text != DateTime.Now.ToShortTimeString())
                {
                    lblTime.Text = DateTime.Now.ToShortTimeString();
                    if ((Notifications.pNotification != null) && (Notifications.pNotification.barDate != null))
                    {
                        Notifications.pNotification.barDate.RightText = DateTime.Now.ToShortTimeString();
                        Notifications.pNotification.barDate.Text = DateTime.Now.ToLongDateString();
                    }
                    Inval = true;
                }
            APage p = frmM.CurrentPage;
            if ((pLockscreen.IsLocked) && (MyEvents != null) && (MyEvents.InCall))
                Unlock();
            if (Inval)
            {
                if ((p != null) && (p.Name != "pNotifications"))
                    Invalidate(lblTime.DRectangle);
                else
                    Invalidate();
            }
            // Once the input panel is closed, the menu used to show it is removed.
            if ((Menu != null) && (!sip.Enabled))
                Menu = null;
            // Outside notifications and the locked lock screen, a hidden taskbar or dock is made
            // visible again, except for the dock on the SMS view, and the form is repainted if
            // anything changed.
            if ((p != null) && (p.Name != "pNotifications"))
            {
                if ((p.Name != "pLockscreen") || pLockscreen.EditMode)
                    if (!(Taskbar == null) && !(Dock == null))
                        if (!Taskbar.Visible || !Dock.Visible)
                        {
                            bool ShowBars = false;
                            if (!Taskbar.Visible)
                            {
                                Taskbar.Visible = true;
                                ShowBars = true;
                            }
                            if ((frmM.CurrentSubpage != null) && (frmM.CurrentSubpage.Name != "sSMSView") && !Dock.Visible)
                            {
                                Dock.Visible = true;
                                ShowBars = true;
                            }
                            if (ShowBars)
                                DoInvalidate();
                        }
            }
            if ((p != null) && (p.Name != "pNotifications"))
                Notifications.CheckTopMost();
        }

        /// <summary>
        /// Every 3 seconds, runs the notification watcher.
        /// </summary>
        private void tmrNotifications_Tick(object sender, EventArgs e)
        {
            ANotifications.Watcher();
        }

        public override void HideDock()
        {
            Dock.Visible = false;
        }

        public override void ShowDock()
        {
            Dock.Visible = true;
        }

        public override void ShowTaskbar()
        {
            Taskbar.Visible = true;
            lblTime.Visible = true;
        }

        /// <summary>
        /// The clock is a separate topmost control, so it is hidden and shown together with the
        /// taskbar.
        /// </summary>
        public override void HideTaskbar()
        {
            Taskbar.Visible = false;
            lblTime.Visible = false;
        }

        public override void HideNotifications()
        {
            Notifications.Hide();
        }

        /// <summary>
        /// Marks the start menu inactive, so the next ToggleStartmenu opens it.
        /// </summary>
        public override void ShowNotifications()
        {
            pStartmenu.IsActive = false;
            Notifications.Show();
        }

        /// <summary>
        /// The control panel page is created and added only on first use; it is reloaded on every
        /// call and shown at subpage 0.
        /// </summary>
        public override void ShowSettings()
        {
            if (pSettings == null)
            {
                pSettings = new pControlPanel();
                frmM.Pages.Add(pSettings);
            }
            pSettings.Load();
            ShowPage(frmM.PageID("pControlPanel"), 0);
        }

        public override void ShowStartmenu()
        {
            base.ShowStartmenu();
        }

        public override void HideStartmenu()
        {
            base.HideStartmenu();
        }

        /// <summary>
        /// ShowWnd is true only when this form is in front, and it is passed as the animation flag,
        /// so the crossfade runs only when visible. An empty start menu opens its selection
        /// dialogue first, and IsActive is flipped after the switch.
        /// </summary>
        public override void ToggleStartmenu()
        {
            bool ShowWnd = (GetForegroundWindow() == hWnd);
            if (pStartmenu.IsActive)
                ShowPage(frmM.PageID("pDesktop"), ShowWnd);
            else
            {
                pStart.CacheStartmenu();
                if (pStart.sStartmenu.Movable.Count < 1)
                    pStart.ShowSelectionDialogue();
                ShowPage(frmM.PageID("pStartmenu"), pStart.CurSPage, ShowWnd);
            }
            pStartmenu.IsActive = !pStartmenu.IsActive;
        }

        /// <summary>
        /// Unfocuses the previously focused textbox and opens the input panel. The layout handler
        /// is called directly, so it runs on every focus whether or not the panel's state changed.
        /// The textbox's native TextBox is then hosted on the form and focused, and exceptions from
        /// the panel are ignored.
        /// </summary>
        public override void CTextbox_GotFocus(object sender)
        {
            if ((FocusedControl != sender) && (FocusedControl is CTextbox))
                ((CTextbox)FocusedControl).Focused = false;
            FocusedControl = (AControl)sender;
                   
            try
            {
            sip.Enabled = true;
            sip_EnabledChanged(sip, new EventArgs());
            }
            catch {}
            if ((sender is CTextbox) && (!AControl.Owner.Controls.Contains(((CTextbox)sender).TextBox)))
            {
                AControl.Owner.Controls.Add(((CTextbox)sender).TextBox);
                ((CTextbox)sender).TextBox.Focus();
            }
            DoInvalidate();
        }

        /// <summary>
        /// Removes the native TextBox from the form and closes the input panel, running the layout
        /// handler directly.
        /// </summary>
        public override void CTextbox_LostFocus(object sender)
        {
            FocusedControl = null;
            if ((sender is CTextbox) && (AControl.Owner.Controls.Contains(((CTextbox)sender).TextBox)))
                AControl.Owner.Controls.Remove(((CTextbox)sender).TextBox);
            sip.Enabled = false;
            sip_EnabledChanged(sip, new EventArgs());
        }

        public override void CTextbox_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
        }

        /// <summary>
        /// Adjusts the layout to the input panel. On the SMS view, the send box sits just above the
        /// panel, or at the screen bottom when the panel closes. The scroll area runs from 40 units
        /// below the taskbar down to the box and is scrolled to its end: with area top 66, height
        /// 300 and content bottom 800, the offset is 66 - 800 + 300 = -434.
        /// </summary>
        private void sip_EnabledChanged(object sender, EventArgs e)
        {
            ASubPage CurS = frmM.CurrentSubpage;
            if (sip.Enabled)
            {
                Menu = mnuSIP;
                if (CurS.Name == "sSMSView")
                {
                    pSMS.txtSMSSend.DTop = sip.Bounds.Top - pSMS.txtSMSSend.DHeight;
                    CurS.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth,
                        pSMS.txtSMSSend.Top - ASkin.TaskbarHeight - 40);
                    CurS.MouseMoveTopLeft.Y = CurS.DMovableRect.Top - CurS.DGetNextMovableY + CurS.DMovableRect.Height;
                }
                else if ((frmM.CurrentPage != null) && (frmM.CurrentPage.Name != "pDesktop") &&
                    (FocusedControl != null) && (FocusedControl.DTop + FocusedControl.DHeight + frmM.CurrentSubpage.MouseMoveTopLeft.Y > sip.Bounds.Top))
                {
                    frmM.CurrentSubpage.MouseMoveTopLeft.Y = -FocusedControl.DTop + AScale.Scale(20);
                }
            }
            else
            {
                Menu = null;
                if (CurS.Name == "sSMSView")
                {
                    pSMS.txtSMSSend.Top = AScale.FullHeight - pSMS.txtSMSSend.Height;
                    CurS.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth,
                        pSMS.txtSMSSend.Top - ASkin.TaskbarHeight - 40);
                    CurS.MouseMoveTopLeft.Y = CurS.DMovableRect.Top - CurS.DGetNextMovableY + CurS.DMovableRect.Height;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// When the send box changes height, it is placed against the input panel or the screen
        /// bottom again. The SMS view's scroll area is then resized and scrolled to its end, as in
        /// sip_EnabledChanged.
        /// </summary>
        private void txtSMSSend_HeightChanged(object sender)
        {
            if (sip.Enabled)
                pSMS.txtSMSSend.DTop = sip.Bounds.Top - pSMS.txtSMSSend.DHeight;
            else
                pSMS.txtSMSSend.Top = AScale.FullHeight - pSMS.txtSMSSend.Height;
            ASubPage CurS = frmM.CurrentSubpage;
            // The box is also cleared before the SMS view is shown; another page keeps its layout.
            if (CurS.Name != "sSMSView") return;
            CurS.MovableRect = new Rectangle(0, ASkin.TaskbarHeight + 40, AScale.FullWidth,
                pSMS.txtSMSSend.Top - ASkin.TaskbarHeight - 40);
            CurS.MouseMoveTopLeft.Y = CurS.DMovableRect.Top - CurS.DGetNextMovableY + CurS.DMovableRect.Height;
        }

        public override void Lock()
        {
            Lockscreen.Show();
        }

        public override void Unlock()
        {
            Lockscreen.Hide();
        }

        public override void ReloadNotifications()
        {
            Notifications.ReloadNotifications();
        }

        /// <summary>
        /// Opens a dropdown as a temporary subpage. It does nothing when the list has no items. The
        /// current screen is rendered into the dropdown's background surface, the current subpage
        /// is kept in SubTemp, and the generated subpage takes its place. Every sticky control and
        /// item is hooked to CDropDown_End, and the selected item is marked.
        /// </summary>
        public override void CDropDown_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            CDropDown DDown = (CDropDown)sender;
            if (DDown.Items.Count < 1)
                return;
            droppedDown = DDown;
            if (DDown.Background != null)
            {
                DDown.Background.Dispose();
                DDown.Background = null;
            }
            DDown.Background = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight);
            Rectangle ClipRectangle = new Rectangle(0, 0, DDown.Background.Width, DDown.Background.Height);
            DDown.Background.FillRect(ASkin.BGColor);
            IntPtr hdc = IntPtr.Zero;
            DoOnPaint(DDown.Background, frmM.CurrentPage, frmM.CurrentSubpage, ClipRectangle, ref hdc);
            DDown.Background.ReleaseDC(hdc);
            DDown.SubTemp = frmM.CurrentSubpage;
            frmM.CurrentSubpage = DDown.CreateSubpage();
            for (int i = 0; i < frmM.CurrentSubpage.Sticky.Count; i++)
            {
                AControl Ctrl = frmM.CurrentSubpage.Sticky.List[i];
                if (Ctrl == null) break;
                Ctrl.MouseUp += new MouseUpHandler(CDropDown_End);
            }
            int ItemIndex = 0, ListBottom = 0;
            int SelectedBottom = 0;
            for (int i = 0; i < frmM.CurrentSubpage.Movable.Count; i++)
            {
                CDropDown.CDropDownItem Ctrl = (CDropDown.CDropDownItem)frmM.CurrentSubpage.Movable.List[i];
                if (Ctrl == null) break;
                Ctrl.MouseUp += new MouseUpHandler(CDropDown_End);
                if (ItemIndex == DDown.SelectedIndex)
                {
                    Ctrl.Selected = true;
                    SelectedBottom = Ctrl.Top + Ctrl.Height;
                }
                ListBottom = Ctrl.Top + Ctrl.Height;
                ItemIndex++;
            }
            // Scrolls so the selection is visible. With area top 30, height 400, selected bottom
            // 600 and list bottom 800, the offset is first -(600-60-30) = -510. Because only 200
            // units follow the selection, less than 430, the list's end is instead aligned with
            // the area's bottom at -(800-400-30) = -370.
            if (SelectedBottom > frmM.CurrentSubpage.MovableRect.Height + frmM.CurrentSubpage.MovableRect.Top)
            {
                frmM.CurrentSubpage.MouseMoveTopLeft = new Point(0, AScale.Scale(((SelectedBottom - 60) -
                    frmM.CurrentSubpage.MovableRect.Top) * -1));
                if (ListBottom - SelectedBottom < frmM.CurrentSubpage.MovableRect.Height + frmM.CurrentSubpage.MovableRect.Top)
                    frmM.CurrentSubpage.MouseMoveTopLeft = new Point(0, AScale.Scale((ListBottom - frmM.CurrentSubpage.MovableRect.Height -
                        frmM.CurrentSubpage.MovableRect.Top) * -1));
            }
            else
                frmM.CurrentSubpage.MouseMoveTopLeft = new Point(0, 0);
            DoInvalidate();
        }

        /// <summary>
        /// Any release on a sticky control or an item closes the dropdown; an item also becomes the
        /// selection by its position in the list. The background snapshot is released and the
        /// original subpage is restored.
        /// </summary>
        private void CDropDown_End(object sender, MouseEventArgs e, bool Movable)
        {
            if ((droppedDown != null))
            {
                CDropDown DDown = droppedDown;
                if (sender is CDropDown.CDropDownItem)
                {
                    int ItemIndex = 0;
                    for (int i = 0; i < frmM.CurrentSubpage.Movable.Count; i++)
                    {
                        CDropDown.CDropDownItem Ctrl = (CDropDown.CDropDownItem)frmM.CurrentSubpage.Movable.List[i];
                        if (Ctrl == null) break;
                        if (Ctrl == sender)
                        {
                            DDown.SelectedIndex = ItemIndex;
                            break;
                        }
                        ItemIndex++;
                    }
                }
                if (DDown.Background != null)
                {
                    DDown.Background.Dispose();
                    DDown.Background = null;
                }
                frmM.CurrentSubpage = DDown.SubTemp;
                DDown.SubTemp = null;
                droppedDown = null;
            }
            DoInvalidate();
        }

        /// <summary>
        /// Draws the background for the current page onto any surface, using the same choice and
        /// Smart panning as OnPaint. It leaves the surface unchanged on a desktop without
        /// wallpaper; ShowPage uses it to render snapshots.
        /// </summary>
        private void DrawBackground(GapiSurface Surface, Rectangle ClipRectangle)
        {
            if ((frmM.Pages.Count < 1) || (frmM.CurrentPage.Name == "pDesktop"))
            {
                if (Wallpaper != null)
                {
                    if (Variables.WallpaperOption != WallpaperMode.Smart)
                    {
                        Surface.BltFast(ClipRectangle.Left, ClipRectangle.Top, Wallpaper,
                            new GDRect(ClipRectangle.Left, ClipRectangle.Top, ClipRectangle.Right, ClipRectangle.Bottom));
                    }
                    else
                    {
                        int Left = 0;
                        if ((pDesktop != null) && (pDesktop.SubPages.Count > 1))
                        {
                            int Each = (Wallpaper.Width - Display.Width) / (pDesktop.SubPages.Count - 1);
                            Left = (pDesktop.CurSPage * Each);
                            int SPL = pDesktop.SubPages.List[pDesktop.CurSPage].MouseMoveTopLeft.X;
                            if (SPL != 0)
                            {
                                Left += (int)(((double)Each / Display.Width) * SPL * -1.0 + 0.5);
                            }
                        }
                        else
                        {
                            Left = Wallpaper.Width / 2 - Display.Width / 2;
                        }
                        if (Left < 0)
                            Left = 0;
                        if (Left > Wallpaper.Width - Display.Width)
                            Left = Wallpaper.Width - Display.Width;
                        Surface.Blt(new GDRect(ClipRectangle.Left, ClipRectangle.Top, ClipRectangle.Right, ClipRectangle.Bottom),
                            Wallpaper, new GDRect(Left + ClipRectangle.Left, ClipRectangle.Top, Left + ClipRectangle.Right, ClipRectangle.Bottom));
                    }
                    return;
                }
            }
            else if (((frmM.Pages.Count > 0) && (frmM.CurrentPage.Name == "pLockscreen")) && (WallpaperLock != null))
            {
                Surface.BltFast(ClipRectangle.Left, ClipRectangle.Top, WallpaperLock,
                    new GDRect(ClipRectangle.Left, ClipRectangle.Top, ClipRectangle.Right, ClipRectangle.Bottom));
                return;
            }
            else if ((frmM.Pages.Count > 0) && (frmM.CurrentPage.Name != "pDesktop") && (frmM.CurrentPage.Name != "pLockscreen"))
                Surface.FillRect(ASkin.BGColor);
        }

        /// <summary>
        /// These overloads default to the target page's current subpage and to an animated switch.
        /// </summary>
        public override void ShowPage(int PageID)
        {
            ShowPage(PageID, frmM.Pages.List[PageID].CurSPage, true);
        }

        public override void ShowPage(int PageID, bool Animate)
        {
            ShowPage(PageID, frmM.Pages.List[PageID].CurSPage, Animate);
        }

        public override void ShowPage(int PageID, int SubPageID)
        {
            ShowPage(PageID, SubPageID, true);
        }

        /// <summary>
        /// Requests are ignored while a crossfade, scroll or swipe runs, and when that page and
        /// subpage are already shown. Animation is used only when enabled in the settings.
        /// </summary>
        public override void ShowPage(int PageID, int SubPageID, bool Animate)
        {
            if (IsAnimating || IsXMoving || IsYMoving)
                return;
            if ((PageID == frmM.CurPage) && (SubPageID == frmM.CurrentPage.CurSPage))
                return;
            if (Animate && !Variables.Animations)
                Animate = false;
            // For a crossfade, the old page is rendered into a snapshot before switching. If its
            // DC cannot be released, the display is reinitialized and the switch is abandoned.
            if (Animate)
            {
                if (Anim_NewPage != null)
                {
                    Anim_NewPage.Dispose();
                    Anim_NewPage = null;
                }
                if (Anim_OldPage != null)
                {
                    Anim_OldPage.Dispose();
                    Anim_OldPage = null;
                }
                Anim_OldPage = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight);
                // background
                DrawBackground(Anim_OldPage, new Rectangle(0, 0, Anim_OldPage.Width, Anim_OldPage.Height));
                IntPtr hdc = IntPtr.Zero;
                // current page
                DoOnPaint(Anim_OldPage, frmM.CurrentPage, frmM.CurrentSubpage, new Rectangle(0, 0, Anim_OldPage.Width, Anim_OldPage.Height), ref hdc);
                try
                {
                Anim_OldPage.ReleaseDC(hdc);
                }
                catch { ReinitDisplay(); DoInvalidate(); return; }
            }
            Cursor.Current = Cursors.WaitCursor;
            // The target page is loaded and made current. Missing pages or subpages end the call
            // without repainting.
            frmM.Pages.List[PageID].CurSPage = SubPageID;
            if (frmM.Pages.List[PageID] == null)
                return;
            frmM.Pages.List[PageID].Load();
            frmM.CurPage = PageID;
            Cursor.Current = Cursors.Default;
            if (frmM.CurrentPage == null || frmM.CurrentSubpage == null)
                return;
            // The dock is shown everywhere except the SMS view, notifications and the locked lock
            // screen, and showing it also clears the lock flag. The taskbar is hidden only on
            // notifications; elsewhere the notification bars are hidden.
            if ((frmM.CurrentSubpage.Name != "sSMSView") && (frmM.CurrentPage.Name != "pNotifications") &&
                    ((frmM.CurrentPage.Name != "pLockscreen") || pLockscreen.EditMode))
            {
                pLockscreen.IsLocked = false;
                ShowDock();
            }
            else
            {
                HideDock();
            }
            if (frmM.CurrentPage.Name == "pNotifications")
                HideTaskbar();
            else
            {
                ShowTaskbar();
                Notifications.HideBars();
            }
            // The new page is rendered into the second snapshot. Setting the starting transparency
            // and IsAnimating lets the following DoInvalidate start the crossfade loop. If the DC
            // cannot be released, the page is already switched and is shown without animation.
            if (Animate)
            {
                Anim_NewPage = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight);
                DrawBackground(Anim_NewPage, new Rectangle(0, 0, Anim_NewPage.Width, Anim_NewPage.Height));
                IntPtr hdc = IntPtr.Zero;
                DoOnPaint(Anim_NewPage, frmM.Pages.List[PageID], frmM.Pages.List[PageID].SubPages.List[SubPageID],
                    new Rectangle(0, 0, Anim_OldPage.Width, Anim_OldPage.Height), ref hdc);
                try
                {
                Anim_NewPage.ReleaseDC(hdc);
                }
                catch { ReinitDisplay(); DoInvalidate(); return; }
                Anim_Transp = Anim_StartTransp;
                IsAnimating = true;
            }
            DoInvalidate();
        }
    }
}
