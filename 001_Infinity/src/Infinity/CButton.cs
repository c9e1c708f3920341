/*
 * Draws a skinned push button in two passes. DrawGfx blits a background surface chosen by the
 * pressed state, and DrawText draws the caption over it with GDI, using a StringFormat that the
 * alignment setters adjust. The button holds up to four surfaces and releases them in Dispose.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Infinity
{
    public class CButton : AControl
    {
        public GapiDrawNet.GapiRgbaSurface Image, ImagePressed;
        public GapiDrawNet.GapiSurface CachedImage, CachedImagePressed;

        public string Text = "";

        public Brush Color = ASkin.ForeColor;
        public Font Font = new Font("Tahoma", 10, FontStyle.Regular);
        /// <summary>
        /// Write-only; maps the enum onto the shared StringFormat's LineAlignment, and any value
        /// not listed leaves it unchanged.
        /// </summary>
        public TextVAlignment VAlign
        {
            set
            {
                switch (value)
                {
                    case TextVAlignment.Bottom: sf.LineAlignment = StringAlignment.Far; break;
                    case TextVAlignment.Middle: sf.LineAlignment = StringAlignment.Center; break;
                    case TextVAlignment.Top: sf.LineAlignment = StringAlignment.Near; break;
                }
            }
        }
        public TextHAlignment HAlign
        {
            set
            {
                switch (value)
                {
                    case TextHAlignment.Center: sf.Alignment = StringAlignment.Center; break;
                    case TextHAlignment.Left: sf.Alignment = StringAlignment.Near; break;
                    case TextHAlignment.Right : sf.Alignment = StringAlignment.Far; break;
                }
            }
        }

        /// <summary>
        /// Used by DrawText and by both alignment setters. The constructor centers it on both axes,
        /// so captions stay centered until a setter changes them.
        /// </summary>
        private StringFormat sf = new StringFormat();
        
        public CButton()
        {
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            // Asks CustomColor for the brush keyed "CButton", passing ASkin.ForeColor as the
            // fallback argument.
            Color = CustomColor.GetBrush("CButton",ASkin.ForeColor);
        }

        public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
        {
            // A cached surface takes precedence and uses a plain Blt; the alpha images are the
            // fallback. When pressed with no pressed images, the last branch draws Image, so the
            // button keeps its normal look. If CachedImage is the only surface set, nothing is
            // drawn while pressed.
            GapiDrawNet.GDRect r = SGDRect(TopLeft);

            if (Pressed && CachedImagePressed != null)
            {
                Surface.Blt(r, CachedImagePressed);
            }
            else if(!Pressed && CachedImage != null)
            {
                Surface.Blt(r, CachedImage);
            }
            else if (Pressed && ImagePressed != null)
            {
                Surface.AlphaBlt(ref r, ImagePressed);
            }
            else if (Image != null)
            {
                Surface.AlphaBlt(ref r, Image);
            }
        }
        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            if (Text != null && Text.Length > 0)
            {
                // Insets the text box by a scaled 7 pixels on each side: X moves right by 7 and
                // Width shrinks by 14.
                Rectangle r = SRectangle(TopLeft);
                r.X += AScale.Scale(7);         // Clear Area for the Image at the left
                r.Width -= AScale.Scale(14);	// Clear Area for the right side
                Gfx.DrawString(Text, Font, Color, r, sf);
            }
        }
        /// <summary>
        /// Each field is set to null after disposal, so a second call skips it.
        /// </summary>
        public override void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
            if (ImagePressed != null)
            {
                ImagePressed.Dispose();
                ImagePressed = null;
            }
            if (CachedImage != null)
            {
                CachedImage.Dispose();
                CachedImage = null;
            }
            if (CachedImagePressed != null)
            {
                CachedImagePressed.Dispose();
                CachedImagePressed = null;
            }
        }
    }
}
