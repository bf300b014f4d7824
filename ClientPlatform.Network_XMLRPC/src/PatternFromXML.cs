/*
 * Turns an XML-RPC struct describing a test pattern into an ISourcePattern, choosing by the exact,
 * case-sensitive Pattern member. Window builds an RGB pattern from string-valued colour, size or
 * APL members, while Brightness, Contrast, Colorbars and Sharpness map to fixed meta commands.
 * Gradient reads its members through Convert. Names beginning with user or tg18 become X_USER meta
 * commands. The splash name and unmatched tg18 names give null, and any other name throws with the
 * formatted parameters in the message.
 */
namespace ClientPlatform.Network_XMLRPC
{
    using System;
    using CookComputing.XmlRpc;

    public static class PatternFromXML
    {
        #region Public Methods and Operators

        public static ISourcePattern GetPattern(XmlRpcStruct patternInfo)
        {
            ISourcePattern ReturnPattern = null;

            string pattern_Name = (string)patternInfo["Pattern"];
            switch (pattern_Name)
            {
                case "Window":

                    // <param><value><struct><member><name>Pattern</name><value><string>Window</string></value></member>
                    // <member><name>Style</name><value><string>Constant Size</string></value></member>
                    // <member><name>Size</name><value><string>5</string></value></member>
                    // <member><name>Color_Red</name><value><string>255</string></value></member>
                    // <member><name>Color_Green</name><value><string>255</string></value></member>
                    // <member><name>Color_Blue</name><value><string>255</string></value></member></struct></value></param>
                    // <param><value><struct><member><name>Pattern</name><value><string>Window</string></value></member>
                    // <member><name>Style</name><value><string>Constant APL</string></value></member>
                    // <member><name>APL</name><value><string>50</string></value></member>
                    // <member><name>Color_Red</name><value><string>255</string></value></member>
                    // <member><name>Color_Green</name><value><string>255</string></value></member>
                    // <member><name>Color_Blue</name><value><string>255</string></value></member></struct></value></param>
                    var Style = (string)patternInfo["Style"];

                    var rgbPattern = new RGB_SourcePattern();

                    int Red, Green, Blue;
                    // All three foreground levels are set only when all three parse as integers;
                    // if any one fails, the levels keep whatever RGB_SourcePattern starts with.
                    if (    int.TryParse((string)patternInfo["Color_Red"], out Red)
                         && int.TryParse((string)patternInfo["Color_Green"], out Green)
                         && int.TryParse((string)patternInfo["Color_Blue"], out Blue))
                    {
                        rgbPattern.RedLevel = Red;
                        rgbPattern.GreenLevel = Green;
                        rgbPattern.BlueLevel = Blue;
                    }

                    int BgRed, BgGreen, BgBlue;
                    // Background levels follow the same all-or-nothing rule and are left untouched
                    // when any of the three does not parse.
                    if (    int.TryParse((string)patternInfo["BgColor_Red"], out BgRed)
                         && int.TryParse((string)patternInfo["BgColor_Green"], out BgGreen)
                         && int.TryParse((string)patternInfo["BgColor_Blue"], out BgBlue))
                    {
                        rgbPattern.BackgroundRedLevel = BgRed;
                        rgbPattern.BackgroundGreenLevel = BgGreen;
                        rgbPattern.BackgroundBlueLevel = BgBlue;
                    }

                    // Unlike the colour members, Size and APL go through int.Parse, which throws
                    // FormatException on a non-numeric string. Any other Style leaves WindowSize
                    // unset.
                    if (Style == "Constant Size")
                    {
                        rgbPattern.WindowSize = int.Parse((string)patternInfo["Size"]);
                    }
                    else if (Style == "Constant APL")
                    {
                        // APL is stored in WindowSize offset by 100, so the sample APL of 50 gives
                        // 150, while the sample Size of 5 is stored as 5.
                        rgbPattern.WindowSize = int.Parse((string)patternInfo["APL"]) + 100;
                    }

                    rgbPattern.Is8Bit = true; //Utility is assumed to be generating White/Zero values for the HDR values

                    ReturnPattern = rgbPattern;
                    break;

                case "Brightness":
                    ReturnPattern = new SourcePattern() { MetaCommand = "BRIGHTNESS", Command = "BRIGHTNESS" };
                    break;
                case "Contrast":
                    ReturnPattern = new SourcePattern() { MetaCommand = "CONTRAST", Command = "CONTRAST" };
                    break;
                case "Colorbars":
                    ReturnPattern = new SourcePattern() { MetaCommand = "COLOR", Command = "COLOR" };
                    break;

                case "Gradient":
                    // Convert.ToInt32 accepts either a numeric string or an XML-RPC int here,
                    // whereas the Window case reads its members as strings only.
                    ReturnPattern = new GradientPattern()
                        {
                            Start_Red = System.Convert.ToInt32(patternInfo["StartColor_Red"]),
                            Start_Green = System.Convert.ToInt32(patternInfo["StartColor_Green"]),
                            Start_Blue = System.Convert.ToInt32(patternInfo["StartColor_Blue"]),
                            End_Red = System.Convert.ToInt32(patternInfo["EndColor_Red"]),
                            End_Green = System.Convert.ToInt32(patternInfo["EndColor_Green"]),
                            End_Blue = System.Convert.ToInt32(patternInfo["EndColor_Blue"]),
                            Steps = System.Convert.ToInt32(patternInfo["Steps"]),
                            Splits = System.Convert.ToInt32(patternInfo["Splits"])
                        };
                    break;

                case "Sharpness":
                    ReturnPattern = new SourcePattern() { MetaCommand = "SHARPNESS", Command = "SHARPNESS" };
                    break;

                // The splash pattern is recognised but builds nothing, so the method returns null
                // for it.
                case "brarodex-client-splash":
                    break;

                default:
                    // Names shorter than four characters make Substring(0, 4) throw
                    // ArgumentOutOfRangeException.
                    if (pattern_Name.Substring(0, 4) == "user")
                    {
                        // Everything after the first 14 characters becomes the suffix of X_USER. A
                        // user name of exactly 14 characters gives plain X_USER, and a shorter one
                        // throws.
                        var patternValue = pattern_Name.Substring(14);
                        //Force pattern selection to be handled by the meta command processing
                        ReturnPattern = new SourcePattern(){ MetaCommand = $"X_USER{patternValue}"};
                    }
                    else if (pattern_Name.Substring(0, 4) == "tg18")
                    {
                        var patternName = "";
                        // Names of five characters or fewer give an empty string. Longer ones drop
                        // the first five characters and turn dashes into underscores, so
                        // tg18-ab-cd would give ab_cd to look up in DicomPatternID.
                        if (pattern_Name.Length > 5)
                        {
                            patternName = pattern_Name.Substring(5);
                            patternName = patternName.Replace('-', '_');
                        }

                        // If the name is not a DicomPatternID member, ReturnPattern stays null. On
                        // a match, the enum value is interpolated into the meta command.
                        if (Utility.EnumTryParse<DicomPatternID>(patternName, out var rValue))
                            ReturnPattern = new SourcePattern(){MetaCommand = $"X_USER{rValue}"};
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("patternInfo", $"pattern info unkown\n\n{ClientIII_Listener.Format_XMLParams(patternInfo)}");
                    }
                    break;
            }

            return ReturnPattern;
        }

        #endregion
    }
}
