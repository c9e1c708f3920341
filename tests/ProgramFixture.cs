using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    /// <summary>
    /// Starts Infinity once through Program.Main, with an empty device folder and no saved
    /// settings, and waits for the home screen; the tests then act on its UI thread.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public static readonly string Device = Path.Combine(Path.GetTempPath(), "infinity-device-" + Guid.NewGuid().ToString("N"));
        public frmMain Form;
        readonly Thread ui;
        string failure;

        public ProgramFixture()
        {
            Directory.CreateDirectory(Path.Combine(Device, "sms"));
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            File.WriteAllText(Path.Combine(Device, "contacts.txt"), "FileAs=Berg, Anna\nMobile=+49 170 1234567\nEmail1=anna@example.org\n\nFileAs=Meier, Tom\nHome=030 7654321\n");
            File.WriteAllText(Path.Combine(Device, "tasks.txt"), "Subject=Buy milk\nImportance=High\n\nSubject=Done already\nComplete=True\n");
            File.WriteAllText(Path.Combine(Device, "sms", "inbox.txt"), "i1\t0\t" + (now - 3600) + "\t+491701234567\tAnna Berg\tHello from Anna\n" +
                "i2\t0\t" + (now - 600) + "\t+4915000000\t\tWho is this?\n");
            Directory.CreateDirectory(Path.Combine(Device, "sms", "inbox"));
            File.WriteAllText(Path.Combine(Device, "sms", "inbox", "archive.txt"), "a1\t1\t" + (now - 7200) + "\t0307654321\t\tArchived hello\n");
            File.WriteAllText(Path.Combine(Device, "sms", "sent.txt"), "s1\t33\t" + (now - 3000) + "\t+491701234567\t\tHi Anna!\n");
            File.WriteAllText(Path.Combine(Device, "calllog.txt"), "0\t" + (now - 500) + "\t" + (now - 500) + "\t+491701234567\tAnna Berg\n" +
                "1\t" + (now - 90000) + "\t" + (now - 89900) + "\t0307654321\t\n2\t" + (now - 300) + "\t" + (now - 240) + "\t+4915000000\t\n");
            Environment.SetEnvironmentVariable("INFINITY_DEVICE", Device);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\Infinity", false);
            ui = new Thread(() => { try { typeof(frmMain).Assembly.EntryPoint.Invoke(null, null); } catch (Exception e) { failure = e.ToString(); } });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            try { WaitFor(() => InfinityForm.MyEvents != null && !IsLoading, 60000); }
            catch (TimeoutException) { throw new TimeoutException("start: owner " + AControl.Owner + " stage " + (AControl.Owner == null ? -1 : Field<int>(AControl.Owner, "LoadingStage")) + " thread " + ui.ThreadState + failure); }
            Form = (frmMain)AControl.Owner;
            Thread.Sleep(300);
        }

        bool IsLoading
        {
            get
            {
                frmMain f = AControl.Owner as frmMain;
                return f == null || (bool)typeof(frmMain).GetField("IsLoading", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(f);
            }
        }

        public static void WaitFor(Func<bool> done, int ms = 5000)
        {
            for (int t = 0; !done(); t += 50)
            {
                if (t > ms) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        public T Run<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public void Run(Action a) { Form.Invoke(a); }

        /// <summary>Waits until the page animation and the form's pending work are done.</summary>
        public void Settle()
        {
            Thread.Sleep(100);
            WaitFor(() => Run(() => !InfinityForm.IsAnimating && (InfinityForm.LoadingBar == null || !InfinityForm.LoadingBar.Visible)));
            Run(() => Application.DoEvents());
        }

        static void Raise(Control c, string method, MouseEventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        /// <summary>A finger on the screen: down, an optional move, held for holdMs, up.</summary>
        public void Tap(int x, int y, int holdMs = 50, int toX = -1, int toY = -1)
        {
            Run(() => Raise(Form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)));
            if (toX >= 0)
                for (int i = 1; i <= 8; i++)
                {
                    int mx = x + (toX - x) * i / 8, my = y + (toY - y) * i / 8;
                    Run(() => Raise(Form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, mx, my, 0)));
                    Thread.Sleep(20);
                }
            Thread.Sleep(holdMs);
            Run(() => Raise(Form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, toX >= 0 ? toX : x, toY >= 0 ? toY : y, 0)));
            Settle();
        }

        /// <summary>Where a control of the current subpage is on the screen.</summary>
        public Rectangle Place(AControl c) { return Run(() => c.SRectangle(InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft)); }

        /// <summary>A finger on the middle of a control of the current subpage.</summary>
        public void Tap(AControl c, int holdMs = 50)
        {
            Rectangle r = Place(c);
            Tap(r.X + r.Width / 2, r.Y + r.Height / 2, holdMs);
        }

        /// <summary>What the form shows, painted through its own OnPaint.</summary>
        public Bitmap Screen()
        {
            return Run(() =>
            {
                Bitmap b = new Bitmap(Form.ClientSize.Width, Form.ClientSize.Height);
                Form.DrawToBitmap(b, new Rectangle(Point.Empty, Form.ClientSize));
                return b;
            });
        }

        public APage Page { get { return Run(() => InfinityForm.frmM.CurrentPage); } }

        public string SubPage { get { return Run(() => InfinityForm.frmM.CurrentSubpage.Name); } }

        /// <summary>Back to the desktop's page "000", out of every edit mode.</summary>
        public void Home()
        {
            Run(() =>
            {
                SetForegroundWindow(InfinityForm.hWnd);
                if (pLockscreen.IsLocked) Form.Unlock();
                APlugin.EditMode = APlugin.DeleteMode = false;
                Form.ShowPage(InfinityForm.frmM.PageID("pDesktop"), frmMain.pDesktop.SubPageID("000"), false);
            });
            Settle();
        }

        Form lastBox;

        /// <summary>Runs an action that opens a message box, answers it; returns its text.</summary>
        public string Modal(Action a, DialogResult answer = DialogResult.OK)
        {
            Form.BeginInvoke(a);
            Form box = null;
            WaitFor(() => (box = Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f != lastBox && f.Visible))) != null);
            lastBox = box;
            string text = Run(() => (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            Run(() => box.DialogResult = answer);
            Settle();
            return text;
        }

        public static T Field<T>(object o, string name)
        {
            Type t = o as Type ?? o.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (f != null) return (T)f.GetValue(o is Type ? null : o);
            }
            throw new MissingFieldException(name);
        }

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        static extern int Device_KeyPress(int vk, int down);

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public static extern void Device_PowerButton();

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        static extern int SetForegroundWindow(IntPtr h);

        /// <summary>A hardware key pressed and released, as the device's keyboard would.</summary>
        public void Key(int vk)
        {
            Run(() => { Device_KeyPress(vk, 1); Device_KeyPress(vk, 0); });
            Settle();
        }

        public void Dispose()
        {
            try
            {
                Run(() => { InfinityForm.IsClosing = true; Form.Close(); });
                ui.Join(10000);
            }
            catch (Exception) { }
            try { Directory.Delete(Device, true); } catch (Exception) { }
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
