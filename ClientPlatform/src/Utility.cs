using System;
using System.Linq;

namespace ClientPlatform
{
    /// <summary>
    /// Pattern level maths. A level is 8-bit (0-255) or 10-bit (0-1023); in video range black and
    /// white are 16 and 235 (64 and 940 in 10 bits), in full range the ends of the scale.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Parses a member name of T, ignoring case; numbers and unknown names fail.
        /// </summary>
        public static bool EnumTryParse<T>(string name, out T value) where T : struct
        {
            value = default(T);
            string match = Enum.GetNames(typeof(T)).FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return match != null && Enum.TryParse(match, out value);
        }

        /// <summary>
        /// The level as a percentage of the way from black to white, e.g. 8-bit video 126 gives
        /// 50.2.
        /// </summary>
        public static double GetPercentActualFromBit(int level, bool is8Bit, bool isVideoLevel)
        {
            double black, white;
            Range(is8Bit, isVideoLevel, out black, out white);
            return (level - black) / (white - black) * 100.0;
        }

        /// <summary>
        /// The level nearest to the percentage, kept within the bit depth.
        /// </summary>
        public static int GetBitFromPercent(double percent, bool is8Bit, bool isVideoLevel)
        {
            double black, white;
            Range(is8Bit, isVideoLevel, out black, out white);
            int level = (int)Math.Round(black + percent / 100.0 * (white - black));
            return Math.Max(0, Math.Min(is8Bit ? 255 : 1023, level));
        }

        /// <summary>
        /// The 8-bit full-range byte that shows the level on a PC display. A video level is shown
        /// as it is unless expand maps video black and white onto 0 and 255.
        /// </summary>
        public static int PercentToPCLevelByte(int level, bool is8Bit, bool isVideoLevel, bool expand)
        {
            return GetBitFromPercent(GetPercentActualFromBit(level, is8Bit, isVideoLevel && expand), true, false);
        }

        private static void Range(bool is8Bit, bool isVideoLevel, out double black, out double white)
        {
            if (isVideoLevel)
            {
                black = is8Bit ? 16 : 64;
                white = is8Bit ? 235 : 940;
            }
            else
            {
                black = 0;
                white = is8Bit ? 255 : 1023;
            }
        }
    }
}
