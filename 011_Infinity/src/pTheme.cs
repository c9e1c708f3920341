/*
 * Lets the user pick a skin. Load turns every folder under the skins directory that has a
 * settings.txt into a subpage showing a preview, a text label built from those settings, and any
 * screenshots. Position loads bitmaps only for the current subpage and its neighbours. The
 * SubPageChanged handler disposes images further away and then calls Position again, so only
 * images near the current subpage stay loaded. RightButton switches to the chosen skin, optionally
 * takes its wallpaper settings, saves options and offers a restart; LeftButton returns to the
 * options page.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using GapiDrawNet;

namespace Infinity
{
    public class pTheme : APage
    {
        /// <summary>
        /// The dock shows cancel on the left and OK on the right, and every subpage change runs the
        /// image unload and reload below.
        /// </summary>
        public pTheme()
        {
            Name = "pTheme";            

            imgLeftButton = SharedGraphics.DockCancel;
            imgRightButton = SharedGraphics.DockOK;

            SubPageChanged += new SubPageChangedHandler(this.pTheme_SubPageChanged);
        }

        /// <summary>
        /// Disposes every image control in every subpage, stopping each scan at the first empty
        /// slot of the backing arrays, then drops the subpages so that Load rebuilds them all.
        /// </summary>
        public override void UnloadPage()
        {
            for (int i = 0; i < SubPages.List.Length; i++)
            {
                ASubPage Sub = SubPages.List[i];
                if (Sub == null)
                {
                    break;
                }
                for (int j = 0; j < Sub.Movable.List.Length; j++)
                {
                    AControl Item = Sub.Movable.List[j];
                    if (Item == null)
                    {
                        break;
                    }
                    if (Item is CImage)
                    {
                        Item.Dispose();
                    }
                }
            }
            SubPages.Clear();
        }

        /// <summary>
        /// Keeps images only for subpages within one of CurSPage. With CurSPage 4, images of
        /// subpages 0 to 2 and 6 onward are disposed while 3, 4 and 5 stay; Position then loads
        /// whatever in that window is still missing.
        /// </summary>
        private void pTheme_SubPageChanged()
        {
            for (int i = 0; i < SubPages.List.Length; i++)
            {
                ASubPage Sub = SubPages.List[i];
                if (Sub == null)
                {
                    break;
                }

                if (i < CurSPage - 1 || i > CurSPage + 1)
                {
                    for (int j = 0; j < Sub.Movable.List.Length; j++)
                    {
                        AControl Item = Sub.Movable.List[j];
                        if (Item == null)
                        {
                            break;
                        }
                        if (Item is CImage)
                        {
                            Item.Dispose();
                        }
                    }
                }
            }

            Position();
        }

        public override void Load()
        {
            // Count is the index of the subpage being added; folders without settings.txt add no
            // subpage and do not count. Current records the index of the active skin.
            SubPages.Clear();
            int Count = 0;
            int Current = 0;
            foreach (string Skin in Directory.GetDirectories(Variables.StartupPath + "\\skins"))
            {
                if (File.Exists(Skin + "\\settings.txt"))
                {
                    ASubPage SubPage = new ASubPage();

                    if (AScale.IsLandscape)
                    {
                        SubPage.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
                    }
                    else
                    {
                        // Portrait leaves 34 free at the bottom; landscape takes 60 off the width
                        // instead.
                        SubPage.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 34);
                    }

                    SubPage.Name = "sTheme_" + Path.GetFileName(Skin);
                    SubPages.Add(SubPage);

                    // The preview is added with an empty Name. Position uses that to load
                    // preview.png or a placeholder, instead of treating Name as a screenshot path.
                    CImage IPreview = new CImage();
                    IPreview.Rectangle = new Rectangle(AScale.FullWidth / 2 - 115, SubPage.GetNextMovableY + 5, 230, 120);
                    SubPage.Movable.Add(IPreview);

                    string Name = "", Description = "", By = "", Website = "";
                    // settings.txt is read as key=value lines. Blank lines and lines starting with
                    // # are skipped, keys match case-insensitively, and only the text between the
                    // first and second '=' is kept as the value.
                    StreamReader settingsReader = new StreamReader(Skin + "\\settings.txt", System.Text.Encoding.Default);
                    if (settingsReader != null)
                    {
                        string line = "";
                        while ((line = settingsReader.ReadLine()) != null)
                        {
                            if (line.Length > 0 && !line.StartsWith("#"))
                            {
                                string[] Splitted = line.Split('=');
                                if (Splitted.Length >= 2)
                                {
                                    Splitted[0] = Splitted[0].ToLower();
                                    if (Splitted[0] == "name")
                                    {
                                        Name = Splitted[1];
                                    }
                                    else if (Splitted[0] == "description")
                                    {
                                        // The literal \r\n is replaced before \n. Doing \n first
                                        // would leave a stray literal \r in front of each break.
                                        Description = Splitted[1].Replace("\\r\\n", "\r\n").Replace("\\n", "\r\n");
                                    }
                                    else if (Splitted[0] == "by")
                                    {
                                        By = Splitted[1];
                                    }
                                    else if (Splitted[0] == "website")
                                    {
                                        Website = Splitted[1];
                                    }
                                }
                            }
                        }
                        settingsReader.Close();
                    }

                    CLabel Label = new CLabel();

                    // The label shows the name, then the author with an optional " - website",
                    // then the description on the following lines.
                    Label.Text = Name + "\r\n" + By;
                    if (Website.Length > 0)
                    {
                        Label.Text += " - " + Website;
                    }
                    Label.Text += "\r\n" + Description;

                    // Height is measured at the scaled 230 width, divided by AScale.Ratio to
                    // return to layout units, and then padded by 15. For example, 120 measured at
                    // ratio 2 gives 75.
                    int Height = SharedFunctions.GetTextHeight(AControl.Owner.CreateGraphics(), Label.Text, Label.Font, AScale.Scale(230), true);
                    Label.Rectangle = new Rectangle(AScale.FullWidth / 2 - 115, SubPage.GetNextMovableY + 5, 230, Height / AScale.Ratio + 15);

                    SubPage.Movable.Add(Label);

                    // A skin without a screenshots folder throws here and simply shows no
                    // screenshots. Each screenshot is a 180 by 300 image whose Name is its file
                    // path, loaded later by Position.
                    try
                    {
                        foreach (string Screenshot in Directory.GetFiles(Skin + "\\screenshots"))
                        {
                            CImage Item = new CImage();
                            Item.Name = Screenshot;
                            Item.Rectangle = new Rectangle(AScale.FullWidth / 2 - 90, SubPage.GetNextMovableY + 5, 180, 300);
                            SubPage.Movable.Add(Item);
                        }
                    }
                    catch
                    {
                    }

                    // Compares the folder name with the active skin ignoring case, so the page
                    // opens on the skin in use.
                    if (SubPage.Name.ToLower() == "stheme_" + ASkin.Skin.ToLower())
                    {
                        Current = Count;
                    }

                    Count++;
                }
            }

            // Any error from selecting the subpage is ignored, and the page is positioned anyway.
            try
            {
                CurSPage = Current;
            }
            catch
            {
            }

            Position();
        }

        /// <summary>
        /// Loads images for subpages CurSPage-1 to CurSPage+1, clamped to the list. CurSPage 0 of 3
        /// covers 0 and 1; with no subpages End becomes -1 and nothing runs. Images that are
        /// already present are kept.
        /// </summary>
        public override void Position()
        {
            Cursor.Current = Cursors.WaitCursor;
            int Start = CurSPage - 1;
            int End = CurSPage + 1;

            if (Start < 0)
            {
                Start = 0;
            }
            if (End > SubPages.Count - 1)
            {
                End = SubPages.Count - 1;
            }
            for (int i = Start; i <= End; i++)
            {
                ASubPage Sub = SubPages.List[i];
                if (Sub != null)
                {
                    for (int j = 0; j < Sub.Movable.Count; j++)
                    {
                        AControl Item = Sub.Movable.List[j];
                        if (Item == null)
                        {
                            break;
                        }
                        if (Item is CImage)
                        {
                            if (Item.Name.Length > 0)
                            {
                                try
                                {
                                    // Images are loaded only if they are not already loaded, so
                                    // repeated calls from page changes do not reload them. Load
                                    // errors leave the image empty. libgdiplus takes '/' only.
                                    if (((CImage)Item).BImage == null)
                                    {
                                        ((CImage)Item).BImage = new Bitmap(Item.Name.Replace('\\', '/'));
                                    }
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                try
                                {
                                    // The preview comes from the skin folder's preview.png, found
                                    // from the subpage name minus its sTheme_ prefix, or else from
                                    // the options\no_preview skin image. Errors leave it empty.
                                    if (((CImage)Item).RgbaImage == null)
                                    {
                                        string ImagePath = Variables.StartupPath + "\\skins\\" + Sub.Name.Replace("sTheme_", "") + "\\preview.png";
                                        if (File.Exists(ImagePath))
                                        {
                                            ((CImage)Item).RgbaImage = ASkin.PNGFromFile(ImagePath);
                                        }
                                        else
                                        {
                                            ((CImage)Item).RgbaImage = ASkin.PNGFromFile("options\\no_preview");
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Applies the skin shown on the current subpage; choosing the skin already in use just
        /// goes back. Otherwise the first Yes/No answer only decides whether the skin's wallpaper,
        /// lockscreen and wallpapermode entries are copied, and the skin is set and options saved
        /// either way. Yes to the second prompt starts InfinityBug.exe with "restart" and closes
        /// the form, skipping LeftButton; No falls through to the options page.
        /// </summary>
        public override void RightButton()
        {
            string SelSkin = CurrentSubpage.Name.Replace("sTheme_", "");
            if (SelSkin != ASkin.Skin)
            {
                if (MessageBox.Show(Variables.Languages[37], "Infinity", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    StreamReader settingsReader = new StreamReader(Variables.StartupPath + "\\skins\\" + SelSkin + "\\settings.txt", System.Text.Encoding.Default);
                    if (settingsReader != null)
                    {
                        string line = "";
                        while ((line = settingsReader.ReadLine()) != null)
                        {
                            if (line.Length > 0 && !line.StartsWith("#"))
                            {
                                string[] Splitted = line.Split('=');
                                if (Splitted.Length >= 2)
                                {
                                    Splitted[0] = Splitted[0].ToLower();
                                    if (Splitted[0] == "wallpaper")
                                    {
                                        // Wallpaper file names are resolved against the wallpaper
                                        // folder under the startup path.
                                        Variables.Wallpaper = Variables.StartupPath + "\\wallpaper\\" + Splitted[1];
                                    }
                                    if (Splitted[0] == "lockscreen")
                                    {
                                        Variables.WallpaperLock = Variables.StartupPath + "\\wallpaper\\" + Splitted[1];
                                    }
                                    try
                                    {
                                        // The wallpapermode value is parsed as an integer and cast
                                        // to WallpaperMode. A non-numeric value is ignored and the
                                        // mode stays unchanged.
                                        if (Splitted[0] == "wallpapermode")
                                        {
                                            Variables.WallpaperOption = (WallpaperMode)Convert.ToInt32(Splitted[1]);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        settingsReader.Close();
                    }
                }

                ASkin.Skin = SelSkin;
                Functions.SaveOptions();

                DialogResult r = MessageBox.Show(Variables.Languages[36], "Infinity", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                if (r == DialogResult.Yes)
                {
                    Process.Start(Variables.StartupPath + "\\InfinityBug.exe", "restart");
                    InfinityForm.IsClosing = true;
                    AControl.Owner.Close();
                    return;
                }
            }
            LeftButton();
        }

        /// <summary>
        /// Used both by cancel and at the end of RightButton; it returns to the options page.
        /// </summary>
        public override void LeftButton()
        {
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pOptions"));
        }
    }
}
