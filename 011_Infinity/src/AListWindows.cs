using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Infinity
{
    /// <summary>
    /// The other programs' visible top-level windows, for the programs bar and the overlay
    /// taskbar. A window whose caption has an OK button is closed; any other is minimized.
    /// </summary>
    public static class AListWindows
    {
        private delegate int EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("coredll.dll")]
        private static extern int EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("coredll.dll")]
        private static extern int IsWindowVisible(IntPtr hWnd);

        [DllImport("coredll.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("coredll.dll")]
        private static extern int GetWindowModuleFileName(IntPtr hWnd, StringBuilder lpszFileName, int cchFileNameMax);

        [DllImport("coredll.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll")]
        private static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int GWL_EXSTYLE = -20;
        private const uint WS_EX_CAPTIONOKBTN = 0x80000000;
        private const uint WM_CLOSE = 0x0010;
        private const int SW_MINIMIZE = 6;

        public class AWindowIconText
        {
            public string Name;
            public string Icon;
            public IntPtr Handle;
        }

        public static List<AWindowIconText> windowList = new List<AWindowIconText>();
        private static EnumWindowsProc Callback = new EnumWindowsProc(AddWindow);
        private static List<AWindowIconText> Found;

        /// <summary>
        /// Rebuilds windowList. The shell's own windows and windows without a title are left out.
        /// </summary>
        public static void GetWindows()
        {
            Found = new List<AWindowIconText>();
            EnumWindows(Callback, IntPtr.Zero);
            windowList = Found;
        }

        private static int AddWindow(IntPtr hWnd, IntPtr lParam)
        {
            if (hWnd == InfinityForm.hWnd || hWnd == InfinityForm.TaskbarhWnd || IsWindowVisible(hWnd) == 0)
                return 1;
            StringBuilder Name = new StringBuilder(256);
            GetWindowText(hWnd, Name, Name.Capacity);
            if (Name.Length == 0)
                return 1;
            StringBuilder Icon = new StringBuilder(260);
            GetWindowModuleFileName(hWnd, Icon, Icon.Capacity);
            AWindowIconText Window = new AWindowIconText();
            Window.Name = Name.ToString();
            Window.Icon = Icon.ToString();
            Window.Handle = hWnd;
            Found.Add(Window);
            return 1;
        }

        public static void Close(IntPtr hWnd)
        {
            PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        public static bool IsMinimize(IntPtr hWnd)
        {
            return ((uint)GetWindowLong(hWnd, GWL_EXSTYLE) & WS_EX_CAPTIONOKBTN) == 0;
        }

        public static void MinimizeClose(IntPtr hWnd)
        {
            if (IsMinimize(hWnd))
                ShowWindow(hWnd, SW_MINIMIZE);
            else
                Close(hWnd);
        }
    }
}
