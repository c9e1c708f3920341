/*
 * Lockscreen page with one sub-page of widgets loaded from the registry and a slider drawn above
 * them. In normal mode the page is locked, the slider shows and the dock hides; dragging the
 * slider far enough from the centre calls Unlock. In edit mode the slider hides and the dock
 * offers delete toggling and adding widgets. Leaving edit mode asks whether to store the widgets
 * or reload them from the registry. StoreSubpage writes one numbered registry subkey per widget,
 * which is what FillLockscreen reads back.
 */
using System;
using System.Collections.Generic;
using GapiDrawNet;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Infinity
{
    public class pLockscreen : APage
    {
        
       
        public class CLockSlider : AControl
        {
            /// <summary>
            /// Slider position in unscaled units, with the centre at FullWidth/2. Its offset from
            /// the centre sets both the button position and the arrow fade. Because it is static it
            /// is shared, and Show resets it.
            /// </summary>
            public static int SlideLeft=(AScale.FullWidth/2);
            private GapiRgbaSurface Arrows;
            private GapiRgbaSurface Bg;
            private GapiRgbaSurface Button;
            /// <summary>
            /// A drag counts only if the press started on the button, and the release ends it.
            /// </summary>
            private bool IsValidMove;

            public CLockSlider()
            {
                if (Arrows == null)
                {
                    Arrows = ASkin.PNGFromFile("lockscreen\\arrows");
                }
                if (Bg == null)
                {
                    Bg = ASkin.PNGFromFile("lockscreen\\bg");
                }
                if (Button == null)
                {
                    Button = ASkin.PNGFromFile("lockscreen\\button");
                }
                MouseDown += new MouseDownHandler(CLockSlider_MouseDown);
                MouseUp += new MouseUpHandler(CLockSlider_MouseUp);
            }

            void CLockSlider_MouseUp(object sender, MouseEventArgs e, bool Movable)
            {
                IsValidMove = false;
            }

            void CLockSlider_MouseDown(object sender, MouseEventArgs e, bool Movable)
            {
                Rectangle MovingRect = new Rectangle(e.X, e.Y, 1, 1);
                // Hit area is a 46-unit-wide column, full height, centred on the button's current
                // position. At the centre position it spans DWidth/2 plus or minus Scale(46)/2.
                Rectangle AllowedSlideRegion = new Rectangle(DWidth / 2 - AScale.Scale(SlideLeft - AScale.FullWidth / 2) - AScale.Scale(46) / 2, 0, AScale.Scale(46), DHeight);
                IsValidMove = MovingRect.IntersectsWith(AllowedSlideRegion);
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                // The arrows fade as the button leaves the centre. Example: with Ratio 1 the
                // factor is 8 - 2 = 6, so an offset of 20 gives an opacity of 255 - 120 = 135.
                // With Ratio 2 the factor is 4.
                int Left = SlideLeft - AScale.FullWidth / 2;
                int Opacity = Left;
                if (Opacity < 0)
                {
                    Opacity *= -1;
                }
                Opacity = 255 - (Opacity * (8 - (2 * AScale.Ratio)));
                GDRect DestRect = SGDRect(TopLeft);
                GDRect SrcRect=new GDRect() ;
                if (Arrows != null)
                {
                    SrcRect = new GDRect(0, 0, Arrows.Width, Arrows.Height);
                }
                if (Bg != null)
                {
                    Surface.AlphaBlt(ref DestRect, Bg);
                }
                // The arrows strip spans the full width, from 22 to 58 scaled units below the
                // slider top.
                DestRect = new GDRect(0, DTop + AScale.Scale(22), AScale.DFullWidth, DTop + AScale.Scale(58));
                if (Arrows != null)
                {
                    Surface.AlphaBlt(ref DestRect, Arrows, ref SrcRect, AlphaBltOptions.Opacity, Opacity);
                }
                // The button is drawn 46 units wide and centred at the screen centre minus the
                // scaled offset, so it moves opposite to SlideLeft.
                DestRect = new GDRect(AScale.DFullWidth / 2 - AScale.Scale(Left) - AScale.Scale(46) / 2, DTop + AScale.Scale(25), AScale.DFullWidth / 2 - AScale.Scale(Left) + AScale.Scale(46) / 2, DTop + AScale.Scale(58));
                if (Button != null)
                {
                    Surface.AlphaBlt(ref DestRect, Button);
                }
            }

            /// <summary>
            /// The images are loaded only in the constructor, so the slider draws nothing after
            /// this.
            /// </summary>
            public override void Dispose()
            {
                if (Arrows != null) { Arrows.Dispose(); Arrows = null; }
                if (Bg != null) { Bg.Dispose(); Bg = null; }
                if (Button != null) { Button.Dispose(); Button = null; }
            }

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
  
            }

            public void MouseMove(MouseEventArgs e)
            {
                if (!IsValidMove)
                {
                    return;
                }
                // The mirrored formula makes the button follow the finger. Example: with Ratio 1
                // and width 240, e.X = 200 gives SlideLeft 40 and an offset of -80, which puts the
                // button centre at 120 + 80 = 200.
                SlideLeft = (AScale.DFullWidth - e.X) / AScale.Ratio;
                    int Distance = SlideLeft - AScale.FullWidth / 2;
                    if (Distance < 0)
                    {
                        Distance *= -1;
                    }
                    // The distance is taken as an absolute value, so either edge unlocks. With a
                    // width of 240 any distance above 92 unlocks.
                    if (Distance > AScale.FullWidth / 2 - 28)
                    {
                        Owner.Unlock();
                    }
            }

        }
        /// <summary>
        /// Dock images, loaded when edit mode turns on and disposed when it turns off.
        /// </summary>
        static GapiRgbaSurface imgLeftEdit;
        static GapiRgbaSurface imgLeftDelete;

        ASubPage sLockscreen = new ASubPage();
        CLockSlider LockSlider;
        int OldPage;
        static bool _EditMode = false;
        /// <summary>
        /// Acts only on a real change. _EditMode is assigned last, so it still reads true while the
        /// save prompt and the store or reload run. Answering No reloads the widgets from the
        /// registry, which drops any unsaved edits.
        /// </summary>
        public static bool EditMode
        {
            get { return _EditMode; }
            set
            {
                if (_EditMode != value)
                {
                    if (value)
                    {
                        AskSaving = true;
                        if (imgLeftDelete == null)
                        {
                            imgLeftDelete = ASkin.PNGFromFile("desktop\\dock_left_delete");
                        }
                        if (imgLeftEdit == null)
                        {
                            imgLeftEdit = ASkin.PNGFromFile("desktop\\dock_left_edit");
                        }
                    }
                    else
                    {
                        APlugin.DeleteMode = false;
                        APlugin.EditMode = false;
                        if (AskSaving)
                        {
                            if (MessageBox.Show(Variables.Languages[70], "Infinity", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                InfinityForm.frmM.Pages.List[InfinityForm.frmM.PageID("pLockscreen")].StoreSubpage();
                            }
                            else
                            {
                                FillLockscreen(InfinityForm.frmM.Pages.List[InfinityForm.frmM.PageID("pLockscreen")].CurrentSubpage,true);
                            }
                        }

                        if (imgLeftDelete != null)
                        {
                            imgLeftDelete.Dispose();
                            imgLeftDelete = null;
                        }
                        if (imgLeftEdit != null)
                        {
                            imgLeftEdit.Dispose();
                            imgLeftEdit = null;
                        }
                    }
                    _EditMode = value;
                }
            }
        }
        /// <summary>
        /// When false, leaving edit mode keeps the current widgets without asking. Turning edit
        /// mode on sets it true again.
        /// </summary>
        public static bool AskSaving=true;
        public static bool IsLocked = false;


        /// <summary>
        /// Widgets are filled here, before Load creates the slider.
        /// </summary>
        public pLockscreen()
        {
            Name = "pLockscreen";
            sLockscreen.Name = "sLockscreen";
            sLockscreen.MovableRect = new Rectangle(0, ASkin.TaskbarHeight , AScale.FullWidth, AScale.FullHeight-ASkin.TaskbarHeight);

            SubPages.Add(sLockscreen);

            FillLockscreen(sLockscreen, false);
        }

        /// <summary>
        /// Each subkey under Lockscreen describes one widget. Its Type value is compared
        /// case-insensitively with the prototype names, and each match yields a fresh instance
        /// loaded from that subkey. Clear only empties Movable and does not dispose its controls.
        /// If nothing was added, a wClock is placed centred at Top 45.
        /// </summary>
        private static void FillLockscreen(ASubPage sLockscreen,bool Clear)
        {
            if (Clear)
            {
                sLockscreen.Movable.Clear();
            }

            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\Lockscreen");
            if (rk != null)
            {
                foreach (string CurKey in rk.GetSubKeyNames())
                {
                    RegistryKey rkWidget = rk.OpenSubKey(CurKey);
                    if (rkWidget != null)
                    {
                        foreach (APlugin ePlugin in AWidgets.Widgets)
                        {
                            if (ePlugin.Name.ToLower() == ((string)rkWidget.GetValue("Type", "")).ToLower())
                            {
                                Type myType = ePlugin.GetType();
                                APlugin myPlugin = (APlugin)Activator.CreateInstance(myType);
                                myPlugin.LoadStatic();
                                myPlugin.Load("Lockscreen\\" + CurKey);
                                sLockscreen.Movable.Add(myPlugin);
                            }
                        }
                        rkWidget.Close();
                    }
                }
                rk.Close();
                rk.Close();
            }
            if (sLockscreen.Movable.Count < 1)
            {
                foreach (APlugin ePlugin in AWidgets.Widgets)
                {
                    if (ePlugin.Name == "wClock")
                    {
                        Type myType = ePlugin.GetType();
                        APlugin myPlugin = (APlugin)Activator.CreateInstance(myType);
                        myPlugin.Left = AScale.FullWidth / 2 - myPlugin.Width / 2;
                        myPlugin.Top = 45;
                        myPlugin.LoadStatic();
                        myPlugin.Load("TEMPWIDGETPATH");
                        sLockscreen.Movable.Add(myPlugin);
                    }
                }
            }
        }

        /// <summary>
        /// Position dereferences LockSlider, so Load must have run first. Re-showing from the
        /// lockscreen itself keeps the earlier return page instead of pointing back at the
        /// lockscreen.
        /// </summary>
        public void Show(int _OldPage)
        {
            Position();
            if (EditMode)
            {
                IsLocked = false;
                LockSlider.Visible = false;
                APlugin.EditMode = true;
                APlugin.DeleteMode = false;
                imgLeftButton = imgLeftEdit;
                imgRightButton = SharedGraphics.DockRightAdd;
                Owner.ShowDock();
            }
            else
            {
                IsLocked = true;
                LockSlider.Visible = true;
                Owner.HideDock();
                if (_OldPage != InfinityForm.frmM.PageID("pLockscreen"))
                {
                    OldPage = _OldPage;
                }
                CLockSlider.SlideLeft = AScale.FullWidth/2;
            }
        }

        /// <summary>
        /// Assigning EditMode false may raise the save prompt. The lockscreen and notifications
        /// pages are never used as return targets; the desktop replaces them. When another
        /// program's window is about to be restored, the page is shown with false.
        /// </summary>
        public void Hide()
        {
            IsLocked = false;
            EditMode = false;
            APlugin.DeleteMode = false;
            APlugin.EditMode = false;
            if (OldPage == InfinityForm.frmM.PageID("pLockscreen") || OldPage == InfinityForm.frmM.PageID("pNotifications"))
            {
                OldPage = InfinityForm.frmM.PageID("pDesktop");
            }
            if (Lockscreen.LastWindow != IntPtr.Zero && Lockscreen.LastWindow != InfinityForm.hWnd)
            {
                Owner.ShowPage(OldPage, false);
            }
            else
            {
                Owner.ShowPage(OldPage);
            }
            
        }

        /// <summary>
        /// Runs once per sub-page. The slider goes into the page's TopMost list so that it draws
        /// over the widgets.
        /// </summary>
        public override void Load()
        {
            if (sLockscreen.Loaded)
            {
                return;
            }

            LockSlider = new CLockSlider();
            TopMost.Add(LockSlider);
            sLockscreen.Loaded = true;
            Position();
        }

        /// <summary>
        /// In normal mode the widgets fill the area below the taskbar, and the slider takes the
        /// bottom 70 units.
        /// </summary>
        public override void Position()
        {
            if (!EditMode)
            {
            sLockscreen.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight);
                LockSlider.Rectangle = new Rectangle(0, AScale.FullHeight-70, AScale.FullWidth, 70);
            }
            else
            {
                // In edit mode the widget area stops 70 units above the bottom, where the slider
                // would be, and in landscape at the dock.
                sLockscreen.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.IsLandscape ? AScale.FullWidth - 60 : AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight-70);
            }

            
            sLockscreen.Positioned = true;
        }

        /// <summary>
        /// Toggles delete mode and swaps the dock image to match, then repaints.
        /// </summary>
        public override void LeftButton()
        {
            APlugin.DeleteMode = !APlugin.DeleteMode;
            if (APlugin.DeleteMode)
            {
                imgLeftButton = imgLeftDelete;
            }
            else
            {
                imgLeftButton = imgLeftEdit;
            }
            Owner.DoInvalidate();
        }
        public override void RightButton()
        {
            WidgetBrowser.Show(new pWidgetBrowser.Delegate(ReturnWidgetBrowser));
        }

        /// <summary>
        /// Each prototype with the chosen name is added at index 0, 10 units inside the top-left of
        /// the widget area. Delete mode is switched off and the edit image restored before the page
        /// is shown again.
        /// </summary>
        public void ReturnWidgetBrowser(string Name)
        {
            foreach (APlugin ePlugin in AWidgets.Widgets)
            {
                if (ePlugin.Name == Name)
                {
                    Type myType = ePlugin.GetType();
                    APlugin myPlugin = (APlugin)Activator.CreateInstance(myType);
                    myPlugin.Left = 10;
                    myPlugin.Top = CurrentSubpage.MovableRect.Top + 10;
                    CurrentSubpage.Movable.InsertAt(0, myPlugin);
                    myPlugin.LoadStatic();
                    myPlugin.Load("TEMPWIDGETPATH");
                }
            }
            if (APlugin.DeleteMode)
            {
                APlugin.DeleteMode = false;
                imgLeftButton = imgLeftEdit;
            }

            Owner.ShowPage(InfinityForm.frmM.PageID("pLockscreen"), 0);
        }

        /// <summary>
        /// Returns the application's key opened writable, creating it and its parent key when they
        /// are missing.
        /// </summary>
        public static RegistryKey RegKeyStore()
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity", true);
            if (Key == null)
            {
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software", true);
                    Key.CreateSubKey("syvarel");
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                }
                Key.CreateSubKey("Infinity");
                Key.Flush();
                Key.Close();
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity", true);
            }
            return Key;
        }

        /// <summary>
        /// Like RegKeyStore, but the returned key is opened read-only.
        /// </summary>
        public static RegistryKey RegKeyRead()
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity", false);
            if (Key == null)
            {
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software", true);
                    Key.CreateSubKey("syvarel");
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                }
                Key.CreateSubKey("Infinity");
                Key.Flush();
                Key.Close();
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity", false);
            }
            return Key;
        }

        /// <summary>
        /// Each entry of Movable is cast to APlugin, so every entry must be a plugin. A missing
        /// Lockscreen key is first created through the writable key and then reopened.
        /// </summary>
        public override void StoreSubpage()
        {
            ASubPage Page = sLockscreen;
            RegistryKey rkParent = RegKeyRead();
            RegistryKey rkPage = rkParent.OpenSubKey("Lockscreen", true);
            rkParent.Close();
            if (rkPage == null)
            {
                rkPage = RegKeyStore();
                rkPage.CreateSubKey("Lockscreen").Close();
                rkPage.Close();
                rkParent = RegKeyRead();
                rkPage = rkParent.OpenSubKey("Lockscreen", true);
                rkParent.Close();
            }

            //Es sollen ALLE alten Objekte entfernt werden
            foreach (string CurKey in rkPage.GetSubKeyNames())
            {
                // Values are deleted before the subtree is removed. A failing delete is ignored
                // and the loop moves on.
                RegistryKey rkSection = rkPage.OpenSubKey(CurKey, true);
                if (rkSection != null)
                {
                    foreach (string CurItem in rkSection.GetValueNames())
                    {
                        rkSection.DeleteValue(CurItem, false);
                    }
                    rkSection.Flush();
                    rkSection.Close();
                }
                try
                {
                    rkPage.DeleteSubKeyTree(CurKey);
                }
                catch
                {

                }
            }

                // Example: three widgets give subkeys 000, 001 and 002. Each plugin saves under
                // the same Lockscreen path that FillLockscreen reads back.
                for (int i = 0; i < Page.Movable.Count; i++)
                {
                    rkPage.CreateSubKey(i.ToString("000")).Close();
                    ((APlugin)Page.Movable.List[i]).Save("Lockscreen\\" + i.ToString("000"));
                }
                rkPage.Flush();
                rkPage.Close();
            

        }
    }
}
