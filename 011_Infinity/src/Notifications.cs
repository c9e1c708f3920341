/*
 * Static front end for one shared notifications page. Show loads and registers the page on first
 * use, remembers which outside window had focus, and switches to the page. Hide gives focus back
 * to that window, and the other methods pass their calls through to the page.
 */
using System;
using System.Runtime.InteropServices;

namespace Infinity
{
	public class Notifications
	{
		public static pNotifications pNotification = new pNotifications();
		
		/// <summary>
		/// Holds the foreground window that Hide hands focus back to. It is zero when the page was
		/// opened over this program's own window.
		/// </summary>
		public static IntPtr LastWindow = IntPtr.Zero;
		
		
		[DllImport("coredll.dll", SetLastError = true)]
		static extern IntPtr GetForegroundWindow();
		
		[DllImport("coredll.dll", SetLastError = true)]
		static extern Boolean SetForegroundWindow(IntPtr hWnd);
		
		public static void Show()
		{
			// The page is loaded and added to the page list only once; later calls reuse it, so it
			// is never registered twice.
			if (!pNotification.sNotifications.Loaded)
            {
				pNotification.Load();
				InfinityForm.frmM.Pages.Add(pNotification);
			}
			// If the page is already showing, returning here keeps LastWindow from being
			// overwritten with this program's own window.
			if (InfinityForm.frmM.CurPage == InfinityForm.frmM.PageID("pNotifications"))
				return;

			pNotification.Show(InfinityForm.frmM.CurPage);

			IntPtr fWin = GetForegroundWindow();
			if (fWin != InfinityForm.hWnd)
				LastWindow = fWin;
			else
				LastWindow = IntPtr.Zero;

			AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pNotifications"), 0, false);
		}
		
		public static void ShowVolume()
		{
			pNotification.barVolume.Collapsed = false;
			pNotification.PositionAfterCollapse();
		}
		
		public static void Hide()
		{
			if (pNotification != null)
            {
				pNotification.Hide();
				
				// LastWindow is reset after use, so a second Hide does not activate the old window
				// again.
				if (LastWindow != IntPtr.Zero)
                {
					SetForegroundWindow(LastWindow);
					LastWindow = IntPtr.Zero;
				}
			}
		}
		public static void HideBars()
		{
			if (pNotification != null)
				pNotification.HideBars();
		}

		public static void ReloadPrograms()
		{
			if (pNotification != null)
				pNotification.ReloadPrograms();
		}

		public static void ReloadNotifications()
		{
			if (pNotification != null)
				pNotification.ReloadNotifications();
		}

		public static void VolUp()
		{
			if (pNotification != null)
				pNotification.VolUp();
		}

		public static void VolDown()
		{
			if (pNotification != null)
				pNotification.VolDown();
		}
		
		public static void CheckTopMost()
		{
			if (pNotification != null)
            {
				// Each element is hidden only if it is visible, so the owner is invalidated only
				// when something actually changed.
				if (pNotification.btnClose != null && pNotification.btnClose.Visible)
                {
					pNotification.btnClose.Visible = false;
					AControl.Owner.DoInvalidate();
				}
				if (pNotification.barDate != null && pNotification.barDate.Visible)
                {
					pNotification.barDate.Visible = false;
					AControl.Owner.DoInvalidate();
                }
            }
        }
	}
}
