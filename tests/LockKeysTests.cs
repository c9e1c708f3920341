using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class LockKeysTests
    {
        readonly ProgramFixture p;
        public LockKeysTests(ProgramFixture p) { this.p = p; p.Home(); }

        void LockWithSoftkey()
        {
            p.Run(() => ASoftkeys.Softkeys.Cast<ASoftkey>().First(s => s.Name == "sLock").Action());
            p.Settle();
        }

        /// <summary>A key of the X keyboard, pressed on the program's window.</summary>
        void XKey(string key)
        {
            using (Process x = Process.Start(new ProcessStartInfo("xdotool", "windowfocus --sync " + p.Run(() => p.Form.Handle) + " key " + key) { UseShellExecute = false }))
                x.WaitForExit();
            p.Settle();
        }

        [Fact]
        public void SoftkeyLocksWithTheClockAndSlidingTheKnobToTheEndUnlocks()
        {
            LockWithSoftkey();
            Assert.True(pLockscreen.IsLocked);
            Assert.Equal("pLockscreen", p.Page.Name);
            APlugin clock = p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.OfType<APlugin>().Single(w => w.Name == "wClock"));
            Assert.NotNull(ProgramFixture.Field<object>(clock, "Layout"));

            p.Tap(120, 285, 50, 160, 285);
            Assert.True(pLockscreen.IsLocked);
            Assert.Equal(AScale.FullWidth / 2, pLockscreen.CLockSlider.SlideLeft);
            p.Tap(120, 285, 50, 236, 285);
            Assert.False(pLockscreen.IsLocked);
            Assert.Equal("pDesktop", p.Page.Name);
        }

        [Fact]
        public void PowerButtonLocksWhenAutoLockIsOn()
        {
            Variables.AutoLock = true;
            ProgramFixture.Device_PowerButton();
            ProgramFixture.WaitFor(() => pLockscreen.IsLocked);
            p.Settle();
            Assert.Equal("pLockscreen", p.Page.Name);
        }

        [Fact]
        public void HardwareKeysOpenTheVolumeStepItGoHomeAndToggleTheStartMenu()
        {
            p.Key(0x75);
            Assert.Equal("pNotifications", p.Page.Name);
            CSlider system = ProgramFixture.Field<CSlider>(p.Page, "sldSystem");
            int before = system.Value;
            p.Key(0x75);
            Assert.True(system.Value > before || system.Value == system.Max);
            p.Key(0x73);
            Assert.Equal(new[] { "pDesktop", "000" }, new[] { p.Page.Name, p.SubPage });
            XKey("super");
            Assert.Contains(p.Page.Name, new[] { "pStartmenu", "pFilebrowser" });
            p.Home();

            LockWithSoftkey();
            XKey("super");
            Assert.Equal("pLockscreen", p.Page.Name);
        }

        [Fact]
        public void CallInProgressTurnsTheKeyHookOffAndUnlocks()
        {
            LockWithSoftkey();
            AHookThread hook = ProgramFixture.Field<AHookThread>(p.Form, "hookthr");
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"System\State\Phone"))
                k.SetValue("Active Call Count", 1, RegistryValueKind.DWord);
            try
            {
                ProgramFixture.WaitFor(() => !hook.Enabled);
                Assert.False(pLockscreen.IsLocked);
            }
            finally
            {
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"System\State\Phone"))
                    k.SetValue("Active Call Count", 0, RegistryValueKind.DWord);
                ProgramFixture.WaitFor(() => hook.Enabled);
            }
        }

        [Fact]
        public void LockscreenWidgetsEditedAndSavedAreStored()
        {
            p.Run(() => Lockscreen.Edit());
            p.Settle();
            p.Run(() => ((pLockscreen)InfinityForm.frmM.CurrentPage).ReturnWidgetBrowser("wTasks"));
            p.Settle();
            Assert.Equal(Variables.Languages[70], p.Modal(() => pLockscreen.EditMode = false, DialogResult.Yes));
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\Lockscreen"))
                Assert.Contains(k.GetSubKeyNames(), n => { using (RegistryKey w = k.OpenSubKey(n)) return (string)w.GetValue("Type") == "wTasks"; });
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\Infinity\Lockscreen", false);
        }
    }
}
