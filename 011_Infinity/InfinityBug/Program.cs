using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace InfinityBug
{
    /// <summary>
    /// "restart": waits until Infinity has ended, then starts it again. Without arguments: shows
    /// the crash report bug.txt that Infinity wrote.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string Folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            if (args.Length > 0 && args[0] == "restart")
            {
                // Polled, because a wait on a process this one did not start may return at once.
                foreach (Process p in Process.GetProcesses())
                    while (p.Id != Process.GetCurrentProcess().Id && IsInfinity(p))
                        System.Threading.Thread.Sleep(250);
                Process.Start(Path.Combine(Folder, "Infinity.exe"), "");
            }
            else
            {
                string Report = Path.Combine(Folder, "bug.txt");
                MessageBox.Show(File.Exists(Report) ? File.ReadAllText(Report) : "No error report found.", "Infinity error");
            }
        }

        private static bool IsInfinity(Process p)
        {
            try
            {
                // Under Mono the process is "mono", with Infinity.exe on its command line.
                p.Refresh();
                return p.ProcessName == "Infinity" || File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("Infinity.exe");
            }
            catch
            {
                return false;
            }
        }
    }
}
