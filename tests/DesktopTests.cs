using System;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class DesktopTests
    {
        readonly ProgramFixture p;
        public DesktopTests(ProgramFixture p) { this.p = p; p.Home(); }

        APlugin Widget(string name)
        {
            return p.Run(() => frmMain.pDesktop.CurrentSubpage.Movable.List.OfType<APlugin>().FirstOrDefault(w => w.Name == name));
        }

        string[] Stored()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\Desktop\000"))
                return k.GetSubKeyNames().Select(n => { using (RegistryKey w = k.OpenSubKey(n)) return w.GetValue("Type") + "@" + w.GetValue("Position"); }).ToArray();
        }

        [Fact]
        public void SwipeMovesToTheNextSubpageAndHoldingTheDockReturnsHome()
        {
            p.Tap(200, 220, 50, 20, 220);
            Assert.Equal("001", p.SubPage);
            p.Tap(120, 295, 900);
            Assert.Equal("000", p.SubPage);
        }

        [Fact]
        public void WidgetDraggedInEditModeKeepsItsPlaceAfterReload()
        {
            p.Tap(120, 240, 900);
            Assert.True(APlugin.EditMode);
            APlugin clock = Widget("wClock");
            Rectangle r = p.Run(() => clock.DRectangle);
            p.Tap(r.X + 20, r.Y + 20, 50, r.X + 20, r.Y + 60);
            p.Tap(120, 240, 900);
            Assert.False(APlugin.EditMode);
            int top = p.Run(() => clock.Top);
            Assert.InRange(top, r.Y + 30, r.Y + 50);
            Assert.Contains(Stored(), s => s.StartsWith("wClock@" + clock.Left + "," + top + ","));
            pDesktop reloaded = p.Run(() => new pDesktop());
            Assert.Equal(top, p.Run(() => reloaded.SubPages.List[reloaded.SubPageID("000")].Movable.List.OfType<APlugin>().First(w => w.Name == "wClock").Top));

            // The emptied page left of home, with an empty page beyond it: that one goes, this one stays.
            p.Run(() =>
            {
                ASubPage far = new ASubPage();
                far.Name = "-002";
                frmMain.pDesktop.SubPages.InsertAt(0, far);
                frmMain.pDesktop.CurSPage = frmMain.pDesktop.SubPageID("-001");
                APlugin.EditMode = true;
                frmMain.pDesktop.LongTap();
            });
            Assert.Equal("-001", p.SubPage);
            Assert.Equal(-1, p.Run(() => frmMain.pDesktop.SubPageID("-002")));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\Infinity\Desktop\-001", false);
        }

        [Fact]
        public void WidgetAddedFromTheBrowserAndDeletedAreStored()
        {
            p.Tap(120, 240, 900);
            p.Tap(215, 295);
            Assert.Equal("pWidgetBrowser", p.Page.Name);
            Assert.Equal(5, p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.Count(c => c != null && c.Name.StartsWith("w"))));
            p.Tap(p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.First(c => c != null && c.Name == "wTasks")));
            Assert.Equal("pDesktop", p.Page.Name);
            p.Tap(120, 240, 900);
            Assert.Contains(Stored(), s => s.StartsWith("wTasks@"));

            p.Tap(120, 240, 900);
            p.Tap(25, 295);
            Assert.True(APlugin.DeleteMode);
            p.Tap(Widget("wTasks"));
            Assert.Null(Widget("wTasks"));
            p.Run(() => { using (Bitmap b = new Bitmap(1, 1)) using (Graphics g = Graphics.FromImage(b)) g.FillRectangle(ASkin.ForeColor2, 0, 0, 1, 1); });
            p.Tap(120, 240, 900);
            Assert.DoesNotContain(Stored(), s => s.StartsWith("wTasks@"));
        }

        [Fact]
        public void GeneralOptionsMoveAndResizeTheWidget()
        {
            p.Tap(120, 240, 900);
            APlugin clock = Widget("wClock");
            p.Tap(clock);
            Assert.Equal("pWidgetOptions", p.Page.Name);
            p.Run(() =>
            {
                ProgramFixture.Field<CNumeric>(InfinityForm.frmM.CurrentPage, "nmrLeft").Value = 7;
                ProgramFixture.Field<CNumeric>(InfinityForm.frmM.CurrentPage, "nmrHeight").Value = 90;
            });
            p.Tap(215, 295);
            Assert.Equal("pDesktop", p.Page.Name);
            Assert.Equal(new[] { 7, 90 }, p.Run(() => new[] { clock.DLeft, clock.DHeight }));
            p.Tap(120, 240, 900);
        }

        [Fact]
        public void ProgramWidgetOptionsSetPathTitleAndImage()
        {
            APlugin shortcut = p.Run(() =>
            {
                APlugin w = (APlugin)Activator.CreateInstance(AWidgets.Widgets.Cast<APlugin>().First(x => x.Name == "wProgram").GetType());
                w.LoadStatic();
                w.Load("TEMPWIDGETPATH");
                w.ShowOptions();
                return w;
            });
            p.Settle();
            Assert.Equal("wProgramOptions", p.Page.Name);
            APage page = p.Page;
            CTextbox image = ProgramFixture.Field<CTextbox>(page, "txtImagePath");
            p.Tap(image);
            p.Tap(ProgramFixture.Field<CTextbox>(page, "txtTitle"));
            Assert.False(p.Run(() => p.Form.Controls.Contains(image.TextBox)), "only the focused box has its edit control");
            p.Run(() =>
            {
                ProgramFixture.Field<CTextbox>(page, "txtPath").Text = @"\Windows\calc.exe";
                ProgramFixture.Field<CTextbox>(page, "txtTitle").Text = "Calc";
                ProgramFixture.Field<CCheckbox>(page, "chkTitle").Checked = false;
            });
            string png = System.IO.Path.Combine(ProgramFixture.Device, "pics", "icon.png");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(png));
            using (Bitmap b = new Bitmap(8, 8)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            p.Tap(ProgramFixture.Field<CButton>(page, "btnImagePath"));
            // A folder gone before it is tapped opens empty.
            string gone = System.IO.Path.Combine(ProgramFixture.Device, "pics", "gone");
            System.IO.Directory.CreateDirectory(gone);
            foreach (string folder in (ProgramFixture.Device + "/pics/gone/../../pics/icon.png").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (folder == "gone") System.IO.Directory.Delete(gone);
                AControl item = p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.First(c => c != null && c.GetType().Name == "CFilebrowserItem" && ProgramFixture.Field<string>(c, "LinkName") == folder));
                p.Run(() => item.OnMouseUp(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0), true));
                p.Settle();
            }
            Assert.Equal("wProgramOptions", p.Page.Name);
            p.Tap(215, 295);
            Assert.Equal(@"\Windows\calc.exe", ProgramFixture.Field<string>(shortcut, "Program"));
            Assert.Equal("Calc", (string)shortcut.GetType().GetProperty("ProgramTitle").GetValue(shortcut));
            Assert.False(ProgramFixture.Field<bool>(shortcut, "ShowTitle"));
            Assert.Equal(png, ProgramFixture.Field<string>(shortcut, "ImagePath").Replace('\\', '/'));
        }

        [Fact]
        public void EachWallpaperModeBuildsItsImage()
        {
            string file = System.IO.Path.Combine(Variables.StartupPath, "wallpaper", "lock.jpg");
            int side = Math.Max(AScale.DFullWidth, AScale.DFullHeight);
            foreach (WallpaperMode mode in new[] { WallpaperMode.Smart, WallpaperMode.Stretched, WallpaperMode.Centered, WallpaperMode.Tiled })
            {
                Size size = p.Run(() => { using (GapiDrawNet.GapiSurface w = ASkin.InitWallpaper(file, false, mode)) return new Size(w.Width, w.Height); });
                Assert.Equal(mode == WallpaperMode.Smart ? new Size(side, side) : new Size(AScale.DFullWidth, AScale.DFullHeight), size);
            }
        }
    }
}
