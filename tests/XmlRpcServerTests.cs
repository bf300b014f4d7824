/*
 * Runs the whole client platform once per test class through the RunningClient fixture and drives
 * it only over XML-RPC. Each test then checks the effect on the current monitor, the pattern
 * settings or rows in the profile database. Every test shares that one running client, so some
 * tests put state back, such as selecting key 1 again after changing monitors. Database rows are
 * found through the current profile's IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientPlatform;
using ClientPlatform.SQLCE_ProfileDB;
using ClientPlatform.WindowsClientPlatform;
using CookComputing.XmlRpc;
using Xunit;
using static CalClient.Tests.ProfileDBTests;
using static CalClient.Tests.XmlRpcClient;

namespace CalClient.Tests
{
    /// <summary>
    /// The client's platform on the stand-in displays, answering XML-RPC on this machine.
    /// </summary>
    public sealed class RunningClient : IDisposable
    {
        public RunningClient()
        {
            Displays = new StandInDisplays();
            // The bootstrapper gets a SQL CE provider on this fixture's own database, a log file
            // in the shared test folder and the process-wide AppPaths; its first argument is null.
            Platform = new WindowsClientBootstrapper(null, new SQLCE_ClientDBProvider(Displays.Database),
                new FileLogWriter(Path.Combine(TestPaths.Root, "client.log")), TestPaths.Current);
        }

        public StandInDisplays Displays { get; private set; }
        public WindowsClientBootstrapper Platform { get; private set; }

        public IMonitor Monitor
        {
            get { return Platform.MonitorObserver.CurrentMonitor; }
        }

        /// <summary>
        /// xUnit calls this once, after the last test of the class that uses this fixture.
        /// </summary>
        public void Dispose()
        {
            Platform.Dispose();
        }
    }

    public class XmlRpcServerTests : IClassFixture<RunningClient>
    {
        private readonly RunningClient client;

        public XmlRpcServerTests(RunningClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Casts to the SQL CE store to reach ProfileID, ICC_ID and RampID, and throws
        /// InvalidCastException if the current profile is another type.
        /// </summary>
        private SQLCE_MonitorProfileDBStore Profile
        {
            get { return (SQLCE_MonitorProfileDBStore)client.Monitor.CurrentProfile; }
        }

        /// <summary>
        /// Returns 256 ints rising by scale, so Channel(102) ends at 26010, which still fits a
        /// ushort.
        /// </summary>
        private static int[] Channel(int scale)
        {
            return Enumerable.Range(0, 256).Select(i => i * scale).ToArray();
        }

        /// <summary>
        /// Every colorant gets the same XYZ values, then Red_X is set to redX so a test can find
        /// that one value in the built ICC profile.
        /// </summary>
        private static XmlRpcStruct IccData(double redX)
        {
            var data = new XmlRpcStruct();
            foreach (string colour in new[] { "White", "Red", "Green", "Blue", "Black" })
            {
                data[colour + "_X"] = 0.25;
                data[colour + "_Y"] = 0.5;
                data[colour + "_Z"] = 0.125;
            }
            data["Red_X"] = redX;
            data["TRC"] = new XmlRpcStruct { { "Red_Lut", Channel(200) }, { "Green_Lut", Channel(201) }, { "Blue_Lut", Channel(202) } };
            data["Version"] = 4;
            return data;
        }

        [Fact]
        public void CmdMonitorsListsSelectsAndGivesSRGB()
        {
            object[] list = (object[])Call("CmdMonitors", Request("GetList"));
            IMonitor second = client.Platform.MonitorObserver.AvailableMonitors[1];
            string wanted = second.UniqueName + " Standard";
            Assert.Equal(new[] { client.Platform.MonitorObserver.AvailableMonitors[0].UniqueName + " Standard", wanted }, list.Cast<string>());

            Assert.Equal("EnumChartBool_Set", Call("CmdMonitors", Request("SetActiveProfile", "MonitorId", wanted)));
            Assert.Equal(wanted, Call("CmdMonitors", Request("GetActiveProfile")));
            Assert.Same(second, client.Monitor);

            Assert.Equal("EnumChartBool_Set", Call("CmdMonitors", Request("SetSRGBProfile")));
            // Skip(128) leaves out the 128-byte ICC header, so only the tag table and tag data
            // must match the sRGB profile that ICC_Creator builds.
            Assert.Equal(ICC_Creator.ICC_FromCMD(ICC_Creator.Get_sRGB_ICC_Struct()).GetBytes().Skip(128), second.CurrentICC_Bytes.Skip(128));
            // Key 1 selects the first monitor's Standard profile again for the other tests that
            // share this client.
            client.Platform.MonitorObserver.SetMonitorAndProfile(1);
        }

        [Fact]
        public void CmdLutSetsAndGetsTheDisplaysRamp()
        {
            // Set takes three int arrays. Get must return them, and the display's Blue channel
            // must hold the same values as ushorts.
            Assert.Equal("EnumChartBool_Set", Call("CmdLut", Request("Set", "Red_Lut", Channel(100), "Green_Lut", Channel(101), "Blue_Lut", Channel(102))));

            var ramp = (XmlRpcStruct)Call("CmdLut", Request("Get"));
            Assert.Equal(Channel(101), ramp["Green_Lut"]);
            Assert.Equal(Channel(102).Select(v => (ushort)v), client.Monitor.UserGammaRamp.Blue);
        }

        [Fact]
        public void CmdIccStoresUploadsResetsAndTheLoadedLut()
        {
            Assert.Equal("EnumChartBool_Set", Call("CmdIcc", IccData(0.375)));
            byte[] stored = (byte[])Select(client.Displays.Database, "SELECT * FROM ICCs WHERE ICC_DataID=@value", Profile.ICC_ID)["ICC_Data"];
            // S15 reads an s15Fixed16 number. The rXYZ tag's data starts with a 4-byte type and 4
            // reserved bytes, so the X value sits at offset 8.
            Assert.Equal(0.375, IccProfileTests.S15(stored, IccProfileTests.Tag(stored, "rXYZ") + 8), 4);
            Assert.Equal(stored, client.Monitor.CurrentICC_Bytes);

            Assert.Equal("EnumChartBool_Set", Call("CmdIcc", Request("Reset")));
            // After Reset, the stored ICC row's version column reads 4.3.
            Assert.Equal(4.3, Select(client.Displays.Database, "SELECT * FROM ICCs WHERE ICC_DataID=@value", Profile.ICC_ID)["ICC_Version"]);

            // Only Red is set in this ramp. VcgtUpdateFromRam must copy the display's ramp into
            // the LUTs row under RampID, which RAMP(byte[]) then parses back.
            client.Monitor.SetUserGammaRamp(new RAMP { Red = Channel(3).Select(v => (ushort)v).ToArray() });
            Assert.Equal("EnumChartBool_Set", Call("CmdIcc", Request("VcgtUpdateFromRam")));
            var lut = new RAMP((byte[])Select(client.Displays.Database, "SELECT * FROM LUTs WHERE LUT_DataID=@value", Profile.RampID)["LUT_Data"]);
            Assert.Equal(client.Monitor.UserGammaRamp.Red, lut.Red);
        }

        [Fact]
        public void CmdDdcReadsAndSetsVCPValues()
        {
            Assert.StartsWith("(prot(monitor)", (string)Call("CmdDdc", Request("GetCaps")));
            // Defaults are stored before SetValue; the GetValue answer below is expected to report
            // a default of 70.
            client.Monitor.MonitorDDC.CreateDefaultDDC();

            Assert.Equal("EnumChartBool_Set", Call("CmdDdc", Request("SetValue", "Name", 0x12, "Value", 42.0)));
            var value = (XmlRpcStruct)Call("CmdDdc", Request("GetValue", "Name", 0x12));
            Assert.Equal(new Dictionary<string, string> { { "val", "42" }, { "min", "0" }, { "max", "100" }, { "inc", "1" }, { "default", "70" } },
                value.Keys.Cast<string>().ToDictionary(k => k, k => (string)value[k]));
            // VCP code 0x12 is 18 in decimal, the form used in the VCP_Vals query, so the set
            // value is also stored for the current profile.
            Assert.Equal(42, Select(client.Displays.Database, "SELECT * FROM VCP_Vals WHERE ProfileID=@value AND VCP_Code=18", Profile.ProfileID)["VCP_Val"]);

            // The unknown code 0x99 answers the error string rather than a struct.
            Assert.Equal("EnumChartBool_Error", Call("CmdDdc", Request("GetValue", "Name", 0x99)));
        }

        [Fact]
        public void SetGenSetsEachPatternKindAndTitling()
        {
            var window = new XmlRpcStruct { { "Pattern", "Window" }, { "Style", "Constant Size" }, { "Size", "5" }, { "Color_Red", "255" }, { "Color_Green", "128" }, { "Color_Blue", "0" } };
            Assert.Equal("EnumChartBool_Set", Call("SetGen", window));
            var rgb = (RGB_SourcePattern)client.Platform.PatternSettings.CurrentPattern;
            Assert.Equal(new[] { 255, 128, 0, 5 }, new[] { rgb.RedLevel, rgb.GreenLevel, rgb.BlueLevel, rgb.WindowSize });

            window["Style"] = "Constant APL";
            window["APL"] = "50";
            Call("SetGen", window);
            // With the Constant APL style, WindowSize no longer follows Size; APL 50 is expected
            // to give 150.
            Assert.Equal(150, client.Platform.PatternSettings.CurrentPattern.WindowSize);

            var gradient = new XmlRpcStruct { { "Pattern", "Gradient" }, { "Steps", 11 }, { "Splits", 2 } };
            foreach (string end in new[] { "StartColor", "EndColor" })
                foreach (string colour in new[] { "_Red", "_Green", "_Blue" })
                    gradient[end + colour] = end == "EndColor" ? 255 : 0;
            Call("SetGen", gradient);
            var ramp = (GradientPattern)client.Platform.PatternSettings.CurrentPattern;
            // Gradient ends are set per channel, with start 0 and end 255, and End_Blue is read
            // back as 255.
            Assert.Equal(new[] { 11, 2, 255 }, new[] { ramp.Steps, ramp.Splits, ramp.End_Blue });

            var metaCommands = new Dictionary<string, string>
            {
                { "Brightness", "BRIGHTNESS" },
                { "user_pattern__Ramp", "X_USERRamp" }, { "tg18-tg18-qc", "X_USERTG18_QC" }
            };
            foreach (var pattern in metaCommands)
            {
                Call("SetGen", new XmlRpcStruct { { "Pattern", pattern.Key } });
                Assert.Equal(pattern.Value, client.Platform.PatternSettings.CurrentPattern.MetaCommand);
            }

            Assert.Equal("EnumChartBool_Set", Call("SetGen", new XmlRpcStruct { { "OutputTitling", "Name" } }));
            Assert.True(client.Platform.PatternSettings.Titling);
            // A struct with no recognised member answers EnumChartBool_Error.
            Assert.Equal("EnumChartBool_Error", Call("SetGen", new XmlRpcStruct { { "Nothing", "here" } }));
        }

        [Fact]
        public void CmdVForgeAsksForThePatternWindowAndSetsGeneratorOptions()
        {
            var requests = new List<PatternWindowRequest>();
            // The list is locked both in the handler and in the wait below, so adds and reads
            // never overlap.
            client.Platform.PatternWindowRequested += (s, request) => { lock (requests) requests.Add(request); };

            Assert.Equal("EnumChartBool_Set", Call("CmdVForge", Request("On")));
            Assert.Equal("EnumChartBool_Set", Call("CmdVForge", Request("Off")));
            // With adds Request to the ICC data struct, so SetOutputColorspace carries red X 0.5,
            // which is later read from TargetICC_Profile.
            Assert.Equal("EnumChartBool_Set", Call("CmdVForge", IccData(0.5).With("Request", "SetOutputColorspace")));
            Assert.Equal("EnumChartBool_Set", Call("CmdVForge", Request("ICCEnable", "Parameter", "True")));
            Call("SetGen", new XmlRpcStruct { { "OutputTitling", "None" } });

            Assert.Equal(0.5, client.Platform.PatternSettings.TargetICC_Profile.Colorants[RGBW.Red].X, 4);
            var options = ((object[])Call("GetGenOptions")).Cast<XmlRpcStruct>().ToArray();
            Assert.Equal(11, options.Length);
            // Of the 11 option structs, index 9 holds ICC_Enabled and OutputTitling, reflecting
            // the ICCEnable and SetGen calls above.
            Assert.Equal("On", options[9]["ICC_Enabled"]);
            Assert.Equal("None", options[9]["OutputTitling"]);
            var version = (XmlRpcStruct)((object[])Call("GetVforgeVersion"))[0];
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", (string)version["Software"]);
            // SpinUntil waits up to 5 s for both window requests; if it times out, the next assert
            // fails on the list's contents.
            System.Threading.SpinWait.SpinUntil(() => { lock (requests) return requests.Count == 2; }, 5000);
            Assert.Equal(new[] { PatternWindowRequest.Show, PatternWindowRequest.Hide }, requests.ToArray());
        }

        [Fact]
        public void CmdLicenseAnswersTheFingerprintAndRefusesKeys()
        {
            var fingerprint = (XmlRpcStruct)Call("CmdLicense", Request("GetFingerprint"));
            Assert.Equal("6F0C1A52-8D3E-4B7A-9C21-5E4D3B2A1F09", fingerprint["Fingerprint"]);
            // UnlockP is 0 before the key and stays 0 after it, and Licensing.Unlocked stays
            // false, so the key is refused.
            Assert.Equal(0, fingerprint["UnlockP"]);

            var key = (XmlRpcStruct)Call("CmdLicense", Request("SetUnlockKey", "Key", "6F0C1A52#ABCDEFGH-1234"));
            Assert.Equal(0, key["UnlockP"]);
            Assert.False(client.Platform.Licensing.Unlocked);
        }

        [Fact]
        public void HdrValuesAreSetAndReadBack()
        {
            var status = (object[])Call("CmdCheckHDRStatus", Request("Get"));
            Assert.Equal("True", ((XmlRpcStruct)status[0])["HDR_Status"]);
            // The values come in triples of request suffix, answer key and value. For example, the
            // first sends SetHdrEotf with HdrEotf = 2, then expects GetHdrEotf to answer HdrEotf =
            // 2.
            var values = new object[] { "Eotf", "HdrEotf", 2, "Primaries", "HdrPrimaries", 1, "WhitePoint", "HdrWhitePoint", 3,
                "MinL", "HdrMinLuminance", 0.005, "MaxL", "HdrMaxLuminance", 1000.0, "MaxCll", "HdrMaxCll", 800.0, "MaxFall", "HdrMaxFall", 400.0 };
            for (int i = 0; i < values.Length; i += 3)
            {
                string name = "Hdr" + values[i];
                Assert.Equal("EnumChartBool_Set", Call("CmdHDRParams", Request("Set" + name, name, values[i + 2])));
                var answer = (XmlRpcStruct)((object[])Call("CmdHDRParams", Request("Get" + name)))[0];
                // Equal on boxed objects also compares the type, so ints must come back as ints
                // and doubles as doubles.
                Assert.Equal(values[i + 2], answer[values[i + 1]]);
            }
        }

        [Fact]
        public void AnUnknownRequestAnswersItsEmptyResult()
        {
            // Each command answers its own empty form for an unknown request: CmdLut an empty
            // struct, CmdMonitors an empty array.
            Assert.Empty((XmlRpcStruct)Call("CmdLut", Request("Bogus")));
            Assert.Empty((object[])Call("CmdMonitors", Request("Bogus")));
        }
    }

    internal static class XmlRpcStructExtensions
    {
        /// <summary>
        /// Sets the key on the given struct itself and returns that struct, so a call can be
        /// chained inline.
        /// </summary>
        public static XmlRpcStruct With(this XmlRpcStruct values, string key, object value)
        {
            values[key] = value;
            return values;
        }
    }
}
