/*
 * A layout control that only takes up a fixed 1x25 block; it has nothing to dispose and draws
 * neither graphics nor text.
 */
using GapiDrawNet;
using System.Windows.Forms;
using System.Drawing;

namespace Infinity
{
    /// <summary>
    /// Blank space control
    /// </summary>
    public class CSpacer : AControl
    {

        public CSpacer()
        {
            Width = 1;
            Height = 25;
        }

        /// <summary>
        /// Also places the spacer at vertical offset T.
        /// </summary>
        public CSpacer(int T)
        {
            Top = T;
            Width = 1;
            Height = 25;
        }
        public override void Dispose()
        {
        }

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
        }

        public override void DrawText(System.Drawing.Graphics Gfx, Point TopLeft)
        {
        }
    }
}
