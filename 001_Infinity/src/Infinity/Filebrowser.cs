/*
 * Opens one shared file browser page: the pFilebrowser page is created and added to the main form
 * once, then reused. Every Show call reloads it, sets the static selection mode, hands over the
 * callbacks, filter and optional button images, and switches to that page. The shorter overloads
 * default to single selection, no preselected items, no button overrides and an empty filter.
 */
using System;
using GapiDrawNet;
using System.Collections;

namespace Infinity
{
    public class FileBrowser
    {
        static pFilebrowser fb;

        public static void Show(pFilebrowser.Delegate fDelegate)
        {
            Show(fDelegate, false, null, null, null, null, new string[] { });
        }

        public static void Show(pFilebrowser.Delegate fDelegate, string[] Filter)
        {
            Show(fDelegate, false, null, null, null, null, Filter);
        }

        public static void Show(pFilebrowser.Delegate fDelegate, bool Multiple, ArrayList Selected)
        {
            Show(fDelegate, Multiple, Selected, null, null, null, new string[] { });
        }

        public static void Show(pFilebrowser.Delegate fDelegate, bool Multiple, ArrayList Selected,
            GapiRgbaSurface imgOverrideRightButton, GapiRgbaSurface imgOverrideLeftButton,
            pFilebrowser.Delegate fLeftDelegate, string[] Filter)
        {
            if (fb == null)
            {
                fb = new pFilebrowser();
                InfinityForm.frmM.Pages.Add(fb);
            }
            fb.Load();
            // Multiple is a static on CStartmenuItem, so the mode set here is shared by every item
            // until the next Show.
            pFilebrowser.CStartmenuItem.Multiple = Multiple;
            fb.Show(fDelegate, Selected, imgOverrideRightButton, imgOverrideLeftButton, fLeftDelegate, Filter);
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pFilebrowser"));
            // The strip is shown again once the browser is current, as the page being left hides it.
            if (InfinityForm.Alphabet != null)
                InfinityForm.Alphabet.Visible = true;
            // Requests a repaint after the page switch and the strip change.
            AControl.Owner.DoInvalidate();
        }
    }
}
