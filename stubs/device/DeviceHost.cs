// Stand-in glue for the device: gives the native coredll stand-in access to Mono's forms (show,
// bring to front, window text, the shell as the default foreground window), brings a tapped window
// to the front and feeds the X keyboard's keys to the low-level keyboard hook, as the device's
// hardware keys would. Mono's registry gets the keys of the device's registry that the shell needs.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GapiDrawNet
{
    internal static class DeviceHost
    {
        delegate IntPtr WindowHandler(int op, IntPtr hwnd, int arg, IntPtr buf, int len);
        static WindowHandler window = OnWindow;

        [DllImport("coredll.dll")]
        static extern void CoreDll_SetWindowHandler(WindowHandler handler);

        [DllImport("coredll.dll")]
        static extern int Device_KeyPress(int vk, int down);

        [DllImport("coredll.dll")]
        static extern int SetForegroundWindow(IntPtr hWnd);

        public static void Init()
        {
            try
            {
                CoreDll_SetWindowHandler(window);
                // The device's registry has the ring volume's key, which AVolume writes only where it exists.
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"ControlPanel\SoundCategories\Ring").Close();
                Application.AddMessageFilter(new KeyFilter());
            }
            catch (Exception) { }
        }

        static IntPtr OnWindow(int op, IntPtr hwnd, int arg, IntPtr buf, int len)
        {
            if (op == 4) return Infinity.InfinityForm.hWnd;
            Control c = Control.FromHandle(hwnd);
            if (c == null) return IntPtr.Zero;
            if (op == 1) c.Visible = arg != 0;
            if (op == 2 && c is Form) { c.Visible = true; ((Form)c).Activate(); }
            if (op == 3)
            {
                byte[] text = System.Text.Encoding.UTF8.GetBytes(c.Text + "\0");
                Marshal.Copy(text, 0, buf, Math.Min(text.Length, len));
                Marshal.WriteByte(buf, len - 1, 0);
            }
            return c.Visible ? new IntPtr(1) : IntPtr.Zero;
        }

        /// <summary>
        /// A tap brings the tapped window to the front; a key the hook procedure handles is not
        /// passed on to the form.
        /// </summary>
        class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                Control c = m.Msg == 0x201 ? Control.FromHandle(m.HWnd) : null;
                if (c != null && c.FindForm() != null) SetForegroundWindow(c.FindForm().Handle);
                if (m.Msg != 0x100 && m.Msg != 0x101) return false;
                // Mono gives X's Windows (Super) keys no key code, 0: they are the start key, 0x5B.
                int vk = m.WParam.ToInt32() & 0xFF;
                return Device_KeyPress(vk == 0 ? 0x5B : vk, m.Msg == 0x100 ? 1 : 0) != 0;
            }
        }
    }
}
