using System;

namespace Infinity
{
    public class WidgetBrowser
    {
        /// <summary>
        /// Created and added to the pages on the first Show, then reused for every later call.
        /// </summary>
        private static pWidgetBrowser fb = null;
        /// <summary>
        /// shows the widgetbrowser
        /// </summary>
        public static void Show(pWidgetBrowser.Delegate fDelegate)
        {
            if (fb == null)
            {
                fb = new pWidgetBrowser();
                fb.Load();
                InfinityForm.frmM.Pages.Add(fb);
            }
            fb.Show(fDelegate);
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pWidgetBrowser"),0);
        }
    }
}
