// Stand-in for the Windows Community Toolkit's CommunityToolkit.WinUI.Helpers.ColorHelper: colour
// strings to Windows.UI.Color and back.
using System;
using System.Globalization;
using System.Linq;
using Windows.UI;

namespace CommunityToolkit.WinUI.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a colour's name; throws for anything else.
        /// </summary>
        public static Color ToColor(string colorString)
        {
            if (colorString.StartsWith("#"))
            {
                var hex = colorString.Substring(1);
                hex = hex.Length <= 4 ? string.Concat(hex.Select(digit => new string(digit, 2))) : hex;
                hex = hex.Length == 6 ? "FF" + hex : hex;
                if (hex.Length != 8)
                {
                    throw new FormatException($"{colorString} is not a colour.");
                }
                var argb = uint.Parse(hex, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            // Only "#" strings and names are read here; the toolkit's ColorHelper also parses
            // "sc#" scRGB strings, which this stub rejects as not a colour.
            var named = System.Drawing.Color.FromName(colorString);
            if (!named.IsKnownColor)
            {
                throw new FormatException($"{colorString} is not a colour.");
            }
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }

        public static string ToHex(Color color)
        {
            return color.ToString();
        }
    }
}
