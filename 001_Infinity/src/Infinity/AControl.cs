using System;
using System.Drawing;
using System.Windows.Forms;
using GapiDrawNet;

namespace Infinity
{
    /// <summary>
    /// Base of every control and widget. The position is kept in device pixels (D*); the
    /// logical values (Left, Top, Width, Height, Rectangle) are those divided by AScale.Ratio,
    /// and setting one scales it with AScale.Scale. The S* rectangles add a scroll offset.
    /// </summary>
    public abstract class AControl : IDisposable
    {
        /// <summary>
        /// The main form, set once by frmMain.
        /// </summary>
        public static InfinityForm Owner;

        public string Name = "";
        public bool Pressed;
        public bool Disabled;
        public bool IsInRect;

        /// <summary>
        /// The landscape bounds that APlugin saves beside the current ones.
        /// </summary>
        public int _LLeft;
        public int _LTop;
        public int _LWidth;
        public int _LHeight;

        private int _DLeft;
        private int _DTop;
        private int _DWidth;
        private int _DHeight;
        private bool _Visible = true;

        public event VisibilityHandler VisibilityChanged;
        public event MouseDownHandler MouseDown;
        public event MouseUpHandler MouseUp;
        public event PositionChangedHandler PositionChanged;
        public event SizeChangedHandler SizeChanged;

        public abstract void DrawGfx(GapiSurface Surface, Point TopLeft);
        public abstract void DrawText(Graphics Gfx, Point TopLeft);
        public abstract void Dispose();

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible == value) return;
                _Visible = value;
                if (VisibilityChanged != null) VisibilityChanged(this);
            }
        }

        public int DLeft
        {
            get { return _DLeft; }
            set
            {
                if (_DLeft == value) return;
                _DLeft = value;
                if (PositionChanged != null) PositionChanged(this);
            }
        }

        public int DTop
        {
            get { return _DTop; }
            set
            {
                if (_DTop == value) return;
                _DTop = value;
                if (PositionChanged != null) PositionChanged(this);
            }
        }

        public int DWidth
        {
            get { return _DWidth; }
            set
            {
                if (_DWidth == value) return;
                _DWidth = value;
                if (SizeChanged != null) SizeChanged(this);
            }
        }

        public int DHeight
        {
            get { return _DHeight; }
            set
            {
                if (_DHeight == value) return;
                _DHeight = value;
                if (SizeChanged != null) SizeChanged(this);
            }
        }

        public int DRight { get { return DLeft + DWidth; } }
        public int DBottom { get { return DTop + DHeight; } }

        public int Left { get { return DLeft / AScale.Ratio; } set { DLeft = AScale.Scale(value); } }
        public int Top { get { return DTop / AScale.Ratio; } set { DTop = AScale.Scale(value); } }
        public int Width { get { return DWidth / AScale.Ratio; } set { DWidth = AScale.Scale(value); } }
        public int Height { get { return DHeight / AScale.Ratio; } set { DHeight = AScale.Scale(value); } }
        public int Right { get { return Left + Width; } }
        public int Bottom { get { return Top + Height; } }

        public Rectangle Rectangle
        {
            get { return new Rectangle(Left, Top, Width, Height); }
            set
            {
                Left = value.Left;
                Top = value.Top;
                Width = value.Width;
                Height = value.Height;
            }
        }

        public Rectangle DRectangle
        {
            get { return new Rectangle(DLeft, DTop, DWidth, DHeight); }
        }

        public GDRect GDRect
        {
            get { return new GDRect(DLeft, DTop, DRight, DBottom); }
        }

        /// <summary>
        /// The device rectangle moved by a scroll offset.
        /// </summary>
        public Rectangle SRectangle(Point TopLeft)
        {
            return new Rectangle(DLeft + TopLeft.X, DTop + TopLeft.Y, DWidth, DHeight);
        }

        public GDRect SGDRect(Point TopLeft)
        {
            return new GDRect(DLeft + TopLeft.X, DTop + TopLeft.Y, DRight + TopLeft.X, DBottom + TopLeft.Y);
        }

        /// <summary>
        /// frmMain calls these for the control under the finger, with the point in the same
        /// coordinates as the control's D* values; the events get it relative to the control. A
        /// press shows the control pressed until the release.
        /// </summary>
        public virtual void OnMouseDown(MouseEventArgs e, bool Movable)
        {
            Pressed = true;
            if (MouseDown != null) MouseDown(this, Relative(e), Movable);
        }

        public virtual void OnMouseUp(MouseEventArgs e, bool Movable)
        {
            Pressed = false;
            if (MouseUp != null) MouseUp(this, Relative(e), Movable);
        }

        private MouseEventArgs Relative(MouseEventArgs e)
        {
            return new MouseEventArgs(e.Button, e.Clicks, e.X - DLeft, e.Y - DTop, e.Delta);
        }
    }
}
