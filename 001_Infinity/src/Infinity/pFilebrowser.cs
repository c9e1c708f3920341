/*
 * Lets the user pick files through a full-screen page with two switchable lists: the shortcuts
 * found under the Programs special folder, and a folder browser filtered by extension. A caller
 * opens the page with Show, passing a callback; picks, multi-selections and cancels all come back
 * through that one Delegate shape as a path array plus a Changed flag. Load builds both lists and
 * Position lays them out, and positioning does nothing for a list until its Loaded flag is set.
 * Item icons are loaded lazily from DrawGfx on background threads, one item at a time, because a
 * static flag per item class blocks a second thread.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GapiDrawNet;
using Microsoft.Win32;

namespace Infinity
{
    /// <summary>
    /// Page that hosts the two subpages and routes item taps and dock button presses to the
    /// caller's delegates; MultiList holds the checked paths between Show and RightButton.
    /// </summary>
    public class pFilebrowser : APage
    {
        #region Interface

        /// <summary>
        /// Resets the selection state, stores the callbacks and filter, picks the starting subpage
        /// and dock buttons, then checks the items whose path is already in the selection. Filter
        /// must not be null because its Length is read whenever no left button is supplied.
        /// </summary>
        public void Show(Delegate fDelegate, ArrayList Selected, GapiRgbaSurface imgOverrideRightButton, GapiRgbaSurface imgOverrideLeftButton, Delegate fLeftDelegate, String[] Filter)
        {
            CStartmenuItem.Changed = false;
            MultiList.Clear();

            // A copy is kept, so checking and unchecking items later changes this page's list and
            // not the caller's ArrayList.
            if (Selected != null && Selected.Count > 0) MultiList = (ArrayList)Selected.Clone();

            _Filter = Filter;
            _fDelegate = fDelegate;
            _fLeftDelegate = fLeftDelegate;
            imgLeftButton = imgOverrideLeftButton;
            // The start menu is the default; with a left button supplied by the caller it stays
            // there and no switch button is offered.
            CurSPage = SubPageID("sStartmenu");

            if (imgLeftButton == null)
            {
                Boolean bExe = false;

                // A filter naming "exe" or "lnk" in any case counts as a program pick. For example
                // {"EXE"} or an empty filter opens the start menu with the switch button, while
                // {"mp3","wav"} opens the file browser at CurrentPath.
                if (Filter.Length > 0)
                {
                    for (Int32 i = 0; i < Filter.Length; i++)
                    {
                        if (Filter[i].ToLower() == "exe" || Filter[i].ToLower() == "lnk")
                        {
                            bExe = true;
                            break;
                        }
                    }
                }

                if (Filter.Length < 1 || bExe)
                {
                    imgLeftButton = imgDockSwitchSM;
                }
                else
                {
                    // Browse rebuilds the folder list here because the browser subpage is shown
                    // first and must not show stale items.
                    CurSPage = SubPageID("sFilebrowser");

                    Browse();
                }
            }

            // Every item is set or cleared from MultiList by exact string match, so checks left
            // from an earlier Show do not linger; the loop stops at the first empty slot of List.
            if (CurrentSubpage.Name == "sStartmenu")
            {
                for (Int32 i = 0; i < sStartmenu.Movable.List.Length; i++)
                {
                    CStartmenuItem item = (CStartmenuItem)sStartmenu.Movable.List[i];
                    if (item == null) break;
                    if (MultiList.Contains(item.Program))
                        item.Selected = true;
                    else
                        item.Selected = false;
                }

                CacheStartmenu();
            }
            else if (CurrentSubpage.Name == "sFilebrowser")
            {
                for (Int32 i = 0; i < sFilebrowser.Movable.List.Length; i++)
                {
                    CFilebrowserItem item = (CFilebrowserItem)sFilebrowser.Movable.List[i];
                    if (item == null) break;
                    if (MultiList.Contains(item.Program))
                        item.Selected = true;
                    else
                        item.Selected = false;
                }
            }

            // A supplied right button wins; otherwise a multi-select session gets the OK button
            // and a single pick gets none, which makes RightButton fall through to the base page.
            if (imgOverrideRightButton != null)
                imgRightButton = imgOverrideRightButton;
            else if (CStartmenuItem.Multiple)
                imgRightButton = SharedGraphics.DockOK;
            else
                imgRightButton = null;
        }


        /// <summary>
        /// Hides the alphabet bar that Load made visible.
        /// </summary>
        public override void UnloadPage()
        {
            if (InfinityForm.Alphabet != null) InfinityForm.Alphabet.Visible = false;
        }

        /// <summary>
        /// Callback shape for every result: Files is empty on a cancel or a left-button press, and
        /// Changed reports whether a start menu item was tapped since Show.
        /// </summary>
        public delegate void Delegate(String[] Files, Boolean Changed);

        #endregion Interface

        #region Variables

        /// <summary>
        /// Paths checked in multi-select mode, in the order they were checked; RightButton returns
        /// them in that order, including paths from Show that match no listed item.
        /// </summary>
        ArrayList MultiList = new ArrayList();

        /// <summary>
        /// Extensions without the dot; empty means every file is listed.
        /// </summary>
        String[] _Filter = new String[0];
        private Delegate _fDelegate;
        /// <summary>
        /// When set, the left button only calls this callback and skips the subpage switch.
        /// </summary>
        private Delegate _fLeftDelegate;
        /// <summary>
        /// The two switch images are told apart from caller images by reference in LeftButton, so
        /// they must stay the same instances.
        /// </summary>
        private GapiRgbaSurface imgDockSwitchSM;
        private GapiRgbaSurface imgDockSwitchFB;
        private ASubPage sFilebrowser = new ASubPage();
        private ASubPage sStartmenu = new ASubPage();

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Registers both subpages by name, since Show and LeftButton select them through SubPageID
        /// with these names.
        /// </summary>
        public pFilebrowser()
        {
            ShowPageIndicator = false;
            AllowSlide = false;
            Name = "pFilebrowser";

            sStartmenu.Name = "sStartmenu";
            sStartmenu.ItemHeight = AScale.Scale(36);
            SubPages.Add(sStartmenu);

            sFilebrowser.Name = "sFilebrowser";
            sFilebrowser.ItemHeight = AScale.Scale(36);
            SubPages.Add(sFilebrowser);

            // The switch images load once per page; the null checks are always true in a new page.
            if (imgDockSwitchSM == null) imgDockSwitchSM = ASkin.PNGFromFile("filebrowser\\dock_switch_startmenu");
            if (imgDockSwitchFB == null) imgDockSwitchFB = ASkin.PNGFromFile("filebrowser\\dock_switch_filebrowser");
        }

        #endregion Constructors

        #region Methods

        [DllImport("coredll.dll")]
        private static extern Int32 SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, Int32 nFolder, Int32 fCreate);

        /// <summary>
        /// Folder shown by the browser; it survives switching subpages, so returning to the browser
        /// reopens the last folder.
        /// </summary>
        private String CurrentPath = "\\";
        private const Int32 CSIDL_DESKTOP = 0;
        private const Int32 CSIDL_FAVORITES = 6;
        private const Int32 CSIDL_FONTS = 20;
        private const Int32 CSIDL_PERSONAL = 5;
        private const Int32 CSIDL_PROGRAM_FILES = 38;
        private const Int32 CSIDL_PROGRAMS = 2;
        private const Int32 CSIDL_STARTUP = 7;
        private const Int32 CSIDL_WINDOWS = 36;

        public void CacheStartmenu()
        {
        }

        /// <summary>
        /// Asks the shell for a special folder path into a 255-character buffer. The return code is
        /// not checked; if the call fills nothing, the empty string that results makes the
        /// directory listing in AddFolder throw, and AddFolder catches that and leaves the start
        /// menu empty.
        /// </summary>
        private static String GetSpecialFolder(Int32 folderCSIDL)
        {
            StringBuilder sb = new StringBuilder(255);
            SHGetSpecialFolderPath(IntPtr.Zero, sb, folderCSIDL, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Shows a wait cursor while both lists are built.
        /// </summary>
        public override void Load()
        {
            Cursor.Current = Cursors.WaitCursor;

            LoadStartmenu();
            LoadFilebrowser();
            if (InfinityForm.Alphabet != null)
                InfinityForm.Alphabet.Visible = true;

            Cursor.Current = Cursors.Default;
        }

        public override void Position()
        {
            PositionStartmenu();
            PositionFilebrowser();
        }

        /// <summary>
        /// Refreshes the start menu in place: shortcuts whose target no longer exists are dropped,
        /// then links found under the Programs folder that are not already listed are sorted and
        /// appended after the kept items, and a spacer is placed last.
        /// </summary>
        public void LoadStartmenu()
        {
            ArrayList al = new ArrayList();

            // Stale items are collected first and removed afterwards, because removing inside the
            // index loop would shift later items past the counter. The previous spacer has an
            // empty Program, and File.Exists returns false for an empty path, so it is removed
            // here too.
            for (Int32 i = 0; i < sStartmenu.Movable.Count; i++)
            {
                AControl item = sStartmenu.Movable.List[i];
                if (item == null) break;
                if (item is CStartmenuItem && !File.Exists(((CStartmenuItem)item).Program))
                {
                    al.Add(item);
                }
            }

            foreach (AControl item in al)
            {
                sStartmenu.Movable.Remove(item);
            }

            al.Clear();

            // Subfolders are walked recursively, so shortcuts in nested folders appear in one flat
            // list.
            String Dir = GetSpecialFolder(CSIDL_PROGRAMS);

            ArrayList sm = new ArrayList();
            AddFolder(Dir, sm);
            // Sorting happens before the spacer is added, so the spacer stays last even though its
            // empty name would sort first.
            sm.Sort();

            {
                CStartmenuSpacer p = new CStartmenuSpacer();
                sm.Add(p);
            }

            foreach (CStartmenuItem item in sm)
            {
                sStartmenu.Movable.Add(item);
            }

            sStartmenu.Loaded = true;
            PositionStartmenu();
        }


        /// <summary>
        /// Rebuilds the browser list for CurrentPath: a ".." entry unless at the root, then folders
        /// sorted by name, then matching files sorted by name, then a blank spacer. The scroll
        /// offset is reset to the top on each call.
        /// </summary>
        private void Browse()
        {
            Cursor.Current = Cursors.WaitCursor;

            sFilebrowser.MouseMoveTopLeft = new Point(0, 0);

            // Old items are disposed before the list is cleared, which frees their icon surfaces.
            for (Int32 i = 0; i < sFilebrowser.Movable.List.Length; i++)
            {
                AControl item = sFilebrowser.Movable.List[i];
                if (item == null) break;
                item.Dispose();
            }

            sFilebrowser.Movable.Clear(true);

            ArrayList Dirs = new ArrayList();

            try
            {
                // Failing to read subfolders is ignored, which leaves an empty folder section;
                // a folder whose files cannot be read shows none.
                foreach (String dc in Directory.GetDirectories(CurrentPath))
                {
                    CFilebrowserItem item = new CFilebrowserItem();
                    item.Load(dc);
                    item.MouseUp += CFilebrowserItem_MouseUp;
                    Dirs.Add(item);
                }
            }
            catch
            {
            }

            ArrayList Files = new ArrayList();

            // An unreadable folder leaves this array empty, so the folder shows no files.
            String[] FileNames = new String[0];
            try { FileNames = Directory.GetFiles(CurrentPath); }
            catch { }

            foreach (String fc in FileNames)
            {
                // Matching is a case-insensitive suffix test with the dot added; filter "mp3"
                // keeps "Song.MP3" but drops a file named "mp3" with no extension. Folders are
                // never filtered.
                if (_Filter.Length > 0)
                {
                    Boolean Okay = false;

                    foreach (String f in _Filter)
                    {
                        if (fc.ToLower().EndsWith("." + f.ToLower()))
                        {
                            Okay = true;
                            break;
                        }
                    }

                    if (!Okay) continue;
                }

                CFilebrowserItem item = new CFilebrowserItem();
                item.Load(fc);
                item.MouseUp += CFilebrowserItem_MouseUp;
                Files.Add(item);
            }

            // The ".." entry is added before the sorted folders and is never sorted, so it always
            // heads the list; its Program stays empty because the tap handler recognises it by
            // Name.
            if (CurrentPath != "\\")
            {
                CFilebrowserItem item = new CFilebrowserItem();
                item.IsFolder = true;

                item.Name = "..";
                item.LinkName = "..";

                item.MouseUp += CFilebrowserItem_MouseUp;

                sFilebrowser.Movable.Add(item);
            }

            if (Dirs.Count > 0)
            {
                Dirs.Sort();

                foreach (CFilebrowserItem item in Dirs)
                {
                    sFilebrowser.Movable.Add(item);
                }

                Dirs.Clear();
            }

            if (Files.Count > 0)
            {
                Files.Sort();

                foreach (CFilebrowserItem item in Files)
                {
                    sFilebrowser.Movable.Add(item);
                }

                Files.Clear();
            }

            {
                // Adds blank room after the last entry.
                CFilebrowserSpacer item = new CFilebrowserSpacer();
                sFilebrowser.Movable.Add(item);
            }

            PositionFilebrowser();

            Cursor.Current = Cursors.Default;

            // Forces a repaint, since the list changed outside a normal draw.
            AControl.Owner.DoInvalidate();
        }

        /// <summary>
        /// Tapping a folder navigates and rebuilds the list; tapping a file returns that single
        /// path at once with Changed false, even in multi-select mode.
        /// </summary>
        private void CFilebrowserItem_MouseUp(Object sender, MouseEventArgs e, Boolean Movable)
        {
            CFilebrowserItem item = (CFilebrowserItem)sender;

            if (item.IsFolder)
            {
                if (item.Name == "..")
                {
                    // Cuts the last path segment: "\Storage Card\Music" becomes "\Storage Card",
                    // and "\Storage Card" becomes the empty string, which the next line turns back
                    // into the root "\".
                    CurrentPath = CurrentPath.Substring(0, CurrentPath.LastIndexOf("\\"));

                    if (CurrentPath.Length <= 1) CurrentPath = "\\";

                    Browse();
                }
                else
                {
                    // Program holds the normalised full path set by Load, so it can be browsed
                    // directly.
                    CurrentPath = item.Program;

                    Browse();
                }
            }
            else
            {
                if (_fDelegate != null) _fDelegate(new String[] { item.Program }, false);
            }
        }

        /// <summary>
        /// Marks the browser as ready for positioning only; its items are created by Browse, not
        /// here.
        /// </summary>
        public void LoadFilebrowser()
        {
            if (sFilebrowser.Loaded) return;

            sFilebrowser.Loaded = true;


            PositionFilebrowser();
        }

        /// <summary>
        /// Stacks the items top to bottom at full list width, starting 8 pixels below the list
        /// area. With items 36 high, the first top is the area top plus 8, the second plus 44, the
        /// third plus 80.
        /// </summary>
        public void PositionFilebrowser()
        {
            if (!sFilebrowser.Loaded) return;

            // Landscape leaves 60 pixels free on the right, portrait leaves 44 pixels free at the
            // bottom; both start under the taskbar.
            sFilebrowser.MovableRect = AScale.IsLandscape ? new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight) : new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);

            Int32 Top = sFilebrowser.MovableRect.Top + 8;

            for (Int32 i = 0; i < sFilebrowser.Movable.List.Length; i++)
            {
                AControl item = sFilebrowser.Movable.List[i];
                // List can hold empty slots after the last item; layout stops at the first one.
                if (item == null) return;
                item.Top = Top;
                item.Left = 0;

                Top += item.Height;
                item.Width = sFilebrowser.MovableRect.Width;
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively against items already in the start menu, so a
        /// refresh does not add a shortcut twice.
        /// </summary>
        private Boolean AlreadyExists(String FileName)
        {
            for (Int32 i = 0; i < sStartmenu.Movable.Count; i++)
            {
                AControl item = sStartmenu.Movable.List[i];

                if (item == null) break;

                if (item is CStartmenuItem && ((CStartmenuItem)item).Program.ToLower() == FileName.ToLower())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds an item for each .lnk file in Dir and its subfolders to al. A failure on one link
        /// or one subfolder is swallowed so the rest still load, and an unreadable folder adds
        /// nothing.
        /// </summary>
        private void AddFolder(String Dir, ArrayList al)
        {
            try
            {
                foreach (String lnk in Directory.GetFiles(Dir, "*.lnk"))
                {
                    try
                    {
                        if (!AlreadyExists(lnk))
                        {
                            CStartmenuItem item = new CStartmenuItem();
                            item.Load(lnk);
                            item.MouseUp += CStartmenuItem_MouseUp;
                            // A link named "icon.lnk" in any case is loaded but never listed.
                            if (Path.GetFileName(lnk).ToLower() != "icon.lnk") al.Add(item);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch { }

            try
            {
                foreach (String d in Directory.GetDirectories(Dir))
                {
                    try
                    {
                        AddFolder(d, al);
                    }
                    catch
                    {
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Any tap marks the session as changed. In multi-select mode it toggles the check and
        /// keeps MultiList in step; otherwise it returns the single path with Changed true.
        /// </summary>
        private void CStartmenuItem_MouseUp(Object sender, MouseEventArgs e, Boolean Movable)
        {
            CStartmenuItem.Changed = true;

            CStartmenuItem item = (CStartmenuItem)sender;

            if (CStartmenuItem.Multiple)
            {
                item.Selected = !item.Selected;

                if (item.Selected)
                    MultiList.Add(item.Program);
                else
                    MultiList.Remove(item.Program);

                // Repaints so the checkbox change shows.
                AControl.Owner.DoInvalidate();
            }
            else
            {
                // An exception thrown by the callback is reported to the user as a missing file.
                try
                {
                    if (_fDelegate != null) _fDelegate(new String[] { item.Program }, true);
                }
                catch
                {
                    MessageBox.Show("File does not exist!\r\n" + item.Program);
                }
            }
        }

        /// <summary>
        /// Same layout rule as PositionFilebrowser, applied to the start menu list.
        /// </summary>
        public void PositionStartmenu()
        {
            if (!sStartmenu.Loaded) return;

            sStartmenu.MovableRect = AScale.IsLandscape ? new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight) : new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);

            Int32 Top = sStartmenu.MovableRect.Top + 8;

            for (Int32 i = 0; i < sStartmenu.Movable.List.Length; i++)
            {
                AControl item = sStartmenu.Movable.List[i];
                if (item == null) return;
                item.Top = Top;
                item.Left = 0;

                Top += item.Height;
                item.Width = sStartmenu.MovableRect.Width;
            }
        }

        /// <summary>
        /// A caller's left callback takes priority and ends the press; otherwise the switch images
        /// toggle between the two lists, and any other button falls through to the base page.
        /// </summary>
        public override void LeftButton()
        {
            if (_fLeftDelegate != null)
            {
                _fLeftDelegate(new String[] { }, false);
                return;
            }

            if (imgLeftButton != null)
            {
                if (imgLeftButton == imgDockSwitchSM || imgLeftButton == imgDockSwitchFB)
                {
                    if (CurrentSubpage.Name == "sFilebrowser")
                    {
                        CurSPage = SubPageID("sStartmenu");
                        imgLeftButton = imgDockSwitchSM;
                        AControl.Owner.DoInvalidate();
                    }
                    else
                    {
                        CurSPage = SubPageID("sFilebrowser");
                        imgLeftButton = imgDockSwitchFB;
                        // Switching to the browser rebuilds it, so files added since the last
                        // visit show up; switching back to the start menu only repaints the
                        // existing list.
                        Browse();
                    }

                    return;
                }
            }

            base.LeftButton();
        }

        /// <summary>
        /// With a non-empty multi-selection, the right button returns it. Otherwise, a right button
        /// that is shown returns an empty list, which cancels the pick unless items were unchecked.
        /// </summary>
        public override void RightButton()
        {
            if (CStartmenuItem.Multiple && MultiList.Count > 0)
            {
                // Copies MultiList into an array in check order.
                String[] Files = new String[MultiList.Count];

                if (CStartmenuItem.Multiple)
                {
                    Int32 i = 0;

                    foreach (String s in MultiList)
                    {
                        Files[i] = s;
                        i++;
                    }
                }

                if (_fDelegate != null) _fDelegate(Files, CStartmenuItem.Changed);
            }
            else
            {
                if (imgRightButton != null)
                {
                    // A right button can be set while _fDelegate is null. This call has no null
                    // check, unlike the calls elsewhere in the page. Changed tells a selection
                    // emptied by unchecking from a cancel.
                    _fDelegate(new String[] { }, CStartmenuItem.Changed);
                    return;
                }

                base.RightButton();
            }
        }

        #endregion Methods

        #region CStartmenu

        /// <summary>
        /// Start menu row for one shortcut; IComparable lets ArrayList.Sort order rows by display
        /// name.
        /// </summary>
        internal class CStartmenuItem : AControl, IComparable
        {
            public Boolean Selected = false;
            public Boolean IsFolder = false;
            private GapiSurface Cached = null;
            private Boolean CachedReady = false;

            public GapiSurface Icon = null;
            private GapiRgbaSurface AlphaIcon = null;

            /// <summary>
            /// Shared by every start menu item, so at most one icon load thread runs at a time;
            /// DoLoad clears it when done, and the repaint it triggers lets the next row without an
            /// icon start its own load.
            /// </summary>
            private static Boolean IsLoadThread;
            private static Thread LoadThread;

            /// <summary>
            /// Builds the key used for the shell start info in the registry from the link's parent
            /// folder and file name. For "\Windows\Start Menu\Programs\Games\Solitaire.lnk" it
            /// yields "Games\Solitaire"; any exception while cutting the path falls back to Name.
            /// </summary>
            private String RegistryName
            {
                get
                {
                    if (!Program.ToLower().EndsWith(".lnk")) return Name;

                    try
                    {
                        String Str = Program.Substring(Program.LastIndexOf("\\", Program.LastIndexOf("\\") - 1) + 1).Replace(".lnk", "");
                        return Str;
                    }
                    catch
                    {
                        return Name;
                    }
                }
            }

            /// <summary>
            /// Runs on the load thread and gives the item an opaque icon, trying the registry PNG
            /// first, then the icon of the target file, then the shared placeholder. With caching
            /// on, it then renders icon and name into Cached and frees Icon, so later draws need
            /// only one blit.
            /// </summary>
            public void DoLoad()
            {
                if (AlphaIcon == null)
                {
                    try
                    {
                        // The Icon value read from the key is expected to be a file path; it is
                        // loaded only if that file exists.
                        RegistryKey k = Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\" + RegistryName + ".lnk", false);

                        // Shortcuts directly in the Programs folder have no parent folder in their
                        // key, so the plain name is tried next.
                        if (k == null) k = Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\" + Name + ".lnk", false);

                        if (k != null)
                        {
                            String s = (String)k.GetValue("Icon", "");
                            if (File.Exists(s)) AlphaIcon = ASkin.PNGFromFile(s);
                            k.Close();
                        }
                    }
                    catch
                    {
                        AlphaIcon = null;
                    }
                }

                if (AlphaIcon != null)
                {
                    // The alpha icon is flattened onto the background colour, so only an opaque
                    // Icon is kept; the lock keeps DrawGfx from drawing either while it changes.
                    lock (this)
                    {
                        Icon = new GapiSurface(IWidth, IWidth);
                        Icon.FillRect(ASkin.BGColor);
                        GDRect DRect = new GDRect(0, 0, IWidth, IWidth);
                        Icon.AlphaBlt(ref DRect, AlphaIcon);
                        AlphaIcon.Dispose();
                        AlphaIcon = null;
                    }
                }


                // Falls back to the file's own icon, scaled into an IWidth square with source
                // colour keying.
                if (AlphaIcon == null && Icon == null)
                {
                    using (GapiSurface s = ASkin.IconFromFile(Program))
                    {
                        if (s != null)
                        {
                            Icon = new GapiSurface(IWidth, IWidth);
                            Icon.FillRect(ASkin.BGColor);
                            BltFX bf = new BltFX();
                            Icon.Blt(new GDRect(0, 0, IWidth, IWidth), s, new GDRect(0, 0, s.Width, s.Height), BltOptions.KeySource, ref bf);
                        }
                    }
                }

                // Last resort: a copy of the shared placeholder, so Icon is never null after this
                // step.
                if (AlphaIcon == null && Icon == null)
                {
                    Icon = new GapiSurface(NoIcon.Width, NoIcon.Height);
                    Icon.FillRect(ASkin.BGColor);
                    BltFX bf = new BltFX();
                    Icon.Blt(new GDRect(0, 0, IWidth, IWidth), NoIcon, new GDRect(0, 0, NoIcon.Width, NoIcon.Height), BltOptions.KeySource, ref bf);
                }

                // CachedReady is cleared first so DrawGfx and DrawText keep using the live path
                // while Cached is being rebuilt.
                if (Variables.Cache)
                {
                    CachedReady = false;

                    if (Cached != null)
                    {
                        Cached.Dispose();
                        Cached = null;
                    }

                    Cached = new GapiSurface(DWidth, DHeight);

                    Cached.FillRect(ASkin.BGColor);

                    // Uses the same layout as the single-select paths of DrawGfx and DrawText:
                    // icon at Scale(2), text starting Scale(8) plus the icon width from the left.
                    Cached.BltFast(AScale.Scale(2), 0, Icon);

                    IntPtr hdc = Cached.GetDC();

                    using (Graphics Gfx = Graphics.FromHdc(hdc))
                    {
                        Rectangle ItemRect = new Rectangle(AScale.Scale(8) + IWidth, 0, DWidth - AScale.Scale(10) - IWidth, DHeight);
                        StringFormat f = new StringFormat();
                        f.Alignment = StringAlignment.Near;
                        f.LineAlignment = StringAlignment.Center;
                        Gfx.DrawString(Name, Font, ASkin.ForeColor, ItemRect, f);
                    }

                    Cached.ReleaseDC(hdc);

                    lock (this)
                    {
                        if (Icon != null)
                        {
                            Icon.Dispose();
                            Icon = null;
                        }
                    }

                    // Set last, after Icon is freed, so the cached image is only used once it is
                    // complete.
                    CachedReady = true;
                }

                // Frees the shared slot for the next item's load thread; the repaint that follows
                // starts it.
                IsLoadThread = false;

                try
                {
                    Owner.DoInvalidate();
                }
                catch
                {
                }
            }

            private static Font Font = new Font("Tahoma", 13, FontStyle.Regular);
            /// <summary>
            /// Placeholder icon built once and shared by every start menu item.
            /// </summary>
            private static GapiSurface NoIcon = null;
            public Int32 IWidth;
            public String Program = "";

            /// <summary>
            /// IWidth starts at 0, so each new item gets the scaled 32-pixel icon size. The row
            /// height is the icon size divided by AScale.Ratio plus 4 pixels.
            /// </summary>
            public CStartmenuItem()
            {
                if (IWidth < 1) IWidth = AScale.Scale(32);

                if (NoIcon == null)
                {
                    using (GapiSurface s = ASkin.PNG8FromFile("filebrowser\\noicon"))
                    {
                        NoIcon = new GapiSurface(IWidth, IWidth);
                        NoIcon.FillRect(ASkin.BGColor);
                        BltFX bf = new BltFX();
                        NoIcon.Blt(new GDRect(0, 0, IWidth, IWidth), s, new GDRect(0, 0, s.Width, s.Height), BltOptions.KeySource, ref bf);
                    }
                }

                Width = AScale.FullWidth;
                Height = IWidth / AScale.Ratio + 4;
            }

            /// <summary>
            /// Name drops every ".lnk" in the file name, matched case-sensitively, so "Notes.LNK"
            /// keeps its extension in the display.
            /// </summary>
            public void Load(String s)
            {
                if (Directory.Exists(s))
                    IsFolder = true;
                else
                    IsFolder = false;

                Program = s;
                Name = Path.GetFileName(s).Replace(".lnk", "");
            }

            /// <summary>
            /// Frees whichever of the three surfaces exist; any of them may be null depending on
            /// how far DoLoad got.
            /// </summary>
            public override void Dispose()
            {
                if (Icon != null)
                {
                    Icon.Dispose();
                    Icon = null;
                }

                if (AlphaIcon != null)
                {
                    AlphaIcon.Dispose();
                    AlphaIcon = null;
                }

                if (Cached != null)
                {
                    Cached.Dispose();
                    Cached = null;
                }
            }

            /// <summary>
            /// Draws the cached row when it is ready; otherwise it may start a load thread for this
            /// item and draws whatever icon exists, the placeholder until then. In multi-select
            /// mode the icon moves right by Scale(40) to make room for the checkbox.
            /// </summary>
            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                if (Cached != null && CachedReady)
                {
                    Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Cached);
                }
                else
                {
                    // A thread starts only when this item has no icon yet and no other item's load
                    // is running.
                    if (AlphaIcon == null && Icon == null && !IsLoadThread)
                    {
                        IsLoadThread = true;
                        LoadThread = new Thread(DoLoad);
                        LoadThread.Priority = ThreadPriority.BelowNormal;
                        LoadThread.Start();
                    }

                    GDRect dr = new GDRect();

                    if (Multiple)
                        dr = new GDRect(DLeft + AScale.Scale(40) + TopLeft.X, DTop + TopLeft.Y, DLeft + AScale.Scale(40) + IWidth + TopLeft.X, DTop + IWidth + TopLeft.Y);
                    else
                        dr = new GDRect(DLeft + AScale.Scale(2) + TopLeft.X, DTop + TopLeft.Y, DLeft + AScale.Scale(2) + IWidth + TopLeft.X, DTop + IWidth + TopLeft.Y);

                    // The load thread frees the icons under the same lock.
                    lock (this)
                    {
                        if (AlphaIcon == null)
                        {
                            if (Icon == null)
                                Surface.BltFast(dr.Left, dr.Top, NoIcon);
                            else
                                Surface.BltFast(dr.Left, dr.Top, Icon);
                        }
                        else
                            Surface.AlphaBlt(ref dr, AlphaIcon);
                    }
                }

                // The checkbox sits Scale(4) from the left and is centred vertically using the
                // checked image's height for both states.
                if (Multiple && SharedGraphics.CheckboxSmallTrue != null && SharedGraphics.CheckboxSmallFalse != null)
                {
                    if (Selected)
                        Surface.BltFast(DLeft + AScale.Scale(4) + TopLeft.X, DTop + TopLeft.Y + DHeight / 2 - SharedGraphics.CheckboxSmallTrue.Height / 2, SharedGraphics.CheckboxSmallTrue);
                    else
                        Surface.BltFast(DLeft + AScale.Scale(4) + TopLeft.X, DTop + TopLeft.Y + DHeight / 2 - SharedGraphics.CheckboxSmallTrue.Height / 2, SharedGraphics.CheckboxSmallFalse);
                }
            }


            /// <summary>
            /// Skipped when the cached image holds the text already; otherwise the name is drawn to
            /// the right of the icon, shifted by Scale(38) in multi-select mode.
            /// </summary>
            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                if (Cached != null && CachedReady) return;

                Rectangle ItemRect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(8) + IWidth, DTop + TopLeft.Y, DWidth - AScale.Scale(10) - IWidth, DHeight);

                if (Multiple)
                {
                    ItemRect.Width -= AScale.Scale(38);
                    ItemRect.X += AScale.Scale(38);
                }

                StringFormat f = new StringFormat();
                f.Alignment = StringAlignment.Near;
                f.LineAlignment = StringAlignment.Center;
                Gfx.DrawString(Name, Font, ASkin.ForeColor, ItemRect, f);
            }

            /// <summary>
            /// Static and so shared across every item and the page: Multiple switches all rows to
            /// checkbox mode, and Changed is reset by Show and set by any tap.
            /// </summary>
            public static Boolean Changed = false;
            public static Boolean Multiple = false;

            /// <summary>
            /// Orders rows by display name using string.CompareTo, which is culture-sensitive;
            /// sorting a list that holds any other type throws.
            /// </summary>
            public Int32 CompareTo(Object obj)
            {
                if (obj is CStartmenuItem)
                {
                    CStartmenuItem other = (CStartmenuItem)obj;
                    return Name.CompareTo(other.Name);
                }
                throw new ArgumentException("object is not valid");
            }
        }

        /// <summary>
        /// Blank start menu row with a fixed height of 36 that is not passed through AScale.Scale;
        /// it draws nothing and owns no surfaces.
        /// </summary>
        internal class CStartmenuSpacer : CStartmenuItem
        {
            public CStartmenuSpacer()
            {
                Name = "";
                Height = 36;
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
            }

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
            }

            public override void Dispose()
            {
            }
        }

        #endregion CStartmenu

        #region CFilebrowser

        /// <summary>
        /// Browser row for one file or folder; folders and files start with the shared generic
        /// images, and files may get their own icon through DoLoad.
        /// </summary>
        internal class CFilebrowserItem : AControl, IComparable
        {
            public Boolean Selected = false;

            #region Implementation

            /// <summary>
            /// Runs on the load thread and tries only the file's own icon. When none exists,
            /// DontLoadThread stops this item from starting another thread, so it keeps its generic
            /// image.
            /// </summary>
            private void DoLoad()
            {
                if (Icon == null)
                {
                    using (GapiSurface s = ASkin.IconFromFile(Program))
                    {
                        if (s != null)
                        {
                            Icon = new GapiSurface(IWidth, IWidth);
                            Icon.FillRect(ASkin.BGColor);
                            BltFX bf = new BltFX();
                            Icon.Blt(new GDRect(0, 0, IWidth, IWidth), s, new GDRect(0, 0, s.Width, s.Height), BltOptions.KeySource, ref bf);
                        }
                    }
                }

                if (Icon == null) DontLoadThread = true;

                IsLoadThread = false;

                try
                {
                    Owner.DoInvalidate();
                }
                catch
                {
                }
            }

            #endregion Implementation

            #region Variables

            private GapiSurface Cached = null;
            private Boolean CachedReady = false;
            private GapiSurface Icon = null;
            /// <summary>
            /// Generic images built once and shared by every browser item. Inside this class the
            /// name File refers to this surface, not to System.IO.File.
            /// </summary>
            private static GapiSurface Folder = null;
            private static GapiSurface File = null;

            private static Font Font = new Font("Tahoma", 11, FontStyle.Regular);
            public Boolean IsFolder = false;
            private static Boolean IsLoadThread;
            private static Thread LoadThread;
            /// <summary>
            /// Per item, unlike the static IsLoadThread: one failed lookup only stops retries for
            /// this item.
            /// </summary>
            private Boolean DontLoadThread;
            private Int32 IWidth;
            public String Program = "";
            public String LinkName = "";

            #endregion Variables

            #region Constructors

            /// <summary>
            /// IWidth starts at 0, so each item gets the scaled 32-pixel icon size; the generic
            /// PNGs are flattened onto the background colour once.
            /// </summary>
            public CFilebrowserItem()
            {
                if (IWidth < 1) IWidth = AScale.Scale(32);

                if (Folder == null)
                {
                    using (GapiRgbaSurface fld = ASkin.PNGFromFile("filebrowser\\folder"))
                    {
                        Folder = new GapiSurface(IWidth, IWidth);
                        Folder.FillRect(ASkin.BGColor);
                        GDRect DRect = new GDRect(0, 0, IWidth, IWidth);
                        Folder.AlphaBlt(ref DRect, fld);
                    }
                }

                if (File == null)
                {
                    using (GapiRgbaSurface fle = ASkin.PNGFromFile("filebrowser\\file"))
                    {
                        File = new GapiSurface(IWidth, IWidth);
                        File.FillRect(ASkin.BGColor);
                        GDRect DRect = new GDRect(0, 0, IWidth, IWidth);
                        File.AlphaBlt(ref DRect, fle);
                    }
                }

                Width = AScale.FullWidth;
                Height = IWidth / AScale.Ratio + 4;
            }

            /// <summary>
            /// Normalises separators, then marks the item as a folder if the path is a directory.
            /// The display name comes from LinkName; Name is set only for files.
            /// </summary>
            public void Load(String s)
            {
                // Mono gives "\/etc" at the root and "\tmp/sub" below it.
                s = s.Replace('/', '\\').Replace("\\\\", "\\");
                if (Directory.Exists(s))
                    IsFolder = true;
                else
                    IsFolder = false;

                Program = s;
                LinkName = Path.GetFileName(s);
                if (!IsFolder) Name = LinkName;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Frees this item's own surfaces; the shared generic images stay alive for other
            /// items.
            /// </summary>
            public override void Dispose()
            {
                if (Icon != null)
                {
                    Icon.Dispose();
                    Icon = null;
                }

                if (Cached != null)
                {
                    Cached.Dispose();
                    Cached = null;
                }
            }

            /// <summary>
            /// Same layout as the start menu rows, but with no lock and with the folder or file
            /// image standing in until an icon is loaded.
            /// </summary>
            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
                if (Cached != null && CachedReady)
                {
                    Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Cached);
                }
                else
                {
                    // DontLoadThread keeps an item with no extractable icon from starting a thread
                    // on every repaint.
                    if (Icon == null && !IsLoadThread && !DontLoadThread)
                    {
                        IsLoadThread = true;
                        LoadThread = new Thread(DoLoad);
                        LoadThread.Priority = ThreadPriority.BelowNormal;
                        LoadThread.Start();
                    }

                    GDRect dr = new GDRect();

                    if (Multiple)
                        dr = new GDRect(DLeft + AScale.Scale(40) + TopLeft.X, DTop + TopLeft.Y, DLeft + AScale.Scale(40) + IWidth + TopLeft.X, DTop + IWidth + TopLeft.Y);
                    else
                        dr = new GDRect(DLeft + AScale.Scale(2) + TopLeft.X, DTop + TopLeft.Y, DLeft + AScale.Scale(2) + IWidth + TopLeft.X, DTop + IWidth + TopLeft.Y);

                    if (Icon == null)
                    {
                        if (IsFolder)
                            Surface.BltFast(dr.Left, dr.Top, Folder);
                        else
                            Surface.BltFast(dr.Left, dr.Top, File);
                    }
                    else
                        Surface.BltFast(dr.Left, dr.Top, Icon);
                }

                if (Multiple && SharedGraphics.CheckboxSmallTrue != null && SharedGraphics.CheckboxSmallFalse != null)
                {
                    if (Selected)
                        Surface.BltFast(DLeft + AScale.Scale(4) + TopLeft.X, DTop + TopLeft.Y + DHeight / 2 - SharedGraphics.CheckboxSmallTrue.Height / 2, SharedGraphics.CheckboxSmallTrue);
                    else
                        Surface.BltFast(DLeft + AScale.Scale(4) + TopLeft.X, DTop + TopLeft.Y + DHeight / 2 - SharedGraphics.CheckboxSmallTrue.Height / 2, SharedGraphics.CheckboxSmallFalse);
                }
            }

            /// <summary>
            /// Draws LinkName rather than Name, so folders, whose Name stays unset, still show
            /// their folder name.
            /// </summary>
            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                if (Cached != null && CachedReady) return;

                Rectangle ItemRect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(8) + IWidth, DTop + TopLeft.Y, DWidth - AScale.Scale(10) - IWidth, DHeight);

                if (Multiple)
                {
                    ItemRect.Width -= AScale.Scale(38);
                    ItemRect.X += AScale.Scale(38);
                }

                StringFormat f = new StringFormat();
                f.Alignment = StringAlignment.Near;
                f.LineAlignment = StringAlignment.Center;
                Gfx.DrawString(LinkName, Font, ASkin.ForeColor, ItemRect, f);
            }

            /// <summary>
            /// Separate from the CStartmenuItem flags; each item class reads only its own, and Show
            /// sets the right button from CStartmenuItem.Multiple.
            /// </summary>
            public static Boolean Changed = false;
            public static Boolean Multiple = false;

            /// <summary>
            /// Sorts by LinkName with culture-sensitive comparison, the same name that DrawText
            /// shows.
            /// </summary>
            public Int32 CompareTo(Object obj)
            {
                if (obj is CFilebrowserItem)
                {
                    CFilebrowserItem other = (CFilebrowserItem)obj;
                    return LinkName.CompareTo(other.LinkName);
                }
                throw new ArgumentException("object is not valid");
            }

            #endregion Methods
        }

        /// <summary>
        /// Blank browser row of fixed height 36 added last by Browse; it draws nothing and frees
        /// nothing.
        /// </summary>
        internal class CFilebrowserSpacer : CFilebrowserItem
        {
            public CFilebrowserSpacer()
            {
                Name = "";
                Height = 36;
            }

            public override void DrawGfx(GapiSurface Surface, Point TopLeft)
            {
            }

            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
            }

            public override void Dispose()
            {
            }
        }

        #endregion CFilebrowser
    }
}
