using System;
using System.Drawing;

namespace App.Hardware
{
    internal static class ColorCodec
    {
        /// <summary>
        /// This gives the colour as "#RRGGBB". Alpha is dropped.
        /// </summary>
        internal static string ColorToHex(Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// This reads "#RRGGBB" back into an opaque colour.
        /// </summary>
        internal static Color HexToColor(object value)
        {
            int rgb = Convert.ToInt32(((string)value).Substring(1), 16);
            return Color.FromArgb(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
        }
    }
}
