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
            string Exe = Path.Combine(Folder, "Infinity.exe");
            if (args.Length > 0 && args[0] == "restart")
            {
                // Polled, because a wait on a process this one did not start may return at once.
                foreach (Process p in Process.GetProcesses())
                    while (p.Id != Process.GetCurrentProcess().Id && IsInfinity(p, Exe))
                        System.Threading.Thread.Sleep(250);
                Process.Start(Exe, "");
            }
            else
            {
                string Report = Path.Combine(Folder, "bug.txt");
                // The version and message lines; the stack, indented, stays in bug.txt so the box fits the screen.
                MessageBox.Show(File.Exists(Report) ? string.Join("\r\n", Array.FindAll(File.ReadAllLines(Report), l => !l.StartsWith(" "))) : "No error report found.", "Infinity error");
            }
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>Whether p runs the Infinity.exe given by its full path.</summary>
        private static bool IsInfinity(Process p, string Exe)
        {
            try
            {
                // Under Mono the process is "mono", with the path of Infinity.exe, relative to its
                // working folder, on its command line.
                byte[] Cwd = new byte[4096];
                string Dir = System.Text.Encoding.UTF8.GetString(Cwd, 0, readlink("/proc/" + p.Id + "/cwd", Cwd, Cwd.Length));
                foreach (string Arg in File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0'))
                    if (Arg.EndsWith("Infinity.exe") && Path.GetFullPath(Path.Combine(Dir, Arg)) == Exe)
                        return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
