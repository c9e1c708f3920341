/*
 * Shows a desktop widget that lists alarms kept in the registry by a separate alarm application.
 * Each row shows the alarm's name, its time, an optional second line and an enabled or disabled
 * image, and a header row can show the time left until the next system alarm. LoadStatic creates
 * the static resources and the alarm list that all instances share, and DisposeStatic releases
 * them. Each instance reads its two display options in Load and writes them back in Save. A
 * 30-second timer and a registry change notification both run tmrUpdate_Tick, which rebuilds and
 * sorts the list and then requests a repaint. DrawGfx sizes the widget and draws its images, and
 * DrawText draws the text over them using the same row layout.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using GapiDrawNet;
using System.Collections.Generic;

namespace Infinity
{
    public class wGAlarm : APlugin
    {
        /// <summary>
        /// One alarm as read from the registry. It orders itself so that enabled alarms come before
        /// disabled ones, and alarms within each group are ordered by name.
        /// </summary>
        private class IAlarm : IComparable
        {
            /// <summary>
            /// Pixel height of the row, 33 with a second line and 17 without; the ShowSecondLine
            /// setter keeps it in step with that option.
            /// </summary>
            public int Height = 33;

            public string Name = "";
            public string SecondLine = "";
            public string Time = "";
            public bool Enabled = true;

            public IAlarm(string _Name, string _SecondLine, string _Time, bool _Enabled)
            {
                // Line breaks are removed so the name always draws on one line.
                this.Name = _Name.Replace("\r\n", "").Replace("\n", "");
                this.SecondLine = _SecondLine;
                this.Time = _Time;
                this.Enabled = _Enabled;
            }
            public int CompareTo(object obj)
            {
                if (obj is IAlarm)
                {
                    IAlarm a = (IAlarm)obj;
                    // The comparison is reversed, taking the other alarm's flag against this one,
                    // so true sorts first. If this alarm is enabled and the other is not,
                    // false.CompareTo(true) gives -1 and this alarm goes first.
                    if (a.Enabled.CompareTo(Enabled) != 0)
                        return a.Enabled.CompareTo(Enabled);
                    return Name.CompareTo(a.Name);
                }
                // A comparison with anything other than IAlarm throws, so the list must hold only
                // IAlarm objects.
                throw new ArgumentException("object is not valid");
            }
        }
        /// <summary>
        /// A growable array in which the items sit packed from index 0 and the first null slot
        /// marks the end. Count, Contains, Sort and the drawing loops all stop at that first null.
        /// </summary>
        private class MyArrayList
        {
            public IAlarm[] List = new IAlarm[10];
            private static void ResizeArray(ref IAlarm[] a, int newSize)
            {
                // Copies the old items into a larger array. The extra slots are null, so the end
                // marker is kept.
                IAlarm[] t = new IAlarm[newSize];
                a.CopyTo(t, 0);
                a = t;
            }
            public void Clear()
            {
                for (int i = 0; i < List.Length; i++)
                {
                    // Slots after the first null are already empty, so the loop stops there before
                    // the array is replaced.
                    if (List[i] == null)
                        break;
                    List[i] = null;
                }
                List = new IAlarm[10];
            }
            public void Add(IAlarm ctrl)
            {
                // The item goes into the first null slot, which keeps the items packed.
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i] == null)
                    {
                        List[i] = ctrl;
                        break;
                    }
                }
                // Grows the array once only one free slot is left, so a null end marker always
                // remains. With 10 slots, the 9th add makes Count 9, which is at least 10 - 1, and
                // the array grows to 20 slots.
                if (Count >= (List.Length - 1))
                    ResizeArray(ref List, List.Length + 10);
            }
            public void Remove(IAlarm ctrl)
            {
                bool found = false;
                for (int i = 0; i < List.Length; i++)
                {
                    // Once the match is found, each later slot moves down one place. The null end
                    // marker is moved as well, which closes the gap.
                    if (found)
                    {
                        List[i - 1] = List[i];
                    }

                    if (List[i] == null)
                        break;
                    if (List[i] == ctrl)
                    {
                        found = true;
                    }
                }
            }
            public bool Contains(IAlarm ctrl)
            {
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i] == null)
                        break;
                    // Matches by reference, not by value.
                    if (List[i] == ctrl)
                        return true;
                }
                return false;
            }
            public int Count
            {
                get
                {
                    // This counts on each call by scanning up to the first null, so loops that
                    // read Count on every pass scan again each time.
                    int c = 0;
                    for (int i = 0; i < List.Length; i++)
                    {
                        if (List[i] == null)
                            break;
                        c++;
                    }
                    return c;
                }
            }
            public void Sort()
            {
                // Copies the live items into an ArrayList so they can be sorted with
                // IAlarm.CompareTo. The sorted order is then written back over the same leading
                // slots, so the end marker stays where it was.
                ArrayList m = new ArrayList();
                int j;
                for (j = 0; j < List.Length; j++)
                {
                    if (List[j] == null)
                        break;
                    m.Add(List[j]);
                }
                m.Sort();

                int i = 0;
                foreach (IAlarm o in m)
                {
                    List[i] = o;
                    i++;
                }

                m.Clear();
            }
        }

        /// <summary>
        /// Static fields are shared by every instance of the widget; LoadStatic creates them once
        /// and DisposeStatic releases them.
        /// </summary>
        private static System.Windows.Forms.Timer tmrUpdate;
        private static MyArrayList MyList;

        private static GapiRgbaSurface Icon;

        private static GapiRgbaSurface imgEnabled, imgDisabled;

        /// <summary>
        /// Changing this option also sets the stored row height of every listed alarm.
        /// </summary>
        private bool ShowSecondLine
        {
            get
            {
                return _ShowSecondLine;
            }
            set
            {
                if (value != _ShowSecondLine)
                {
                    _ShowSecondLine = value;
                    // This loops over the list as it stands at the time of the change. Lists built
                    // later by tmrUpdate_Tick start each alarm at a height of 33.
                    for (int i = 0; i < MyList.Count; i++)
                    {
                        IAlarm alarm = MyList.List[i];
                        if (alarm == null)
                            break;

                        if (_ShowSecondLine)
                            alarm.Height = 33;
                        else
                            alarm.Height = 17;
                    }
                }
            }
        }
        private bool _ShowSecondLine = true;

        private bool ShowTimeToNextAlarm = true;

        private static System.Drawing.StringFormat sf, rsf;
        private static System.Drawing.Font BigFont, SmallFont, SecondFont;
        private static System.Drawing.Brush Color;

        /// <summary>
        /// Strings filled by LoadLanguage. DrawText uses index 0 when the alarm application is not
        /// installed, index 2 when it is installed but lists no alarms, and index 1 as the label
        /// for the next-alarm row.
        /// </summary>
        private static string[] Translations = new string[255];
        
        /// <summary>
        /// Registry notification for the system's next-alarm value; its Changed event triggers an
        /// immediate refresh.
        /// </summary>
        static Microsoft.WindowsMobile.Status.RegistryState NextAlarmState = null;
        static bool Installed = false;
        /// <summary>
        /// Time of the next system alarm. A default DateTime is used when none is known, and
        /// DrawText shows it as "-:--" because it lies in the past.
        /// </summary>
        static DateTime NextAlarm = new DateTime();

        public wGAlarm()
        {
            Name = "wGAlarm";
            Title = "G-Alarm";
            Description = "G-Alarm Infinity plugin";
            Creator = "syvarel";
            Website = "www.syvarel.example";
            Version = "1.0";

            IconFilename = "wGAlarm\\widget_icon";

            Width = 220;
            // Starting height of three 17-pixel rows (51); DrawGfx recalculates it on every draw.
            Height = 17 + 17 + 17;
        }

        /// <summary>
        /// Each resource is created only when it is missing, so calling this again, for example
        /// once per instance, does not create duplicates. The timer is switched back on each time.
        /// </summary>
        public override void LoadStatic()
        {
            if (tmrUpdate == null)
            {
                tmrUpdate = new System.Windows.Forms.Timer();
                // A refresh every 30,000 ms, which is 30 seconds.
                tmrUpdate.Interval = 30000;
                tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            }
            if (MyList == null)
                MyList = new MyArrayList();

            if (!tmrUpdate.Enabled)
                tmrUpdate.Enabled = true;

            if (Icon == null)
                Icon = ASkin.PNGFromFile("wGAlarm\\icon");

            if (imgEnabled == null)
                imgEnabled = ASkin.PNGFromFile("wGAlarm\\enabled");

            if (imgDisabled == null)
                imgDisabled = ASkin.PNGFromFile("wGAlarm\\disabled");

            if (sf == null)
            {
                sf = new System.Drawing.StringFormat();
                sf.LineAlignment = System.Drawing.StringAlignment.Center;
            }
            if (rsf == null)
            {
                rsf = new System.Drawing.StringFormat();
                rsf.LineAlignment = System.Drawing.StringAlignment.Center;
                rsf.Alignment = System.Drawing.StringAlignment.Far;
            }

            if (BigFont == null)
                BigFont = new System.Drawing.Font("Tahoma", 10, System.Drawing.FontStyle.Regular);
            if (SmallFont == null)
                SmallFont = new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Regular);
            if (SecondFont == null)
                SecondFont = new System.Drawing.Font("Tahoma", 7, System.Drawing.FontStyle.Regular);

            if (Color == null)
                Color = CustomColor.GetBrush(this.Name, ASkin.ForeColor2);

            if (NextAlarmState == null)
            {
                NextAlarmState = new Microsoft.WindowsMobile.Status.RegistryState(@"HKEY_CURRENT_USER\System\State\Shell\Alarms", "Next", false);
                NextAlarmState.Changed += new Microsoft.WindowsMobile.Status.ChangeEventHandler(NextAlarmState_Changed);
            }

            // The language strings are loaded only while slot 0 is still empty.
            if (Translations[0] == null) APlugin.LoadLanguage(Name, ref Translations);
        }

        /// <summary>
        /// Runs the same refresh as the timer, so a change to the next alarm shows up without
        /// waiting for the next tick.
        /// </summary>
        void NextAlarmState_Changed(object sender, Microsoft.WindowsMobile.Status.ChangeEventArgs args)
        {
            tmrUpdate_Tick(new object(), new EventArgs());
        }

        /// <summary>
        /// Reads each alarm subkey into a new list, sorts it, and only then replaces MyList, so
        /// drawing never sees a list that is half built. If the application's key is missing,
        /// Installed is set to false and the old list is kept.
        /// </summary>
        void tmrUpdate_Tick(object sender, EventArgs e)
        {
            Microsoft.Win32.RegistryKey rkg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Alarm", false);
            if (rkg != null)
            {
                Installed = true;
                MyArrayList m = new MyArrayList();

                Microsoft.Win32.RegistryKey rka;
                string AlarmName, SecondLine, AlarmLine;
                bool Enabled;
                foreach (string k in rkg.GetSubKeyNames())
                {
                    // These two subkeys are skipped because they do not hold alarms. The first is
                    // matched without regard to case.
                    if (k.ToLower() == "todaytranslations")
                        continue;
                    if (k == "0")
                        continue;

                    rka = rkg.OpenSubKey(k, false);
                    if (rka != null)
                    {
                        AlarmName = (string)rka.GetValue("Description", "");
                        SecondLine = (string)rka.GetValue("PluginSecondLine", "");
                        AlarmLine = (string)rka.GetValue("PluginAlarmLine", "");
                        // Active is stored as a string and defaults to "True". Convert.ToBoolean
                        // throws a FormatException on any text other than true or false, in any
                        // case.
                        Enabled = Convert.ToBoolean((string)rka.GetValue("Active", "True"));
                        rka.Close();

                        m.Add(new IAlarm(AlarmName, SecondLine, AlarmLine, Enabled));
                    }
                }
                m.Sort();
                MyList = m;
                rkg.Close();

                rkg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"System\State\Shell\Alarms", false);
                if (rkg != null)
                {
                    // If the value is missing, NextAlarm is reset to the default DateTime, so the
                    // countdown shows "-:--".
                    if (!GetNext(rkg, "Next", ref NextAlarm))
                        NextAlarm = new DateTime();
                    rkg.Close();
                }
                else NextAlarm = new DateTime();
            }
            else
                Installed = false;

            // The repaint is requested only while the current page is named "pDesktop".
            if (InfinityForm.frmM.CurrentPage != null)
                if (InfinityForm.frmM.CurrentPage.Name == "pDesktop")
                    Owner.DoInvalidate();
        }

        /// <summary>
        /// Copies the start of the binary registry value directly into a DateTime and adds 1600
        /// years. It returns false without changing the value when the key or value is missing.
        /// </summary>
        public unsafe bool GetNext(Microsoft.Win32.RegistryKey rk, string ValueName, ref DateTime value)
        {
            if (rk != null)
            {
                object o;
                if ((o = rk.GetValue(ValueName, null)) != null)
                {
                    byte[] bytes = (byte[])o;

                    // The array is pinned so the pointer stays valid while its bytes are read as a
                    // DateTime.
                    fixed (byte* pb = &bytes[0])
                    {
                        value = *(DateTime*)pb;
                    }

                    value = value.AddYears(1600);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reverses LoadStatic by stopping and unhooking the timer and the registry notification
        /// and disposing of the images, formats and fonts. Each field is set back to null so a
        /// later LoadStatic builds it again.
        /// </summary>
        public override void DisposeStatic()
        {
            if (tmrUpdate != null)
            {
                tmrUpdate.Enabled = false;
                try
                {
                    // The removal is wrapped in try with an empty catch, so any error while
                    // detaching the handler is ignored.
                    tmrUpdate.Tick -= new EventHandler(tmrUpdate_Tick);
                }
                catch { }
                tmrUpdate.Dispose();
                tmrUpdate = null;
            }
            if (MyList != null)
            {
                MyList.Clear();
                MyList = null;
            }

            if (Icon != null)
            {
                Icon.Dispose();
                Icon = null;
            }
            if (imgEnabled != null)
            {
                imgEnabled.Dispose();
                imgEnabled = null;
            }
            if (imgDisabled != null)
            {
                imgDisabled.Dispose();
                imgDisabled = null;
            }

            if (sf != null)
            {
                sf.Dispose();
                sf = null;
            }
            if (rsf != null)
            {
                rsf.Dispose();
                rsf = null;
            }

            if (BigFont != null)
            {
                BigFont.Dispose();
                BigFont = null;
            }
            if (SmallFont != null)
            {
                SmallFont.Dispose();
                SmallFont = null;
            }
            if (SecondFont != null)
            {
                SecondFont.Dispose();
                SecondFont = null;
            }
            if (Color != null)
            {
                // The brush reference is dropped without calling Dispose on it.
                Color = null;
            }
            if (NextAlarmState != null)
            {
                try
                {
                    NextAlarmState.Changed -= new Microsoft.WindowsMobile.Status.ChangeEventHandler(NextAlarmState_Changed);
                }
                catch { }
                NextAlarmState.Dispose();
                NextAlarmState = null;
            }
        }
        /// <summary>
        /// All resources are static and are released in DisposeStatic, so this per-instance Dispose
        /// has nothing to free.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Works out the height the list needs, clamps it so it does not go past the bottom of the
        /// subpage's movable area, then draws the box, the icon and a status image for each row
        /// that fits. For example, with 3 alarms and both options on, the height is 17 + 14 + 3 *
        /// 33 + 17 = 147.
        /// </summary>
        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            // At least one row is reserved, so the box still fits the message shown when the list
            // is empty.
            int Count = 1;
            if (MyList.Count > Count)
                Count = MyList.Count;

            int RowHeight = 17;
            if (ShowSecondLine)
                RowHeight = 17 + 16;

            int neededheight = 17 + 14 + Count * RowHeight;
            if (ShowTimeToNextAlarm)
                neededheight += 17;

            ASubPage SubPage = InfinityForm.frmM.CurrentSubpage;
            if (neededheight + Top > SubPage.MovableRect.Bottom)
                neededheight = SubPage.MovableRect.Bottom - Top;
            if (neededheight != Height)
                Height = neededheight;

            SharedGraphics.DrawWidgetBoxWithTitle(Surface, SRectangle(TopLeft));

            if (Icon != null)
            {
                // The icon sits on the box's top-left corner and reaches 12 scaled pixels above
                // it.
                GDRect IconRect = new GDRect(DLeft + TopLeft.X - AScale.Scale(2), DTop + TopLeft.Y - AScale.Scale(12), DLeft + TopLeft.X + AScale.Scale(33), DTop + TopLeft.Y + AScale.Scale(23));
                Surface.AlphaBlt(ref IconRect, Icon);
            }

            // This must match the row layout in DrawText. With both options on, the first row is
            // at 23 + 17 + 3 = 43, and with a row height of 33 the second row is at 76.
            int RowTop = 17 + 6;
            if (ShowTimeToNextAlarm) RowTop += 17;
            if (ShowSecondLine) RowTop += 3;
            for (int i = 0; i < MyList.Count; i++)
            {
                IAlarm alarm = MyList.List[i];
                if (alarm == null)
                    break;

                // A 16-pixel-wide image slot placed 6 to 22 scaled pixels in from the right edge,
                // level with each alarm's row.
                GDRect rect = new GDRect(DRight + TopLeft.X - AScale.Scale(22), DTop + TopLeft.Y + AScale.Scale(RowTop + i * RowHeight), DRight + TopLeft.X - AScale.Scale(6), DTop + TopLeft.Y + AScale.Scale(RowTop + i * RowHeight + 16));
                // Rows that would go past the bottom of the box are not drawn, along with every
                // row after them.
                if (rect.Bottom > DBottom)
                    break;

                if (alarm.Enabled && imgEnabled != null)
                    Surface.AlphaBlt(ref rect, imgEnabled);
                else if (!alarm.Enabled && imgDisabled != null)
                    Surface.AlphaBlt(ref rect, imgDisabled);
            }
        }
        /// <summary>
        /// Draws the title, then either a message when the list is empty or the next-alarm
        /// countdown and the alarm rows. The rows use the same positions as DrawGfx so each line of
        /// text lines up with its status image.
        /// </summary>
        public override void DrawText(System.Drawing.Graphics Gfx, System.Drawing.Point TopLeft)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(DLeft + TopLeft.X + AScale.Scale(35), DTop + TopLeft.Y, DWidth - AScale.Scale(23), AScale.Scale(23));
            Gfx.DrawString("G-Alarm", BigFont, Color, rect, sf);

            // When the list is empty, the message depends on whether the alarm application's
            // registry key was found on the last refresh.
            if (MyList.Count < 1)
            {
                rect = new System.Drawing.Rectangle(DLeft + TopLeft.X + AScale.Scale(6), DTop + TopLeft.Y + AScale.Scale(23), DWidth - AScale.Scale(12), AScale.Scale(17));
                if (Installed)
                    Gfx.DrawString(Translations[2], SmallFont, Color, rect, sf);
                else
                    Gfx.DrawString(Translations[0], SmallFont, Color, rect, sf);
                return;
            }

            int RowHeight = 17;
            if (ShowSecondLine)
                RowHeight = 17 + 16;

            int RowTop = 17 + 6;
            if (ShowTimeToNextAlarm)
            {
                rect = new System.Drawing.Rectangle(DLeft + TopLeft.X + AScale.Scale(6), DTop + TopLeft.Y + AScale.Scale(RowTop), DWidth - AScale.Scale(12), AScale.Scale(17));
                Gfx.DrawString(Translations[1], SmallFont, Color, rect, sf);

                // Shows whole hours and two-digit minutes, so 26 hours and 5 minutes left shows as
                // "26:05". A next alarm in the past, including the default DateTime, shows "-:--".
                if (NextAlarm.CompareTo(DateTime.Now) >= 0)
                {
                    TimeSpan ts = NextAlarm - DateTime.Now;
                    Gfx.DrawString(((int)ts.TotalHours).ToString() + ":" + ts.Minutes.ToString("00"), SmallFont, Color, rect, rsf);
                }
                else
                    Gfx.DrawString("-:--", SmallFont, Color, rect, rsf);
                RowTop += 17;
            }
            if (ShowSecondLine) RowTop += 3;
            for (int i = 0; i < MyList.Count; i++)
            {
                IAlarm alarm = MyList.List[i];
                if (alarm == null)
                    break;

                // The width leaves room at the right for the status image drawn by DrawGfx. The
                // name is drawn on the left and the time is right-aligned in the same rectangle.
                rect = new System.Drawing.Rectangle(DLeft + TopLeft.X + AScale.Scale(6), DTop + TopLeft.Y + AScale.Scale(RowTop + i * RowHeight), DWidth - AScale.Scale(30), AScale.Scale(17));
                if (rect.Bottom > DBottom)
                    break;
                Gfx.DrawString(alarm.Name, SmallFont, Color, rect, sf);
                Gfx.DrawString(alarm.Time, SmallFont, Color, rect, rsf);
                if (ShowSecondLine)
                {
                    // The second line moves down 13 scaled pixels and its rectangle is 2 pixels
                    // shorter. It is skipped, along with every row after it, if it would go past
                    // the bottom.
                    rect.Y += AScale.Scale(13);
                    rect.Height -= AScale.Scale(2);
                    if (rect.Bottom > DBottom)
                        break;
                    Gfx.DrawString(alarm.SecondLine, SecondFont, Color, rect, sf);
                }
            }
        }


        /// <summary>
        /// Reads this instance's position and options from its own registry location, keeping the
        /// current values when an entry is missing. It then hooks up the click handler and
        /// refreshes at once so the first draw has data.
        /// </summary>
        public override void Load(String Location)
        {
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\" + Location, false);
            if (rk != null)
            {
                BasePositionString = (string)rk.GetValue("Position", BasePositionString);

                ShowTimeToNextAlarm = Convert.ToBoolean((string)rk.GetValue("ShowTimeToNextAlarm", ShowTimeToNextAlarm.ToString()));
                // This goes through the property setter, which also updates the row heights of the
                // alarms already loaded.
                ShowSecondLine = Convert.ToBoolean((string)rk.GetValue("ShowSecondLine", ShowSecondLine.ToString()));

                rk.Close();
            }

            MouseUp += new MouseUpHandler(wGAlarm_MouseUp);
            tmrUpdate_Tick(new object(), new EventArgs());
        }

        /// <summary>
        /// On a click, looks through the installed applications for a subkey whose lowercase name
        /// contains either spelling of the alarm application's name, and launches galarm.exe from
        /// that subkey's InstallDir. If no install folder is found, the ":MSCLOCK" target is
        /// launched instead.
        /// </summary>
        void wGAlarm_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Apps", false);
            if (rk != null)
            {
                string gaexe = @":MSCLOCK";
                foreach (string s in rk.GetSubKeyNames())
                {
                    string s2 = s.ToLower();
                    if (s2.Replace("g-alarm", "") != s2 || s2.Replace("galarm", "") != s2)
                    {
                        Microsoft.Win32.RegistryKey rk2 = rk.OpenSubKey(s, false);
                        // If the matching subkey cannot be opened, the search ends and the default
                        // target is kept.
                        if (rk2 == null)
                            break;
                        gaexe = (string)rk2.GetValue("InstallDir", @":MSCLOCK");
                        if (gaexe != @":MSCLOCK")
                            gaexe += @"\galarm.exe";
                        rk2.Close();
                        break;
                    }
                }
                rk.Close();

                // Any error thrown by the launch is caught and ignored.
                try
                {
                    SharedFunctions.Launch(gaexe, "");
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes the type, position and both options as strings in the form Load reads back.
        /// Nothing is saved if the instance's registry key does not already exist.
        /// </summary>
        public override void Save(String Location)
        {
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\" + Location, true);
            if (rk != null)
            {
                rk.SetValue("Type", Name);
                rk.SetValue("Position", BasePositionString);

                rk.SetValue("ShowSecondLine", ShowSecondLine.ToString());
                rk.SetValue("ShowTimeToNextAlarm", ShowTimeToNextAlarm.ToString());


                rk.Flush();
                rk.Close();
            }
        }


        public override void ShowOptions()
        {
            //no own options, we are using G-Alarms alarms.
        }
    }
}
