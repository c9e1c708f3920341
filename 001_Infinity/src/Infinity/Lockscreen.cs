/*
 * Static entry points that show, edit and hide the single lockscreen page, which is created,
 * loaded and registered on first use. Show remembers the foreground window if it belongs to
 * another program, so Hide can bring that window back. The window is only restored when no call is
 * in progress. The notifications page is closed before the lockscreen appears.
 */
using System;
using GapiDrawNet;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Infinity
{
    public class Lockscreen
    {
        [DllImport("coredll.dll", EntryPoint = "GetForegroundWindow", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("coredll.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        public static pLockscreen pLockscreen = null;
        /// <summary>
        /// Window to restore on Hide. IntPtr.Zero means there is nothing to restore.
        /// </summary>
        public static IntPtr LastWindow = IntPtr.Zero;

        public static void Show()
        {
            if (pLockscreen == null)
            {
                pLockscreen = new pLockscreen();
                pLockscreen.Load();
                InfinityForm.frmM.Pages.Add(pLockscreen);
            }

            if (InfinityForm.frmM.CurPage == InfinityForm.frmM.PageID("pNotifications"))
            {
                AControl.Owner.HideNotifications();
            }

            pLockscreen.Show(InfinityForm.frmM.CurPage);

            // The window is recorded only when the lockscreen is not already current, so a
            // repeated Show keeps the first value. The app's own window is stored as Zero.
            if (InfinityForm.frmM.CurPage != InfinityForm.frmM.PageID("pLockscreen"))
            {
                IntPtr tmpWindow = GetForegroundWindow();
                if(tmpWindow!=InfinityForm.hWnd)
                {
                    LastWindow = tmpWindow;
                }
                else
                {
                    LastWindow = IntPtr.Zero;
                }
            }
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pLockscreen"), 0,false);
        }

        public static void Edit()
        {
            if (pLockscreen == null)
            {
                pLockscreen = new pLockscreen();
                pLockscreen.Load();
                InfinityForm.frmM.Pages.Add(pLockscreen);
            }
            // Edit mode must be set before Show, so that Show takes its edit branch.
            pLockscreen.EditMode = true;
            pLockscreen.Show(InfinityForm.frmM.CurPage);
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pLockscreen"),0);
        }

        public static void Hide()
        {
            if (pLockscreen != null)
            {
                pLockscreen.Hide();
                // During a call the stored window is neither restored nor cleared, so it remains
                // set.
                if (!InfinityForm.MyEvents.InCall && LastWindow != IntPtr.Zero)
                {
                    SetForegroundWindow(LastWindow);
                    LastWindow = IntPtr.Zero;

                }
            }
        }
    }
}
