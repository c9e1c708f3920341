/*
 * Holds the application's pages and a list of always-on-top controls, tracks which page is
 * current, and routes drawing to them. Changing CurPage unloads the outgoing page before the index
 * moves, and in edit mode it also records LastPage. CurrentPage and CurrentSubpage fall back to a
 * default instead of throwing when their indexes are out of range. Draw goes to the current page,
 * while DrawTopMost paints the form's top-most controls and then the current subpage's top-most
 * layer. Dispose disposes both lists and empties them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class AForm : IDisposable
    {
        public PArrayList Pages = new PArrayList();
        public MyArrayList TopMost = new MyArrayList();

        /// <summary>
        /// Index of the previous page. It is set only while APlugin.EditMode is on and the page
        /// being left is the desktop, or the lock screen with its own EditMode on.
        /// </summary>
        public int LastPage = 0;

        int _CurPage = 0;
        public int CurPage
        {
            get { return _CurPage; }
            set
            {
                // Assigning the current index again does nothing, so the current page is not
                // unloaded.
                if (value != _CurPage)
                {
                    if (APlugin.EditMode)
                        if ((this.CurrentPage.Name == "pLockscreen" && pLockscreen.EditMode == true) || this.CurrentPage.Name == "pDesktop")
                            LastPage = _CurPage;

                    // A failure in UnCacheSubpage is swallowed, so the page is still unloaded and
                    // the index still changes. GC.Collect runs only when UnCacheSubpage did not
                    // throw.
                    try { this.CurrentPage.UnCacheSubpage(); System.GC.Collect(); }
                    catch { }
                    // The old page is unloaded while _CurPage still points to it. Assigning the
                    // new index first would unload the new page instead.
                    this.CurrentPage.UnloadPage();
                    _CurPage = value;
                }
            }
        }

        public ASubPage CurrentSubpage
        {
            get
            {
                APage p = Pages.List[CurPage];
                try
                {
                    // An out-of-range subpage index yields a fresh empty ASubPage, so callers such
                    // as DrawTopMost still get an object.
                    return p.SubPages.List[p.CurSPage];
                }
                catch
                {
                    return new ASubPage();
                }
            }
            set
            {
                // The setter has no fallback: an invalid CurPage or CurSPage throws here.
                APage p = Pages.List[CurPage];
                p.SubPages.List[p.CurSPage] = value;
            }
        }

        public APage CurrentPage
        {
            get
            {
                // An out-of-range CurPage falls back to page 0. With no pages at all, the result
                // is null.
                try
                {
                    return Pages.List[CurPage];
                }
                catch
                {
                    try
                    {
                        return Pages.List[0];
                    }
                    catch { return null; }
                }
            }
        }

        public int PageID(string Name)
        {
            // The scan stops at the first null slot, so pages after it are never found. It returns
            // -1 when no name matches, and for example returns 2 when "pDesktop" sits at index 2.
            for (int i = 0; i < Pages.Count; i++)
            {
                APage p = Pages.List[i];
                if (p == null)
                    break;

                if (p.Name == Name)
                    return i;
            }
            return -1;
        }

        public bool Contains(string nm)
        {
            for (int i = 0; i < Pages.Count; i++)
            {
                APage p = Pages.List[i];
                
                if (p == null)
                    break;

                // Same scan as PageID, but it only reports whether the name is present.
                if (p.Name == nm)
                    return true;
            }

            return false;
        }

        public void DrawTopMost(GapiSurface Surface, Rectangle ClipRectangle)
        {
            if (TopMost.Count > 0)
            {
                for (int i = 0; i < TopMost.Count; i++)
                {
                    AControl c = TopMost.List[i];

                    if (c == null)
                        break;

                    if (c.Visible)
                    {
                        // The dock is drawn only while the main form's current page is the
                        // desktop, or the lock screen in edit mode. Every other visible control is
                        // drawn whenever it intersects the clip rectangle.
                        if (c.Name == "CDock")
                        {
                            if ((InfinityForm.frmM.CurrentPage != null && InfinityForm.frmM.CurrentPage.Name == "pDesktop") ||
                                (InfinityForm.frmM.CurrentPage != null && InfinityForm.frmM.CurrentPage.Name == "pLockscreen" && pLockscreen.EditMode == true))
                            {
                                if (c.DRectangle.IntersectsWith(ClipRectangle))
                                    c.DrawGfx(Surface, new System.Drawing.Point(0, 0));
                            }
                        }
                        else
                        {
                            if (c.DRectangle.IntersectsWith(ClipRectangle))
                                c.DrawGfx(Surface, new System.Drawing.Point(0, 0));
                        }
                    }
                }
            }
            // The subpage's top-most items are painted after the form-level ones, so they appear
            // above them.
            this.CurrentSubpage.DrawTopMost(Surface, ClipRectangle);
        }

        /// <summary>
        /// The text pass has no dock rule: each visible top-most control that intersects the clip
        /// gets its text drawn.
        /// </summary>
        public void DrawTopMost(Graphics Gfx, Rectangle ClipRectangle)
        {
            if (TopMost.Count > 0)
            {
                for (int i = 0; i < TopMost.Count; i++)
                {
                    AControl c = TopMost.List[i];
                    
                    if (c == null)
                        break;
                            
                    if (c.Visible)
                        if (c.DRectangle.IntersectsWith(ClipRectangle))
                            c.DrawText(Gfx, new System.Drawing.Point(0, 0));
                }
            }
            this.CurrentSubpage.DrawTopMost(Gfx, ClipRectangle);
        }

        public void Draw(GapiSurface Surface, Rectangle ClipRectangle)
        {
            this.CurrentPage.Draw(Surface, ClipRectangle);
        }

        public void Draw(Graphics Gfx, Rectangle ClipRectangle)
        {
            this.CurrentPage.Draw(Gfx, ClipRectangle);
        }

        public virtual void Dispose()
        {
            // Each top-most control, then each page, is disposed, stopping at the first null entry
            // in either list, before both lists are emptied.
            for (int i = 0; i < TopMost.Count; i++)
            {
                AControl c = TopMost.List[i];

                if (c == null)
                    break;

                c.Dispose();
            }
            TopMost.Clear(true);

            for (int i = 0; i < Pages.Count; i++)
            {
                APage c = Pages.List[i];

                if (c == null)
                    break;

                c.Dispose();
            }
            Pages.Clear();
        }
    }
}
