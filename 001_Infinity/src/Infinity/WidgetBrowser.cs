/*
 * Creates, loads and registers the widget browser page on first use; every call then passes the
 * delegate to it and switches to that page.
 */
using System;

namespace Infinity
{
    public class WidgetBrowser
    {
        private static pWidgetBrowser wb = null;
        /// <summary>
        /// shows the widgetbrowser
        /// </summary>
        public static void Show(pWidgetBrowser.Delegate fDelegate)
        {
            if (wb == null)
            {
                wb = new pWidgetBrowser();
                wb.Load();
                InfinityForm.frmM.Pages.Add(wb);
            }
            wb.Show(fDelegate);
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pWidgetBrowser"),0);
        }
    }
}
