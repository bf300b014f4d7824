/*
 * Builds a 'curv' tone curve tag for one channel. The constructor writes the type prefix, picks
 * the tag signature from the color and fills an 11-point gamma 2.2 table. SetPoints can replace
 * that table with any number of points. RawTagData writes the prefix, then the point count as a
 * 32-bit value, then each point, all through BigEndianConverter.
 */
using System;
using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// The Tone Reproduction Curve tag works as a per color LUT, allowing individual adjustment of delta color intensity.
    /// </summary>
    public class ToneReproductionCurve : ICC_Tag
    {
        private const uint tagType = 0x63757276; //'curv'
        private readonly byte[] dataSignature;
        private ushort[] curvePoints;

        /// <summary>
        /// Creates a new Tone Reproduction Curve for the given color, with gamma of 2.2 set
        /// </summary>
        /// <param name="color">Primary color</param>
        public ToneReproductionCurve(RGBW color)
        {
            List<byte> newSignature = new List<byte>();
            newSignature.AddRange(BigEndianConverter.GetBytes(tagType));
            newSignature.AddRange(new byte[4]);
            dataSignature = newSignature.ToArray();

            InitColorant(color);
            InitPointGamma2_2();
        }

        private void InitPointGamma2_2()
        {
            // The eleven inputs are spaced 0.1 apart, and point i is 65535 * (i/10)^2.2 rounded.
            // So point 0 is 0, point 5 is about 14263, and point 10 is 65535.
            int n = 11;
            curvePoints = new ushort[n];
            for (int i = 0; i < n; i++)
            {
                // Casting before dividing avoids integer division, which would give 0 for every i
                // below 10.
                float v = (float)i / (n - 1);
                curvePoints[i] = Convert.ToUInt16(Math.Round(65535.0 * Math.Pow(v, 2.2)));
            }

        }

        /// <summary>
        /// Modify curve points.
        /// </summary>
        /// <param name="ramp">Array of points</param>
        public void SetPoints(ushort[] ramp)
        {
            // The array is copied element by element, so later changes to ramp do not affect the
            // tag. A null ramp throws on Length, and an empty one leads to a count of zero being
            // written.
            int n = ramp.Length;
            curvePoints = new ushort[n];
            for (int i = 0; i < n; i++)
            {
                curvePoints[i] = ramp[i];
            }
        }

        private void InitColorant(RGBW color)
        {
            // A color with no case here, such as Black or Luminance, leaves _TagSignature
            // unchanged, which is zero on a new tag. White maps to the 'kTRC' signature.
            switch (color)
            {
                default:
                    return;
                case RGBW.Red:
                    _TagSignature = 0x72545243; //'rTRC'
                    return;
                case RGBW.Green:
                    _TagSignature = 0x67545243; //'gTRC'
                    return;
                case RGBW.Blue:
                    _TagSignature = 0x62545243; //'bTRC'
                    return;
                case RGBW.White:
                    _TagSignature = 0x6B545243; //'kTRC'
                    return;
            }

        }

        protected override byte[] RawTagData()
        {
            List<byte> data = new List<byte>();
            data.AddRange(dataSignature);
            // This count is the number of points, not the number of bytes.
            data.AddRange(BigEndianConverter.GetBytes( Convert.ToUInt32(curvePoints.Length)));
            data.AddRange(GetCurveBytes());
            return data.ToArray();
        }

        private byte[] GetCurveBytes()
        {
            List<byte> data = new List<byte>();
            foreach (ushort point in curvePoints)
            {
                data.AddRange(BigEndianConverter.GetBytes(point));
            }
            return data.ToArray();
        }
    }

}
