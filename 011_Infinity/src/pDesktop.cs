/*
 * Builds and drives the home screen, a row of numbered subpages whose widgets are restored from
 * the registry under Desktop, then the page name, then one subkey per widget. The constructor
 * loads pages -MaxPages to MaxPages-1, fills gaps, adds empty border pages and selects page 000,
 * while Position refits every page and pulls widgets back inside it after a layout change. A long
 * tap toggles a shared edit mode in which the left key toggles delete mode and the right key opens
 * the widget browser. Leaving edit mode saves the current page through StoreSubpage, then grows or
 * shrinks the empty pages at the ends, treating list neighbours in SubPages as the adjacent pages.
 */
using System;
using System.Windows.Forms;
using GapiDrawNet;
using Microsoft.Win32;
using System.Drawing;

namespace Infinity
{
    public class pDesktop : APage
    {
        #region VariableDefinition

        /// <summary>
        /// Icons of the configured softkeys, taken at construction and shown again whenever edit
        /// mode ends.
        /// </summary>
        public GapiRgbaSurface imgRightNormal;
        public GapiRgbaSurface imgLeftNormal;
        /// <summary>
        /// Left-key icons for edit mode, one for each state of APlugin.DeleteMode; null when the
        /// skin image fails to load.
        /// </summary>
        GapiRgbaSurface imgLeftEdit;
        GapiRgbaSurface imgLeftDelete;

        /// <summary>
        /// Softkeys from ASoftkeys.Softkeys whose names match Variables.LeftSoftkey and
        /// RightSoftkey; each stays null when nothing matches, and its button then does nothing
        /// outside edit mode.
        /// </summary>
        public ASoftkey softLeft;
        public ASoftkey softRight;

        #endregion

        #region ConstructorDefinition
        /// <summary>
        /// Order matters: the softkeys are resolved first so their images exist for the button
        /// icons set at the end, and every page must be in SubPages before page 000 is looked up
        /// for CurSPage.
        /// </summary>
        public pDesktop()
        {
            this.Name = "pDesktop";
            foreach (ASoftkey s in ASoftkeys.Softkeys)
            {
                if (s.Name == Variables.LeftSoftkey)
                {
                    softLeft = s;
                    s.Load();
                }
                else if (s.Name == Variables.RightSoftkey)
                {
                    softRight = s;
                    s.Load();
                }
            }

            // Number of the first negative page that holds widgets; it stays 0 until one is found,
            // and every later negative page is then kept even when empty.
            int FirstSubpage = 0;


            // Visits page numbers in ascending order, for example -5 to 4 when MaxPages is 5, so
            // pages are appended to SubPages already sorted.
            for (int iSubPage = -Variables.MaxPages; iSubPage < Variables.MaxPages; iSubPage++)
            {
                ASubPage subPage = new ASubPage();
                // Format 000 gives names such as 003 and -002; these names double as registry
                // subkey names and are parsed back with Convert.ToInt32.
                subPage.Name = iSubPage.ToString("000");
                // Landscape leaves a 60-pixel strip on the right and portrait 68 pixels at the
                // bottom, both below the taskbar plus an 8-pixel gap; the same rectangle is
                // rebuilt wherever a page is created or Position runs.
                if (AScale.IsLandscape)
                    subPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                else
                    subPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);

                RegistryKey registryKey =
                    Functions.RegKeyRead().OpenSubKey("Desktop");
                if (registryKey != null)
                {
                    RegistryKey registryKeySubpage = registryKey.OpenSubKey(subPage.Name);
                    registryKey.Close();
                    if (registryKeySubpage != null)
                    {
                        // Each widget subkey names its plugin in the value Type, compared
                        // case-insensitively with registered widget names; the matching type is
                        // instantiated through its parameterless constructor, given its static
                        // resources, then loads its settings from that subkey path. Unknown types
                        // are skipped.
                        foreach (string widget in registryKeySubpage.GetSubKeyNames())
                        {
                            RegistryKey registryKeyWidget = registryKeySubpage.OpenSubKey(widget);
                            if (registryKeyWidget != null)
                            {
                                foreach (APlugin aPlugin in AWidgets.Widgets)
                                {
                                    if (aPlugin.Name.ToLower() == ((string)registryKeyWidget.GetValue("Type", "")).ToLower())
                                    {
                                        Type type = aPlugin.GetType();
                                        APlugin aPluginRead =
                                            (APlugin)(System.Activator.CreateInstance(type));
                                        aPluginRead.LoadStatic();
                                        aPluginRead.Load("Desktop\\" + subPage.Name + "\\" + widget);
                                        subPage.Movable.Add(aPluginRead);

                                    }
                                }
                                registryKeyWidget.Close();
                            }
                        }
                        registryKeySubpage.Close();
                    }
                    registryKey.Close();

                }

                // An empty page 000 gets a horizontally centred clock 45 pixels from the top, but
                // only if a widget named wClock is registered.
                if (iSubPage == 0 && subPage.Movable.Count < 1)
                {
                    foreach (APlugin aPlugin in AWidgets.Widgets)
                    {
                        if (aPlugin.Name == "wClock")
                        {
                            Type type = aPlugin.GetType();
                            APlugin aPluginRead =
                                (APlugin)(System.Activator.CreateInstance(type));
                            aPluginRead.Left = AScale.FullWidth / 2 - aPluginRead.Width / 2;
                            aPluginRead.Top = 45;
                            aPluginRead.LoadStatic();
                            aPluginRead.Load("TEMPWIDGETPATH");
                            subPage.Movable.Add(aPluginRead);
                        }
                    }

                }

                // && binds tighter than ||, so a page is kept when it has widgets, or when it is
                // negative and lies right of FirstSubpage. Example: widgets only on -3 and 0 keep
                // -003, -002, -001 and 000, while -005 and -004 are dropped.
                if (subPage.Movable.Count > 0 || iSubPage < 0 && iSubPage > FirstSubpage)
                {
                    if (iSubPage >= 0)
                    {
                        // Before a positive page is appended, every missing page from 001 up to it
                        // is added empty, found missing by parsing names in SubPages. Example:
                        // widgets on 000 and 003 yield 000, 001, 002, 003.
                        for (int iSubPageEmpty = 1; iSubPageEmpty < iSubPage; iSubPageEmpty++)
                        {
                            bool Exists = false;
                            for (int iExists = 0; iExists < SubPages.Count; iExists++)
                            {
                                ASubPage aSubPage = SubPages.List[iExists];
                                if (aSubPage == null)
                                    break;
                                int iMin = Convert.ToInt32(aSubPage.Name);
                                if (iMin == iSubPageEmpty)
                                {
                                    Exists = true;
                                    break;
                                }
                            }
                            if (!Exists)
                            {
                                ASubPage subPageEmpty = new ASubPage();
                                subPageEmpty.Name = iSubPageEmpty.ToString("000");
                                if (AScale.IsLandscape)
                                    subPageEmpty.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                                       AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                                else
                                    subPageEmpty.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                                       AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);
                                SubPages.Add(subPageEmpty);
                            }
                        }

                        SubPages.Add(subPage);
                    }
                    else
                    {
                        // Only the first negative page with widgets sets FirstSubpage, because the
                        // loop runs upward from -MaxPages.
                        if (subPage.Movable.Count > 0 && FirstSubpage == 0)
                            FirstSubpage = iSubPage;
                        SubPages.Add(subPage);
                    }
                }

            }

            // While there is room, one empty page is added past each end. Min and max start at 0,
            // so the new left page is at most -001 and the right one at least 001.
            if (SubPages.Count < Variables.MaxPages)
            {
                int iMax = 0;
                int iMin = 0;

                for (int iSubPage = 0; iSubPage < SubPages.Count; iSubPage++)
                {
                    ASubPage aSubPage = SubPages.List[iSubPage];
                    if (aSubPage == null)
                        break;
                    int iSP = Convert.ToInt32(aSubPage.Name);
                    if (iSP < iMin)
                        iMin = iSP;
                    if (iSP > iMax)
                        iMax = iSP;
                }

                // Example: pages -002 to 003 lead to 004 appended and -003 inserted at index 0,
                // which keeps the list in numeric order.
                iMax++;
                iMin--;

                ASubPage subPageRight = new ASubPage();
                subPageRight.Name = iMax.ToString("000");
                if (AScale.IsLandscape)
                    subPageRight.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                else
                    subPageRight.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);
                SubPages.Add(subPageRight);

                ASubPage subPageLeft = new ASubPage();
                subPageLeft.Name = iMin.ToString("000");
                if (AScale.IsLandscape)
                    subPageLeft.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                else
                    subPageLeft.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);
                SubPages.InsertAt(0, subPageLeft);
            }

            // Selects the list index of page 000 so the desktop opens there; with no page 000,
            // index 0 is used.
            int SubPageFirst = 0;
            int cpg = 0;

            for (int i = 0; i < SubPages.Count; i++)
            {
                ASubPage aSubPage = SubPages.List[i];
                if (aSubPage == null)
                    break;
                if (aSubPage.Name == "000")
                {
                    SubPageFirst = cpg;
                    break;
                }
                cpg++;
            }

            this.CurSPage = SubPageFirst;

            // Missing edit-mode icons are tolerated: the field stays null and LeftButton then
            // assigns that null as the icon.
            try
            {
                imgLeftDelete = ASkin.PNGFromFile("desktop\\dock_left_delete");
            }
            catch
            {
                imgLeftDelete = null;
            }

            try
            {
                imgLeftEdit = ASkin.PNGFromFile("desktop\\dock_left_edit");
            }
            catch
            {
                imgLeftEdit = null;
            }

            if (softRight != null)
                imgRightNormal = softRight.Image;
            if (softLeft != null)
                imgLeftNormal = softLeft.Image;
            // The page starts in normal mode with the softkey icons, which are null when the
            // softkey was not found.
            imgRightButton = imgRightNormal;
            imgLeftButton = imgLeftNormal;
        }



        #endregion

        #region Functions

        /// <summary>
        /// Rebuilds each page's movable rectangle for the current orientation and moves each widget
        /// back inside it, working in the D-prefixed coordinates of both the control and the
        /// rectangle.
        /// </summary>
        public override void Position()
        {
            for (int i = 0; i < SubPages.Count; i++)
            {
                ASubPage aSubPage = SubPages.List[i];
                if (aSubPage == null)
                    return;
                if (AScale.IsLandscape)
                    aSubPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                else
                    aSubPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                        AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);

                for (int ii = 0; ii < aSubPage.Movable.Count; ii++)
                {
                    AControl aControl = aSubPage.Movable.List[ii];
                    if (aControl == null) break;
                    // Left and top are clamped first and bottom and right may then override them,
                    // so a widget larger than the rectangle ends aligned to its bottom and right
                    // edges.
                    if (aControl.DLeft < aSubPage.DMovableRect.Left)
                        aControl.DLeft = aSubPage.DMovableRect.Left;
                    if (aControl.DTop < aSubPage.DMovableRect.Top)
                        aControl.DTop = aSubPage.DMovableRect.Top;
                    if (aControl.DBottom > aSubPage.DMovableRect.Bottom)
                        aControl.DTop = aSubPage.DMovableRect.Bottom - aControl.DHeight;
                    if (aControl.DRight > aSubPage.DMovableRect.Right)
                        aControl.DLeft = aSubPage.DMovableRect.Right - aControl.DWidth;
                }

            }
        }

        /// <summary>
        /// In edit mode the left key flips delete mode, swaps the icon to match and asks the owner
        /// to redraw; otherwise it runs the softkey's own action.
        /// </summary>
        public override void LeftButton()
        {
            if (APlugin.EditMode)
            {
                APlugin.DeleteMode = !APlugin.DeleteMode;

                if (APlugin.DeleteMode)
                    imgLeftButton = imgLeftDelete;
                else
                    imgLeftButton = imgLeftEdit;
                AControl.Owner.DoInvalidate();
            }
            else if (softLeft != null)
                softLeft.Action();
        }

        /// <summary>
        /// In edit mode the right key opens the widget browser, which passes the chosen name back
        /// to ReturnWidgetBrowser.
        /// </summary>
        public override void RightButton()
        {
            if (APlugin.EditMode)
            {
                WidgetBrowser.Show(new pWidgetBrowser.Delegate(ReturnWidgetBrowser));
            }
            else if (softRight != null)
                softRight.Action();
        }

        /// <summary>
        /// Adds a new instance of each registered widget whose name matches exactly, case-sensitive
        /// unlike the constructor, to the front of the current page's Movable, 10 pixels in from
        /// the left and below the top of the movable area. Nothing is saved here; the page is
        /// written when edit mode ends. Delete mode is then cleared and the desktop page shown
        /// again.
        /// </summary>
        public void ReturnWidgetBrowser(string Name)
        {
            foreach (APlugin aPlugin in AWidgets.Widgets)
            {
                if (aPlugin.Name == Name)
                {
                    Type type = aPlugin.GetType();
                    APlugin aPluginInsert =
                        (APlugin)(System.Activator.CreateInstance(type));
                    aPluginInsert.Left = 10;
                    aPluginInsert.Top = this.CurrentSubpage.MovableRect.Top + 10;
                    this.CurrentSubpage.Movable.InsertAt(0, aPluginInsert);
                    aPluginInsert.LoadStatic();
                    aPluginInsert.Load("TEMPWIDGETPATH");
                }
            }

            if (APlugin.DeleteMode)
            {
                APlugin.DeleteMode = false;
                imgLeftButton = imgLeftEdit;
            }

            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pDesktop"));
        }

        /// <summary>
        /// Rewrites the current page's registry subtree: creates Desktop and the page key if
        /// absent, deletes every existing widget subkey, then saves each Movable item in list
        /// order. Every item must be an APlugin, otherwise the cast throws.
        /// </summary>
        public override void StoreSubpage()
        {
            ASubPage aSubPage = CurrentSubpage;

            // Desktop is first opened read-only; when it is missing it is created through the key
            // from RegKeyStore and opened again.
            RegistryKey root = Functions.RegKeyRead().OpenSubKey("Desktop");
            if (root == null)
            {
                root = Functions.RegKeyStore();
                root.CreateSubKey("Desktop");
                root.Close();
                root = Functions.RegKeyRead().OpenSubKey("Desktop");
            }

            // The page key is opened writable because its subkeys are deleted and recreated below;
            // when absent it is created under a writable Desktop key and reopened.
            RegistryKey registryKeySubpage =
                root.OpenSubKey(aSubPage.Name, true);
            root.Close();
            if (registryKeySubpage == null)
            {
                registryKeySubpage =
                    Functions.RegKeyRead().OpenSubKey("Desktop", true);
                registryKeySubpage.CreateSubKey(aSubPage.Name).Close();
                registryKeySubpage.Close();
                root = Functions.RegKeyRead().OpenSubKey("Desktop");
                registryKeySubpage =
                    root.OpenSubKey(aSubPage.Name, true);
                root.Close();
            }


            // Each old widget subkey has its values cleared before its tree is deleted; an
            // exception from the delete is ignored and saving continues.
            foreach (string name in registryKeySubpage.GetSubKeyNames())
            {
                RegistryKey registryKeySub = registryKeySubpage.OpenSubKey(name, true);
                if (registryKeySub != null)
                {
                    foreach (string name2 in registryKeySub.GetValueNames())
                        registryKeySub.DeleteValue(name2, false);
                    registryKeySub.Flush();
                    registryKeySub.Close();
                }
                try
                {
                    registryKeySubpage.DeleteSubKeyTree(name);
                }
                catch { }
            }

            // Keys are renumbered from 000 on every save, so a widget's key follows its position
            // in Movable. Example: three widgets are written to 000, 001 and 002, each Save
            // receiving the matching Desktop path.
            for (int i = 0; i < aSubPage.Movable.Count; i++)
            {
                registryKeySubpage.CreateSubKey(i.ToString("000")).Close();
                ((APlugin)aSubPage.Movable.List[i]).Save("Desktop\\" + aSubPage.Name + "\\" + i.ToString("000"));
            }

            registryKeySubpage.Flush();
            registryKeySubpage.Close();

        }

        /// <summary>
        /// Toggles edit mode for all widgets and disables page sliding while editing. Leaving edit
        /// mode saves the current page, restores the softkey icons and adjusts the end pages; every
        /// path finishes with a redraw.
        /// </summary>
        public override void LongTap()
        {

            APlugin.EditMode = !APlugin.EditMode;
            this.AllowSlide = !APlugin.EditMode;

            if (!APlugin.EditMode)
            {

                StoreSubpage();
                imgRightButton = imgRightNormal;
                imgLeftButton = imgLeftNormal;

                // Number of the current page; page 000 matches neither branch below, so it never
                // adds or removes pages.
                int iPage = Convert.ToInt32(CurrentSubpage.Name);

                int iMax = 0;
                int iMin = 0;

                // Smallest and largest page numbers present, both starting from 0 as in the
                // constructor.
                for (int iSubPage = 0; iSubPage < SubPages.Count; iSubPage++)
                {
                    ASubPage aSubPage = SubPages.List[iSubPage];
                    if (aSubPage == null)
                        break;
                    int iSP = Convert.ToInt32(aSubPage.Name);
                    if (iSP < iMin)
                        iMin = iSP;
                    if (iSP > iMax)
                        iMax = iSP;
                }

                if (iPage > 0)
                {
                    // If the current page is the rightmost one, now holds widgets and fewer than
                    // MaxPages exist, an empty page past it is appended. Example: pages -001 to
                    // 002, with a widget placed on 002, gain 003.
                    if (iPage > iMax - 1 && this.CurrentSubpage.Movable.Count > 0 && SubPages.Count < Variables.MaxPages)
                    {
                        ASubPage subPage = new ASubPage();
                        subPage.Name = (iMax + 1).ToString("000");
                        if (AScale.IsLandscape)
                            subPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                                AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                        else
                            subPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                                AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);

                        SubPages.Add(subPage);
                    }
                    else if (this.CurrentSubpage.Movable.Count < 1)
                    {
                        // Finds the current page's list index by reference; stays 0 if it is not
                        // found.
                        int iSubPage = 0;
                        int cSubPage = 0;
                        for (int i = 0; i < SubPages.Count; i++)
                        {
                            ASubPage aSubPage = SubPages.List[i];
                            if (aSubPage == null)
                                break;
                            if (aSubPage == this.CurrentSubpage)
                            {
                                iSubPage = cSubPage;
                                break;
                            }
                            cSubPage++;
                        }
                        try
                        {
                            if (SubPages.List[iSubPage + 1].Movable.Count < 1)
                                SubPages.RemoveAt(iSubPage + 1);
                        }
                        catch { };
                    }
                }
                else if (iPage < 0)
                {
                    // Mirror for negative pages: when the leftmost page gains widgets, page iMin-1
                    // is inserted at index 0 and CurSPage is incremented so it still points at the
                    // same page after the shift.
                    if (iPage < iMin + 1 && this.CurrentSubpage.Movable.Count > 0 && SubPages.Count < Variables.MaxPages)
                    {
                        ASubPage subPage = new ASubPage();
                        subPage.Name = (iMin - 1).ToString("000");
                        if (AScale.IsLandscape)
                            subPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth - 60,
                                AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 8);
                        else
                            subPage.MovableRect = new Rectangle(0, Infinity.ASkin.TaskbarHeight + 8, AScale.FullWidth,
                                AScale.FullHeight - Infinity.ASkin.TaskbarHeight - 68);

                        SubPages.InsertAt(0, subPage);
                        CurSPage++;
                    }
                    else if (this.CurrentSubpage.Movable.Count < 1)
                    {
                        int iSubPage = 0;
                        int cSubPage = 0;
                        for (int i = 0; i < SubPages.Count; i++)
                        {
                            ASubPage aSubPage = SubPages.List[i];
                            if (aSubPage == null)
                                break;
                            if (aSubPage == this.CurrentSubpage)
                            {
                                iSubPage = cSubPage;
                                break;
                            }
                            cSubPage++;
                        }
                        try
                        {
                            // Mirror of the right-edge case: the empty neighbour to the left is
                            // removed, which shifts this page down one index. Index -1 throws and
                            // is ignored.
                            if (SubPages.List[iSubPage - 1].Movable.Count < 1)
                            {
                                SubPages.RemoveAt(iSubPage - 1);
                                CurSPage--;
                            }
                        }
                        catch { };
                    }
                }
            }
            else
            {
                // Entering edit mode makes the right key the add-widget button and starts the left
                // key in edit state rather than delete state.
                imgRightButton = SharedGraphics.DockRightAdd;
                APlugin.DeleteMode = false;
                imgLeftButton = imgLeftEdit;
            }

            // Redraws after either transition so the new icons and the changed page set are shown.
            AControl.Owner.DoInvalidate();
        }

        #endregion
    }
}
