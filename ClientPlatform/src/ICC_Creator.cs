/*
 * Turns an ICC_Matrix_Data, holding XYZ colorants, three 16-bit tone ramps, a version and an
 * optional model name, into a display ICC_Profile, and supplies that data for sRGB. ICC_FromCMD
 * copies each value into the profile's matching colorant or curve tag; the bootstrapper's
 * CmdUseSrgbIcc builds its profile from Get_sRGB_ICC_Struct's data.
 */
using System;

namespace ClientPlatform
{
    public enum ICC_Version
    {
        V2,
        V4
    }

    public class ICC_Colorants
    {
        public float White_X, White_Y, White_Z;
        public float Red_X, Red_Y, Red_Z;
        public float Green_X, Green_Y, Green_Z;
        public float Blue_X, Blue_Y, Blue_Z;
        public float Black_X, Black_Y, Black_Z;
    }

    public class ICC_Ramps
    {
        public ushort[] RedRamp;
        public ushort[] GreenRamp;
        public ushort[] BlueRamp;
    }

    /// <summary>
    /// What a profile is built from: colorants, tone curves, version and an optional model name.
    /// </summary>
    public class ICC_Matrix_Data
    {
        /// <summary>
        /// Created with the data so callers can set colorants and ramps without allocating them
        /// first.
        /// </summary>
        public ICC_Colorants ICC_Colorants = new ICC_Colorants();
        public ICC_Ramps ICC_Ramps = new ICC_Ramps();
        public ICC_Version Version = ICC_Version.V2;
        public string Model;
    }

    public static class ICC_Creator
    {
        /// <summary>
        /// Builds the profile of the version the data names, with its colorants and curves.
        /// </summary>
        public static ICC_Profile ICC_FromCMD(ICC_Matrix_Data data)
        {
            // Any version other than V4 gives a version 2 profile.
            ICC_Profile profile = data.Version == ICC_Version.V4 ? new ICCV4() : new ICCV2();
            ICC_Colorants c = data.ICC_Colorants;
            profile.Colorants[RGBW.White].SetXYZ(c.White_X, c.White_Y, c.White_Z);
            profile.Colorants[RGBW.Black].SetXYZ(c.Black_X, c.Black_Y, c.Black_Z);
            profile.Colorants[RGBW.Red].SetXYZ(c.Red_X, c.Red_Y, c.Red_Z);
            profile.Colorants[RGBW.Green].SetXYZ(c.Green_X, c.Green_Y, c.Green_Z);
            profile.Colorants[RGBW.Blue].SetXYZ(c.Blue_X, c.Blue_Y, c.Blue_Z);
            profile.Curves[RGBW.Red].SetPoints(data.ICC_Ramps.RedRamp);
            profile.Curves[RGBW.Green].SetPoints(data.ICC_Ramps.GreenRamp);
            profile.Curves[RGBW.Blue].SetPoints(data.ICC_Ramps.BlueRamp);
            // With no model the profile keeps its model description tag's own value.
            if (data.Model != null)
            {
                profile.ModelDescription = data.Model;
            }
            return profile;
        }

        /// <summary>
        /// sRGB: its primaries Bradford-adapted to D50, the D50 white point and the sRGB curve in
        /// 256 points.
        /// </summary>
        public static ICC_Matrix_Data Get_sRGB_ICC_Struct(ICC_Version version = ICC_Version.V2)
        {
            ICC_Matrix_Data data = new ICC_Matrix_Data { Version = version };
            ICC_Colorants c = data.ICC_Colorants;
            c.White_X = 0.9642f; c.White_Y = 1.0f; c.White_Z = 0.8249f;
            c.Red_X = 0.4361f; c.Red_Y = 0.2225f; c.Red_Z = 0.0139f;
            c.Green_X = 0.3851f; c.Green_Y = 0.7169f; c.Green_Z = 0.0971f;
            // The black colorant is never set here, so the black point stays 0, 0, 0.
            c.Blue_X = 0.1431f; c.Blue_Y = 0.0606f; c.Blue_Z = 0.7141f;

            ushort[] curve = new ushort[256];
            for (int i = 0; i < curve.Length; i++)
            {
                double v = i / 255.0;
                // Each point is sRGB decoding of i/255: linear below 0.04045, power 2.4 above. For
                // example i = 10 gives v = 0.0392, linear 0.00304, stored as 199; i = 128 gives
                // about 0.2159, stored as 14146; i = 255 gives 65535.
                double linear = v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
                curve[i] = (ushort)Math.Round(linear * 65535.0);
            }
            // All three ramps refer to the same array, so changing one channel's points changes
            // all three.
            data.ICC_Ramps.RedRamp = curve;
            data.ICC_Ramps.GreenRamp = curve;
            data.ICC_Ramps.BlueRamp = curve;
            return data;
        }
    }
}
