/*
 * Draws a horizontal progress bar from two skin images shared by every instance: the empty image
 * across the whole control, and a slice of the full image whose width follows Value. The images
 * load on the first construction, and a failed load leaves that image null, so DrawGfx then draws
 * nothing.
 */
using System;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class CProgress : AControl
    {
        public event ValueChangedHandler ValueChanged;
        public int Min = 0;
        public int Max = 100;
        private int _Value = 0;
        /// <summary>
        /// Each set clamps the value into Min..Max and raises ValueChanged even when the stored
        /// value does not change. Setting 150 with Max 100 stores 100. Max is checked first, so
        /// when Min is above Max the result is always Min.
        /// </summary>
        public int Value
        {
            get { return _Value; }
            set 
            { 
                _Value = value;
                if (_Value > Max) _Value = Max;
                if (_Value < Min) _Value = Min;
                if (ValueChanged != null)
                {
                    ValueChanged(this);
                }

            }
        }

        /// <summary>
        /// Static, so loaded once for all bars; Dispose does not release them.
        /// </summary>
        private static GapiRgbaSurface imgEmpty = null;
        private static GapiRgbaSurface imgFull = null;


        public CProgress()
        {
            try
            {
                if (imgEmpty == null)
                {
                    imgEmpty = ASkin.PNGFromFile("controls\\progress_empty");
                }
            }
            catch
            {
                imgEmpty = null;
            }
            try
            {
                if (imgFull == null)
                {
                    imgFull = ASkin.PNGFromFile("controls\\progress_full");
                }
            }
            catch
            {
                imgFull = null;
            }
            
            Width = 160;
            Height = 16;
        }


        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            if (imgEmpty == null || imgFull == null) return;
            // The empty image is skipped at Max because the full slice then covers the whole
            // width.
            if (Value < Max)
            {
                GDRect destRect = (GDRect)SRectangle(TopLeft);
                Surface.AlphaBlt(ref destRect, imgEmpty); 
            }
            if (Value > Min)
            {
                // The fill scales by the share of the span from Min to Max. For example, Value 30
                // with Min 0 and Max 100 on a 160-pixel image gives 30/100*160+0.5 = 48.5, which
                // truncates to 48 pixels.
                GDRect imgRect = new GDRect(0, 0, (int)(Convert.ToDouble(Value - Min) / Convert.ToDouble(Max - Min) * imgFull.Width + 0.5), imgFull.Height);
                // Uses the same fraction as imgRect, applied to the control's own width, so the
                // source slice is stretched into the filled part of the control.
                GDRect destRect = new GDRect(TopLeft.X + DLeft, TopLeft.Y + DTop, TopLeft.X + DLeft + (int)(Convert.ToDouble(Value - Min) / Convert.ToDouble(Max - Min) * DWidth + 0.5), TopLeft.Y + DBottom);
                Surface.AlphaBlt(ref destRect, imgFull, ref imgRect);
            }
        }

        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            
        }
        

        public override void Dispose()
        {

        }
    }
}
