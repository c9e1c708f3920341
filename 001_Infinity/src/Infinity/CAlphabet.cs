/*
 * Draws a vertical A–Z index strip on the right edge of the control. A touch on a letter scrolls
 * the current subpage's movable list to the first entry whose name starts with that letter. The
 * skin images and the font are static and are loaded by the first instance only, while each
 * instance re-measures TextHeight and re-fetches the brush. Drawing and touch handling both do
 * nothing in landscape. DrawText and MouseMove split the height between a 10-unit top and bottom
 * margin into the same 26 bands, so a touch maps to the letter drawn at that spot.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class CAlphabet : AControl
    {
        private static GapiRgbaSurface imgTop;
        private static GapiRgbaSurface imgMid;
        private static GapiRgbaSurface imgBottom;

        /// <summary>
        /// Starts as the skin default and is replaced in each constructor by CustomColor's brush
        /// for "CAlphabet", with ASkin.ForeColor2 as the default.
        /// </summary>
        private static Brush Color = ASkin.ForeColor2;
        private static Font Font = null;
        private static int TextHeight = 0;
        private StringFormat sf = new StringFormat();

        static string[] Alphabet = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
                        "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

        public CAlphabet() 
        {
            // Created once and shared: widescreen devices get 8pt Tahoma, others 7pt.
            if (Font == null)
            {
                if (AScale.IsWideScreen)
                    Font = new Font("Tahoma", 8, FontStyle.Regular);
                else
                    Font = new Font("Tahoma", 7, FontStyle.Regular);
            }

            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            if (imgTop == null)
                imgTop = ASkin.PNGFromFile("controls\\alphabet_top");

            if (imgMid == null)
                imgMid = ASkin.PNGFromFile("controls\\alphabet_mid");

            if (imgBottom == null)
                imgBottom = ASkin.PNGFromFile("controls\\alphabet_bottom");

            this.Width = 35;

            // Measures the height of "A" in the shared font within DWidth. The field is static, so
            // each new instance overwrites it.
            TextHeight = SharedFunctions.GetTextHeight(AControl.Owner.CreateGraphics(), "A", Font, DWidth, true);
            MouseDown += new MouseDownHandler(CAlphabet_MouseDown);

            Color = CustomColor.GetBrush("CAlphabet", ASkin.ForeColor2);
        }

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            if (AScale.IsLandscape)
                return;

            if (imgTop != null)
            {
                // The strip is 20 scaled units wide against the right edge. It is made of a
                // 10-unit top cap, a middle stretched over the rest, and a 10-unit bottom cap, and
                // each piece is skipped if its image is null.
                GDRect GDR = new GDRect(this.DRight - AScale.Scale(20), this.DTop, this.DRight, this.DTop + AScale.Scale(10));
                Surface.AlphaBlt(ref GDR, imgTop);
            }

            if (imgMid != null)
            {
                GDRect GDR = new GDRect(this.DRight - AScale.Scale(20), this.DTop + AScale.Scale(10), this.DRight, this.DBottom - AScale.Scale(10));
                Surface.AlphaBlt(ref GDR, imgMid);
            }

            if (imgBottom != null)
            {
                GDRect GDR = new GDRect(this.DRight - AScale.Scale(20), this.DBottom - AScale.Scale(10), this.DRight, this.DBottom);
                Surface.AlphaBlt(ref GDR, imgBottom);
            }
        }

        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            if (AScale.IsLandscape)
                return;

            // With DHeight 280 and Scale returning its argument, divided is 260/26 = 10. Letter i
            // then occupies y from DTop+10+10i with height 10, so "Z" (i=25) starts at DTop+260.
            double divided = (this.DHeight - AScale.Scale(20)) / 26.0;
            for (int i = 0; i < 26; i++)
            {
                Rectangle r = new Rectangle(DRight - AScale.Scale(20), DTop + (int)(i * divided + .5) + AScale.Scale(10),
                    AScale.Scale(20), (int)(divided + .5));
                Gfx.DrawString(Alphabet[i], Font, Color, r, sf);
            }
        }

        void CAlphabet_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            if (AScale.IsLandscape)
                return;

            // Event Y is relative to the control, so DTop is added to match the absolute band
            // positions MouseMove compares against.
            MouseMove(e.Y + DTop);
        }

        public void MouseMove(int Y)
        {
            if (AScale.IsLandscape)
                return;

            // If the subpage's movable content does not reach below its movable area, there is
            // nothing to scroll and the touch is ignored.
            ASubPage s = InfinityForm.frmM.CurrentSubpage;
            if (s.GetNextMovableY <= s.MovableRect.Bottom)
                return;

            double divided = (this.DHeight - AScale.Scale(20)) / 26.0;
            for (int i = 0; i < 26; i++)
            {
                // Same band layout as DrawText. A Y that falls in two adjacent bands goes to the
                // lower index, because the loop stops at the first match.
                int y = DTop + (int)(i * divided + .5) + AScale.Scale(10);
                if (Y >= y && Y <= y + (int)(divided + .5))
                {
                    bool found = false;

                    for (int z = 0; z < s.Movable.Count; z++)
                    {
                        AControl c = s.Movable.List[z];
                        
                        if (c == null)
                            break;

                        // Controls with empty names are skipped.
                        if (c.Name.Length < 1)
                            continue;

                        // A control matches when its upper-cased name begins with the letter. The
                        // offset's Y is the movable area's top minus the control's DTop plus 10
                        // scaled units, so area top 40 and DTop 500 give -450 when Scale returns
                        // its argument.
                        if (c.Name.ToUpper() == Alphabet[i] || c.Name.ToUpper().StartsWith(Alphabet[i]))
                        {
                            s.MouseMoveTopLeft = new System.Drawing.Point(0, 
                                -c.DTop + s.DMovableRect.Top + AScale.Scale(10));
                            found = true;
                            break;
                        }
                    }

                    // With no entry under the touched letter, earlier letters are tried nearest
                    // first. Touching "D" with no D names but some C names jumps to the first C
                    // entry, and an unmatched "A" leaves the position unchanged.
                    if (found == false && i > 0)
                    {
                        for (int x = i - 1; x >= 0; x--)
                        {
                            for (int z = 0; z < s.Movable.Count; z++)
                            {
                                AControl c = s.Movable.List[z];
                                
                                if (c == null)
                                    break;

                                if (c.Name.Length < 1)
                                    continue;

                                if (c.Name.ToUpper() == Alphabet[x] || c.Name.ToUpper().StartsWith(Alphabet[x]))
                                {
                                    s.MouseMoveTopLeft = new System.Drawing.Point(0, 
                                        -c.DTop + s.DMovableRect.Top + AScale.Scale(10));
                                    found = true;
                                    break;
                                }
                            }
                            if (found == true)
                                break;
                        }
                    }
                    // Only the first band containing Y is processed.
                    break;
                }
            }
        }

        /// <summary>
        /// Empty; the images and font are static fields shared by all instances.
        /// </summary>
        public override void Dispose()
        {
            
        }
    }
}
