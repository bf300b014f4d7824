using System;
using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// A CIE XYZ value, written as three s15Fixed16Number values.
    /// </summary>
    public class ICC_XYZ
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public ICC_XYZ() { }

        public ICC_XYZ(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public byte[] GetBytes()
        {
            List<byte> data = new List<byte>();
            foreach (float value in new[] { X, Y, Z })
            {
                // s15Fixed16: the value times 65536, as a signed 32-bit number.
                data.AddRange(BigEndianConverter.GetBytes(unchecked((uint)(int)Math.Round(value * 65536.0)), false));
            }
            return data.ToArray();
        }
    }

    /// <summary>
    /// The colour a colorant or curve tag describes.
    /// </summary>
    public enum RGBW
    {
        Red,
        Green,
        Blue,
        White,
        Black,
        Luminance
    }

    /// <summary>
    /// The four ICC rendering intents, with their header values.
    /// </summary>
    public enum RenderingIntents : uint
    {
        Perceptual = 0,
        RelativeColorimetric = 1,
        Saturation = 2,
        AbsoluteColorimetric = 3
    }

    public interface IDescription_Tag
    {
        string Description { get; set; }
    }

    public static class Formulas
    {
        /// <summary>
        /// Chromaticity coordinates of an XYZ value; all zero for black.
        /// </summary>
        public static void xyz(double X, double Y, double Z, out double x, out double y, out double z)
        {
            double sum = X + Y + Z;
            if (sum == 0)
            {
                x = y = z = 0;
                return;
            }
            x = X / sum;
            y = Y / sum;
            z = Z / sum;
        }
    }
}
