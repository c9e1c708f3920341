using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class PanelTests
    {
        readonly ProgramFixture p;
        public PanelTests(ProgramFixture p) { this.p = p; p.Home(); }

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        static extern IntPtr GetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        static extern int SetForegroundWindow(IntPtr h);

        pNotifications.CBar Bar(string field) { return ProgramFixture.Field<pNotifications.CBar>(Notifications.pNotification, field); }

        void Open()
        {
            p.Tap(120, 10);
            Assert.Equal("pNotifications", p.Page.Name);
        }

        void TapChild(pNotifications.CBar bar, string name, int x)
        {
            System.Drawing.Rectangle r = p.Run(() =>
            {
                if (bar.Collapsed) { bar.Collapsed = false; Notifications.pNotification.PositionAfterCollapse(); }
                AControl c = bar.Movable.List.First(m => m != null && m.Name == name);
                System.Drawing.Point top = InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft;
                return new System.Drawing.Rectangle(bar.DLeft + c.DLeft + top.X, bar.DTop + AScale.Scale(31) + c.DTop + top.Y, c.DWidth, c.DHeight);
            });
            p.Tap(x < 0 ? r.Right + x : r.X + x, r.Y + r.Height / 2);
        }

        [Fact]
        public void PanelShowsOperatorAndBattery()
        {
            File.WriteAllText(Path.Combine(ProgramFixture.Device, "power.txt"), "57 1\n");
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"System\State\Phone"))
                k.SetValue("Current Operator Name", "Test Telecom");
            Open();
            ProgramFixture.WaitFor(() => p.Run(() => Bar("barPower").RightText.Trim() == "57%"));
            Assert.Equal("Test Telecom", p.Run(() => Bar("barOperator").Text));
            Assert.Equal(Variables.Languages[0] + " (" + Variables.Languages[1] + ")", p.Run(() => Bar("barPower").Text));
        }

        [Fact]
        public void RunningProgramIsListedBroughtToTheFrontAndClosed()
        {
            File.WriteAllText(Path.Combine(ProgramFixture.Device, "windows.txt"), "Notes\t\\Windows\\notes.exe\t1\n");
            Open();
            pNotifications.CBar programs = Bar("barPrograms");
            ProgramFixture.WaitFor(() => p.Run(() => programs.Movable.List.Any(m => m != null && m.Name == "Notes")));
            IntPtr notes = p.Run(() => AListWindows.windowList.Single(w => w.Name == "Notes").Handle);
            TapChild(programs, "Notes", 20);
            Assert.NotEqual("pNotifications", p.Page.Name);
            Assert.Equal(notes, GetForegroundWindow());

            Open();
            TapChild(programs, "Notes", -5);
            Assert.DoesNotContain(p.Run(() => AListWindows.windowList.Select(w => w.Name).ToList()), n => n == "Notes");

            File.AppendAllText(Path.Combine(ProgramFixture.Device, "windows.txt"), "Calculator\t\\Windows\\calc.exe\t1\n");
            Assert.Equal(new[] { "Calculator" }, p.Run(() => { AListWindows.GetWindows(); return AListWindows.windowList.Select(w => w.Name).ToArray(); }));
            p.Run(() => SetForegroundWindow(InfinityForm.hWnd));
        }

        [Fact]
        public void SmsNotificationOpensTheMessagesAndDismissingRemovesIt()
        {
            const string sms = "{a877d65b-239c-47a7-9304-0d347f580408}";
            const string other = "{0b1e2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d}";
            File.WriteAllText(Path.Combine(ProgramFixture.Device, "notifications.txt"), sms + "\t7\tNew text message\t<b>Anna</b>: Hi\n" + other + "\t8\tSecond message\tTom: Yo\n");
            Registry.LocalMachine.DeleteSubKeyTree(@"System\State\Shell\Notifications\" + sms, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"System\State\Shell\Notifications\" + other, false);
            Registry.LocalMachine.CreateSubKey(@"System\State\Shell\Notifications\" + sms + @"\7").Close();
            Registry.LocalMachine.CreateSubKey(@"System\State\Shell\Notifications\" + other + @"\8").Close();
            // A key whose name is no class id is counted and skipped.
            Registry.LocalMachine.CreateSubKey(@"System\State\Shell\Notifications\Volume\9").Close();
            Open();
            pNotifications.CBar bar = Bar("barNotifications");
            ProgramFixture.WaitFor(() => p.Run(() => { Notifications.ReloadNotifications(); return bar.Movable.List.Count(m => m != null && m.GetType().Name == "CNotification") == 2; }), 10000);
            Assert.Equal(new[] { "New text message:Anna: Hi", "Second message:Tom: Yo" }, p.Run(() => bar.Movable.List.Where(m => m != null && m.GetType().Name == "CNotification")
                .Select(m => m.Name + ":" + ProgramFixture.Field<string>(m, "Description")).OrderBy(t => t).ToArray()));
            TapChild(bar, "Second message", -5);
            TapChild(bar, "New text message", 20);
            Assert.Equal("pSMS", p.Page.Name);

            Open();
            TapChild(bar, "New text message", -5);
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"System\State\Shell\Notifications\" + sms + @"\7"));
            Assert.Equal("", File.ReadAllText(Path.Combine(ProgramFixture.Device, "notifications.txt")));
            Registry.LocalMachine.DeleteSubKeyTree(@"System\State\Shell\Notifications\Volume", false);
        }

        void Select(string tile)
        {
            p.Run(() =>
            {
                AControl t = ProgramFixture.Field<AControl>(Notifications.pNotification, tile);
                if (!ProgramFixture.Field<bool>(t, "Selected"))
                    t.OnMouseUp(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0), false);
            });
        }

        [Fact]
        public void VolumeModeTileIsStoredAndTheTaskbarFollows()
        {
            Open();
            Select("volVibration");
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"ControlPanel\Notifications\ShellOverrides"))
                Assert.Equal(1, k.GetValue("Mode"));
            ProgramFixture.WaitFor(() => InfinityForm.MyEvents.VolumeMode == 1);
            Select("volNormal");
            ProgramFixture.WaitFor(() => InfinityForm.MyEvents.VolumeMode == 0);

            // Without the ring category's level, the packed ringer volume gives it back.
            Registry.CurrentUser.CreateSubKey(@"ControlPanel\Volume").Close();
            AVolume.SetRingVolume(4);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"ControlPanel\SoundCategories\Ring", true))
                k.DeleteValue("InitVol");
            Assert.Equal(4, AVolume.GetRingVolume());
            AVolume.SetRingVolume(3);
        }

        [Fact]
        public void StatusRegistryDrivesTheTaskbarCounters()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"System\State\Messages\sms\Unread"))
                k.SetValue("Count", 3, RegistryValueKind.DWord);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"System\State\Phone"))
                k.SetValue("Missed Call Count", 2, RegistryValueKind.DWord);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"System\State\Hardware"))
                k.SetValue("Bluetooth", 1, RegistryValueKind.DWord);
            ProgramFixture.WaitFor(() => InfinityForm.MyEvents.SMS == 3 && InfinityForm.MyEvents.MissedCalls == 2 && InfinityForm.MyEvents.BluetoothRadio);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"System\State\Hardware"))
                k.SetValue("Bluetooth", 8, RegistryValueKind.DWord);
        }

        [Fact]
        public void OverlayTaskbarShowsWhileAnotherProgramIsInFront()
        {
            File.WriteAllText(Path.Combine(ProgramFixture.Device, "windows.txt"), "Calc\t\\Windows\\calc.exe\t1\n");
            IntPtr calc = p.Run(() => { AListWindows.GetWindows(); return AListWindows.windowList.Single(w => w.Name == "Calc").Handle; });
            System.Windows.Forms.Form overlay = ProgramFixture.Field<System.Windows.Forms.Form>(p.Form, "frmTaskbar");
            p.Run(() => SetForegroundWindow(calc));
            ProgramFixture.WaitFor(() => p.Run(() => overlay.Visible));
            Assert.Equal(calc, ProgramFixture.Field<IntPtr>(overlay, "LastWindow"));
            Assert.Equal(AScale.Scale(ASkin.TaskbarHeight), p.Run(() => overlay.ClientSize.Height));
            p.Run(() => SetForegroundWindow(overlay.Handle));
            p.Run(() => typeof(System.Windows.Forms.Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(overlay, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, AScale.DFullWidth - 5, 1, 0) }));
            Assert.DoesNotContain(p.Run(() => { AListWindows.GetWindows(); return AListWindows.windowList.Select(w => w.Name).ToList(); }), n => n == "Calc");
            ProgramFixture.WaitFor(() => p.Run(() => !overlay.Visible));
        }
    }
}
