/*
 * Abstract base for the main form. Subclasses must implement page navigation, invalidation, the
 * text box callbacks and the loading bar. The show and hide hooks for the dock, taskbar,
 * notifications, start menu, settings and locking default to doing nothing. Its static fields hold
 * objects shared across the whole application, such as the page set, taskbar, loading bar and
 * window handles, so any page can reach them without a form reference.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Threading;
using GapiDrawNet;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.Status;
using System.Runtime.CompilerServices;

namespace Infinity
{
	/// <summary>
	/// Base class of the main form.
	/// </summary>
	 public abstract class InfinityForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Integer value when the time panel expanded in the status bar
        /// </summary>
        public static int TimeWidth = 0;

        /// <summary>
        /// AFormelemente Element welches hier hinzugefÃ¼gt wird kann auch auf anderen Seiten erreicht werden, da es als statisches Objekt Ã¼bergeben wird.
        /// </summary>
        public static AForm frmM = new AForm();

        /// <summary>
        /// Handle for the Form
        /// </summary>
        public static IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// Handle for the Taskbar
        /// </summary>
        public static IntPtr TaskbarhWnd = IntPtr.Zero;
        
        /// <summary>
        /// These are static, so there is one set per process, and each starts as null until some
        /// code assigns it.
        /// </summary>
        public static CPages Pages;
        public static AEvents MyEvents;
        public static CTaskbar Taskbar;
        public static CProgress LoadingBar;
        public static GapiSurface LoadingBarBackground;
        public static CAlphabet Alphabet;
        public static bool IsAnimating = false;
        public static bool IsClosing = false;

        public abstract void DoInvalidate();
        public abstract void DoInvalidateTaskbar();
        /// <summary>
        /// CTextbox's constructor subscribes every text box's got-focus, lost-focus and mouse-down
        /// events to these three through AControl.Owner.
        /// </summary>
        public abstract void CTextbox_GotFocus(object sender);
		public abstract void CTextbox_LostFocus(object sender);
        public abstract void CTextbox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable);
        public abstract void CDropDown_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable);

        public abstract void ShowLoadingBar(int MaxValue);
        public abstract void ReloadNotifications();
        public abstract void ShowTaskbarWnd();
        public abstract void RemoveTextbox();
        /// <summary>
        /// The four overloads let callers choose a page, optionally a sub-page, and whether to
        /// animate the switch.
        /// </summary>
        public abstract void ShowPage(int PageID);
        public abstract void ShowPage(int PageID, bool Animate);
        public abstract void ShowPage(int PageID, int SubPageID);
        public abstract void ShowPage(int PageID, int SubPageID, bool Animate);
        public abstract void RefreshListWindows();

        /// <summary>
        /// Empty by default, so a subclass overrides only the hooks it supports, and calls to the
        /// rest do nothing.
        /// </summary>
        public virtual void ShowDock()
        {
        }

        public virtual void HideDock()
        {
        }

        public virtual void ShowTaskbar()
        {
        }

        public virtual void HideTaskbar()
        {
        }

        public virtual void HideNotifications()
        {
        }

        public virtual void ShowNotifications()
        {
        }

        public virtual void HideStartmenu()
        {
        }

        public virtual void ShowStartmenu()
        {
        }

        public virtual void ToggleStartmenu()
        {
        }

        public virtual void ShowSettings()
        {
        }

        public virtual void Lock()
        {
        }

        public virtual void Unlock()
        {
        }
	}
}
