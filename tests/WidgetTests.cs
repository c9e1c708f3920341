using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class WidgetTests
    {
        readonly ProgramFixture p;
        public WidgetTests(ProgramFixture p) { this.p = p; p.Home(); }

        APlugin Make(string name)
        {
            return p.Run(() =>
            {
                APlugin w = (APlugin)Activator.CreateInstance(AWidgets.Widgets.Cast<APlugin>().First(x => x.Name == name).GetType());
                w.LoadStatic();
                w.Load("TEMPWIDGETPATH");
                return w;
            });
        }

        void Tick(APlugin w)
        {
            p.Run(() => w.GetType().GetMethod("tmrUpdate_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, EventArgs.Empty }));
        }

        string[] Listed(APlugin w)
        {
            object list = ProgramFixture.Field<object>(w.GetType(), "MyList");
            return ((Array)ProgramFixture.Field<object>(list, "List")).Cast<object>().Where(i => i != null).Select(i => ProgramFixture.Field<string>(i, "Name")).ToArray();
        }

        [Fact]
        public void TasksWidgetListsTheOpenTasks()
        {
            APlugin tasks = Make("wTasks");
            Tick(tasks);
            Assert.Equal(new[] { "Buy milk" }, Listed(tasks));

            string file = Path.Combine(ProgramFixture.Device, "tasks.txt"), was = File.ReadAllText(file);
            File.WriteAllText(file, "Subject=Buy milk\nComplete=True\n\nSubject=Call plumber\n");
            Tick(tasks);
            File.WriteAllText(file, was);
            Assert.Equal(new[] { "Call plumber" }, Listed(tasks));
        }

        [Fact]
        public void AlarmWidgetListsTheAlarmsOfGAlarm()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Alarm\1"))
                k.SetValue("Description", "Wake up");
            Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Alarm\0").Close();
            APlugin alarms = Make("wGAlarm");
            Tick(alarms);
            Assert.Equal(new[] { "Wake up" }, Listed(alarms));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\G-Alarm", false);
        }

        [Fact]
        public void MissedCallsWidgetFollowsTheCount()
        {
            Make("wMissedCalls");
            Type t = AWidgets.Widgets.Cast<APlugin>().First(x => x.Name == "wMissedCalls").GetType();
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"System\State\Phone"))
                k.SetValue("Missed Call Count", 4, RegistryValueKind.DWord);
            ProgramFixture.WaitFor(() => ProgramFixture.Field<int>(t, "MissedCalls") == 4);
        }

        [Fact]
        public void ClockWidgetTakesTheWeatherOfTheFirstCity()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Weather"))
                k.SetValue("Cities", "XX0001");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Weather\cities\XX0001\current"))
                k.SetValue("w", 3, RegistryValueKind.DWord);
            APlugin clock = Make("wClock");
            Type t = clock.GetType();
            t.GetField("LastWeatherUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.TickCount - 61000);
            Tick(clock);
            Assert.Equal(3, ProgramFixture.Field<int>(t, "WeatherCode"));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\G-Weather", false);
        }

        [Fact]
        public void ClockAndMissedCallsOptionsChangeTheWidget()
        {
            APlugin clock = Make("wClock");
            p.Run(() => clock.ShowOptions());
            p.Settle();
            Assert.Equal("wClockOptions", p.Page.Name);
            p.Run(() => ProgramFixture.Field<CDropDown>(p.Page, "drpLayout").SelectedIndex = 1);
            p.Tap(215, 295);
            Assert.Equal(1, ProgramFixture.Field<int>(clock, "LayoutID"));
            Assert.Equal(240, p.Run(() => clock.Width));

            APlugin missed = Make("wMissedCalls");
            p.Run(() => missed.ShowOptions());
            p.Settle();
            p.Run(() => ProgramFixture.Field<CCheckbox>(p.Page, "chkTitle").Checked = false);
            p.Tap(215, 295);
            Assert.False(ProgramFixture.Field<bool>(missed, "ShowTitle"));
        }

        [Fact]
        public void ShortcutWidgetLaunchesItsProgram()
        {
            string link = Path.Combine(ProgramFixture.Device, "Programs", "Contacts.lnk");
            Directory.CreateDirectory(Path.GetDirectoryName(link));
            File.WriteAllText(link, "19#:infinitycontacts\r\n");
            APlugin shortcut = Make("wProgram");
            p.Run(() =>
            {
                shortcut.GetType().GetField("Program").SetValue(shortcut, link);
                shortcut.OnMouseUp(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, shortcut.DLeft + 5, shortcut.DTop + 5, 0), true);
            });
            p.Settle();
            Assert.Equal("pContacts", p.Page.Name);
        }
    }
}
