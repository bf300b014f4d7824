namespace ClientPlatform
{
    /// <summary>
    /// What the pattern window is asked to show. MetaCommand picks the kind of pattern.
    /// </summary>
    public interface ISourcePattern
    {
        string MetaCommand { get; set; }
        string Command { get; set; }
        int WindowSize { get; set; }
        bool IsVideoLevel { get; set; }
    }

    public class SourcePattern : ISourcePattern
    {
        public string MetaCommand { get; set; } = "";
        public string Command { get; set; } = "";
        /// <summary>
        /// Window size in percent of the screen; above 100 it is a constant APL of size - 100.
        /// </summary>
        public int WindowSize { get; set; } = 100;
        /// <summary>
        /// Levels are video range (16-235, 64-940) rather than full range.
        /// </summary>
        public bool IsVideoLevel { get; set; }
    }

    public enum PatternTypes
    {
        Window,
        Uniformity,
        Specialty
    }

    /// <summary>
    /// A window of one colour on a background; a background level of -1 means none.
    /// </summary>
    public class RGB_SourcePattern : SourcePattern
    {
        public int RedLevel { get; set; }
        public int GreenLevel { get; set; }
        public int BlueLevel { get; set; }
        public int BackgroundRedLevel { get; set; } = -1;
        public int BackgroundGreenLevel { get; set; } = -1;
        public int BackgroundBlueLevel { get; set; } = -1;
        public bool Is8Bit { get; set; } = true;
        public int Cols { get; set; }
        public int Rows { get; set; }
        public bool Interpolated { get; set; }
        public bool IsSpecialty { get; set; }
        public bool IsUniformity { get; set; }
        public PatternTypes PatternType { get; set; }
    }

    /// <summary>
    /// Steps of colour from the start colour to the end colour, repeated in Splits rows.
    /// </summary>
    public class GradientPattern : SourcePattern
    {
        public GradientPattern()
        {
            MetaCommand = "GRADIENT";
            Command = "GRADIENT";
        }

        public int Start_Red { get; set; }
        public int Start_Green { get; set; }
        public int Start_Blue { get; set; }
        public int End_Red { get; set; }
        public int End_Green { get; set; }
        public int End_Blue { get; set; }
        public int Steps { get; set; }
        public int Splits { get; set; }
    }

    /// <summary>
    /// The AAPM TG18 test patterns, '-' written '_'.
    /// </summary>
    public enum DicomPatternID
    {
        TG18_QC, TG18_BR, TG18_CT, TG18_PQC, TG18_MP, TG18_AD, TG18_CH, TG18_KN, TG18_MM1, TG18_MM2,
        TG18_UN10, TG18_UN80, TG18_UNL10, TG18_UNL80, TG18_AFC, TG18_NS10, TG18_NS50, TG18_NS90,
        TG18_GQ, TG18_GQN, TG18_GQB, TG18_LPH10, TG18_LPH50, TG18_LPH89, TG18_LPV10, TG18_LPV50, TG18_LPV89,
        TG18_RH10, TG18_RH50, TG18_RH89, TG18_RV10, TG18_RV50, TG18_RV89, TG18_PX, TG18_OIQ,
        TG18_LN12_01, TG18_LN12_02, TG18_LN12_03, TG18_LN12_04, TG18_LN12_05, TG18_LN12_06,
        TG18_LN12_07, TG18_LN12_08, TG18_LN12_09, TG18_LN12_10, TG18_LN12_11, TG18_LN12_12,
        TG18_LN12_13, TG18_LN12_14, TG18_LN12_15, TG18_LN12_16, TG18_LN12_17, TG18_LN12_18
    }
}
