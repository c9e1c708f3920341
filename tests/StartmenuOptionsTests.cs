using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class StartmenuOptionsTests
    {
        readonly ProgramFixture p;
        readonly string programs = Path.Combine(ProgramFixture.Device, "Programs");

        public StartmenuOptionsTests(ProgramFixture p)
        {
            this.p = p;
            Directory.CreateDirectory(Path.Combine(programs, "Accessories"));
            File.WriteAllText(Path.Combine(programs, "Contacts.lnk"), "19#:infinitycontacts\r\n");
            File.WriteAllText(Path.Combine(programs, "Settings.lnk"), "19#:infinitysettings\r\n");
            File.WriteAllText(Path.Combine(programs, "Accessories", "Calculator.lnk"), "23#\"\\Windows\\calc.exe\"\r\n");
            File.WriteAllText(Path.Combine(programs, "Accessories", "icon.lnk"), "23#\"\\Windows\\calc.exe\"\r\n");
            p.Home();
        }

        string[] Names() { return p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.Where(c => c != null && c.Name != "").Select(c => c.Name).ToArray()); }

        bool Strip() { return p.Run(() => InfinityForm.Alphabet.Visible); }

        void TapNamed(string name)
        {
            p.Tap(p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.First(c => c != null && c.Name == name)));
        }

        void Pin(params string[] names)
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\Infinity\startmenu", false);
            using (RegistryKey k = Functions.RegKeyStore().CreateSubKey("startmenu"))
                for (int i = 0; i < names.Length; i++)
                    k.SetValue(i.ToString("000"), Path.Combine(programs, names[i]));
            p.Run(() =>
            {
                pStartmenu start = (pStartmenu)InfinityForm.frmM.Pages.List[InfinityForm.frmM.PageID("pStartmenu")];
                start.SubPages.List[0].Loaded = false;
                start.Load();
            });
        }

        [Fact]
        public void AllProgramsListsEveryShortcutAndThePickedOnesArePinnedAndStored()
        {
            Pin();
            p.Run(() => ContactList.Show());
            p.Settle();
            p.Key(0x5B);
            Assert.Equal("pFilebrowser", p.Page.Name);
            Assert.True(Strip());
            p.Key(0x5B);
            p.Tap(120, 295);
            Assert.Equal("pStartmenu", p.Page.Name);
            Assert.False(Strip());
            p.Tap(215, 295);
            Assert.Equal(new[] { "Calculator", "Contacts", "Settings" }, Names().OrderBy(n => n).ToArray());
            p.Tap(120, 10);
            p.Tap(120, 300);
            Assert.Equal("pFilebrowser", p.Page.Name);
            Assert.True(Strip());
            p.Tap(25, 295);
            foreach (string name in new[] { "Calculator", "Contacts", "Settings" })
                TapNamed(name);
            p.Tap(215, 295);
            Assert.Equal("pStartmenu", p.Page.Name);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\startmenu"))
                Assert.Equal(new[] { "Calculator.lnk", "Contacts.lnk", "Settings.lnk" }, k.GetValueNames().Select(n => Path.GetFileName((string)k.GetValue(n))).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "Calculator", "Contacts", "Settings" }, Names().OrderBy(n => n).ToArray());

            // All of them unchecked and OK: the menu is emptied.
            p.Tap(215, 295);
            p.Tap(25, 295);
            foreach (string name in new[] { "Calculator", "Contacts", "Settings" })
                TapNamed(name);
            p.Tap(215, 295);
            Assert.Equal("pStartmenu", p.Page.Name);
            Assert.Empty(Names());

            // A shortcut whose icon index is no number has no icon.
            string broken = Path.Combine(ProgramFixture.Device, "Broken.lnk");
            File.WriteAllText(broken, "23#\\Windows\\app.exe?app.dll,x\r\n");
            Assert.Null(p.Run(() => ASkin.IconFromFile(broken)));
        }

        [Fact]
        public void PinnedShortcutsOpenContactsAndTheControlPanel()
        {
            Pin("Contacts.lnk", "Settings.lnk");
            p.Tap(120, 295);
            TapNamed("Contacts");
            Assert.Equal("pContacts", p.Page.Name);
            p.Home();
            Variables.Animations = false;
            try
            {
                p.Tap(120, 295);
                p.Tap(215, 295);
                TapNamed("Contacts");
                Assert.Equal("pContacts", p.Page.Name);
                Assert.True(Strip());
            }
            finally
            {
                Variables.Animations = true;
            }
            p.Home();
            p.Tap(120, 295);
            TapNamed("Settings");
            Assert.Equal("pControlPanel", p.Page.Name);
            AControl tile = p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.First(c => c != null && c.GetType().Name == "CSettingsItem"));
            Assert.StartsWith("cplmain.cpl,", ProgramFixture.Field<string>(tile, "Program"));
            TapNamed(tile.Name);
            Assert.Equal("pDesktop", p.Page.Name);
        }

        [Fact]
        public void OptionsAreSavedAndTheChosenSoftkeyRunsFromTheDock()
        {
            p.Tap(120, 295);
            p.Tap(25, 295);
            Assert.Equal("pOptions", p.Page.Name);
            APage options = p.Page;
            p.Run(() =>
            {
                ProgramFixture.Field<CCheckbox>(options, "chkAnimations").Checked = false;
                CDropDown left = ProgramFixture.Field<CDropDown>(options, "drpLeftSoftkey");
                left.SelectedIndex = Enumerable.Range(0, left.Items.Count).First(i => ((CDropDown.CDropDownItem)left.Items[i]).DName == "sCallLog");
            });
            p.Tap(215, 295);
            Assert.Equal("pDesktop", p.Page.Name);
            using (RegistryKey k = Functions.RegKeyRead())
                Assert.Equal(new object[] { "False", "sCallLog" }, new[] { k.GetValue("Animations"), k.GetValue("LeftSoftkey") });
            p.Run(() => { Variables.Animations = true; Functions.LoadOptions(); });
            Assert.False(Variables.Animations);
            p.Tap(25, 295);
            Assert.Equal("pCallLog", p.Page.Name);

            // Opened again, the options list each soft key once and keep one handler a button.
            p.Home();
            p.Tap(120, 295);
            p.Tap(25, 295);
            Assert.Equal(new[] { ASoftkeys.Softkeys.Count, ASoftkeys.Softkeys.Count }, new[] { "drpLeftSoftkey", "drpRightSoftkey" }.Select(d => ProgramFixture.Field<CDropDown>(options, d).Items.Count).ToArray());
            Assert.All(new[] { "lblExit", "btnTheme", "btnLock" }, b => Assert.Single(ProgramFixture.Field<MouseUpHandler>(ProgramFixture.Field<AControl>(options, b), "MouseUp").GetInvocationList()));

            p.Run(() => { Variables.Animations = true; Variables.LeftSoftkey = "sLock"; Functions.SaveOptions(); });
        }

        [Fact]
        public void WallpaperChosenInTheOptionsIsShownStretched()
        {
            p.Tap(120, 295);
            p.Tap(25, 295);
            APage options = p.Page;
            p.Run(() =>
            {
                options.Load();
                CDropDown image = ProgramFixture.Field<CDropDown>(options, "drpWallpaperImage");
                image.SelectedIndex = Enumerable.Range(0, image.Items.Count).First(i => ((CDropDown.CDropDownItem)image.Items[i]).DName.EndsWith("lock.jpg"));
                ProgramFixture.Field<CDropDown>(options, "drpWallpaperMode").SelectedIndex = (int)WallpaperMode.Stretched;
            });
            p.Tap(215, 295);
            Assert.EndsWith("lock.jpg", Variables.Wallpaper);
            Assert.Equal(WallpaperMode.Stretched, Variables.WallpaperOption);
            using (System.Drawing.Bitmap shot = p.Screen())
                Assert.True(shot.GetPixel(120, 200).R > shot.GetPixel(120, 200).B / 2, "the purple lock image is the wallpaper");
            p.Run(() => { Variables.Wallpaper = ""; Variables.WallpaperOption = WallpaperMode.Smart; frmMain.Wallpaper = ASkin.InitWallpaper(Variables.Wallpaper, false, Variables.WallpaperOption); Functions.SaveOptions(); });
        }

        [Fact]
        public void ThemeBrowserListsEverySkinWithSettingsAndSavesTheChosenOne()
        {
            string skin = Path.Combine(Variables.StartupPath, "skins", "testnight");
            Directory.CreateDirectory(skin);
            File.WriteAllText(Path.Combine(skin, "settings.txt"), "name=Night\r\nby=Tests\r\nwallpapermode=2\r\n");
            Directory.CreateDirectory(Path.Combine(skin, "screenshots"));
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(8, 8)) b.Save(Path.Combine(skin, "screenshots", "one.png"));
            try
            {
                APage theme = p.Run(() => { pTheme t = new pTheme(); InfinityForm.frmM.Pages.Add(t); t.Load(); return (APage)t; });
                Assert.Equal(new[] { "sTheme_default", "sTheme_testnight" }, p.Run(() => theme.SubPages.List.Where(s => s != null).Select(s => s.Name).OrderBy(n => n).ToArray()));
                Assert.NotNull(p.Run(() => theme.SubPages.List[theme.SubPageID("sTheme_testnight")].Movable.List.OfType<CImage>().Single(i => i.Name.EndsWith("one.png")).BImage));
                p.Run(() => { AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pTheme"), 0, false); theme.CurSPage = theme.SubPageID("sTheme_testnight"); });
                Assert.Equal(Variables.Languages[37], p.Modal(() => theme.RightButton(), DialogResult.Yes));
                Assert.Equal(Variables.Languages[36], p.Modal(() => { }, DialogResult.No));
                Assert.Equal(WallpaperMode.Centered, Variables.WallpaperOption);
                using (RegistryKey k = Functions.RegKeyRead())
                    Assert.Equal("testnight", k.GetValue("Skin"));
                Assert.True(p.Run(() => ASkin.PNGFromFile("sLock") != null), "the soft keys' images under another skin");
            }
            finally
            {
                p.Run(() => { ASkin.Skin = "default"; Variables.WallpaperOption = WallpaperMode.Smart; Functions.SaveOptions(); });
                Directory.Delete(skin, true);
            }
        }

        [Fact]
        public void ChosenLanguageOverridesEnglishForTheShellAndTheWidgets()
        {
            File.WriteAllText(Path.Combine(Variables.StartupPath, "lang", "testlang.txt"), "24=Infinity beenden\r\n");
            string widgetLang = Path.Combine(Variables.StartupPath, "widgets", "lang", "wTasks", "testlang.txt");
            File.WriteAllText(widgetLang, "1=Keine Aufgaben\r\n");
            try
            {
                string[] tasks = new string[255];
                p.Run(() =>
                {
                    Variables.Language = "testlang";
                    Functions.LoadLanguage("english");
                    Functions.LoadLanguage(Variables.Language);
                    APlugin.LoadLanguage("wTasks", ref tasks);
                });
                Assert.Equal(new[] { "Infinity beenden", "Battery" }, new[] { Variables.Languages[24], Variables.Languages[0] });
                Assert.Equal(new[] { "Tasks", "Keine Aufgaben" }, new[] { tasks[0], tasks[1] });
            }
            finally
            {
                p.Run(() => { Variables.Language = "english"; Functions.LoadLanguage("english"); });
                File.Delete(Path.Combine(Variables.StartupPath, "lang", "testlang.txt"));
                File.Delete(widgetLang);
            }
        }

        [Fact]
        public void StartMenuItemsAreRearrangedByDragInEditModeAndStored()
        {
            Pin("Contacts.lnk", "Settings.lnk", "Accessories/Calculator.lnk");
            p.Tap(120, 295);
            p.Tap(120, 250, 900);
            Assert.True(p.Page.EditMode);
            System.Drawing.Rectangle first = p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.First(c => c != null && c.Name == "Contacts").SRectangle(InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft));
            System.Drawing.Rectangle last = p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.First(c => c != null && c.Name == "Calculator").SRectangle(InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft));
            p.Tap(first.X + first.Width / 2, first.Y + first.Height / 2, 50, last.X + last.Width / 2, last.Y + last.Height / 2);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\startmenu"))
                Assert.Equal(new[] { "Settings.lnk", "Contacts.lnk", "Calculator.lnk" }, k.GetValueNames().OrderBy(n => n).Select(n => Path.GetFileName((string)k.GetValue(n))).ToArray());
            p.Tap(120, 250, 900);
        }
    }
}
