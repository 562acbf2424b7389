/*
 * Turns CSS-style color strings into UWP Color values, and into hex strings by way of that
 * conversion. ConvertStringToColor chooses a path by prefix. Strings starting with rgba( or rgb(
 * have the prefix stripped, are split on commas and are parsed as numbers. Strings starting with #
 * go to the toolkit's ToColor. Anything else gets its first letter capitalized and is tried as a
 * color name, falling back to black when the toolkit throws.
 */
using System;
using Windows.UI;
using static CommunityToolkit.WinUI.Helpers.ColorHelper;

namespace EVDERIA.Maps
{
    internal sealed class ColorUtils
    {
        private static Color DefaultColor = Colors.Black;

        /**
         * Converts a CSS color to a UWP Color.
         */
        public static Color ConvertStringToColor(string colorString)
        {
            // rgba must be tested before rgb, because every rgba string also starts with rgb.
            if (colorString.StartsWith("rgba"))
            {
                string[] parts = ColorParts(colorString, "rgba");
                return ColorFromArray(parts, hasAlpha: true);
            }
            else if (colorString.StartsWith("rgb"))
            {
                string[] parts = ColorParts(colorString, "rgb");
                return ColorFromArray(parts, hasAlpha: false);
            }
            else if (colorString.StartsWith("#"))
            {
                return ToColor(colorString);
            }
            else
            {
                // Named color. Probably.
                var colorStr = UCFirst(colorString);
                // Only the named-color path catches exceptions; a malformed hex or rgb string
                // throws out of this method.
                try
                {
                    return ToColor(colorStr);
                }
                catch (Exception)
                {
                    return DefaultColor;
                }
            }
        }

        public static string ConvertColorToHex(string colorString)
        {
            var color = ConvertStringToColor(colorString);
            return ToHex(color);
        }

        /* Returns the color string as an array from 0-255. */
        private static string[] ColorParts(string colorString, string prefix)
        {
            // For example, "rgb(10, 20, 30)" becomes ["10", "20", "30"], still as strings; the
            // numbers are parsed later in ColorFromArray.
            return Array.ConvertAll(
                colorString.Replace(prefix + "(", "").Replace(")", "").Split(","),
                s => s.Trim()
                    );
        }

        /// <summary>
        /// Only the first character is upper-cased, so "red" becomes "Red" and "darkblue" becomes
        /// "Darkblue"; null passes through unchanged.
        /// </summary>
        private static string UCFirst(string str)
        {
            if (str == null)
            {
                return null;
            }
            else if (str.Length > 1)
            {
                return Char.ToUpper(str[0]) + str.Substring(1);
            }
            else
            {
                return str.ToUpper();
            }
        }

        private static Color ColorFromArray(string[] parts, bool hasAlpha)
        {
            // A wrong component count returns black instead of throwing; for example, "rgb(1,2)"
            // has only two parts.
            if (hasAlpha && parts.Length != 4)
            {
                return DefaultColor;
            }
            else if (!hasAlpha && parts.Length != 3)
            {
                return DefaultColor;
            }

            // Convert.ToByte throws for text that is not a whole number from 0 to 255, such as
            // "256" or "50%".
            byte r = Convert.ToByte(parts[0]);
            byte g = Convert.ToByte(parts[1]);
            byte b = Convert.ToByte(parts[2]);

            // CSS wants alpha on 0.0 - 1.0 scale.
            // UWP wants it on a 0-255 scale.
            byte a = hasAlpha ? (byte)(Convert.ToDouble(parts[3]) * 255.0) : (byte)255;

            return Color.FromArgb(a, r, g, b);
        }

    }
}
