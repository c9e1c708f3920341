/*
 * Static helpers for launching programs and sizing label text. Launch runs a program or shortcut
 * and sends a few special targets to in-app screens instead. GetFontSize shrinks a font one point
 * at a time, measuring each size with GetTextHeight's word-wrap estimate, until the text fits the
 * label height.
 */
using System;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.IO;

namespace Infinity
{
    public class SharedFunctions
    {

        #region Misc Functions
        /// <summary>
        /// Returns false only when Process.Start throws. For a .lnk file it reads the first line
        /// that is neither blank nor starts with ';' and takes the text after the first '#', or the
        /// whole line if there is none; "22#:infinitysettings" opens the settings screen. If
        /// reading fails, it falls through to start the .lnk path itself.
        /// </summary>
        public static bool Launch(string Program, string Arguments)
        {
            if (Program.ToLower().EndsWith(".lnk"))
            {
                try
                {
                    // Its a .lnk shortcut, so lets try to open it properly.
                    StreamReader lnk = new StreamReader(Program,Encoding.Default);
                    string line;
                    line = lnk.ReadLine();
                    while (line != null && (line.Length < 1 || line.StartsWith(";"))) line = lnk.ReadLine();
                    lnk.Close();
                    line = line.Substring(line.IndexOf("#") + 1);
                    if (line.ToLower().StartsWith(":infinitycontacts"))
                    {
                        ContactList.Show();
                        return true;
                    }
                    if (line.ToLower().StartsWith(":infinitysettings"))
                    {
                        AControl.Owner.ShowSettings();
                        return true;
                    }
                }
                catch
                {
                }
            }
            // The Replace comparison is a case-insensitive test for "sms" in the arguments; only
            // then does :msinbox open the in-app SMS screen.
            if (Program.ToLower() == ":msinbox" && Arguments.ToLower().Replace("sms", "") != Arguments.ToLower())
            {
                SMS.Show();
            }
            else
            {
                try
                {
                    Process.Start(Program, Arguments);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Without an owner the caller's font comes back unchanged; otherwise a new Font is
        /// returned, even when the first size fits. Sizes step down by one point and stop once the
        /// size reaches 4 or below, so 10.5 tries 10.5, 9.5 and so on. If nothing fits, the
        /// smallest size tried is returned.
        /// </summary>
        public static Font GetFontSize(Size lblSize, string lblText, Font font)
        {
            Font outFont = font;
            if (AControl.Owner != null)
            {
                // Resize this mofo so it fits the text inside
                float overrideFont = outFont.Size;
                // Starting at twice the height forces at least one measuring pass.
                int size = lblSize.Height * 2;
                while (size > lblSize.Height && overrideFont > 4)
                {
                    // Each font tried and found too large is freed, but never the caller's.
                    Font tried = outFont;
                    outFont = new Font(outFont.Name, overrideFont, outFont.Style);
                    if (tried != font) tried.Dispose();
                    // A new Graphics is made on each pass; this GetTextHeight overload disposes
                    // it.
                    size = GetTextHeight(AControl.Owner.CreateGraphics(), lblText, outFont, lblSize.Width);
                    if (size > lblSize.Height) overrideFont -= 1f;
                }
            }
            return outFont;
        }

        public static int GetTextHeight(Graphics g, string text, Font font, int width)
        {
            return GetTextHeight(g, text, font, width, true);
        }
        /// <summary>
        /// Estimates wrapped height as lines times the height of "A". Line breaks are padded with
        /// spaces so each "\r\n" becomes its own word and forces a new line. Any exception gives 0.
        /// When Dispose is true, g is disposed even on failure.
        /// </summary>
        public static int GetTextHeight(Graphics g, string text, Font font, int width, bool Dispose)
        {
            bool nl = true;

            try
            {
                int lineHeight = (int)g.MeasureString("A", font).Height;
                int height = 0;

                string line = "";
                string t = text.Replace("\r\n", " \r\n ");
                string[] words = t.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    line = line + words[i] + " ";
                    SizeF textSize = g.MeasureString(line.TrimEnd(), font);
                    if (words[i] == "\r\n" || textSize.Width > width)
                    {
                        // A word that overflows a line already holding words is retried on a fresh
                        // line. A word wider than the whole width on an empty line is not retried,
                        // so it takes a line by itself and the loop ends.
                        if (words[i] != "\r\n" && !nl) i = i - 1;
                        line = string.Empty;
                        nl = true;
                        height = height + lineHeight;
                    }
                    else
                    {
                        nl = false;
                    }
                }
                height = height + lineHeight;
                return height;
            }
            catch
            {
                return 0;
            }
            finally
            {
                try
                {
                    if (Dispose) g.Dispose();
                }
                catch
                {
                    // not a big deal if it doesnt work
                }
            }
        }
        
        #endregion
    }
}
