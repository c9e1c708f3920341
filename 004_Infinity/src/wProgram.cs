/*
 * Implements a desktop widget that shows an icon for a program or file, with an optional title
 * beneath it, and launches that target when tapped. Load reads the target, title, image path and
 * position from the current user's registry, and Save writes them back under the same location.
 * LoadIcon then picks which image to draw. LoadStatic creates the shared resources (placeholder
 * icon, title font, brush and the single options page) and DisposeStatic frees them, while each
 * instance owns its own icon surfaces. ShowOptions hands the instance to the shared
 * wProgramOptions page, which writes the edited values back and calls LoadIcon again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GapiDrawNet;
using Microsoft.Win32;
using System.IO;

namespace Infinity {
    public class wProgram : APlugin {
        /// <summary>
        /// Setting the title drops characters from its end until its measured width fits DWidth or
        /// one character remains. It then stores that width plus 8 scaled pixels as the width of
        /// the background pill used by DrawGfx and DrawText. TitleFont must already be set by
        /// LoadStatic, because it is passed to MeasureString.
        /// </summary>
        public string ProgramTitle {
            get {
                return _ProgramTitle;
            }
            set {
                string t = value;
                Graphics g = AControl.Owner.CreateGraphics();
                int w = (int)g.MeasureString(t, TitleFont).Width;
                // For example, a title measuring 60 pixels against a DWidth of 45 loses one
                // character at a time until it measures 45 or less.
                while (w > DWidth && t.Length > 1) {
                    t = t.Substring(0, t.Length - 1);
                    w = (int)g.MeasureString(t, TitleFont).Width;
                }
                ProgramTitleWidth = w + AScale.Scale(8);
                g.Dispose();
                _ProgramTitle = t;
            }
        }

        public wProgram() {
            Name = "wProgram";
            Title = "Shortcut";
            Description = "Adds a shortcut to a program or file";
            Creator = "syvarel";
            Website = "www.syvarel.de";
            Version = "1.0";
            WidgetHasOptions = true;
            IconFilename = "wProgram\\widget_icon";
            Width = 45;
            Height = 45;
        }

        /// <summary>
        /// Each shared resource is created only while it is still null, so repeated calls reuse it.
        /// This method also fills wProgramOptions.Translations, which the options page reads for
        /// its labels.
        /// </summary>
        public override void LoadStatic() {
            if (NoIcon == null) NoIcon = ASkin.PNGFromFile("wProgram\\noicon");
            if (TitleFont == null) TitleFont = new Font("Tahoma", 6F, FontStyle.Regular);
            if (wProgramOptions.Translations[0] == null) LoadLanguage("wProgram", ref wProgramOptions.Translations);
            // Unlike the other resources, the brush is looked up again on every call, with
            // ASkin.ForeColor2 passed as the default.
            Color = CustomColor.GetBrush("wProgramText", ASkin.ForeColor2);
        }

        #region Variables
        /// <summary>
        /// Icon holds the target's own icon and is drawn with a color key. AlphaIcon holds a PNG
        /// with alpha and, when set, is drawn in place of Icon.
        /// </summary>
        private GapiDrawNet.GapiSurface Icon;
        private GapiDrawNet.GapiRgbaSurface AlphaIcon;
        private static GapiDrawNet.GapiRgbaSurface NoIcon = null;
        private static Brush Color = ASkin.ForeColor2;
        private static Font TitleFont = null;
        private string _ProgramTitle = "";
        /// <summary>
        /// Width of the title pill. It stays at 32 scaled pixels until a title is assigned through
        /// ProgramTitle.
        /// </summary>
        private int ProgramTitleWidth = AScale.Scale(32);

        public string Program = "";
        public string ImagePath = "";
        public bool ShowTitle = true;
        #endregion

        #region User Input
        /// <summary>
        /// Any exception from launching the target is swallowed, so a tap never throws out of the
        /// handler.
        /// </summary>
        private void wProgram_MouseUp(object sender, MouseEventArgs e, bool Movable) {
            try {
                SharedFunctions.Launch(Program, "");
            } catch { }
        }
        #endregion

        #region Profile Management
        public override void Load(string Location) {
            MouseUp += new MouseUpHandler(wProgram_MouseUp);

            // Values are read only if the key already exists. Otherwise the fields keep their
            // defaults, the title stays empty and the pill keeps its default width.
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\" + Location, false);
            if (Key != null) {
                BasePositionString = (string)Key.GetValue("Position", BasePositionString);
                Program = (string)Key.GetValue("Program", Program);
                // The default title is the file name without its last extension: a Program of
                // \Apps\notes.txt gives "notes", while a name with no dot is kept whole.
                string DefaultTitle = Path.GetFileName(Program);
                if (DefaultTitle.Replace(".", "") != DefaultTitle) DefaultTitle = DefaultTitle.Substring(0, DefaultTitle.LastIndexOf("."));
                ProgramTitle = (string)Key.GetValue("ProgramTitle", DefaultTitle);
                // ShowTitle is stored as the text of a bool, such as "True", and parsed back with
                // Convert.ToBoolean.
                ShowTitle = Convert.ToBoolean((string)Key.GetValue("ShowTitle", ShowTitle.ToString()));
                ImagePath = (string)Key.GetValue("ImagePath", ImagePath);
                Key.Close();
            }

            // No icon is loaded when the target file is missing, even if ImagePath points at an
            // existing image. DrawGfx then falls back to NoIcon.
            if (!File.Exists(Program)) return;
            LoadIcon();
        }

        /// <summary>
        /// Picks the image in this order: the PNG at ImagePath; then, for .lnk targets, the PNG
        /// named by the Icon value of a registry entry for the shortcut; otherwise the icon taken
        /// from Program itself. Earlier surfaces are disposed first, so calling this again after an
        /// edit releases the old ones.
        /// </summary>
        public void LoadIcon() {
            if (AlphaIcon != null) {
                AlphaIcon.Dispose();
                AlphaIcon = null;
            }
            if (Icon != null) {
                Icon.Dispose();
                Icon = null;
            }

            if (File.Exists(ImagePath)) {
                try {
                    AlphaIcon = ASkin.PNGFromFile(ImagePath);
                }
                catch { AlphaIcon = null; }
            }

            // The shortcut lookup runs only when no custom image was loaded.
            if (AlphaIcon == null && Program.ToLower().EndsWith(".lnk")) {
                // The extension is cut by its length, so ".LNK" goes as well as ".lnk".
                string NoExtension = Program.Substring(0, Program.Length - 4);
                string ShortcutName = NoExtension.Substring(NoExtension.LastIndexOf("\\") + 1);
                string FolderAndName = ShortcutName;
                if (Program.ToLower().EndsWith(".lnk")) {
                    try {
                        // With Program \Menu\Games\Cards.lnk, NoExtension is \Menu\Games\Cards and
                        // ShortcutName is "Cards", so this yields Games\Cards. A path with no
                        // separator at all makes the start index negative, and the catch keeps the
                        // bare name.
                        FolderAndName = NoExtension.Substring(NoExtension.LastIndexOf("\\", NoExtension.LastIndexOf("\\") - 1) + 1);
                    }
                    catch {
                        FolderAndName = ShortcutName;
                    }
                }

                // The folder-qualified entry under HKEY_LOCAL_MACHINE is tried first, and the bare
                // shortcut name second.
                RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\" + FolderAndName + ".lnk", false);
                if (Key == null) Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\" + ShortcutName + ".lnk", false);

                if (Key != null) {
                    // A missing Icon value gives an empty path, which File.Exists rejects, so
                    // AlphaIcon stays null.
                    string IconPath = (string)Key.GetValue("Icon", "");


                    try {
                        if (File.Exists(IconPath)) {
                            AlphaIcon = ASkin.PNGFromFile(IconPath);
                        }
                    }
                    catch { AlphaIcon = null; }
                    Key.Close();
                }

            }

            // Reached when no custom image was set or found, including .lnk targets with no usable
            // registry entry.
            if (AlphaIcon == null) Icon = ASkin.IconFromFile(Program);
        }

        /// <summary>
        /// Writes only into an existing key, because OpenSubKey does not create one, so nothing is
        /// saved when the key is missing. Type records this plugin's Name, and the other values
        /// mirror those read by Load.
        /// </summary>
        public override void Save(string Location) {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\" + Location, true);
            if (Key != null) {
                Key.SetValue("Type", Name);
                Key.SetValue("Position", BasePositionString);
                Key.SetValue("Program", Program);
                Key.SetValue("ImagePath", ImagePath);
                Key.SetValue("ProgramTitle", ProgramTitle);
                Key.SetValue("ShowTitle", ShowTitle.ToString());
                Key.Flush();
                Key.Close();
            }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Draws the first available image in this order: AlphaIcon, then the color-keyed Icon,
        /// then the shared NoIcon placeholder. If ShowTitle is set, it then draws a pill behind the
        /// title, built from a left cap, a right cap and a middle strip.
        /// </summary>
        public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft) {
            if (AlphaIcon != null) {
                GDRect r = SGDRect(TopLeft);
                Surface.AlphaBlt(ref r, AlphaIcon);
            }
            else if(Icon != null) {
                GapiDrawNet.BltFX fx = new GapiDrawNet.BltFX();
                Surface.Blt(SGDRect(TopLeft), Icon, new GapiDrawNet.GDRect(0, 0, Icon.Width, Icon.Height), GapiDrawNet.BltOptions.KeySource, ref fx);
            }
            else if(NoIcon != null) {
                GapiDrawNet.GDRect r = SGDRect(TopLeft);
                Surface.AlphaBlt(ref r, NoIcon);
            }

            if (ShowTitle) {
                // With DLeft and TopLeft.X at 0, DWidth 45, ProgramTitleWidth 40 and a scale of
                // one, the pill starts at 22 - 20 = 2. The left cap then spans 2 to 9, the right
                // cap 35 to 42 and the middle 9 to 35, each 14 pixels tall below DBottom.
                GapiDrawNet.GDRect TitleLeftRect = new GapiDrawNet.GDRect(DLeft + TopLeft.X + DWidth / 2 - ProgramTitleWidth / 2, DBottom + TopLeft.Y, DLeft + TopLeft.X + DWidth / 2 - ProgramTitleWidth / 2 + AScale.Scale(7), DBottom + TopLeft.Y + AScale.Scale(14));
                if(SharedGraphics.TitleLeft != null) Surface.AlphaBlt(ref TitleLeftRect, SharedGraphics.TitleLeft);

                GapiDrawNet.GDRect TitleRightRect = new GapiDrawNet.GDRect(DLeft - AScale.Scale(7) + TopLeft.X + DWidth / 2 + ProgramTitleWidth / 2, DBottom + TopLeft.Y, DLeft + TopLeft.X + DWidth / 2 + ProgramTitleWidth / 2, DBottom + TopLeft.Y + AScale.Scale(14));
                if(SharedGraphics.TitleRight != null) Surface.AlphaBlt(ref TitleRightRect, SharedGraphics.TitleRight);

                GapiDrawNet.GDRect TitleMidRect = new GapiDrawNet.GDRect(DLeft + TopLeft.X + DWidth / 2 - ProgramTitleWidth / 2 + AScale.Scale(7), DBottom + TopLeft.Y, DLeft + TopLeft.X + DWidth / 2 + ProgramTitleWidth / 2 - AScale.Scale(7), DBottom + TopLeft.Y + AScale.Scale(14));
                if(SharedGraphics.TitleMid != null) Surface.AlphaBlt(ref TitleMidRect, SharedGraphics.TitleMid);
            }
        }

        public override void DrawText(Graphics Gfx, Point TopLeft) {
            if (ShowTitle) {
                // Uses the same centered rectangle as the pill in DrawGfx, so the text sits inside
                // it. The title has already been trimmed to fit by the ProgramTitle setter.
                Rectangle Rect = new Rectangle(DLeft + TopLeft.X + DWidth / 2 - ProgramTitleWidth / 2, DBottom + TopLeft.Y, ProgramTitleWidth, AScale.Scale(14));
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                Gfx.DrawString(ProgramTitle, TitleFont, Color, Rect, sf);
            }
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Frees only this instance's surfaces and leaves the shared ones for DisposeStatic. The
        /// fields are set to null, so a second call, such as from the finalizer, does nothing.
        /// </summary>
        public override void Dispose() {
            if (Icon != null) {
                Icon.Dispose();
                Icon = null;
            }
            if (AlphaIcon != null) {
                AlphaIcon.Dispose();
                AlphaIcon = null;
            }
        }

        ~wProgram() {
            Dispose();
        }

        public override void DisposeStatic() {
            if (NoIcon != null) {
                NoIcon.Dispose();
                NoIcon = null;
            }
            if (TitleFont != null) {
                TitleFont.Dispose();
                TitleFont = null;
            }
            // The options page is shared across all instances, so it is dropped, and taken off
            // the form, only when the static resources go.
            if (pOptions != null) {
                InfinityForm.frmM.Pages.Remove(pOptions);
                pOptions = null;
            }
        }
        #endregion

        /// <summary>
        /// Creates the shared options page on first use and adds it to the form; later calls only
        /// lay it out again. Update then binds the page to this widget before it is shown, so the
        /// page edits whichever widget opened it last.
        /// </summary>
        public override void ShowOptions() {
            if (pOptions == null) {
                pOptions = new wProgramOptions();
                pOptions.Load();
                InfinityForm.frmM.Pages.Add(pOptions);
            }
            else pOptions.Position();

            pOptions.Update(this);
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("wProgramOptions"), 0);
        }

        private static wProgramOptions pOptions;
    }
}
