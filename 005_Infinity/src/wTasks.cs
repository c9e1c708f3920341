/*
 * Shows the user's unfinished Pocket Outlook tasks in a resizable desktop widget, each row with an
 * importance marker, its name and, for upcoming tasks, a due date. LoadStatic builds resources
 * that are shared by every instance of the widget: a 30-second timer, the Outlook session, the
 * task list, images, fonts and translated strings. DisposeStatic releases them. Each timer tick,
 * and the first call from Load, rebuilds the task list and asks the desktop to repaint. DrawGfx
 * sizes the box and draws the images, then DrawText draws the strings over the same row layout.
 * Load and Save keep the widget position in the current user's registry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.WindowsMobile.PocketOutlook;

using Microsoft.Win32;

using GapiDrawNet;

namespace Infinity
{
    public class wTasks : APlugin
    {
        #region Members

        /// <summary>
        /// Snapshot of one Outlook task, reduced to what the rows need.
        /// </summary>
        class ITask
        {
            public const int Height = 17;

            public string Name = "";
            public bool Completed = false;
            public DateTime DueDate = new DateTime();
            public int Importance = 1;

            public ITask(string _Name, bool _Completed, DateTime _DueDate, Microsoft.WindowsMobile.PocketOutlook.Importance _Importance)
            {
                // Line breaks are removed so that a name always fits on one 17-pixel row.
                Name = _Name.Replace("\r\n", "").Replace("\n", "");
                Completed = _Completed;
                // Dates with a year above 3000 are not kept, so DueDate stays at DateTime's
                // default value and DrawText later shows no date for that task.
                if (_DueDate.Year <= 3000) DueDate = _DueDate;

                // Maps Outlook importance to 0 (low), 1 (normal) or 2 (high), which DrawGfx uses
                // to choose the bullet image; any other value keeps the default of 1.
                if (_Importance == Microsoft.WindowsMobile.PocketOutlook.Importance.High)
                    Importance = 2;
                else if (_Importance == Microsoft.WindowsMobile.PocketOutlook.Importance.Normal)
                    Importance = 1;
                else if (_Importance == Microsoft.WindowsMobile.PocketOutlook.Importance.Low)
                    Importance = 0;
            }
        }

        /// <summary>
        /// Fixed array in which the entries sit packed from index 0 and the first null marks the
        /// end. Every method here stops scanning at that null.
        /// </summary>
        class MyArrayList
        {
            public ITask[] List = new ITask[10];

            private static void ResizeArray(ref ITask[] a, int newSize)
            {
                ITask[] tmp = new ITask[newSize];
                // Copies the old entries into the start of the larger array and leaves the new
                // slots null.
                a.CopyTo(tmp, 0);
                a = tmp;
            }

            public void Clear()
            {
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i] == null) break;
                    List[i] = null;
                }
                // Replaces the array with a fresh 10-slot array after clearing the used part.
                List = new ITask[10];
            }

            public void Add(ITask ctrl)
            {
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i] == null)
                    {
                        List[i] = ctrl;
                        break;
                    }
                }

                // The array grows by 10 once only one slot is left, so a null terminator always
                // remains. For example, the 9th add into 10 slots gives Count 9 >= 9, and the
                // array grows to 20.
                if (this.Count >= List.Length - 1)
                    ResizeArray(ref List, List.Length + 10);
            }

            /// <summary>
            /// Shifts every entry after the match one place left, so the terminator moves down too.
            /// For example, removing B from [A,B,C,null] gives [A,C,null]. If there is no match,
            /// nothing changes.
            /// </summary>
            public void Remove(ITask ctrl)
            {
                bool found = false;
                for (int i = 0; i < List.Length; i++)
                {
                    if (found)
                    {
                        List[i - 1] = List[i];
                    }
                    if (List[i] == null) break;

                    if (List[i] == ctrl) found = true;
                }
            }

            public bool Contains(ITask ctrl)
            {
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i] == null) break;
                    if (List[i] == ctrl) return true;
                }
                return false;
            }

            /// <summary>
            /// Counted by scanning to the first null, so each call costs time in proportion to the
            /// list length.
            /// </summary>
            public int Count
            {
                get
                {
                    int c = 0;
                    for (int i = 0; i < List.Length; i++)
                    {
                        if (List[i] == null) break;
                        c++;
                    }
                    return c;
                }
            }

            public void Sort()
            {
                System.Collections.ArrayList l = new System.Collections.ArrayList();
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i] == null) break;
                    l.Add(List[i]);
                }
                l.Sort();

                int j = 0;
                foreach (ITask ctrl in l)
                {
                    List[j] = ctrl;
                    j++;
                }
                l.Clear();
            }
        }

        /// <summary>
        /// All of these fields are static, so every wTasks instance shares one timer, session, list
        /// and set of drawing resources.
        /// </summary>
        static Timer tmrUpdate;
        static OutlookSession OS;
        static MyArrayList MyList;

        static GapiRgbaSurface Icon;
        static GapiRgbaSurface Low;
        static GapiRgbaSurface Normal;
        static GapiRgbaSurface High;

        static StringFormat sf;
        static StringFormat rsf;
        static Font BigFont;
        static Font SmallFont;
        static Brush Color;

        #endregion
        #region Creation

        public wTasks()
        {
            Name = "wTasks";
            Title = "Task list";
            Description = "Lists your tasks";
            Creator = "syvarel";
            Website = "www.syvarel.example";
            Version = "1.0";

            IconFilename = "wTasks\\widget_icon";

            Width = 220;
            Height = 51;
        }

        public override void LoadStatic()
        {
            // Each resource is created only when it is still null, so calling this again for a
            // second widget reuses the existing objects.
            if (tmrUpdate == null)
            {
                tmrUpdate = new Timer();
                // Refresh every 30 seconds.
                tmrUpdate.Interval = 30000;
                tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            }

            if (OS == null)
            {
                OS = new OutlookSession();
            }

            if (MyList == null)
            {
                MyList = new MyArrayList();
            }

            if(!tmrUpdate.Enabled)
                tmrUpdate.Enabled = true;

            if (Icon == null) Icon = ASkin.PNGFromFile("wTasks\\icon");

            if (Low == null) Low = ASkin.PNGFromFile("wTasks\\low");
            if (Normal == null) Normal = ASkin.PNGFromFile("wTasks\\normal");
            if (High == null) High = ASkin.PNGFromFile("wTasks\\high");

            if (sf == null)
            {
                sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
            }

            if (rsf == null)
            {
                rsf = new StringFormat();
                rsf.LineAlignment = StringAlignment.Center;
                rsf.Alignment = StringAlignment.Far;
            }

            if (BigFont == null) BigFont = new Font("Tahoma", 10, FontStyle.Regular);
            if (SmallFont == null) SmallFont = new Font("Tahoma", 9, FontStyle.Regular);

            if (Color == null) Color = CustomColor.GetBrush("wTasks", ASkin.ForeColor2);

            // Index 0 holds the widget title and index 1 holds the empty-list message, as read in
            // DrawText.
            if (Translations[0] == null) LoadLanguage("wTasks", ref Translations);
        }

        static string[] Translations = new string[255];
        #endregion
        #region Events

        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // Returns early when LoadStatic has not run or DisposeStatic has already cleared the
            // shared state.
            if (OS == null || MyList == null) return;

            // The new list is built in a separate object and then swapped in with a single array
            // assignment, so drawing code sees either the old array or the new one and never a
            // half-filled list.
            MyArrayList l = new MyArrayList();
            foreach (Task t in OS.Tasks.Items)
            {
                // Only incomplete tasks are listed, so each ITask stored here has Completed false.
                if (t.Complete) continue;

                l.Add(new ITask(t.ToString(), t.Complete, t.DueDate, t.Importance));
            }
            MyList.List = l.List;

            // Repaints only while the desktop page is shown; on other pages the new list waits for
            // the next draw.
            if (InfinityForm.frmM.CurrentPage != null && InfinityForm.frmM.CurrentPage.Name == "pDesktop")
                AControl.Owner.DoInvalidate();
        }

        public override void DisposeStatic()
        {
            if (tmrUpdate != null)
            {
                tmrUpdate.Enabled = false;
                // A failure while unhooking the handler is ignored so that the rest of the
                // teardown still runs.
                try { tmrUpdate.Tick -= new EventHandler(tmrUpdate_Tick); }
                catch { }
                tmrUpdate.Dispose();
                tmrUpdate = null;
            }

            if (OS != null)
            {
                OS.Dispose();
                OS = null;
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

            if (Color != null)
            {
                Color = null;
            }

            if (Low != null)
            {
                Low.Dispose();
                Low = null;
            }
            if (Normal != null)
            {
                Normal.Dispose();
                Normal = null;
            }
            if (High != null)
            {
                High.Dispose();
                High = null;
            }
        }

        /// <summary>
        /// Does nothing, because the resources are static and are released only by DisposeStatic.
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            // Reserves at least one row, for the empty-list message.
            int Count = 1;
            if (MyList.Count > Count) Count = MyList.Count;

            // 31 pixels of header and padding plus 17 per row; 3 tasks give 31 + 51 = 82, and an
            // empty list gives 48.
            int neededheight = 31 + (Count * ITask.Height);
            ASubPage SubPage = InfinityForm.frmM.CurrentSubpage;
            // Clamps the height so the box ends at the bottom of the subpage's movable area; any
            // rows past that point are cut off below.
            if (neededheight + Top > SubPage.MovableRect.Bottom) neededheight = SubPage.MovableRect.Bottom - Top;

            if (neededheight != Height) Height = neededheight;

            SharedGraphics.DrawWidgetBoxWithTitle(Surface, SRectangle(TopLeft));

            if (Icon != null)
            {
                // The 35×35 icon starts 2 pixels left of and 12 pixels above the box, so it
                // overhangs the title corner.
                GDRect IconRect = new GDRect(DLeft + TopLeft.X - AScale.Scale(2), DTop + TopLeft.Y - AScale.Scale(12), DLeft + TopLeft.X + AScale.Scale(33), DTop + TopLeft.Y + AScale.Scale(23));
                Surface.AlphaBlt(ref IconRect, Icon);
            }

            for (int k = 0; k < MyList.Count; k++)
            {
                ITask t = MyList.List[k];
                if (t == null) return;

                // Bullet column is 6 pixels wide at x 3 to 9. Row k spans y 23 + 17k to 23 +
                // 17(k+1), which matches the text rows in DrawText.
                GDRect rect = new GDRect(DLeft + TopLeft.X + AScale.Scale(3), DTop + TopLeft.Y + AScale.Scale(23 + k * ITask.Height), DLeft + TopLeft.X + AScale.Scale(9), DTop + TopLeft.Y + AScale.Scale(23 + (k + 1) * ITask.Height));
                // Stops at the first row that would pass the box bottom after the height clamp.
                if (rect.Bottom > DBottom) return;

                if (t.Importance == 0)
                {
                    Surface.AlphaBlt(ref rect, Low);
                }
                else if (t.Importance == 1)
                {
                    Surface.AlphaBlt(ref rect, Normal);
                }
                else if (t.Importance == 2)
                {
                    Surface.AlphaBlt(ref rect, High);
                }
            }
        }

        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            // Title area is 23 pixels tall and starts to the right of the icon.
            Rectangle rect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(35), DTop + TopLeft.Y, DWidth - AScale.Scale(23), AScale.Scale(23));
            Gfx.DrawString(Translations[0], BigFont, Color, rect, sf);

            if (MyList.Count < 1)
            {
                rect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(6), DTop + TopLeft.Y + AScale.Scale(23), DWidth - AScale.Scale(12), AScale.Scale(ITask.Height));
                Gfx.DrawString(Translations[1], SmallFont, Color, rect, sf);
                return;
            }

            for (int k = 0; k < MyList.Count; k++)
            {
                ITask t = MyList.List[k];
                if (t == null) return;

                // Text starts at x 11, just right of the bullet column.
                rect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(11), DTop + TopLeft.Y + AScale.Scale(23 + k * ITask.Height), DWidth - AScale.Scale(17), AScale.Scale(ITask.Height));
                if(rect.Bottom > DBottom) return;

                Gfx.DrawString(t.Name, SmallFont, Color, rect, sf);

                // The date is drawn only for tasks due today or later, right-aligned in the same
                // rectangle as the name. Overdue tasks, and tasks left with the default date, show
                // no date.
                if (t.DueDate.CompareTo(DateTime.Now.Date) >= 0)
                {
                    Gfx.DrawString(t.DueDate.ToShortDateString(), SmallFont, Color, rect, rsf);
                }
            }
        }

        public override void Load(string Location)
        {
            // Opens the key read-only. If the key is missing, the current BasePositionString is
            // kept.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\" + Location, false);
            if (key != null)
            {
                BasePositionString = (string)key.GetValue("Position", BasePositionString);
                key.Close();
            }

            MouseUp += new MouseUpHandler(wTasks_MouseUp);
            // Fills the list at once rather than waiting 30 seconds for the first tick. This
            // relies on LoadStatic having run first, because the tick returns early while the
            // session is null.
            tmrUpdate_Tick(new object(), new EventArgs());
        }

        void wTasks_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            try
            {
                // Any exception from the launch is swallowed, so a tap never breaks the desktop.
                SharedFunctions.Launch(":MSTASKS", "");
            }
            catch { }
        }

        public override void Save(string Location)
        {
            // Opens an existing key only; OpenSubKey returns null when the key is absent, and then
            // nothing is saved.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\Infinity\\" + Location, true);
            if (key != null)
            {
                key.SetValue("Type", Name);
                key.SetValue("Position", BasePositionString);
                key.Flush();
                key.Close();
            }
        }

        public override void ShowOptions()
        {

        }
    }
}
