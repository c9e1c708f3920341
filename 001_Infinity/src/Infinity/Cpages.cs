/*
 * Draws the page-indicator dots for the form's current page, using six skin images that are loaded
 * once and shared statically. Ordinary pages get one small dot per subpage, centred on the screen
 * width, with the current subpage drawn in its selected variant. The page named pDesktop has its
 * own layout: a larger centre marker for the subpage named "000", with small dots extending left
 * and right of it and counting only qualifying subpages.
 */
using System.Collections.Generic;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class CPages : AControl
    {
        public const bool SolidTaskbar = true;
        static GapiRgbaSurface Page = null;
        static GapiRgbaSurface Page_s = null;
        static GapiRgbaSurface PageBig = null;
        static GapiRgbaSurface PageBig_s = null;
        static GapiRgbaSurface Page_Alt = null;
        static GapiRgbaSurface Page_Alt_s = null;

        public CPages() : base()
        {
            this.Name = "CPages";

            if (Page_s == null) Page_s = ASkin.PNGFromFile(@"main\page_s");
            if (Page == null) Page = ASkin.PNGFromFile(@"main\page");
            if (Page_Alt_s == null) Page_Alt_s = ASkin.PNGFromFile(@"main\page_alt_s");
            if (Page_Alt == null) Page_Alt = ASkin.PNGFromFile(@"main\page_alt");
            if (PageBig == null) PageBig = ASkin.PNGFromFile(@"main\page_big");
            if (PageBig_s == null) PageBig_s = ASkin.PNGFromFile(@"main\page_big_s");

        }

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            APage curPage = InfinityForm.frmM.CurrentPage;

            // A page that turns the indicator off draws nothing, whatever its subpage count.
            if (curPage.ShowPageIndicator == false) return;
            if (curPage.Name != "pDesktop")
            {
                int NumPages = curPage.SubPages.Count;
                int Cur = curPage.CurSPage + 1;
                // With fewer than two subpages, or a current index out of range, nothing is drawn.
                if (NumPages < 2 || Cur < 1 || Cur > NumPages) return;
                
                int DSideLen = AScale.Scale(10);
                int Len = NumPages * AScale.Scale(10);
                // Centres the row: with 3 subpages, Scale(10) = 10 and a 240-pixel screen, Len is
                // 30 and StartLeft is 105, so the dots start at 105, 115 and 125.
                int StartLeft = AScale.DFullWidth / 2 - Len / 2;

                for (int i = 1; i <= NumPages; i++)
                {
                    int CurLeft = StartLeft + (i - 1) * DSideLen;
                    GDRect destRect = new GDRect(CurLeft, this.DTop, DSideLen + CurLeft, DSideLen + this.DTop);
                    // A missing image leaves that dot's slot empty rather than failing.
                    if ((Cur == i) && Page_Alt_s != null) Surface.AlphaBlt(ref destRect, Page_Alt_s);
                    else if ((Cur != i) && Page_Alt != null) Surface.AlphaBlt(ref destRect, Page_Alt);
                }
            }
            else
            {
                // Positions are counted only over qualifying subpages, so Cur and bigEnd are
                // indexes into that shortened list, starting at 1.
                int NumPages = 0;
                int Cur = 0;
                int bigEnd = 0;
                int c = 0;
                for (int i = 0; i < curPage.SubPages.Count; i++)
                {

                    ASubPage s = curPage.SubPages.List[i];
                    // A null entry ends the scan, so later subpages are not counted.
                    if (s == null) break;
                    // A subpage counts if it has movable items, is current, or lies between the
                    // first and last entries. With 5 subpages whose first and last are empty and
                    // not current, NumPages is 3.
                    if (s.Movable.Count > 0 || s == curPage.CurrentSubpage || (c > 0 && c < curPage.SubPages.Count - 1))
                    {
                        NumPages++;
                    }
                    if (s == curPage.CurrentSubpage)
                    {
                        Cur = NumPages;
                    }
                    if (s.Name == "000")
                    {
                        bigEnd = NumPages;
                    }
                    c++;
                }
                // Nothing is drawn unless at least two positions exist and the "000" subpage lands
                // on a position of 1 or more.
                if (NumPages < 2 || Cur < 1 || Cur > NumPages || bigEnd < 1) return;
                int DSideLen = AScale.Scale(10);
                int BigSize = AScale.Scale(15);
                // The centre marker is Scale(15) square; the small dots sit Scale(3) lower and are
                // Scale(10) tall, so they are centred vertically against it.
                GDRect bdestRect = new GDRect(AScale.DFullWidth / 2 - BigSize / 2, this.DTop, AScale.DFullWidth / 2 + BigSize / 2, this.DTop + AScale.Scale(15));
                if (Cur == bigEnd) Surface.AlphaBlt(ref bdestRect, PageBig_s);
                else Surface.AlphaBlt(ref bdestRect, PageBig);
                
                c = 0;
                // Walks outward: position bigEnd - 1 is placed right next to the marker's left
                // edge, and each lower position one dot further left.
                for (int i = bigEnd - 1; i >= 1; i--)
                {
                    c++;
                    bdestRect = new GDRect(AScale.DFullWidth / 2 - BigSize / 2 - (c * DSideLen), this.DTop + AScale.Scale(3), AScale.DFullWidth / 2 - BigSize / 2 - (c - 1) * DSideLen, this.DTop + AScale.Scale(13));
                    if (Cur == i) Surface.AlphaBlt(ref bdestRect, Page_s);
                    else Surface.AlphaBlt(ref bdestRect, Page);
                }
                c = 0;
                // Mirrors the left side: position bigEnd + 1 touches the marker's right edge and
                // higher positions go further right.
                for (int i = bigEnd + 1; i <= NumPages; i++)
                {
                    c++;
                    bdestRect = new GDRect(AScale.DFullWidth / 2 + BigSize / 2 + (c - 1) * DSideLen, this.DTop + AScale.Scale(3), AScale.DFullWidth / 2 + BigSize / 2 + (c) * DSideLen, this.DTop + AScale.Scale(13));
                    if (Cur == i) Surface.AlphaBlt(ref bdestRect, Page_s);
                    else Surface.AlphaBlt(ref bdestRect, Page);
                }
            }


        }

        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            
        }
        /// <summary>
        /// The images are static, so this frees them for every instance; a later constructor
        /// reloads only the ones left null.
        /// </summary>
        public override void Dispose()
        {
            if (Page != null) { Page.Dispose(); Page = null; }
            if (Page_s != null) { Page_s.Dispose(); Page_s = null; }
            if (Page_Alt != null) { Page_Alt.Dispose(); Page_Alt = null; }
            if (Page_Alt_s != null) { Page_Alt_s.Dispose(); Page_Alt_s = null; }
            if (PageBig != null) { PageBig.Dispose(); PageBig = null; }
            if (PageBig_s != null) { PageBig_s.Dispose(); PageBig_s = null; }
        }
    }
}
