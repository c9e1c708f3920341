/*
 * A text-only control that draws Text with its font, brush and alignment in the text pass and
 * nothing in the graphics pass.
 */
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class CLabel : AControl
    {
        public string Text = "";
        /// <summary>
        /// Shared by both alignment setters and every DrawString call, so an alignment set once
        /// stays for all later draws. The default is top left.
        /// </summary>
        private StringFormat sf = new StringFormat();
        public Font Font = new Font("Tahoma", 10, FontStyle.Regular);

        public Brush Color = ASkin.ForeColor;

        #region CLabel constructor
        public CLabel()
        {
            // Replaces the field's skin default with CustomColor's brush for the "CLabel" key,
            // passing the skin colour as the default.
            Color = CustomColor.GetBrush("CLabel", ASkin.ForeColor);
        }
        #endregion

        /// <summary>
        /// Write-only. Maps Top, Middle and Bottom to Near, Center and Far for line alignment and
        /// ignores any other value; HAlign does the same for Left, Center and Right.
        /// </summary>
        public TextVAlignment VAlign { set { switch (value) { case TextVAlignment.Bottom: sf.LineAlignment = StringAlignment.Far; break; case TextVAlignment.Middle: sf.LineAlignment = StringAlignment.Center; break; case TextVAlignment.Top: sf.LineAlignment = StringAlignment.Near; break; default: break; } } }
        public TextHAlignment HAlign { set { switch (value) { case TextHAlignment.Right: sf.Alignment = StringAlignment.Far; break; case TextHAlignment.Center: sf.Alignment = StringAlignment.Center; break; case TextHAlignment.Left: sf.Alignment = StringAlignment.Near; break; default: break; } } }

        #region DrawGfx
        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        { }
        #endregion

        #region DrawText
        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            Gfx.DrawString(Text, Font, Color, SRectangle(TopLeft), sf);
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
        }
        #endregion
    }
}
