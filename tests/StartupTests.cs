using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class StartupTests
    {
        readonly ProgramFixture p;
        public StartupTests(ProgramFixture p) { this.p = p; }

        [Fact]
        public void StartShowsHomeScreenWithWallpaperAndDefaultClock()
        {
            Assert.Equal("pDesktop", p.Page.Name);
            Assert.Equal("000", p.Run(() => p.Page.CurrentSubpage.Name));
            Assert.Contains(p.Run(() => p.Page.CurrentSubpage.Movable.List.Where(c => c != null).Select(c => c.Name).ToList()), n => n == "wClock");
            using (Bitmap shot = p.Screen())
            {
                Color wallpaper = shot.GetPixel(120, 200);
                Assert.True(wallpaper.B > 20 && wallpaper.B > wallpaper.R, "the default wallpaper is drawn: " + wallpaper);
            }
        }

        [Fact]
        public void LoadersFindAllNinePlugins()
        {
            List<string> widgets = p.Run(() => AWidgets.Widgets.Cast<APlugin>().Select(w => w.Name + ":" + w.Title).OrderBy(n => n).ToList());
            Assert.Equal(new[] { "wClock:Digital clock", "wGAlarm:G-Alarm", "wMissedCalls:Missed calls", "wProgram:Shortcut", "wTasks:Task list" }, widgets);
            List<string> softkeys = p.Run(() => ASoftkeys.Softkeys.Cast<ASoftkey>().Select(s => s.Name).OrderBy(n => n).ToList());
            Assert.Equal(new[] { "sCallLog", "sEnd", "sLock", "sSMS" }, softkeys);
        }
    }
}
