/*
 * Loads the skin's shared UI images once into static surfaces and draws a titled box from nine
 * image pieces. Load has to run before DrawWidgetBoxWithTitle, because the drawer reads the WB_
 * fields that Load sets. The checkbox, close and browse icons are flattened onto opaque surfaces
 * filled with the skin background colour. The dock, title and box pieces keep their alpha channel
 * as loaded. Missing images are tolerated: a flattened icon then shows only the background colour,
 * and the box drawer skips any piece left null.
 */
using GapiDrawNet;
using System.Drawing;
namespace Infinity
{
    public class SharedGraphics
    {
        public static GapiSurface CheckboxSmallTrue;
        public static GapiSurface CheckboxSmallFalse;
        public static GapiRgbaSurface DockOK;
        public static GapiRgbaSurface DockCancel;
        public static GapiRgbaSurface DockBack;
        public static GapiRgbaSurface DockRightAdd;
        public static GapiSurface Close;
        public static GapiSurface Browse;
        public static GapiSurface BrowsePressed;
        public static GapiRgbaSurface TitleLeft;
        public static GapiRgbaSurface TitleRight;
        public static GapiRgbaSurface TitleMid;
        public static GapiRgbaSurface WB_ld;
        public static GapiRgbaSurface WB_lm;
        public static GapiRgbaSurface WB_lu;
        public static GapiRgbaSurface WB_lu_t;
        public static GapiRgbaSurface WB_md;
        public static GapiRgbaSurface WB_mm;
        public static GapiRgbaSurface WB_mu;
        public static GapiRgbaSurface WB_mu_t;
        public static GapiRgbaSurface WB_rd;
        public static GapiRgbaSurface WB_rm;
        public static GapiRgbaSurface WB_ru;
        public static GapiRgbaSurface WB_ru_t;
        public static void Load() {
            // Each flattened icon follows the same steps: load the PNG into a temporary alpha
            // surface, make an opaque surface at the scaled size, paint it with the background
            // colour, alpha-blend the PNG over it, then let the using block dispose the temporary.
            using (GapiRgbaSurface chkBoxS = ASkin.PNGFromFile(@"shared\checkbox_small_true"))
            {
                CheckboxSmallTrue = new GapiSurface(AScale.Scale(36), AScale.Scale(36));
                CheckboxSmallTrue.FillRect(ASkin.BGColor);
                // The destination rect spans the whole new 36 by 36 (before scaling) surface,
                // starting at its origin.
                GDRect cs = new GDRect(0, 0, AScale.Scale(36), AScale.Scale(36));
                // A null load result leaves the checkbox as a plain background-coloured square
                // instead of throwing.
                if (null != chkBoxS)
                    CheckboxSmallTrue.AlphaBlt(ref cs, chkBoxS);
            }
            using (GapiRgbaSurface chkBoxS = ASkin.PNGFromFile(@"shared\checkbox_small_false"))
            {
                CheckboxSmallFalse = new GapiSurface(AScale.Scale(36), AScale.Scale(36));
                CheckboxSmallFalse.FillRect(ASkin.BGColor);
                GDRect cs = new GDRect(0, 0, AScale.Scale(36), AScale.Scale(36));
                if (null != chkBoxS)
                    CheckboxSmallFalse.AlphaBlt(ref cs, chkBoxS);
            }
            using (GapiRgbaSurface chkBoxS = ASkin.PNGFromFile(@"shared\close"))
            {
                // The close icon is square like the checkboxes but smaller, 30 by 30 before
                // scaling.
                Close = new GapiSurface(AScale.Scale(30), AScale.Scale(30));
                Close.FillRect(ASkin.BGColor);
                GDRect cs = new GDRect(0, 0, AScale.Scale(30), AScale.Scale(30));
                if (null != chkBoxS)
                    Close.AlphaBlt(ref cs, chkBoxS);
            }
            // Dock buttons are stored as loaded, with alpha, and may be null if loading returned
            // null.
            DockOK = ASkin.PNGFromFile(@"shared\dock_ok");
            DockCancel = ASkin.PNGFromFile(@"shared\dock_cancel");
            DockBack = ASkin.PNGFromFile(@"shared\dock_back");
            DockRightAdd = ASkin.PNGFromFile(@"shared\dock_right_add");
            using (GapiRgbaSurface chkBoxS = ASkin.PNGFromFile(@"shared\browse"))
            {
                // Browse buttons are 45 wide by 30 high before scaling, unlike the square icons
                // above.
                Browse = new GapiSurface(AScale.Scale(45), AScale.Scale(30));
                Browse.FillRect(ASkin.BGColor);
                GDRect cs = new GDRect(0, 0, AScale.Scale(45), AScale.Scale(30));
                if (null != chkBoxS)
                    Browse.AlphaBlt(ref cs, chkBoxS);
            }
            using (GapiRgbaSurface chkBoxS = ASkin.PNGFromFile(@"shared\browse_p"))
            {
                BrowsePressed = new GapiSurface(AScale.Scale(45), AScale.Scale(30));
                BrowsePressed.FillRect(ASkin.BGColor);
                GDRect cs = new GDRect(0, 0, AScale.Scale(45), AScale.Scale(30));
                if (null != chkBoxS)
                    BrowsePressed.AlphaBlt(ref cs, chkBoxS);
            }
            // These are the box pieces: l, m and r give the column, and u, m and d give the row,
            // matching where DrawWidgetBoxWithTitle places them.
            WB_ld = ASkin.PNGFromFile(@"shared\widget_box\ld");
            WB_lm = ASkin.PNGFromFile(@"shared\widget_box\lm");
            WB_lu = ASkin.PNGFromFile(@"shared\widget_box\lu");
            WB_lu_t = ASkin.PNGFromFile(@"shared\widget_box\lu_t");
            WB_md = ASkin.PNGFromFile(@"shared\widget_box\md");
            WB_mm = ASkin.PNGFromFile(@"shared\widget_box\mm");
            WB_mu = ASkin.PNGFromFile(@"shared\widget_box\mu");
            WB_mu_t = ASkin.PNGFromFile(@"shared\widget_box\mu_t");
            WB_rd = ASkin.PNGFromFile(@"shared\widget_box\rd");
            WB_rm = ASkin.PNGFromFile(@"shared\widget_box\rm");
            WB_ru = ASkin.PNGFromFile(@"shared\widget_box\ru");
            WB_ru_t = ASkin.PNGFromFile(@"shared\widget_box\ru_t");
            TitleLeft = ASkin.PNGFromFile(@"shared\title_left");
            TitleRight = ASkin.PNGFromFile(@"shared\title_right");
            TitleMid = ASkin.PNGFromFile(@"shared\title_mid");
        }
        /// <summary>
        /// Draws a nine-piece box over rect, with an 8-unit scaled border on the left, right and
        /// bottom and a 23-unit title strip on top. For example, if Scale leaves values unchanged,
        /// a rect from (10,20) to (110,80) gives a top row from y=20 to 43, a middle row from 43 to
        /// 72 and a bottom row from 72 to 80, with columns split at x=18 and x=102.
        /// </summary>
        public static void DrawWidgetBoxWithTitle(GapiSurface Surface, Rectangle rect) {
            int x1, y1, x2, y2;
            x1 = rect.Left;
            y1 = rect.Top;
            y2 = rect.Bottom;
            x2 = rect.Right;
            GDRect r = new GDRect();
            //  upper
            if (null != WB_lu_t) {
                // GDRect is built from left, top, right and bottom edges here, so each piece's
                // size is the difference of its edges.
                r = new GDRect(x1, y1, x1 + AScale.Scale(8), y1 + AScale.Scale(23));
                Surface.AlphaBlt(ref r, WB_lu_t);
            }
            if (null != WB_mu_t) {
                // The top middle piece fills the space between the two corners, so its width is
                // the rect width minus 16 scaled units.
                r = new GDRect(x1 + AScale.Scale(8), y1, x2 - AScale.Scale(8), y1 + AScale.Scale(23));
                Surface.AlphaBlt(ref r, WB_mu_t);
            }
            if (null != WB_ru_t) {
                r = new GDRect(x2 - AScale.Scale(8), y1, x2, y1 + AScale.Scale(23));
                Surface.AlphaBlt(ref r, WB_ru_t);
            }

            // middle
            if (null != WB_lm) {
                // The side pieces run from below the title strip to above the bottom border. If
                // rect is under 31 scaled units high, the top of this range lies below its bottom.
                r = new GDRect(x1, y1 + AScale.Scale(23), x1+ AScale.Scale(8), y2 - AScale.Scale(8));
                Surface.AlphaBlt(ref r, WB_lm);
            }
            if (null != WB_mm) {
                r = new GDRect(x1 + AScale.Scale(8), y1 + AScale.Scale(23), x2 - AScale.Scale(8), y2 - AScale.Scale(8));
                Surface.AlphaBlt(ref r, WB_mm);
            }
            if (null != WB_rm) {
                r = new GDRect(x2 - AScale.Scale(8), y1 + AScale.Scale(23), x2, y2 - AScale.Scale(8));
                Surface.AlphaBlt(ref r, WB_rm);
            }

            // down
            if (null != WB_ld) {
                // The bottom row uses the plain 8-unit border height, not the 23-unit title
                // height.
                r = new GDRect(x1, y2 - AScale.Scale(8), x1 + AScale.Scale(8), y2);
                Surface.AlphaBlt(ref r, WB_ld);
            }
            if (null != WB_md) {
                r = new GDRect(x1 + AScale.Scale(8), y2 - AScale.Scale(8), x2 - AScale.Scale(8), y2);
                Surface.AlphaBlt(ref r, WB_md);
            }
            if (null != WB_rd) {
                // Each piece is checked on its own, so one missing image leaves just that part of
                // the box undrawn.
                r = new GDRect(x2 - AScale.Scale(8), y2 - AScale.Scale(8), x2, y2);
                Surface.AlphaBlt(ref r, WB_rd);
            } 
        }
    }
}
