/*
 * Builds the control panel page: three subpages (personal, system, connections) filled with icon
 * tiles, each of which starts a Settings applet through \Windows\ctlpnl.exe. Load fills the lists
 * once with built-in cplmain.cpl entries and adds any extra MyCpl applets found in the registry to
 * the subpage that GetMyCpl picks. It then sorts each list by name and appends a spacer, and
 * Position lays the tiles out in a grid. UnloadPage empties the lists so the next Load rebuilds
 * them. Tiles draw a button image that is static on pStartmenu.CStartmenuItem and is built here if
 * it is still null.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using GapiDrawNet;
using Microsoft.Win32;

namespace Infinity
{
    public class pControlPanel : APage
    {
        /// <summary>
        /// Tile lists for the subpages. Load fills them only when sPersonal is empty, and
        /// UnloadPage clears all three.
        /// </summary>
        public ASubPage sPersonal = new ASubPage();
        public ASubPage sSystem = new ASubPage();
        public ASubPage sConnections = new ASubPage();

        /// <summary>
        /// Registers the subpages in the order personal, system, connections, which matches group
        /// values 0, 1 and 2 in Load and GetMyCpl.
        /// </summary>
        public pControlPanel()
        {
            Name = "pControlPanel";

            sPersonal.Name = "sPersonal";
            SubPages.Add(sPersonal);

            sSystem.Name = "sSystem";
            SubPages.Add(sSystem);

            sConnections.Name = "sConnections";
            SubPages.Add(sConnections);
        }

        /// <summary>
        /// One tile: the shared button image with the applet icon on top and the Name wrapped
        /// beneath it; tapping it runs the applet. It implements IComparable so that lists of tiles
        /// sort by Name.
        /// </summary>
        internal class CSettingsItem : AControl, IComparable
        {
            private GapiRgbaSurface Icon;
            public int IWidth;

            /// <summary>
            /// Argument handed to ctlpnl.exe, such as "cplmain.cpl,3" or "MyCpl.cpl,&lt;ID&gt;".
            /// </summary>
            private string Program = "";

            public CSettingsItem(string _Program, string _IconPath, string _Name)
            {
                Name = _Name;

                Program = _Program;

                // IWidth is 0 in a new item, so this always sets it to the scaled 45, the same
                // size DrawGfx computes for the icon square.
                if (IWidth < 1)
                {
                    IWidth = AScale.Scale(45);
                }

                // The button background is shared with the start menu and built only once. It is a
                // scaled 54 square filled with the skin background colour, with the skin's
                // startmenu\button PNG alpha-blended over it, so the source PNG can be disposed as
                // soon as the blend is done.
                if (pStartmenu.CStartmenuItem.Button == null)
                {
                    using (GapiRgbaSurface BGImage = ASkin.PNGFromFile("startmenu\\button"))
                    {
                        pStartmenu.CStartmenuItem.Button = new GapiSurface(AScale.Scale(54), AScale.Scale(54));
                        pStartmenu.CStartmenuItem.Button.FillRect(ASkin.BGColor);

                        GDRect ORect = new GDRect(0, 0, AScale.Scale(54), AScale.Scale(54));
                        pStartmenu.CStartmenuItem.Button.AlphaBlt(ref ORect, BGImage);
                    }
                }

                Dispose();

                Icon = ASkin.PNGFromFile(_IconPath);

                // Fixed unscaled tile size. Position divides the area width by Width to get tiles
                // per row and uses Height as the row step.
                Width = 80;
                Height = 86;

                MouseUp += new MouseUpHandler(this.CSettingsItem_MouseUp);
            }

            /// <summary>
            /// Switches to the desktop page before starting ctlpnl.exe with this tile's argument.
            /// Any exception from either step is swallowed, so a failed launch just leaves the
            /// desktop showing.
            /// </summary>
            private void CSettingsItem_MouseUp(object sender, MouseEventArgs e, bool Movable)
            {
                try
                {
                    Owner.ShowPage(InfinityForm.frmM.PageID("pDesktop"), false);

                    ProcessStartInfo Info = new ProcessStartInfo();
                    Info.FileName = "\\Windows\\ctlpnl.exe";
                    Info.WorkingDirectory = "\\Windows";
                    Info.Arguments = Program;
                    Process.Start(Info);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Releases only the icon surface. The shared button is left alone because other tiles
            /// and start-menu items draw it too.
            /// </summary>
            public override void Dispose()
            {
                if (Icon != null)
                {
                    Icon.Dispose();
                    Icon = null;
                }
            }

            /// <summary>
            /// Nothing is drawn until the shared button exists. Worked example at scale 1 with
            /// DWidth 80 and a 54-wide button: the button starts 40-27=13 from DLeft. The 45 icon
            /// spans 18 to 62 across (45/2 is 22 in integer maths) and 5 to 49 down, so it sits
            /// centred on the button.
            /// </summary>
            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                if (pStartmenu.CStartmenuItem.Button != null)
                {
                    Surface.BltFast(DLeft + (DWidth / 2) - (pStartmenu.CStartmenuItem.Button.Width / 2) + TopLeft.X, DTop + TopLeft.Y, pStartmenu.CStartmenuItem.Button);

                    int ButtonHeight = pStartmenu.CStartmenuItem.Button.Height;

                    if (Icon != null)
                    {
                        GDRect IconRect = new GDRect(
                            DLeft + TopLeft.X + (DWidth / 2) - (AScale.Scale(45) / 2),
                            DTop + TopLeft.Y + (ButtonHeight / 2) - (AScale.Scale(45) / 2),
                            DLeft + TopLeft.X + (DWidth / 2) + (AScale.Scale(45) / 2),
                            DTop + TopLeft.Y + (ButtonHeight / 2) + (AScale.Scale(45) / 2));
                        Surface.AlphaBlt(ref IconRect, Icon);
                    }
                }
            }

            /// <summary>
            /// Shared by all tiles, so the font is created once rather than on every draw.
            /// </summary>
            static Font Font = new Font("Tahoma", 8f, FontStyle.Regular);

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                // The caption box starts a scaled 54 below the tile top, just under the button, is
                // inset 5 on each side and runs to the tile bottom. The text is centred
                // horizontally, starts at the top and wraps inside that box.
                Rectangle r = new Rectangle(DLeft + TopLeft.X + AScale.Scale(5), DTop + AScale.Scale(54) + TopLeft.Y, DWidth - AScale.Scale(10), DBottom - DTop - AScale.Scale(54));

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Near;

                Gfx.DrawString(Name, Font, ASkin.ForeColor, r, sf);
            }

            /// <summary>
            /// Orders by Name using string.CompareTo; any other type raises ArgumentException.
            /// Spacers, which are not CSettingsItem, are appended only after Load sorts.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is CSettingsItem)
                {
                    CSettingsItem Temp = (CSettingsItem)obj;
                    return Name.CompareTo(Temp.Name);
                }

                throw new ArgumentException("object is not valid");
            }
        }

        /// <summary>
        /// Builds a tile for MyCpl applet ID from HKLM ControlPanel\MyCpl\&lt;ID&gt;, or returns
        /// null. The caption is Name, else Description; if both are empty there is no tile. A Group
        /// value from 0 to 2 replaces the caller's Group, and other values are ignored. The icon
        /// comes from the first of the Personal, System and Connections keys that has a non-empty
        /// Icon, and that folder then sets Group to 0, 1 or 2. Example: a Group value of 1 with the
        /// icon under Connections gives Group 2.
        /// </summary>
        private CSettingsItem GetMyCpl(int ID, ref int Group)
        {
            RegistryKey MyCPL = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("ControlPanel\\MyCpl\\" + ID.ToString(), false);
            if (MyCPL != null)
            {
                string Name = (string)MyCPL.GetValue("Name", "");
                if (Name.Length < 1)
                {
                    Name = (string)MyCPL.GetValue("Description", "");
                }
                if (Name.Length < 1)
                {
                    return null;
                }

                int GroupInt = Group;
                GroupInt = (int)MyCPL.GetValue("Group", GroupInt);
                if (GroupInt >= 0 && GroupInt <= 2)
                {
                    Group = GroupInt;
                }

                RegistryKey Start = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\Settings", false);
                if (Start != null)
                {
                    RegistryKey Entry = Start.OpenSubKey("Personal\\MyCpl.cpl," + ID.ToString(), false);
                    if (Entry != null)
                    {
                        string File = (string)Entry.GetValue("Icon", "");
                        if (File.Length > 0)
                        {
                            Group = 0;
                            return new CSettingsItem("MyCpl.cpl," + ID.ToString(), File, Name);
                        }
                    }

                    Entry = Start.OpenSubKey("System\\MyCpl.cpl," + ID.ToString(), false);
                    if (Entry != null)
                    {
                        string File = (string)Entry.GetValue("Icon", "");
                        if (File.Length > 0)
                        {
                            Group = 1;
                            return new CSettingsItem("MyCpl.cpl," + ID.ToString(), File, Name);
                        }
                    }

                    Entry = Start.OpenSubKey("Connections\\MyCpl.cpl," + ID.ToString(), false);
                    if (Entry != null)
                    {
                        string File = (string)Entry.GetValue("Icon", "");
                        if (File.Length > 0)
                        {
                            Group = 2;
                            return new CSettingsItem("MyCpl.cpl," + ID.ToString(), File, Name);
                        }
                    }

                    // Fallback key with no folder prefix. A match here keeps Group as read above
                    // or as passed in.
                    Entry = Start.OpenSubKey("MyCpl.cpl," + ID.ToString(), false);
                    if (Entry != null)
                    {
                        string File = (string)Entry.GetValue("Icon", "");
                        if (File.Length > 0)
                        {
                            return new CSettingsItem("MyCpl.cpl," + ID.ToString(), File, Name);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the three tile lists. Because Load only builds tiles when sPersonal is empty,
        /// the next Load recreates them from scratch.
        /// </summary>
        public override void UnloadPage()
        {
            if (sPersonal != null)
            {
                sPersonal.Movable.Clear(true);
            }

            if (sSystem != null)
            {
                sSystem.Movable.Clear(true);
            }

            if (sConnections != null)
            {
                sConnections.Movable.Clear(true);
            }
        }

        public static bool IsActive = false;
        /// <summary>
        /// Builds the tiles only on the first Load after construction or UnloadPage. Every call
        /// ends with Position, so the grid follows the current orientation.
        /// </summary>
        public override void Load()
        {
            if (sPersonal.Movable.Count < 1)
            {
                Cursor.Current = Cursors.WaitCursor;

                // Each built-in tile pairs a cplmain.cpl applet number with a skin icon path and a
                // caption from the language table.
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,1", "settings\\personal\\password", Variables.Languages[38]));
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,2", "settings\\personal\\owner_information", Variables.Languages[39]));
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,8", "settings\\personal\\input", Variables.Languages[40]));                
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,9", "settings\\personal\\sounds_notifications", Variables.Languages[41]));
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,11", "settings\\personal\\menus", Variables.Languages[42]));
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,12", "settings\\personal\\buttons", Variables.Languages[58]));
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,13", "settings\\personal\\today", Variables.Languages[43]));
                sPersonal.Movable.Add(new CSettingsItem("cplmain.cpl,20", "settings\\personal\\phone", Variables.Languages[44]));

                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,3", "settings\\system\\power", Variables.Languages[45]));
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,4", "settings\\system\\memory", Variables.Languages[46]));
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,5", "settings\\system\\about", Variables.Languages[47]));
                // The backlight tile is left out when \Windows\mycpl.cpl is present.
                if (!System.IO.File.Exists("\\Windows\\mycpl.cpl"))
                {    
                    sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,6", "settings\\system\\backlight", Variables.Languages[48]));
                }
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,7", "settings\\system\\screen", Variables.Languages[49]));                
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,10", "settings\\system\\remove_programs", Variables.Languages[50]));                
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,14", "settings\\system\\domain_enrollment", Variables.Languages[59]));
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,16", "settings\\system\\clock_alarms", Variables.Languages[51]));                
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,18", "settings\\system\\regional_settings", Variables.Languages[52]));                
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,22", "settings\\system\\certificates", Variables.Languages[53]));
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,24", "settings\\system\\error_reporting", Variables.Languages[60]));
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,25", "settings\\system\\gps", Variables.Languages[61]));                
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,27", "settings\\system\\encryption", Variables.Languages[63]));
                sSystem.Movable.Add(new CSettingsItem("cplmain.cpl,29", "settings\\system\\customer_feedback", Variables.Languages[64]));

                sConnections.Movable.Add(new CSettingsItem("cplmain.cpl,15", "settings\\connections\\beam", Variables.Languages[54]));
                sConnections.Movable.Add(new CSettingsItem("cplmain.cpl,17", "settings\\connections\\wifi", Variables.Languages[55]));
                sConnections.Movable.Add(new CSettingsItem("cplmain.cpl,19", "settings\\connections\\connections", Variables.Languages[56]));
                sConnections.Movable.Add(new CSettingsItem("cplmain.cpl,23", "settings\\connections\\bluetooth", Variables.Languages[57]));
                sConnections.Movable.Add(new CSettingsItem("cplmain.cpl,26", "settings\\connections\\connection_manager", Variables.Languages[62]));

                // Check for custom control panel extensions
                RegistryKey MyCpl = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("ControlPanel\\MyCpl", false);
                if (MyCpl != null)
                {
                    foreach (string Entry in MyCpl.GetSubKeyNames())
                    {
                        // Applets with no usable Group value that are found only in the bare key
                        // land in System.
                        int Group = 1;
                        // Subkey names are parsed as decimal applet IDs.
                        CSettingsItem Item = GetMyCpl(Convert.ToInt32(Entry), ref Group);
                        if (Item != null)
                        {
                            if (Group == 0)
                            {
                                sPersonal.Movable.Add(Item);
                            }
                            else if (Group == 1)
                            {
                                sSystem.Movable.Add(Item);
                            }
                            else if (Group == 2)
                            {
                                sConnections.Movable.Add(Item);
                            }
                        }
                    }
                    MyCpl.Close();
                }

                // Sorting orders the tiles alphabetically by caption, whatever order they were
                // added in above.
                sSystem.Movable.Sort();
                sPersonal.Movable.Sort();
                sConnections.Movable.Sort();        

                // Spacers go last, after the sort. Position drops each one 86 below the row being
                // filled, which leaves extra room at the end of the list.
                sSystem.Movable.Add(new CSpacer());
                sPersonal.Movable.Add(new CSpacer());
                sConnections.Movable.Add(new CSpacer());      

                Cursor.Current = Cursors.Default;
            }

            Position();
        }

        /// <summary>
        /// Sizes each subpage's scroll area below the taskbar and lays its tiles out left to right
        /// in rows. Landscape takes 60 off the width, and portrait takes 44 off the height.
        /// </summary>
        public override void Position()
        {
            if (AScale.IsLandscape)
            {
                sPersonal.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
                sSystem.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
                sConnections.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
            }
            else
            {
                sPersonal.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
                sSystem.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);                
                sConnections.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
            }

            // Grid pass: iPerRow is the area width divided by the tile width, so a 240-wide area
            // with 80-wide tiles fits 3. Tiles 0, 1 and 2 get Left 0, 80 and 160 at the same Top,
            // and after index 2 Top grows by 86 for the next row. A null slot ends the pass. The
            // same pass repeats for the other two lists.
            int Top = sPersonal.MovableRect.Top + 8;
            for (int i = 0; i < sPersonal.Movable.Count; i++)
            {
                AControl Item = sPersonal.Movable.List[i];
                if (Item == null)
                {
                    break;
                }

                int iPerRow = sPersonal.MovableRect.Width / Item.Width;

                Item.Top = Top;
                Item.Left = (i % iPerRow) * Item.Width;

                // A spacer does not advance Top; it is only pushed 86 below the current row.
                if (Item is CSpacer)
                {
                    Item.Top = Item.Top + 86;
                }
                else if (((i + 1) % iPerRow) == 0)
                {
                    Top += Item.Height;
                }
            }

            Top = sSystem.MovableRect.Top + 8;
            for (int i = 0; i < sSystem.Movable.Count; i++)
            {
                AControl Item = sSystem.Movable.List[i];
                if (Item == null)
                {
                    break;
                }

                int iPerRow = sSystem.MovableRect.Width / Item.Width;

                Item.Top = Top;
                Item.Left = (i % iPerRow) * Item.Width;

                if (Item is CSpacer)
                {
                    Item.Top = Item.Top + 86;
                }
                else if (((i + 1) % iPerRow) == 0)
                {
                    Top += Item.Height;
                }
            }

            Top = sConnections.MovableRect.Top + 8;
            for (int i = 0; i < sConnections.Movable.Count; i++)
            {
                AControl Item = sConnections.Movable.List[i];
                if (Item == null)
                {
                    return;
                }

                int iPerRow = sConnections.MovableRect.Width / Item.Width;

                Item.Top = Top;
                Item.Left = (i % iPerRow) * Item.Width;

                if (Item is CSpacer)
                {
                    Item.Top = Item.Top + 86;
                }
                else if (((i + 1) % iPerRow) == 0)
                {
                    Top += Item.Height;
                }
            }
        }
    }
}
