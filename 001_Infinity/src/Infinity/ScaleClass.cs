using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Infinity
{
    public class AScale
    {
        /// <summary>
        /// Multiplier between logical layout units and device pixels; stays 1 until SetRatio is
        /// called, so Scale and FullWidth return raw pixels before then.
        /// </summary>
        public static int Ratio = 1;
        public static bool IsLandscape = false;

        /// <summary>
        /// Doubles layout units on screens at least 480 pixels wide. Only width is tested, so a
        /// 320x480 portrait screen keeps ratio 1, while a 480x640 screen gets 2.
        /// </summary>
        public static void SetRatio()
        {
            int R=1; 

            if(DFullWidth>=480)
                R=2;

            Ratio = R;
        }

        /// <summary>
        /// Sets the landscape flag based on the current resolution
        /// </summary>
        public static void SetLandscape()
        {
            // Square screens count as portrait because the test is strictly greater.
            IsLandscape = DFullWidth > DFullHeight;
        }

        /// <summary>
        /// Returns true if the current screen mode is in VGA mode (480, or 640 and up)
        /// </summary>
        public static bool IsVGA
        {
            get
            {  
                // Either dimension counts, so 640x480 landscape and 480x640 portrait both report
                // VGA.
                if (DFullWidth>=480 || DFullHeight>=480)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns true if the current screen mode is wide screen (186,234,240,272,etc)
        /// </summary>
        public static bool IsWideScreen
        {
            get
            {
                // Landscape and square screens are never wide screen; only portrait shapes
                // qualify.
                if (DFullWidth >= DFullHeight)
                    return false;

                // wide screens are panel things of height > 320, height < 640
                if (DFullHeight > 320 && DFullHeight < 640)
                    return true;

                // if smartphone, consider wide anyway
                if (DFullHeight > 640)
                    return true;
                
                // Height exactly 320 or exactly 640 falls through to false, so 240x320 and 480x640
                // are not wide.
                return false;
            }
        }

        /// <summary>
        /// Scale to fit screen resolution
        /// </summary>
        /// <param name="i">Original value</param>
        /// <returns>Value multiplied by AScale.Ratio</returns>
        public static int Scale(int i)
        {
            // Inverse of FullWidth and FullHeight: with Ratio 2, Scale(15) is 30 device pixels.
            return i * Ratio;
        }

        /// <summary>
        /// Computed device actual width
        /// </summary>
        public static int FullWidth
        {
            // Integer division drops any odd pixel: 481 wide at ratio 2 gives 240, and 240*2 is
            // 480.
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width/Ratio; }
        }

        /// <summary>
        /// Computed device actual height
        /// </summary>
        public static int FullHeight
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height/Ratio; }
        }

        /// <summary>
        /// Raw device width 
        /// </summary>
        public static int DFullWidth
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width; }
        }

        /// <summary>
        /// Raw device height
        /// </summary>
        public static int DFullHeight
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height; }
        }

    }

    /// <summary>
    /// Maps a control ID to one of the skin's named colour slots; List holds CustomColor entries
    /// looked up by ID.
    /// </summary>
    public class CustomColor
    {
        public string ID = "";
        public string ColorID = "fgcolor1";

        public static System.Collections.ArrayList List = new System.Collections.ArrayList();

        /// <summary>
        /// Returns the custom color mapped for the specified control ID
        /// </summary>
        public static System.Drawing.Color GetColor(string ID, System.Drawing.Color DefaultColor)
        {
            // First matching ID wins; an unknown ColorID stops the search and yields the default,
            // even if a later entry has the same ID.
            foreach (CustomColor c in List)
            {
                // Comparison ignores case through ToLower on both sides; a null ID on either side
                // throws.
                if (c.ID.ToLower() == ID.ToLower())
                    if (c.ColorID == "fgcolor1")
                        return ASkin.ColorForeColor;
                    else if (c.ColorID == "fgcolor2")
                        return ASkin.ColorForeColor2;
                    else if (c.ColorID == "fgcolor3")
                        return ASkin.ColorForeColor3;
                    else if (c.ColorID == "bgcolor")
                        return ASkin.BGColor;
                    else
                        break;
            }
            return DefaultColor;
        }
        /// <summary>
        /// Returns the custom brush color mapped for the specified control ID
        /// </summary>
        public static System.Drawing.Brush GetBrush(string ID, System.Drawing.Brush DefaultColor)
        {
            // The brush lookup has no "bgcolor" slot, so a bgcolor mapping returns DefaultColor
            // here while GetColor returns BGColor.
            foreach (CustomColor c in List)
            {
                if (c.ID.ToLower() == ID.ToLower())
                    if (c.ColorID == "fgcolor1")
                        return ASkin.ForeColor;
                    else if (c.ColorID == "fgcolor2")
                        return ASkin.ForeColor2;
                    else if (c.ColorID == "fgcolor3")
                        return ASkin.ForeColor3;
                    else
                        break;
            }
            return DefaultColor;
        }
    }
}
