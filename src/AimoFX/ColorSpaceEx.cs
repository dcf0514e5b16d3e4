/*
 * Maps a color-space name string to a ColorSpace value and reports how many channels each color
 * space carries.
 */
using System;

namespace AimoFX
{
    public static class ColorSpaceEx
    {
        public static ColorSpace ToColorSpace(this string colStr)
        {
            // Substring checks are case-sensitive and run in this order, so "bgr" wins over later
            // matches and any unmatched string becomes rgb.
            if (colStr.Contains("bgr")) return ColorSpace.bgr;
            if (colStr.Contains("rgby")) return ColorSpace.rgby;
            if (colStr.Contains("bri")) return ColorSpace.bri;
            return ColorSpace.rgb;
        }

        public static int NumberOfChannels(this ColorSpace cS)
        {
            switch (cS)
            {
                case ColorSpace.rgb:
                    return 3;
                case ColorSpace.bgr:
                    return 3;
                case ColorSpace.rgby:
                    return 4;
                case ColorSpace.bri:
                    return 1;
                // Unknown values count as three channels, the same as the rgb fallback.
                default:
                    return 3;
            }
        }

    }
}
