/*
 * A horizontal slider. The constructor builds the shared track surfaces once. MouseMove turns a
 * pointer X into a value snapped to Step, and DrawGfx draws the track filled up to Value with a
 * thumb on top. The Value setter clamps into Min..Max and raises ValueChanged on every assignment,
 * even when the value does not change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Infinity
{
    public class CSlider : AControl
    {
        /// <summary>
        /// Static and shared. Slide1 is the empty track and Slide2 the filled track, each
        /// composited once onto the skin background at a scaled 167 by 15 so they can be drawn with
        /// opaque BltFast. Slide3 is the thumb.
        /// </summary>
        private static GapiDrawNet.GapiSurface Slide1, Slide2;
        private static GapiDrawNet.GapiRgbaSurface Slide3;

        public int Min = 0;
        public int Max = 100;
        public int Step = 1;

        public bool ShowPercent = true;

        public event ValueChangedHandler ValueChanged;

        private int _Value = 0;
        public int Value
        {
            set
            {
                this._Value = value;

                if (this._Value > this.Max) this._Value = this.Max;
                if (this._Value < this.Min) this._Value = this.Min;
                
                if (ValueChanged != null) ValueChanged(this);
            }
            get
            {
                return this._Value;
            }
        }
        
        /// <summary>
        /// The usable track leaves a scaled 9 pixels free at each end, matching SlideLeft's offset.
        /// </summary>
        private int SlideWidth
        { get { return DWidth - AScale.Scale(18); } }
        private int SlideLeft
        { get { return DLeft + AScale.Scale(9); } }

        
        public CSlider()
        {
            if (Slide1 == null)
            {
                using (GapiDrawNet.GapiRgbaSurface template = ASkin.PNGFromFile("controls\\slide1"))
                {
                    Slide1 = new GapiDrawNet.GapiSurface(AScale.Scale(167), AScale.Scale(15));
                    GapiDrawNet.GDRect rect = new GapiDrawNet.GDRect(0, 0, Slide1.Width, Slide1.Height);
                    Slide1.FillRect(ASkin.BGColor);
                    Slide1.AlphaBlt(ref rect, template);
                }
            }
            if (Slide2 == null)
            {
                using (GapiDrawNet.GapiRgbaSurface template = ASkin.PNGFromFile("controls\\slide2"))
                {
                    Slide2 = new GapiDrawNet.GapiSurface(AScale.Scale(167), AScale.Scale(15));
                    GapiDrawNet.GDRect rect = new GapiDrawNet.GDRect(0, 0, Slide1.Width, Slide1.Height);
                    Slide2.FillRect(ASkin.BGColor);
                    Slide2.AlphaBlt(ref rect,template);
                }
            }
            if (Slide3 == null) Slide3 = ASkin.PNGFromFile("controls\\slide3");

            Width = 167;
            Height = 31;
        }

        #region AControl Members

        public void MouseMove(MouseEventArgs e)
        {
            // x is measured from the track's left end. Beyond either end the value snaps to Max or
            // Min; otherwise 0..SlideWidth maps onto 0..Max and is truncated to a multiple of
            // Step. For example, with SlideWidth 149, x 75 and Max 100 the position is 50.3,
            // giving 50; with Step 5, (int)10.07 * 5 = 50.
            int x = e.X - SlideLeft;

            if (x >= SlideWidth)
            {
                Value = Max;
                return;
            }

            if (x <= 0)
            {
                Value = Min;
                return;
            }

            double Position = (double)x * Max / SlideWidth;
            Value = (int)(Position / Step) * Step;
        }
        public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft)
        {
            if (Slide1 == null || Slide2 == null || Slide3 == null) return;

            // The empty track is skipped at Max, where the filled part covers it fully. The filled
            // part is cropped to Value/Max of its width, rounded: Value 50 on a 167-wide track
            // gives 84.
            if (Value < Max) Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y + AScale.Scale(8), Slide1);
            if (Value > Min)
            {
                GapiDrawNet.GDRect FilledRect = new GapiDrawNet.GDRect(0, 0, (int)((double)Value / Max * Slide2.Width + 0.5), Slide2.Height);
                Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y + AScale.Scale(8), Slide2, FilledRect);
            }

            // The thumb spans 10 scaled pixels left and 11 right of the value's point on the
            // usable track, and runs from 6 below the top to 4 above the bottom.
            GapiDrawNet.GDRect r = new GapiDrawNet.GDRect(
                SlideLeft + (int)((double)Value / Max * SlideWidth + 0.5) - AScale.Scale(10) + TopLeft.X,
                DTop + TopLeft.Y + AScale.Scale(6),
                SlideLeft + (int)((double)Value / Max * SlideWidth + 0.5) + AScale.Scale(11) + TopLeft.X,
                DTop + TopLeft.Y + DHeight - AScale.Scale(4));
            Surface.AlphaBlt(ref r, Slide3);
        }

        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
        }

        #endregion

        #region IDisposable Members

        public override void Dispose()
        {
        }

        #endregion
    }
}
