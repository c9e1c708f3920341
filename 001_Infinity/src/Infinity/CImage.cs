/*
 * Holds up to three images and draws the GapiDraw surfaces in the graphics pass and the Bitmap in
 * the text pass.
 */
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class CImage : AControl
    {
        public GapiRgbaSurface RgbaImage = null;
        public GapiSurface Image = null;
        public Bitmap BImage = null;

        #region DrawGfx
        /// <summary>
        /// The alpha-blended surface wins when both surfaces are set; with neither set, nothing is
        /// drawn.
        /// </summary>
        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            if (RgbaImage != null)
            {
                GDRect dst = SGDRect(TopLeft);
                Surface.AlphaBlt(ref dst,  RgbaImage);
            }
            else if (Image != null)
            {
                GDRect dst = SGDRect(TopLeft);
                Surface.Blt(dst,  Image);
            }
        }
        #endregion

        #region DrawText
        /// <summary>
        /// Draws the Bitmap stretched from its full size to the control's rectangle, apart from
        /// whatever the surfaces drew.
        /// </summary>
        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            if (BImage != null)
                Gfx.DrawImage(BImage, SRectangle(TopLeft), new Rectangle(0, 0, BImage.Width, BImage.Height), GraphicsUnit.Pixel);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes each image it still holds and nulls its field, so a second Dispose does nothing
        /// and later draws skip the images.
        /// </summary>
        public override void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
            if (RgbaImage != null)
            {
                RgbaImage.Dispose();
                RgbaImage = null;
            }
            if (BImage != null)
            {
                BImage.Dispose();
                BImage = null;
            }
        }
        #endregion
    }
}
