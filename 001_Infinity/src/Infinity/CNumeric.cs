/*
 * A touch up/down number control: a down button at the left, an up button at the right and the
 * value centered between them. Pressing a button steps the value once at once and starts a timer
 * that keeps stepping while the button is held, speeding up as it goes. The value is clamped to
 * MinValue..MaxValue, and every assignment refreshes the displayed text and raises ValueChanged.
 * DrawGfx lays out the button rectangles that both the mouse hit test and DrawText use, so a draw
 * must come before input or text layout are right. The button images are static and built once for
 * all instances.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GapiDrawNet;

namespace Infinity
{
    public class CNumeric : AControl
    {
        private int minValue;
        /// <summary>
        /// Default range is 0 to 100, with the value starting at 0.
        /// </summary>
        private int maxValue = 100;

        private int ivalue;
        /// <summary>
        /// Amount added or subtracted per press and per timer tick.
        /// </summary>
        public int Step = 1;
        public bool focused;

        /// <summary>
        /// Display form of ivalue, rebuilt by the Value setter; starts as "0" to match the initial
        /// value.
        /// </summary>
        private string text = "0";
        private Font fnt;
        private Font origFnt;
        
        public Color BackgroundColor = Color.White;
        public Brush ForegroundColor = ASkin.ForeColor;
        public Color FocusedColor = Color.LightSteelBlue;

        /// <summary>
        /// Set while the matching button is held; the timer reads them to choose the step
        /// direction, and DrawGfx to pick the pressed image.
        /// </summary>
        public bool PressedDown;
        public bool PressedUp;
        private bool pressed;

        private Rectangle DownRect;
        private Rectangle UpRect;
        private Rectangle TextRect;
        /// <summary>
        /// Auto-repeat timer; its interval is reset to 600 ms on each press and shortened by each
        /// tick.
        /// </summary>
        Timer tmrUpDown = new Timer();

        /// <summary>
        /// Shared by every instance and created by the first constructor that finds them null.
        /// </summary>
        public static GapiSurface ImgDown;
        public static GapiSurface ImgDown_p;
        public static GapiSurface ImgUp;
        public static GapiSurface ImgUp_p;
        public static GapiSurface ImgTop;
        public static GapiSurface ImgBottom;

        bool movable = false;

        ValueChangedHandler ValueChangedEvent;
        public event ValueChangedHandler ValueChanged
        {
            add
            {
                ValueChangedEvent += value;
            }
            remove
            {
                ValueChangedEvent -= value;
            }
        }

        public int Value
        {
            get
            {
                return ivalue;
            }
            set
            {
                // Clamps before formatting, so text never shows an out-of-range number; handlers
                // fire on every assignment, even when the clamped value is unchanged.
                ivalue = value;
                if (ivalue < minValue)
                {
                    ivalue = minValue;
                }
                else if (ivalue > maxValue)
                {
                    ivalue = maxValue;
                }
                text = ivalue.ToString();
                // A plus sign is added only when the range includes negatives: with MinValue -10,
                // a value of 5 shows "+5", while 0 shows "0" and -3 shows "-3".
                if (minValue < 0 && ivalue > 0)
                {
                    text = "+" + text;
                }
                if (ValueChangedEvent != null)
                {
                    ValueChangedEvent(this);
                }
            }
        }

        public int MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                if (ivalue < minValue)
                {
                    // Pulls the value up to the new minimum through Value, so the change is
                    // announced.
                    Value = minValue;
                }
                if (maxValue <= minValue)
                {
                    // Keeps the range at least one wide: with MaxValue 100, setting MinValue to
                    // 100 raises MaxValue to 101.
                    MaxValue = minValue + 1;
                }
            }
        }

        public int MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                if (ivalue > maxValue)
                {
                    Value = maxValue;
                }
                if (minValue >= maxValue)
                {
                    // Mirror of the rule in MinValue: with MinValue 0, setting MaxValue to 0
                    // lowers MinValue to -1.
                    MinValue = maxValue - 1;
                }
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                try
                {
                    // Unparsable text falls back to MinValue; a null string converts to 0 and is
                    // then clamped.
                    Value = Convert.ToInt32(value);
                }
                catch
                {
                    Value = MinValue;
                }
            }
        }

        public bool Pressed
        {
            get
            {
                // True while either button is held; the private pressed field is not consulted.
                if (PressedDown || PressedUp)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                PressedDown = value;
                PressedUp = value;
                pressed = value;
                // Clearing the pressed state also stops auto-repeat, so a caller can cancel a held
                // press.
                if (!value)
                {
                    tmrUpDown.Enabled = false;
                }
            }
        }

        public delegate void GotFocusHandler(object sender);
        GotFocusHandler GotFocusEvent;
        public event GotFocusHandler GotFocus
        {
            add
            {
                GotFocusEvent += value;
            }
            remove
            {
                GotFocusEvent -= value;
            }
        }

        public delegate void LostFocusHandler(object sender);
        LostFocusHandler LostFocusEvent;
        public event LostFocusHandler LostFocus
        {
            add
            {
                LostFocusEvent += value;
            }
            remove
            {
                LostFocusEvent -= value;
            }
        }
        public CNumeric()
            : base()
        {
            fnt = new Font("Tahoma", 9, FontStyle.Regular);
            origFnt = (Font)fnt.Clone();

            // Each image is the skin PNG alpha-blended onto an opaque surface pre-filled with the
            // skin background color, at the scaled button size 43x39 or cap size 33x7; the PNG
            // surface is disposed after use.
            if (ImgDown == null) { using (GapiRgbaSurface t = ASkin.PNGFromFile("controls\\down")) {

                ImgDown = new GapiSurface(AScale.Scale(43), AScale.Scale(39));
                ImgDown.FillRect(ASkin.BGColor);
                GDRect r = new GDRect(0, 0, ImgDown.Width, ImgDown.Height);
                ImgDown.AlphaBlt(ref r, t);
            }}

            if (ImgDown_p == null) { using (GapiRgbaSurface t = ASkin.PNGFromFile("controls\\down_p")) {

                ImgDown_p = new GapiSurface(AScale.Scale(43), AScale.Scale(39));
                ImgDown_p.FillRect(ASkin.BGColor);
                GDRect r = new GDRect(0, 0, ImgDown_p.Width, ImgDown_p.Height);
                ImgDown_p.AlphaBlt(ref r, t);
            }}

            if (ImgUp == null) { using (GapiRgbaSurface t = ASkin.PNGFromFile("controls\\up")) {

                ImgUp = new GapiSurface(AScale.Scale(43), AScale.Scale(39));
                ImgUp.FillRect(ASkin.BGColor);
                GDRect r = new GDRect(0, 0, ImgUp.Width, ImgUp.Height);
                ImgUp.AlphaBlt(ref r, t);
            }}

            if (ImgUp_p == null) { using (GapiRgbaSurface t = ASkin.PNGFromFile("controls\\up_p")) {

                ImgUp_p = new GapiSurface(AScale.Scale(43), AScale.Scale(39));
                ImgUp_p.FillRect(ASkin.BGColor);
                GDRect r = new GDRect(0, 0, ImgUp_p.Width, ImgUp_p.Height);
                ImgUp_p.AlphaBlt(ref r, t);
            }}

            if (ImgTop == null) { using (GapiRgbaSurface t = ASkin.PNGFromFile("controls\\updown_top")) {

                ImgTop = new GapiSurface(AScale.Scale(33), AScale.Scale(7));
                ImgTop.FillRect(ASkin.BGColor);
                GDRect r = new GDRect(0, 0, ImgTop.Width, ImgTop.Height);
                ImgTop.AlphaBlt(ref r, t);
            }}

            if (ImgBottom == null) { using (GapiRgbaSurface t = ASkin.PNGFromFile("controls\\updown_bottom")) {

                ImgBottom = new GapiSurface(AScale.Scale(33), AScale.Scale(7));
                ImgBottom.FillRect(ASkin.BGColor);
                GDRect r = new GDRect(0, 0, ImgBottom.Width, ImgBottom.Height);
                ImgBottom.AlphaBlt(ref r, t);
            }}

            MouseDown += CNumeric_MouseDown;
            MouseUp += CNumeric_MouseUp;

            // The first repeat comes 600 ms after a press; later ticks come faster.
            tmrUpDown.Interval = 600;
            tmrUpDown.Tick += tmrUpDown_Tick;

            ForegroundColor = CustomColor.GetBrush("CNumeric", ASkin.ForeColor);
        }

        void tmrUpDown_Tick(object sender, EventArgs e)
        {
            // Worked through: the first tick drops 600 to 593, which the upper clamp sets to 100;
            // later ticks give 93, 86, ... down to 23, and then 16 is raised to the 20 ms floor.
            // So a held button repeats faster and faster until it settles at one step per 20 ms.
            tmrUpDown.Interval -= 7;
            if (tmrUpDown.Interval < 20)
            {
                tmrUpDown.Interval = 20;
            }
            if (tmrUpDown.Interval > 100)
            {
                tmrUpDown.Interval = 100;
            }

            if (PressedUp)
            {
                Value += Step;
            }
            else if (PressedDown)
            {
                Value -= Step;
            }

            // Repaints the control on each tick so the changing value is shown while the button is
            // held.
            Owner.Invalidate(SRectangle(InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft));

            // Covers a press that hit neither button: MouseDown still starts the timer, and the
            // first tick stops it here.
            if (!PressedDown && !PressedUp)
            {
                tmrUpDown.Enabled = false;
            }
        }

        void CNumeric_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            movable = Movable;

            // Releasing anywhere ends both presses and auto-repeat.
            PressedUp = false;
            PressedDown = false;
            tmrUpDown.Enabled = false;

            Owner.Invalidate(SRectangle(InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft));
        }

        void CNumeric_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            movable = Movable;

            // The touch point is widened into a 12x12 box reaching 3 units before and 9 units
            // after it on each axis (all scaled), so a touch slightly off a button still counts;
            // the down button is tested first when both are hit.
            Rectangle r = new Rectangle(
                    e.X - AScale.Scale(3),
                    e.Y - AScale.Scale(3),
                    AScale.Scale(12),
                    AScale.Scale(12));

            // Hit testing uses DownRect and UpRect as last set by DrawGfx.
            if (r.IntersectsWith(DownRect))
            {
                Value -= Step;
                PressedDown = true;
            }
            else if (r.IntersectsWith(UpRect))
            {
                PressedUp = true;
                Value += Step;
            }

            // Restarts auto-repeat at the initial 600 ms delay, even when neither button was hit.
            tmrUpDown.Interval = 600;
            tmrUpDown.Enabled = true;
        
            Owner.Invalidate(SRectangle(InfinityForm.frmM.CurrentSubpage.MouseMoveTopLeft));
        }

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            // The down button sits 4 units from the left edge and the up button 47 units in from
            // the right edge, both 43x39 and 1 unit from the top. At a scale factor of one and
            // DWidth 200 they span x 4-47 and 153-196.
            DownRect = new Rectangle(AScale.Scale(4), AScale.Scale(1), AScale.Scale(43), AScale.Scale(39));
            UpRect = new Rectangle(DWidth - AScale.Scale(47), AScale.Scale(1), AScale.Scale(43), AScale.Scale(39));

            if (ImgBottom != null)
            {
                // The top and bottom caps start at the right edge of the down button; the top cap
                // lines up with the buttons' top, and the bottom cap ends at their bottom edge, 7
                // units up from it.
                Surface.BltFast(
                    DLeft + DownRect.Left + DownRect.Width + TopLeft.X,
                    DTop + DownRect.Top + DownRect.Height + TopLeft.Y - AScale.Scale(7), ImgBottom);
            }
            if (ImgTop != null)
            {
                Surface.BltFast(
                    DLeft + DownRect.Left + DownRect.Width + TopLeft.X,
                    DTop + DownRect.Top + TopLeft.Y, ImgTop);
            }

            // Falls back to the normal image when the pressed image is missing.
            if (PressedDown == false || ImgDown_p == null)
            {
                Surface.BltFast(
                    DLeft + DownRect.Left + TopLeft.X,
                    DTop + DownRect.Top + TopLeft.Y, ImgDown);
            }
            else if (PressedDown == true && ImgDown_p != null)
            {
                Surface.BltFast(
                   DLeft + DownRect.Left + TopLeft.X,
                   DTop + DownRect.Top + TopLeft.Y, ImgDown_p);
            }

            if (PressedUp == false || ImgUp_p == null)
            {
                Surface.BltFast(
                    DLeft + UpRect.Left + TopLeft.X,
                    DTop + UpRect.Top + TopLeft.Y, ImgUp);
            }
            else if (PressedUp == true && ImgUp_p != null)
            {
                Surface.BltFast(
                    DLeft + UpRect.Left + TopLeft.X,
                    DTop + UpRect.Top + TopLeft.Y, ImgUp_p);
            }
        }
        public override void DrawText(Graphics Gfx, Point TopLeft)
        {
            // The text box fills the gap between the buttons and is inset 7 units top and bottom
            // to clear the caps; in the example above it spans x 47-153 and y 8-33 (25 high),
            // offset by the control's position.
            TextRect = new Rectangle(
                    DLeft + DownRect.Left + DownRect.Width + TopLeft.X,
                    DTop + TopLeft.Y + DownRect.Top + AScale.Scale(7),
                    UpRect.Left - DownRect.Left - DownRect.Width,
                    DownRect.Height - AScale.Scale(14));

            using (StringFormat stf = new StringFormat())
            using (SolidBrush Background = new SolidBrush(BackgroundColor))
            {
                stf.Alignment = StringAlignment.Center;
                stf.LineAlignment = StringAlignment.Center;

                // The box is cleared with BackgroundColor first so the previous number does not
                // show through.
                Gfx.FillRectangle(Background, TextRect);
                Gfx.DrawString(text, fnt, ForegroundColor, TextRect, stf);
            }
        }

        public override void Dispose()
        {
            // Only the timer is stopped; the shared static images stay for other instances.
            tmrUpDown.Enabled = false;
        }
    }
}
