// Stand-in for the client of the DirectX HDR pattern renderer, which needs Windows and an HDR
// display. It keeps the HDR metadata and the last pattern sent; nothing is rendered. HDR support
// comes from the environment variable DXPATTERN_HDR_SUPPORTED ("1" or "true"), off by default.
using System;

namespace ClientPlatform
{
    public class DXPatternClient
    {
        public static DXPatternClient Instance { get; } = new DXPatternClient();

        private DXPatternClient()
        {
            string setting = Environment.GetEnvironmentVariable("DXPATTERN_HDR_SUPPORTED") ?? "";
            bHDRSupported = setting == "1" || setting.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public bool bHDRSupported { get; private set; }

        public float RedPercent { get; set; }
        public float GreenPercent { get; set; }
        public float BluePercent { get; set; }

        /// <summary>
        /// The pattern the next SendHDRPattern sends.
        /// </summary>
        public HDRPatternData patternData { get; } = new HDRPatternData();

        /// <summary>
        /// The pattern last sent to the renderer.
        /// </summary>
        public HDRPatternData SentPattern { get; private set; }

        // HDR metadata
        public uint Eotf { get; set; }
        public uint Primaries { get; set; }
        public uint WhitePoint { get; set; }
        public double MaxLuminance { get; set; }
        public double MinLuminance { get; set; }
        public double MaxCll { get; set; }
        public double MaxFall { get; set; }

        public void SendHDRPattern()
        {
            SentPattern = (HDRPatternData)patternData.MemberwiseCopy();
        }
    }

    public class HDRPatternData
    {
        public int RedLevel, GreenLevel, BlueLevel;
        public int BackgroundRedLevel, BackgroundGreenLevel, BackgroundBlueLevel;
        public int Cols, Rows, WindowSize, PatternType;
        public bool Is8Bit, Interpolated, IsSpecialty, IsUniformity, IsVideoLevel;
        public string MetaCommand, Command;

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }
}
