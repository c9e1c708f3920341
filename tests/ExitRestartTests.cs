using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Infinity.Tests
{
    /// <summary>Runs the program as its own process, as a user starts it, and taps on its window.</summary>
    [Collection("Program")]
    public class ExitRestartTests
    {
        static Process Start(string exe, string args, string device)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + args);
            info.WorkingDirectory = Variables.StartupPath;
            info.UseShellExecute = false;
            info.EnvironmentVariables["INFINITY_DEVICE"] = device;
            return Process.Start(info);
        }

        static string Xdotool(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process x = Process.Start(info))
            {
                string output = x.StandardOutput.ReadToEnd();
                x.WaitForExit();
                return output.Trim();
            }
        }

        static int[] Infinities()
        {
            return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(n => n.All(char.IsDigit))
                .Where(n => { try { return File.ReadAllText("/proc/" + n + "/cmdline").Contains("Infinity.exe"); } catch (Exception) { return false; } })
                .Select(int.Parse).ToArray();
        }

        [Fact]
        public void EndSoftkeyExitsAndTheHelperStartsTheProgramAgain()
        {
            string device = Path.Combine(ProgramFixture.Device, "second");
            Directory.CreateDirectory(device);
            int windows = Xdotool("search --onlyvisible --name ^Infinity$").Split('\n').Length;
            Process shell = Start("Infinity.exe", "", device);
            ProgramFixture.WaitFor(() => Xdotool("search --onlyvisible --name ^Infinity$").Split('\n').Length > windows, 60000);
            Process helper = Start("InfinityBug.exe", "restart", device);
            // Taps on the dock's right soft key until the program, done loading, takes it.
            for (int i = 0; i < 30 && !shell.HasExited; i++)
            {
                Xdotool("mousemove 215 295 click 1");
                shell.WaitForExit(2000);
            }
            Assert.True(shell.HasExited, "the end soft key closes the program");
            Assert.True(helper.WaitForExit(10000));
            int[] again = Infinities();
            foreach (int id in again) Process.GetProcessById(id).Kill();
            Assert.NotEmpty(again);
        }
    }
}
