/*
 * Draws a fixed-size button: a shared background image, an optional icon at the left edge and a
 * line of text to the right of the icon. The first constructor call builds the normal and pressed
 * backgrounds as static surfaces, which every instance then reuses. DrawGfx paints the background
 * and icon onto a GAPI surface, and DrawText adds the text with GDI. Dispose releases only the
 * icon.
 */
using GapiDrawNet;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Windows.Forms;
using System.Drawing;

namespace Infinity
{
    public class CIconButton : AControl
    {
        /// <summary>
        /// The skin PNG is flattened onto the skin background color, so both surfaces are opaque
        /// and DrawGfx can copy them with a plain Blt instead of alpha blending.
        /// </summary>
        private static GapiSurface Image;
        private static GapiSurface ImagePressed;

        public static Brush Color = null;
        public GapiRgbaSurface Icon;
        public string Text = "";
        public Font Font = new Font("Tahoma", 10, FontStyle.Regular);
        StringFormat sf = new StringFormat();

        public CIconButton()
        {
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            
            if (Image == null)
            {
                using (GapiRgbaSurface s = ASkin.PNGFromFile(@"controls\iconbutton"))
                {
                    Image = new GapiSurface(AScale.Scale(240), AScale.Scale(50));
                    Image.FillRect(ASkin.BGColor);
                    Image.AlphaBlt(s);
                }
            }
            
            if (ImagePressed == null)
            {
                using (GapiRgbaSurface s = ASkin.PNGFromFile(@"controls\iconbutton_p"))
                {
                    ImagePressed = new GapiSurface(AScale.Scale(240), AScale.Scale(50));
                    ImagePressed.FillRect(ASkin.BGColor);
                    ImagePressed.AlphaBlt(s);
                }
            }

            if (Color == null)
                Color = CustomColor.GetBrush("CIconButton", ASkin.ForeColor2);

            Width = 240;
            Height = 50;
        }

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            GDRect Rect = this.SGDRect(TopLeft);

            if (Pressed && ImagePressed != null )
                Surface.Blt(Rect, ImagePressed);
            else if (!Pressed && Image != null)
                Surface.Blt(Rect, Image);


            if (Icon != null)
            {
                // The icon gets a 40×40 square, in scaled units, inset 5 units from the button's
                // top-left corner.
                Rect = new GDRect(DLeft + TopLeft.X + AScale.Scale(5), DTop + TopLeft.Y + AScale.Scale(5), DLeft + TopLeft.X + AScale.Scale(45), DTop + TopLeft.Y + AScale.Scale(45));
                
                Surface.AlphaBlt(ref Rect, Icon);
            }
        }

        public override void DrawText(System.Drawing.Graphics Gfx, System.Drawing.Point TopLeft)
        {
            if (Text != null && Text.Length > 0)
            {  
                Rectangle TextRect = this.SRectangle(TopLeft);
                // Text starts 52 scaled units in, just past the icon square that ends at 45. The
                // width loses 59 so that 7 units stay free on the right: a 240-wide rectangle at
                // scale 1 gives text from 52 to 233.
                TextRect.X += AScale.Scale(52);
                TextRect.Width -= AScale.Scale(59);
                Gfx.DrawString(Text, Font, Color, TextRect, sf);
            }
        }

        /// <summary>
        /// Only the icon belongs to this instance; the shared background surfaces and the static
        /// brush stay alive for the other buttons.
        /// </summary>
        public override void Dispose()
        {
            if (Icon != null)
            {
                Icon.Dispose();
                Icon = null;
            }
        }
    }
}
