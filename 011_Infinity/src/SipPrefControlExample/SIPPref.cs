using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SipPrefControlExample
{
    public static class SIPPref
    {
        [DllImport("aygshell.dll")]
        private static extern Int32 SHInitExtraControls();

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateWindowEx(
            uint dwExStyle,
            string lpClassName,
            string lpWindowName,
            uint dwStyle,
            int x,
            int y,
            int nWidth,
            int nHeight,
            IntPtr hWndParent,
            IntPtr hMenu,
            IntPtr hInstance,
            IntPtr lpParam);

        private static readonly string WC_SIPPREF = "SIPPREF";
        private static readonly uint WS_CHILD = 0x40000000;

        /// <summary>
        /// Adds a hidden zero-size child window of class SIPPREF to the form.
        /// </summary>
        public static void Enable(Form form)
        {
            // Must run before CreateWindowEx, because it registers the aygshell control classes
            // such as SIPPREF.
            SHInitExtraControls();
            // The returned handle is not kept. The child lives and dies with the form's window.
            CreateWindowEx(0, WC_SIPPREF, "", WS_CHILD, 0, 0, 0, 0, form.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
