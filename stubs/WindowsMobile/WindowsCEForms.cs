// Stand-in for Microsoft.WindowsCE.Forms (the device's soft input panel): InputPanel with a real
// rectangle at the bottom of the screen.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        bool enabled;
        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value) return;
                enabled = value;
                if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The panel covers the bottom 80 units (doubled on screens 480 wide or more).</summary>
        public Rectangle Bounds
        {
            get
            {
                Rectangle s = Screen.PrimaryScreen.Bounds;
                int h = s.Width >= 480 ? 160 : 80;
                return new Rectangle(0, s.Height - h, s.Width, h);
            }
        }
    }
}
