/*
 * Implements a digital clock widget that draws its hour and minute from skin digit images, with an
 * optional weather icon, an optional AM/PM marker and a date line below. One static WinForms timer
 * checks the short time string and asks the owner to repaint when it changes. The same timer polls
 * GWeather for the first city's weather code at most once a minute and stores it in a static field
 * that every layout reads. Load reads settings from a per-location registry key and picks a
 * ClockLayout by LayoutID, and DrawGfx and DrawText hand all drawing to that layout. Each layout
 * keeps its images in static fields, loads them lazily, releases them in Dispose, and maps the
 * shared weather code to an image file number.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using GapiDrawNet;

namespace Infinity
{
    /// <summary>
    /// A widget.
    /// </summary>
    public class wClock : APlugin
    {
        /// <summary>
        /// Shared by every clock instance. It holds the Environment.TickCount of the last weather
        /// poll, so the first tick always polls because the difference from 0, read unsigned, is
        /// large.
        /// </summary>
        private static int LastWeatherUpdate = 0;
        /// <summary>
        /// Shared by all clocks. The timer sets it and repaints on a change, and both layouts map
        /// it through ParseWeatherCode at draw time. The start value 999 is also what both mappings
        /// return for a code they do not list.
        /// </summary>
        private static int WeatherCode = 999;
        /// <summary>
        /// Sets the widget's metadata and a default size of 189 by 84, which is the size
        /// DefaultLayout enforces.
        /// </summary>
        public wClock()
            : base()
        {
            Name = "wClock";
            Title = "Digital clock";
            Description = "Digital clock with date";
            Creator = "syvarel";
            Version = "1.0";
            Website = "www.syvarel.de";
            IconFilename = "wClock\\widget_icon";
            WidgetHasOptions = true;
            Width = 189;
            Height = 84;
        }
        /// <summary>
        /// One timer for all instances. Its Tick handler is an instance method, so the delegate is
        /// bound to the clock whose LoadStatic created the timer, and the Time comparison uses that
        /// clock's field.
        /// </summary>
        private static System.Windows.Forms.Timer tmrUpdate;
        /// <summary>
        /// Loads the static parts of the widget.
        /// </summary>
        public override void LoadStatic()
        {
            // AM/PM use is read from the culture's long time pattern. Replacing "t" changes the
            // string only if the pattern contains a 't'. For "h:mm:ss tt", AMPM and zweiT both
            // become true; for "HH:mm:ss", AMPM becomes false and zweiT keeps its value.
            string timePattern = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern;
            if (timePattern.Replace("t", "") != timePattern)
            {
                AMPM = true;
                zweiT = timePattern.Replace("tt", "") != timePattern;
            }
            else
            {
                AMPM = false;
            }
            // The timer is created only once, so calling LoadStatic again just re-enables it and
            // resets its interval.
            if (tmrUpdate == null)
            {
                tmrUpdate = new System.Windows.Forms.Timer();
                tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            }
            // A short first interval makes the first tick, and so the first weather poll, happen
            // almost at once. The tick handler then raises the interval to 2000 ms.
            tmrUpdate.Interval = 100;
            tmrUpdate.Enabled = true;
            // The translations are loaded into wClockOptions' static array only while its first
            // entry is null, so this happens once across instances.
            if (wClockOptions.Translations[0] == null)
            {
                LoadLanguage("wClock", ref wClockOptions.Translations);
            }
            // Picks the custom "wClockText" brush, falling back to the skin's ForeColor2. The
            // field is static, so both layouts' DrawText use it for every clock.
            Color = CustomColor.GetBrush("wClockText", ASkin.ForeColor2);
        }

        /// <summary>
        /// Holds the skin default until LoadStatic replaces it.
        /// </summary>
        private static Brush Color = ASkin.ForeColor2;

        /// <summary>
        /// The timer is disabled before unhooking so no tick runs during teardown. Setting the
        /// field to null makes the next LoadStatic build a new timer.
        /// </summary>
        public override void DisposeStatic()
        {
            if (tmrUpdate != null)
            {
                tmrUpdate.Enabled = false;
                try
                {
                    // Delegate removal matches both the method and the target instance. The empty
                    // catch drops any exception raised while unhooking.
                    tmrUpdate.Tick -= new EventHandler(tmrUpdate_Tick);
                }
                catch { }

                tmrUpdate.Dispose();
                tmrUpdate = null;
            }
        }

        private void wClock_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
        }

        /// <summary>
        /// The current time.
        /// </summary>
        private string Time;

        /// <summary>
        /// Boolean that is true, if the computer clock uses AM/PM time.
        /// </summary>
        private bool AMPM;

        /// <summary>
        /// Set only when AMPM is true. It records whether the time pattern holds the two-letter
        /// "tt" designator.
        /// </summary>
        private bool zweiT = true;

        /// <summary>
        /// Selects the layout: 0 builds DefaultLayout and 1 builds LockscreenLayout. Any other
        /// value leaves Layout as it was, so a fresh clock with such an ID draws nothing. The value
        /// is stored in the registry as an integer.
        /// </summary>
        public int LayoutID;

        /// <summary>
        /// Holds the active layout. While it is null, DrawGfx and DrawText return without drawing.
        /// </summary>
        private ClockLayout Layout;


        /// <summary>
        /// Timer event that updates the clock	 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // The first tick after LoadStatic raises the interval from 100 to 2000 ms, so a new
            // minute shows on screen within about two seconds.
            if (tmrUpdate.Interval < 2000)
            {
                tmrUpdate.Interval = 2000;
            }
            // A repaint is requested only when the short time string changes, roughly once a
            // minute. With no owner, Time stays unchanged, so the next tick tries again.
            if ((Time != DateTime.Now.ToShortTimeString()) && (AControl.Owner != null))
            {
                Time = DateTime.Now.ToShortTimeString();
                AControl.Owner.DoInvalidate();
            }
            // Weather is polled at most once per 60000 ms. The int subtraction still gives the
            // elapsed time after TickCount wraps to negative, because the project does not use
            // checked arithmetic; read unsigned, a TickCount already negative at the first tick
            // counts as elapsed too.
            if ((uint)(Environment.TickCount - LastWeatherUpdate) > 60000)
            {
                // The timestamp is set before the fetch, so the next poll waits a full minute
                // whatever the fetch returns.
                LastWeatherUpdate = Environment.TickCount;
                // Only the first city in the returned array is used.
                GWeather.City[] Cities = GWeather.GetCities();
                
                // Skips an empty list, a null first city or missing current weather. It repaints
                // only when the code differs from the stored one.
                if(Cities.Length > 0 && Cities[0] != null && Cities[0].CurrentWeather != null && Cities[0].CurrentWeather.w != WeatherCode)
                {
                    WeatherCode = Cities[0].CurrentWeather.w;
                    AControl.Owner.DoInvalidate();
                }
            }
        }

        /// <summary>
        /// Format string for the date line drawn by both layouts' DrawText. Load derives a default
        /// from the culture, and a stored registry value replaces it.
        /// </summary>
        public string DatePattern = "";

        /// <summary>
        /// Decides whether layouts load and draw a weather image. It is persisted as the string
        /// form of the bool.
        /// </summary>
        public bool ShowWeather = true;

        public override void Dispose()
        {
        }

        /// <summary>
        /// Reads settings only if the location's key already exists under the current user. Any
        /// value missing from the key keeps the field's current value as its default.
        /// </summary>
        public override void Load(string Location)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\" + Location);
            if (rk != null)
            {
                BasePositionString = (string)rk.GetValue("Position", BasePositionString);
                // The cast requires a DWORD value, which is what Save writes because it passes an
                // int.
                LayoutID = (int)rk.GetValue("LayoutID", LayoutID);
                // Stored as "True" or "False", and Convert.ToBoolean parses either back.
                ShowWeather = Convert.ToBoolean((string)rk.GetValue("ShowWeather", ShowWeather.ToString()));
                try
                {
                    // Builds a date-only default with no year. For "dddd, MMMM d, yyyy", removing
                    // 'y' gives "dddd, MMMM d, ", trimming gives "dddd, MMMM d,", and trimming the
                    // separators gives "dddd, MMMM d".
                    DatePattern = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongDatePattern.Replace("y", "").Trim().Trim(new char[] { '-', ',', '.', '_', '/' }).Trim();
                }
                catch
                {
                    DatePattern = "";
                }
                // A stored pattern wins over the derived one.
                DatePattern = (string)rk.GetValue("DatePattern", DatePattern);
                rk.Close();
            }

            // The layout is rebuilt only if there is none or its ID no longer matches, so
            // reloading with the same ID keeps the existing layout object.
            if (Layout == null || Layout.ID != LayoutID)
            {
                if (LayoutID == 0)
                {
                    Layout = new DefaultLayout(this);
                }
                else if (LayoutID == 1)
                {
                    Layout = new LockscreenLayout(this);
                }
                
            }

            MouseUp += new MouseUpHandler(wClock_MouseUp);
        }

        /// <summary>
        /// Opens the key for writing. If the key does not exist, nothing is saved, because
        /// OpenSubKey does not create it.
        /// </summary>
        public override void Save(string Location)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\" + Location, true);
            if (rk != null)
            {
                // Writes the widget's Name under "Type" along with the settings that Load reads
                // back.
                rk.SetValue("Type", Name);
                rk.SetValue("Position", BasePositionString);
                rk.SetValue("LayoutID", LayoutID);
                rk.SetValue("ShowWeather", ShowWeather.ToString());
                rk.SetValue("DatePattern", DatePattern);
                // Flush commits the values before the key is closed.
                rk.Flush();
                rk.Close();
            }
        }

        /// <summary>
        /// Draws the skin's gfx.
        /// </summary>
        /// <param name="Surface">The surface to draw on.</param>
        /// <param name="TopLeft">Vector with offset (relative to the full-skin's origin).</param>
        public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
        {
            // Layout is null before Load, or when LayoutID matched neither known layout.
            if (Layout == null)
            {
                return;
            }
            Layout.DrawGfx(Surface, TopLeft);
        }

        /// <summary>
        /// Draws the skin's text.
        /// </summary>
        /// <param name="Gfx">A reference to the GDI+ instance.</param>
        /// <param name="TopLeft">Vector with offset (relative to the full-skin's origin).</param>
        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            if (Layout == null)
            {
                return;
            }
            Layout.DrawText(Gfx, TopLeft);

        }

        /// <summary>
        /// A single options page shared by every clock. It is created and added to the main form's
        /// pages only once.
        /// </summary>
        private static wClockOptions pOptions;

        /// <summary>
        /// Shows the options page for this widget.
        /// </summary>
        public override void ShowOptions()
        {
            if (pOptions == null)
            {
                pOptions = new wClockOptions();
                InfinityForm.frmM.Pages.Add(pOptions);
            }
            // Reloads the page, then binds it to this clock before showing it. Show looks up the
            // page index through PageID("wClockOptions").
            pOptions.Load();
            pOptions.Update(this);
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("wClockOptions"), 0);
        }

        /// <summary>
        /// Repeats Load's layout selection without touching the registry: it builds a layout only
        /// if there is none or its ID differs from LayoutID.
        /// </summary>
        public void Update()
        {

            if (Layout == null || Layout.ID != LayoutID)
            {
                if (LayoutID == 0)
                {
                    Layout = new DefaultLayout(this);
                    return;
                }
                if (LayoutID == 1)
                {
                    Layout = new LockscreenLayout(this);
                }
            }
        }

        #region layouts
        /// <summary>
        /// Clock Layout base class.
        /// </summary>
        internal abstract class ClockLayout : IDisposable
        {
            /// <summary>
            /// The LayoutID value this layout was built for. Load and Update compare it to decide
            /// whether to rebuild.
            /// </summary>
            public int ID;
            public abstract void DrawGfx(GapiSurface Surface, Point TopLeft);
            public abstract void DrawText(Graphics Gfx, Point TopLeft);
            public abstract void Load();
            /// <summary>
            /// Declared abstract so each layout releases its own static images. This satisfies
            /// IDisposable.
            /// </summary>
            public abstract void Dispose();
        }

        /// <summary>
        /// Default Clock Layout.
        /// </summary>
        internal class DefaultLayout : ClockLayout
        {
            /// <summary>
            /// One image per digit, indexed by the digit value. Like the other image fields, it is
            /// static and shared by every DefaultLayout instance.
            /// </summary>
            private static GapiRgbaSurface[] Numbers = new GapiRgbaSurface[10];
            private static GapiRgbaSurface Dot;
            private static GapiRgbaSurface Background;
            private static StringFormat sf = null;
            private static Font Font = new Font("Tahoma", 10, FontStyle.Regular);
            /// <summary>
            /// The mapped weather code whose image WeatherImage holds, so the image is reloaded
            /// only when the mapping changes.
            /// </summary>
            private static int CurrentWeatherCode = 999;
            private static GapiRgbaSurface WeatherImage;
            private static GapiRgbaSurface AM;
            private static GapiRgbaSurface PM;

            private wClock Parent;

            /// <summary>
            /// Loads the images, then forces the widget to 189 by 84. If the resized widget's Right
            /// passes AScale.FullWidth, Left is set to FullWidth minus the new Width.
            /// </summary>
            public DefaultLayout(wClock _Parent)
            {
                ID = 0;
                Parent = _Parent;
                Load();
                if (Parent.Width != 189 || Parent.Height != 84)
                {
                    Parent.Width = 189;
                    Parent.Height = 84;
                    if (Parent.Right > AScale.FullWidth)
                    {
                        Parent.Left = AScale.FullWidth - Parent.Width;
                    }
                }
            }

            /// <summary>
            /// Loads only entries that are still null, so repeated calls are cheap and rebuild
            /// whatever Dispose released. The AM and PM images load only when the parent uses
            /// AM/PM.
            /// </summary>
            public override void Load()
            {
                for (int i = 0; i < Numbers.Length; i++)
                {
                    if (Numbers[i] == null)
                    {
                        Numbers[i] = ASkin.PNGFromFile("wClock\\layout0\\" + i.ToString());
                    }
                }

                if (Dot == null)
                {
                    Dot = ASkin.PNGFromFile("wClock\\layout0\\dot");
                }

                if (Background == null)
                {
                    Background = ASkin.PNGFromFile("wClock\\layout0\\bg");
                }

                if (sf == null)
                {
                    sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                }

                if (Parent.AMPM)
                {
                    if (AM == null)
                    {
                        AM = ASkin.PNGFromFile("wClock\\layout0\\am");
                    }
                    if (PM == null)
                    {
                        PM = ASkin.PNGFromFile("wClock\\layout0\\pm");
                    }
                }
            }

            /// <summary>
            /// Releases and nulls the static images. Because they are shared, this affects every
            /// DefaultLayout. The next DrawGfx sees Background or Dot as null and calls Load again.
            /// </summary>
            public override void Dispose()
            {
                for (int i = 0; i < Numbers.Length; i++)
                {
                    if (Numbers[i] != null)
                    {
                        Numbers[i].Dispose();
                        Numbers[i] = null;
                    }
                }
                if (Dot != null)
                {
                    Dot.Dispose();
                    Dot = null;
                }
                if (Background != null)
                {
                    Background.Dispose();
                    Background = null;
                }
                if (sf != null)
                {
                    sf.Dispose();
                    sf = null;
                }
                if (AM != null)
                {
                    AM.Dispose();
                    AM = null;
                }
                if (PM != null)
                {
                    PM.Dispose();
                    PM = null;
                }
                if (WeatherImage != null)
                {
                    WeatherImage.Dispose();
                    WeatherImage = null;
                }
            }

            /// <summary>
            /// Maps a raw weather code to the number of an image file under layout0\gweather.
            /// Several raw codes share one image: 45 gives 4, 49 gives 48 and 83 gives 66. Any code
            /// not listed gives 999.
            /// </summary>
            private int ParseWeatherCode(int input)
            {
                switch (input)
                {
                    case 0:
                        return 0;
                    case 1:
                    case 10:
                        return 1;
                    case 2:
                    case 20:
                        return 2;
                    case 3:
                    case 30:
                        return 3;
                    case 4:
                    case 40:
                    case 45:
                        return 4;
                    case 48:
                    case 49:
                        return 48;
                    case 5:
                    case 50:
                    case 53:
                        return 5;
                    case 51:
                        return 51;
                    case 55:
                        return 55;
                    case 56:
                        return 56;
                    case 57:
                        return 57;
                    case 6:
                    case 63:
                        return 6;
                    case 60:
                    case 61:
                        return 60;
                    case 65:
                        return 65;
                    case 66:
                    case 68:
                    case 83:
                        return 66;
                    case 67:
                    case 69:
                    case 84:
                        return 67;
                    case 7:
                    case 73:
                        return 7;
                    case 70:
                    case 71:
                    case 85:
                        return 70;
                    case 75:
                    case 86:
                        return 75;
                    case 8:
                    case 81:
                        return 8;
                    case 80:
                        return 80;
                    case 82:
                        return 82;
                    case 9:
                    case 90:
                        return 9;
                    case 95:
                        return 95;
                    case 96:
                        return 96;
                    default:
                        return 999;
                }
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                // Reloads images that Dispose released before drawing anything.
                if (Background == null || Dot == null)
                {
                    Load();
                }
                if (Parent.ShowWeather)
                {
                    // The image is fetched again only when the mapped code changes or no image is
                    // held. If loading left it null, the load is tried on each draw.
                    int i = ParseWeatherCode(WeatherCode);
                    if (CurrentWeatherCode != i || WeatherImage == null)
                    {
                        CurrentWeatherCode = i;
                        if (WeatherImage != null)
                        {
                            WeatherImage.Dispose();
                            WeatherImage = null;
                        }
                        WeatherImage = ASkin.PNGFromFile("wClock\\layout0\\gweather\\" + CurrentWeatherCode.ToString());
                    }
                }
                else if (WeatherImage != null)
                {
                    WeatherImage.Dispose();
                    WeatherImage = null;
                }
                // The background fills the rectangle Parent.SGDRect gives for TopLeft.
                GDRect Rect = Parent.SGDRect(TopLeft);
                if (Background != null)
                {
                    Surface.AlphaBlt(ref Rect, Background);
                }

                // "hh" gives the 12-hour value 01 to 12 and "HH" gives 00 to 23, parsed to an int.
                // At 3 PM this is 3 or 15.
                string clockPattern = "HH";
                if (Parent.AMPM)
                {
                    clockPattern = "hh";
                }
                int Hour = Convert.ToInt32(DateTime.Now.ToString(clockPattern));
                int Minute = Convert.ToInt32(DateTime.Now.ToString("mm"));

                // srect is the colon dot's box: 18 scaled pixels wide, centred horizontally, from
                // 10 to 54 below the top. Every digit position is measured from it.
                GDRect srect = new GDRect(TopLeft.X + Parent.DLeft + Parent.DWidth / 2 - AScale.Scale(18) / 2, TopLeft.Y + Parent.DTop + AScale.Scale(10),
                    TopLeft.X + Parent.DLeft + Parent.DWidth / 2 + AScale.Scale(18) / 2, TopLeft.Y + Parent.DTop + AScale.Scale(54));

                if (WeatherImage != null)
                {
                    // With a weather icon, the dot moves to 64..82 from the left, which shifts all
                    // digits left to leave room for the icon on the right.
                    srect = new GDRect(TopLeft.X + Parent.DLeft + AScale.Scale(64), TopLeft.Y + Parent.DTop + AScale.Scale(10),
                    TopLeft.X + Parent.DLeft + AScale.Scale(82), TopLeft.Y + Parent.DTop + AScale.Scale(54));
                }

                Rect = srect;

                if (Dot != null)
                {
                    Surface.AlphaBlt(ref Rect, Dot);
                }

                // A two-digit hour puts its tens digit 60 pixels left of the dot, 30 wide. Hours
                // 10 to 19 draw 1 and hours 20 to 23 draw 2, and Hour is reduced to its units, so
                // 21 draws "2" and leaves 1.
                if (Hour > 9)
                {
                    Rect = srect;
                    Rect.Left -= AScale.Scale(60);
                    Rect.Width = AScale.Scale(30);
                    if (Hour < 20)
                    {
                        if (Numbers[1] != null)
                        {
                            Surface.AlphaBlt(ref Rect, Numbers[1]);
                        }
                        Hour -= 10;
                    }
                    else
                    {
                        if (Numbers[2] != null)
                        {
                            Surface.AlphaBlt(ref Rect, Numbers[2]);
                        }
                        Hour -= 20;
                    }
                }
                // The hour's units digit sits 30 pixels left of the dot. Hours below 10 get no
                // leading zero: 9 leaves the tens slot empty.
                Rect = srect;
                Rect.Left -= AScale.Scale(30);
                Rect.Width = AScale.Scale(30);
                if (Numbers[Hour] != null)
                {
                    Surface.AlphaBlt(ref Rect, Numbers[Hour]);
                }

                // The minute's tens digit starts 18 pixels right of the dot's left edge, which is
                // just past the 18-pixel dot. The units digit goes at 48.
                Rect = srect;
                Rect.Left += AScale.Scale(18);
                Rect.Width = AScale.Scale(30);
                // Minutes below 10 get a leading 0, so 7 is drawn as "07".
                if (Minute < 10)
                {
                    if (Numbers[0] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[0]);
                    }
                    Rect = srect;
                    Rect.Left += AScale.Scale(48);
                    Rect.Width = AScale.Scale(30);
                    if (Numbers[Minute] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[Minute]);
                    }
                }
                else
                {
                    // The tens digit is the first character of the decimal string. For 47 that is
                    // "4", and 47 minus 40 leaves 7.
                    int Minute10 = Convert.ToInt32(Minute.ToString().Substring(0, 1));
                    int Minute01 = Minute - (Minute10 * 10);
                    if (Numbers[Minute10] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[Minute10]);
                    }
                    Rect = srect;
                    Rect.Left += AScale.Scale(48);
                    Rect.Width = AScale.Scale(30);
                    if (Numbers[Minute01] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[Minute01]);
                    }
                }

                // Without an icon, the marker sits at the right edge, from 34 to 1 pixels in. With
                // an icon, it sits at 138..171 from the left. Before noon it shows AM, otherwise
                // PM.
                if (Parent.AMPM)
                {
                    if (WeatherImage == null)
                    {
                        Rect = new GDRect(Parent.DRight + TopLeft.X - AScale.Scale(34), Parent.DTop + TopLeft.Y + AScale.Scale(36),
                            Parent.DRight + TopLeft.X - AScale.Scale(1), Parent.DTop + TopLeft.Y + AScale.Scale(56));
                    }
                    else
                    {
                        Rect = new GDRect(Parent.DLeft + TopLeft.X + AScale.Scale(138), Parent.DTop + TopLeft.Y + AScale.Scale(36),
                            Parent.DLeft + TopLeft.X + AScale.Scale(171), Parent.DTop + TopLeft.Y + AScale.Scale(56));
                    }
                    if ((DateTime.Now.TimeOfDay.TotalHours < 12) && (AM != null))
                    {
                        Surface.AlphaBlt(ref Rect, AM);
                    }
                    else if (PM != null)
                    {
                        Surface.AlphaBlt(ref Rect, PM);
                    }
                }

                // The icon is 50 pixels wide at the right edge. It sits at 5..45 when an AM/PM
                // marker is drawn, and 10 pixels lower otherwise.
                if (WeatherImage != null)
                {
                    if (Parent.AMPM)
                    {
                        Rect = new GDRect(Parent.DRight - AScale.Scale(50) + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(5),
                            Parent.DRight + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(45));
                    }
                    else
                    {
                        Rect = new GDRect(Parent.DRight - AScale.Scale(50) + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(15),
                            Parent.DRight + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(55));
                    }
                    Surface.AlphaBlt(ref Rect, WeatherImage);
                }
            }

            /// <summary>
            /// The date is centred in a 180 by 19 box starting 60 pixels below the top. It is
            /// formatted with the parent's DatePattern, in the shared Color brush.
            /// </summary>
            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                Rectangle R = new Rectangle(TopLeft.X + Parent.DLeft + AScale.Scale(5),
                    TopLeft.Y + Parent.DTop + AScale.Scale(60), AScale.Scale(180),
                    AScale.Scale(19));
                Gfx.DrawString(DateTime.Now.ToString(Parent.DatePattern), Font, Color, R, sf);
            }
        }
        
        /// <summary>
        /// Lockscreen style clock layout.
        /// </summary>
        internal class LockscreenLayout : ClockLayout
        {
            /// <summary>
            /// Static caches for the lockscreen layout, kept apart from DefaultLayout's and loaded
            /// from layout1.
            /// </summary>
            private static GapiRgbaSurface[] Numbers = new GapiRgbaSurface[10];
            private static GapiRgbaSurface Dot;
            private static GapiRgbaSurface Background_Top;
            private static GapiRgbaSurface Background_Mid;
            private static GapiRgbaSurface Background_Bot;
            private static StringFormat sf = null;
            private static Font Font = new Font("Tahoma", 10, FontStyle.Regular);
            private static int CurrentWeatherCode = 999;
            private static GapiRgbaSurface WeatherImage;
            private static GapiRgbaSurface AM;
            private static GapiRgbaSurface PM;

            private wClock Parent;

            /// <summary>
            /// Same as DefaultLayout's constructor, but it forces a size of 240 by 96.
            /// </summary>
            public LockscreenLayout(wClock _Parent)
            {
                ID = 1;
                Parent = _Parent;
                Load();
                if (Parent.Width != 240 || Parent.Height != 96)
                {
                    Parent.Width = 240;
                    Parent.Height = 96;
                    if (Parent.Right > AScale.FullWidth)
                    {
                        Parent.Left = AScale.FullWidth - Parent.Width;
                    }
                }
            }

            /// <summary>
            /// Loads only missing images. The background comes in three slices (top, middle,
            /// bottom) instead of one image.
            /// </summary>
            public override void Load()
            {
                for (int i = 0; i < Numbers.Length; i++)
                {
                    if (Numbers[i] == null)
                    {
                        Numbers[i] = ASkin.PNGFromFile("wClock\\layout1\\" + i.ToString());
                    }
                }

                if (Dot == null)
                {
                    Dot = ASkin.PNGFromFile("wClock\\layout1\\dot");
                }

                if (Background_Top == null)
                {
                    Background_Top = ASkin.PNGFromFile("wClock\\layout1\\top");
                }

                if (Background_Mid == null)
                {
                    Background_Mid = ASkin.PNGFromFile("wClock\\layout1\\middle");
                }

                if (Background_Bot == null)
                {
                    Background_Bot = ASkin.PNGFromFile("wClock\\layout1\\bottom");
                }

                if (sf == null)
                {
                    sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                }

                if (Parent.AMPM)
                {
                    if (AM == null)
                    {
                        AM = ASkin.PNGFromFile("wClock\\layout1\\am");
                    }
                    if (PM == null)
                    {
                        PM = ASkin.PNGFromFile("wClock\\layout1\\pm");
                    }
                }
            }

            /// <summary>
            /// Releases and nulls every shared lockscreen image and the StringFormat. DrawGfx
            /// reloads them when any background slice is null.
            /// </summary>
            public override void Dispose()
            {
                for (int i = 0; i < Numbers.Length; i++)
                {
                    if (Numbers[i] != null)
                    {
                        Numbers[i].Dispose();
                        Numbers[i] = null;
                    }
                }
                if (Dot != null)
                {
                    Dot.Dispose();
                    Dot = null;
                }
                if (Background_Mid != null)
                {
                    Background_Mid.Dispose();
                    Background_Mid = null;
                }
                if (Background_Top != null)
                {
                    Background_Top.Dispose();
                    Background_Top = null;
                }
                if (Background_Bot != null)
                {
                    Background_Bot.Dispose();
                    Background_Bot = null;
                }
                if (AM != null)
                {
                    AM.Dispose();
                    AM = null;
                }
                if (PM != null)
                {
                    PM.Dispose();
                    PM = null;
                }
                if (WeatherImage != null)
                {
                    WeatherImage.Dispose();
                    WeatherImage = null;
                }
                if (sf != null)
                {
                    sf.Dispose();
                    sf = null;
                }
            }

            /// <summary>
            /// A coarser mapping than DefaultLayout's. Every listed code falls into one of the
            /// image numbers 0 to 4, 12, 13, 19 or 31 under layout1\gweather. For example, 55 gives
            /// 13 and 73 gives 19. Unlisted codes give 999.
            /// </summary>
            private int ParseWeatherCode(int input)
            {
                switch (input)
                {
                    case 0:
                        return 0;
                    case 1:
                    case 10:
                        return 1;
                    case 2:
                    case 20:
                        return 2;
                    case 3:
                    case 30:
                        return 3;
                    case 4:
                    case 40:
                    case 45:
                    case 48:
                    case 49:
                        return 4;
                    case 51:
                    case 56:
                    case 60:
                    case 61:
                    case 80:
                        return 12;
                    case 5:
                    case 50:
                    case 53:
                    case 55:
                    case 57:
                    case 6:
                    case 63:
                    case 65:
                    case 66:
                    case 67:
                    case 8:
                    case 81:
                    case 82:
                        return 13;
                    case 68:
                    case 69:
                    case 7:
                    case 70:
                    case 71:
                    case 73:
                    case 75:
                    case 83:
                    case 84:
                    case 85:
                    case 86:
                        return 19;
                    case 9:
                    case 90:
                    case 95:
                    case 96:
                        return 31;
                }
                return 999;
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                // Any missing background slice triggers a full Load, which also refills digits and
                // markers.
                if (Background_Bot == null || Background_Mid == null || Background_Top == null)
                {
                    Load();
                }
                if (Parent.ShowWeather)
                {
                    int i = ParseWeatherCode(WeatherCode);
                    if (CurrentWeatherCode != i || WeatherImage == null)
                    {
                        CurrentWeatherCode = i;
                        if (WeatherImage != null)
                        {
                            WeatherImage.Dispose();
                            WeatherImage = null;
                        }
                        WeatherImage = ASkin.PNGFromFile("wClock\\layout1\\gweather\\" + CurrentWeatherCode.ToString());
                    }
                }
                else if (WeatherImage != null)
                {
                    WeatherImage.Dispose();
                    WeatherImage = null;
                }

                // The top and bottom slices are each 4 scaled pixels high at the widget's edges,
                // and the middle slice covers the span between them.
                GDRect Rect = new GDRect();
                if (Background_Bot != null)
                {

                    Rect = new GDRect(Parent.DLeft + TopLeft.X, Parent.DBottom + TopLeft.Y - AScale.Scale(4),
                        Parent.DRight + TopLeft.X, Parent.DBottom + TopLeft.Y);
                    Surface.AlphaBlt(ref Rect, Background_Bot);
                }
                if (Background_Mid != null)
                {
                    Rect = new GDRect(Parent.DLeft + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(4),
                        Parent.DRight + TopLeft.X, Parent.DBottom + TopLeft.Y - AScale.Scale(4));
                    Surface.AlphaBlt(ref Rect, Background_Mid);
                }
                if (Background_Top != null)
                {
                    Rect = new GDRect(Parent.DLeft + TopLeft.X, Parent.DTop + TopLeft.Y,
                        Parent.DRight + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(4));
                    Surface.AlphaBlt(ref Rect, Background_Top);
                }

                string clockPattern = "HH";
                if (Parent.AMPM)
                {
                    clockPattern = "hh";
                }
                int Hour = Convert.ToInt32(DateTime.Now.ToString(clockPattern));
                int Minute = Convert.ToInt32(DateTime.Now.ToString("mm"));

                // The dot here is 14 pixels wide, spans 10 to 58 below the top, and stays centred
                // whether or not weather is shown.
                GDRect srect = new GDRect(TopLeft.X + Parent.DLeft + Parent.DWidth / 2 - AScale.Scale(14) / 2, TopLeft.Y + Parent.DTop + AScale.Scale(10),
                    TopLeft.X + Parent.DLeft + Parent.DWidth / 2 + AScale.Scale(14) / 2, TopLeft.Y + Parent.DTop + AScale.Scale(58));

                Rect = srect;

                if (Dot != null)
                {
                    Surface.AlphaBlt(ref Rect, Dot);
                }

                // Same digit logic as DefaultLayout with 33-pixel digits. The hour tens goes at
                // -66 and the units at -33 from the dot; the minute tens goes at +14 and the units
                // at +47.
                if (Hour > 9)
                {
                    Rect = srect;
                    Rect.Left -= AScale.Scale(66);
                    Rect.Width = AScale.Scale(33);
                    if (Hour < 20)
                    {
                        if (Numbers[1] != null)
                        {
                            Surface.AlphaBlt(ref Rect, Numbers[1]);
                        }
                        Hour -= 10;
                    }
                    else
                    {
                        if (Numbers[2] != null)
                        {
                            Surface.AlphaBlt(ref Rect, Numbers[2]);
                        }
                        Hour -= 20;
                    }
                }
                Rect = srect;
                Rect.Left -= AScale.Scale(33);
                Rect.Width = AScale.Scale(33);
                if (Numbers[Hour] != null)
                {
                    Surface.AlphaBlt(ref Rect, Numbers[Hour]);
                }

                Rect = srect;
                Rect.Left += AScale.Scale(14);
                Rect.Width = AScale.Scale(33);
                if (Minute < 10)
                {
                    if (Numbers[0] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[0]);
                    }
                    Rect = srect;
                    Rect.Left += AScale.Scale(47);
                    Rect.Width = AScale.Scale(33);
                    if (Numbers[Minute] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[Minute]);
                    }
                }
                else
                {
                    int Minute10 = Convert.ToInt32(Minute.ToString().Substring(0, 1));
                    int Minute01 = Minute - (Minute10 * 10);
                    if (Numbers[Minute10] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[Minute10]);
                    }
                    Rect = srect;
                    Rect.Left += AScale.Scale(47);
                    Rect.Width = AScale.Scale(33);
                    if (Numbers[Minute01] != null)
                    {
                        Surface.AlphaBlt(ref Rect, Numbers[Minute01]);
                    }
                }

                if (Parent.AMPM)
                {
                    // The marker's position is fixed, from 50 to 17 pixels in from the right edge
                    // and 40 to 60 below the top.
                    Rect = new GDRect(Parent.DRight + TopLeft.X - AScale.Scale(50), Parent.DTop + TopLeft.Y + AScale.Scale(40),
                        Parent.DRight + TopLeft.X - AScale.Scale(17), Parent.DTop + TopLeft.Y + AScale.Scale(60));
                    if ((DateTime.Now.TimeOfDay.TotalHours < 12) && (AM != null))
                    {
                        Surface.AlphaBlt(ref Rect, AM);
                    }
                    else if (PM != null)
                    {
                        Surface.AlphaBlt(ref Rect, PM);
                    }
                }

                // The icon covers the full width from 4 to 92 pixels below the top. It is drawn
                // last, so it lies over the digits.
                if (WeatherImage != null)
                {
                    Rect = new GDRect(Parent.DLeft + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(4),
                        Parent.DRight + TopLeft.X, Parent.DTop + TopLeft.Y + AScale.Scale(92));
                    Surface.AlphaBlt(ref Rect, WeatherImage);
                }
            }

            /// <summary>
            /// The date box starts 5 pixels in from the left and 25 pixels above the bottom. It is
            /// as wide as the widget and 19 pixels high.
            /// </summary>
            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                Rectangle R = new Rectangle(TopLeft.X + Parent.DLeft + AScale.Scale(5),
                    TopLeft.Y + Parent.DBottom - AScale.Scale(25), Parent.DWidth,
                    AScale.Scale(19));
                Gfx.DrawString(DateTime.Now.ToString(Parent.DatePattern), Font, Color, R, sf);
            }
        }
        #endregion
    }
}
