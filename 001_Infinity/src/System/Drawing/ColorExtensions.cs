/*
 * Converts between Color and the packed 0x00BBGGRR layout, and swaps a colour's alpha byte.
 */
using System;
using System.Drawing;

namespace System.Drawing
{
    public static class ColorExtensions
    {
        public static UInt32 ToColorRef(this Color c)
        {
            return c.R + ((UInt32)c.G << 8) + ((UInt32)c.B << 16);
        }

        public static Color ToColor(this UInt32 c)
        {
            return Color.FromArgb(((int)c & 0xff), (((int)c & 0xff00) >> 8), (((int)c & 0xff0000) >> 16));
        }

        public static Color WithAlpha(this Color c, int alpha)
        {
            // Keeps RGB and puts alpha in the top byte; the byte cast wraps, so 256 gives alpha 0.
            return Color.FromArgb((c.ToArgb() & 0x00FFFFFF) + ((byte)alpha << 24));
        }

        public static Color Opaque(this Color c)
        {
            return c.WithAlpha(255);
        }
    }
}
