/*
 * Implements a dropdown selector. The closed control draws a white field framed by left, middle
 * and arrow images, and shows the selected item's text. CreateSubpage builds a popup page that
 * stacks the optional Background, a half-transparent black overlay and a framed box, then adds the
 * items as movable rows. SelectedIndex wraps out-of-range values, raises SelectedIndexChanged and
 * refits the display font to the chosen text. Skin images are static: the first instance loads
 * them and every instance shares them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Infinity
{
    public class CDropDown : AControl
    {
        public delegate void SelectedIndexChangedHandler(object sender);
        public event SelectedIndexChangedHandler SelectedIndexChanged;

        public static int MemMMT = 0;

        /// <summary>
        /// Static skin images loaded by the first constructor and shared by every dropdown. If the
        /// left, middle or right image is null, DrawGfx draws nothing.
        /// </summary>
        private static GapiDrawNet.GapiRgbaSurface ImgRight = null;
        private static GapiDrawNet.GapiRgbaSurface ImgRight_p = null;
        private static GapiDrawNet.GapiRgbaSurface Mitten = null;
        private static GapiDrawNet.GapiRgbaSurface Links = null;

        /// <summary>
        /// Optional image stretched full-screen behind the popup; Dispose disposes it.
        /// </summary>
        public GapiDrawNet.GapiSurface Background = null;

        private static Font origFnt = new Font("Tahoma", 10, FontStyle.Regular);

        private Font fnt = null;

        /// <summary>
        /// Static, so the brush set by the most recently constructed dropdown is used by all of
        /// them.
        /// </summary>
        private static Brush Color = ASkin.ForeColor;


        /// <summary>
        /// Frame behind the popup list. The middle image fills the control's rectangle, and the top
        /// and bottom caps extend a scaled 8 pixels above and below it.
        /// </summary>
        public class CFillRect : AControl
        {
            public Color col = System.Drawing.Color.White;

            private static GapiDrawNet.GapiRgbaSurface iMid = null;
            private static GapiDrawNet.GapiRgbaSurface iTop = null;
            private static GapiDrawNet.GapiRgbaSurface iBottom = null;

            public CFillRect()
            {
                if (iMid == null) iMid = ASkin.PNGFromFile("controls\\dropdown_mid");
                if (iTop == null) iTop = ASkin.PNGFromFile("controls\\dropdown_top");
                if (iBottom == null) iBottom = ASkin.PNGFromFile("controls\\dropdown_bottom");
            }
            public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
            {
                // Top
                if (iTop != null)
                {
                    GapiDrawNet.GDRect trT = new GapiDrawNet.GDRect(DLeft, DTop - AScale.Scale(8), DRight, DTop);
                    Surface.AlphaBlt(ref trT, iTop);
                }
                
                // Bottom
                if (iBottom != null)
                {
                    GapiDrawNet.GDRect trB = new GapiDrawNet.GDRect(DLeft, DBottom, DRight, DBottom + AScale.Scale(8));
                    Surface.AlphaBlt(ref trB, iBottom);
                }

                // Middle
                if (iMid != null)
                {
                    GapiDrawNet.GDRect trM = new GapiDrawNet.GDRect(DLeft, DTop, DRight, DBottom);
                    Surface.AlphaBlt(ref trM, iMid);
                }        
            }
            public override void Dispose(){}
            public override void DrawText(Graphics Gfx, Point TopLeft){}
        }

        /// <summary>
        /// Full-screen layer that stretches all of Image over the screen at the given opacity,
        /// regardless of its own Rectangle. 255 is opaque; the shared overlay uses 128.
        /// </summary>
        public class CBackground : AControl
        {
            public GapiDrawNet.GapiSurface Image;
            public uint Transparency = 255;

            public override void Dispose() { }
            public override void DrawText(Graphics Gfx, Point TopLeft) { }
            public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
            {
                if (Image == null) return;

                GapiDrawNet.BltFX bFX = new GapiDrawNet.BltFX();
                bFX.Opacity = Transparency;

                Surface.Blt(new GapiDrawNet.GDRect(0, 0, AScale.DFullWidth, AScale.DFullHeight), Image, new GapiDrawNet.GDRect(0, 0, Image.Width, Image.Height), GapiDrawNet.BltOptions.Opacity, ref bFX);
            }
        }
        /// <summary>
        /// One row of the popup list. DName is the value SelectedItem returns and DText is the
        /// visible label. The brushes are static, so every constructor resets them for all items.
        /// </summary>
        public class CDropDownItem : AControl
        {
            private static Font origFnt = new Font("Tahoma", 10, FontStyle.Regular);
            private static Brush Color = ASkin.ForeColor;
            private static Brush ColorPressed = ASkin.ForeColor2;

            /// <summary>
            /// Selected highlights the row the same way Pressed does; Marked draws the mark image;
            /// First suppresses the separator on the top row.
            /// </summary>
            public bool Selected = false;
            public bool Marked = false;
            public bool First = false;
            public string DName = "";
            public string DText = "";

            private Font fnt = null;

            private static GapiDrawNet.GapiRgbaSurface PressedBG = null;
            private static GapiDrawNet.GapiRgbaSurface Sep = null;
            private static GapiDrawNet.GapiRgbaSurface Mark = null;

            public CDropDownItem(string name, string text) 
            { 
                DName = name;
                DText = text;
                // Each item clones its own font, so disposing a row's font leaves the shared
                // template intact.
                fnt = (Font)origFnt.Clone();
                Color = CustomColor.GetBrush("CDropDownItem", ASkin.ForeColor);
                ColorPressed = CustomColor.GetBrush("CDropDownItemPressed", ASkin.ForeColor2);
            }
            public CDropDownItem(string name, string text, bool marked) 
            { 
                DName = name;
                DText = text;
                Marked = marked;
                fnt = (Font)origFnt.Clone();
                Color = CustomColor.GetBrush("CDropDownItem", ASkin.ForeColor);
                ColorPressed = CustomColor.GetBrush("CDropDownItemPressed", ASkin.ForeColor2);
            }
            public override void Dispose()
            {
                if (fnt != null)
                {
                    fnt.Dispose();
                    fnt = null;
                }
            }
            public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
            {
                // Images load lazily on first draw; Mark loads only once a marked item is drawn.
                if (PressedBG == null) PressedBG = ASkin.PNGFromFile("controls\\dropdown_p");
                if (Sep == null) Sep = ASkin.PNGFromFile("controls\\dropdown_sep");
                if (Marked == true && Mark == null) Mark = ASkin.PNGFromFile("controls\\active");

                // TopLeft.Y shifts the row vertically. When the image already has the control's
                // width it is blitted unscaled; otherwise it is stretched over the row.
                if ((Selected || Pressed) && PressedBG != null)
                {
                    if (PressedBG.Width == Width)
                    {
                        // BltFast
                        Surface.AlphaBltFast(DLeft, DTop + TopLeft.Y, PressedBG);
                    }
                    else
                    {
                        GapiDrawNet.GDRect gr = new GapiDrawNet.GDRect(DLeft, DTop + TopLeft.Y, DRight, DTop + TopLeft.Y + DHeight);
                        Surface.AlphaBlt(ref gr, PressedBG);
                    }
                }
                // The separator is skipped for the first row. It is drawn only while the row's top
                // lies strictly inside the band from ObenUnten to FullHeight minus ObenUnten, both
                // scaled. Unscaled, with FullHeight 320 and ObenUnten 40, that band runs from 40
                // to 280.
                if (First == false && Sep != null && DTop + TopLeft.Y > AScale.Scale(ObenUnten) && DTop + TopLeft.Y < AScale.Scale(AScale.FullHeight - ObenUnten))
                {
                    if (Sep.Width == Width)
                    {
                        Surface.AlphaBltFast(DLeft, DTop + TopLeft.Y, Sep);
                    }
                    else
                    {
                        GapiDrawNet.GDRect gr = new GapiDrawNet.GDRect(DLeft, DTop + TopLeft.Y, DRight, DTop + TopLeft.Y + Sep.Height);
                        Surface.AlphaBlt(ref gr, Sep);
                    }
                }

                // The mark requires the whole 30-unit row to fit inside the band. It is a 14 by 14
                // image at the row's left edge, 8 below the row's top, all scaled.
                if (DTop + TopLeft.Y >= AScale.Scale(ObenUnten) && 
                    DTop + TopLeft.Y + AScale.Scale(30) < AScale.Scale(AScale.FullHeight - ObenUnten) &&
                    Marked == true && 
                    Mark != null)
                {
                    GapiDrawNet.GDRect gr = new GapiDrawNet.GDRect(DLeft, DTop + TopLeft.Y + AScale.Scale(8), DLeft + AScale.Scale(14), DTop + TopLeft.Y + AScale.Scale(22));
                    Surface.AlphaBlt(ref gr, Mark);
                }
            }
            public override void DrawText(Graphics Gfx, Point TopLeft)
            {
                // Draw Text
                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                Brush ct;
                if (Selected || Pressed)
                {
                    ct = ColorPressed;
                }
                else
                {
                    ct = Color;
                }
                
                // Text starts 16 scaled pixels in, past the mark, and is 26 narrower, leaving 10
                // on the right.
                Gfx.DrawString(this.DText, fnt, ct, new Rectangle(DLeft + AScale.Scale(16), DTop + TopLeft.Y, DWidth - AScale.Scale(26), DHeight), sf);
            }
        }
        
        public ArrayList Items = new ArrayList();
        /// <summary>
        /// -1 means no selection and stays so until SelectedIndex is set on a non-empty list.
        /// </summary>
        private int selIndex = -1;
        public int SelectedIndex
        {
            get
            {
                return this.selIndex;
            }
            set
            {
                // On an empty list the assignment is ignored and no event is raised.
                if (Items.Count < 1) return;
                this.selIndex = value;

                // Out-of-range values wrap. With 3 items, any negative value becomes 2 and any
                // value of 3 or more becomes 0, so stepping past either end cycles round.
                if (selIndex < 0) selIndex = Items.Count - 1;
                if (selIndex > Items.Count - 1) selIndex = 0;
                
                // Handlers run before the font is refitted below, so during the event fnt still
                // fits the previous text.
                if (SelectedIndexChanged != null) SelectedIndexChanged(this);

                // calc the Font
                int fontH = SharedFunctions.GetTextHeight(AControl.Owner.CreateGraphics(), "Lg", origFnt, this.DWidth);
                fnt = SharedFunctions.GetFontSize(new Size(this.DWidth, fontH), ((CDropDownItem)this.Items[selIndex]).DText, origFnt);
            }
        }
        public string SelectedItem
        {
            get
            {
                // Any exception, such as indexing with -1 when nothing is selected, yields an
                // empty string.
                try
                {
                    return ((CDropDownItem)Items[SelectedIndex]).DName;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Unscaled margin left free above and below the popup list; items also use it to clip
        /// their separator and mark.
        /// </summary>
        public static int ObenUnten = 40;
        
        public CDropDown() 
        {
            Width = AScale.FullWidth;
            Height = 30;
            fnt = (Font)origFnt.Clone();

            if (ImgRight == null) ImgRight = ASkin.PNGFromFile("controls\\dropdown");
            if (ImgRight_p == null) ImgRight_p = ASkin.PNGFromFile("controls\\dropdown_r");
            if (Mitten == null) Mitten = ASkin.PNGFromFile("controls\\dropdown_m");
            if (Links == null) Links = ASkin.PNGFromFile("controls\\dropdown_l");

            // Every dropdown reports MouseUp to the shared Owner's CDropDown_MouseUp handler.
            MouseUp += new MouseUpHandler(Owner.CDropDown_MouseUp);

            Color = CustomColor.GetBrush("CDropDown", ASkin.ForeColor);
        }
        public override void Dispose() 
        {
            if (bckBlack != null) bckBlack.Dispose();

            if (Background != null)
            {
                Background.Dispose();
                Background = null;
            }
            foreach (CDropDownItem i in Items)
            {
                i.Dispose();
            }
            Items.Clear();
        }

        /// <summary>
        /// Dim overlay shared by every dropdown: a 1 by 1 black surface, created on first use and
        /// stretched over the screen at opacity 128.
        /// </summary>
        private static CBackground bckBlack = null;

        public ASubPage SubTemp;
        /// <summary>
        /// Builds a new popup page on each call. Sticky layers are added in the order Background,
        /// overlay, frame. Items become Movable rows 30 units high, with their Y taken from
        /// GetNextMovableY.
        /// </summary>
        public ASubPage CreateSubpage()
        {
            ASubPage spTemp = new ASubPage();
            spTemp.Name = "sDropDown";

            // calc the top and bottom position of the dropdown
            int movableY = ObenUnten;
            int movableH = AScale.FullHeight - ObenUnten - ObenUnten;
            // The list region is the screen minus ObenUnten at top and bottom. A shorter list
            // shrinks to fit and is centered. For example, with FullHeight 320 and ObenUnten 40
            // the region is 240; 5 items need 150, so movableY = 160 - 75 = 85.
            if (Items.Count * 30 < movableH)
            {
                movableH = Items.Count * 30;
                movableY = AScale.FullHeight / 2 - movableH / 2;
            }

            spTemp.MovableRect = new Rectangle(AScale.FullWidth / 2 - 100, movableY, 200, movableH);
            
            if (Background != null)
            {
                CBackground bck = new CBackground();
                bck.Image = Background;
                bck.Rectangle = new Rectangle(0, 0, AScale.FullWidth, AScale.FullHeight);
                spTemp.Sticky.Add(bck);
            }

            // The overlay is created once; later calls only reset its rectangle.
            if (bckBlack == null) 
            {
                bckBlack = new CBackground();
                bckBlack.Image = new GapiDrawNet.GapiSurface(1, 1);
                bckBlack.Image.FillRect(System.Drawing.Color.Black);
                bckBlack.Transparency = 128;
            }

            bckBlack.Rectangle = new Rectangle(0, 0, AScale.FullWidth, AScale.FullHeight);
            spTemp.Sticky.Add(bckBlack);

            CFillRect fr = new CFillRect();
            fr.Rectangle = new Rectangle(AScale.FullWidth / 2 - 100, movableY, 200, movableH);
            spTemp.Sticky.Add(fr);

            int i = 0;
            foreach (CDropDownItem o in this.Items)
            {
                // Clears row state left from earlier popups, so only the top row skips its
                // separator and no row starts highlighted.
                if (i == 0) o.First = true; else o.First = false;
                o.Selected = false;
                o.Rectangle = new Rectangle(AScale.FullWidth / 2 - 100, spTemp.GetNextMovableY, 200, 30);
                spTemp.Movable.Add(o);
                i++;
            }

            return spTemp;
        }

        public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
        {
            if (!Visible) return;
            
            if (Mitten != null && ImgRight != null && Links != null)
            {
                // Inner field: the control's rectangle shifted by TopLeft and inset a scaled 4
                // pixels at top and bottom.
                Rectangle rectTemp = new Rectangle(DLeft + TopLeft.X, DTop + AScale.Scale(4) + TopLeft.Y, DWidth, DHeight - AScale.Scale(8));

                // The white fill stops 10 short of the right edge. The caps extend 3 beyond the
                // field at top and bottom, and the left cap sits 10 wide outside the left edge.
                Surface.FillRect(new Rectangle(rectTemp.Left, rectTemp.Top, rectTemp.Width - AScale.Scale(10), rectTemp.Height), System.Drawing.Color.White);
                GapiDrawNet.GDRect r = new GapiDrawNet.GDRect(rectTemp.Left - AScale.Scale(10), rectTemp.Top - AScale.Scale(3), rectTemp.Left, rectTemp.Bottom + AScale.Scale(3));
                Surface.AlphaBlt(ref r, Links);
                
                // Middle is bigger
                r = new GapiDrawNet.GDRect(rectTemp.Left, rectTemp.Top - AScale.Scale(3), rectTemp.Right - AScale.Scale(20), rectTemp.Bottom + AScale.Scale(3));
                Surface.AlphaBlt(ref r, Mitten);

                // The rightmost 20 pixels hold the arrow; the pressed image is used only while
                // Pressed and only if it loaded.
                r = new GapiDrawNet.GDRect(rectTemp.Right - AScale.Scale(20), rectTemp.Top - AScale.Scale(3), rectTemp.Right, rectTemp.Bottom + AScale.Scale(3));
                if (!Pressed || ImgRight_p == null)
                {
                    if (ImgRight != null)
                        Surface.AlphaBlt(ref r, ImgRight);
                }
                else if (Pressed && ImgRight_p != null)
                    Surface.AlphaBlt(ref r, ImgRight_p);
            }
        }
        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            // The text box starts 2 scaled pixels in and is 32 narrower, keeping it clear of the
            // arrow. Nothing is drawn while selIndex is -1.
            Rectangle rectTemp = new Rectangle(DLeft + AScale.Scale(2) + TopLeft.X, DTop + TopLeft.Y, DWidth - AScale.Scale(32), DHeight);
            // Text
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            if (Items.Count > 0 && selIndex > -1 && Items[selIndex] != null && ((CDropDownItem)Items[selIndex]).DText != null)
                Gfx.DrawString(((CDropDownItem)Items[selIndex]).DText, fnt, Color, rectTemp, sf);
        }
    }
}
