using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
// registry calls for the extra EDID data
using Microsoft.Win32;
// manangement class for WMI access
using System.Management.Instrumentation;
using System.Management;

namespace ClientPlatform.WindowsClientPlatform
{
    /// <summary>
    /// Identity data for one monitor as read from its EDID block in the registry.
    /// </summary>
    public class EDID_DisplayDetails : IEDID_Info
    {
        public byte[] RawEDID { get; private set; }
        public string PnPID { get; set; }
        public string SerialNumber { get; set; }
        public UInt32 SerialNumberInt { get; set; }
        public string Model { get; set; }
        public string MonitorID { get; set; }
        public string Manufacturer { get; set; }
        public String DriverKey { get; set; }
        public int Year { get; set; }
        public int Week { get; set; }

        public EDID_DisplayDetails(byte[] rawEDID, string sPnPID, string sSerialNumber, UInt32 sSerialInt, string sModel, string sMonitorID, string sManufacturer, int sYear, int sWeek, string driverKey)
        {
            this.RawEDID = rawEDID;
            this.PnPID = sPnPID;
            this.SerialNumber = sSerialNumber;
            this.SerialNumberInt = sSerialInt;
            this.Model = sModel;
            this.MonitorID = sMonitorID;
            this.DriverKey = driverKey;
            this.Year = sYear;
            this.Week = sWeek;
            this.Manufacturer = sManufacturer;
        }

        /// <summary>
        /// Reads every EDID under Enum\DISPLAY, including entries for monitors that are no longer
        /// connected; callers match them to live devices.
        /// </summary>
        [ManagementEnumerator]
        public static List<EDID_DisplayDetails> GetMonitorDetails()
        {
            var edids = new List<EDID_DisplayDetails>();
            RegistryKey rkParent = Registry.LocalMachine;
            bool openFailed = false;

            // A failed open sets openFailed and an empty list is returned instead of throwing.
            try { rkParent = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\DISPLAY"); }
            catch { openFailed = true; }

            if (!openFailed & rkParent != null)
            {
                foreach (string sName in rkParent.GetSubKeyNames())
                {
                    RegistryKey rkSub = rkParent.OpenSubKey(sName);
                    if (rkSub != null)
                    {
                        foreach (string sSubName in rkSub.GetSubKeyNames())
                        {
                            RegistryKey rkTarget = rkSub.OpenSubKey(sSubName);
                            if (rkTarget != null)
                            {
                                string[] subKeyNames = rkTarget.GetSubKeyNames();
                                string[] regValues = rkTarget.GetValueNames();
                                // Stays empty when no Driver value exists; any device key contains
                                // an empty string, so such entries can match on PnP id alone.
                                string driverKey = "";
                                if (regValues.Contains("Driver"))
                                {      
                                    driverKey = rkTarget.GetValue("Driver").ToString();
                                }
                                if (subKeyNames.Contains("Device Parameters"))
                                {
                                    RegistryKey dParam = rkTarget.OpenSubKey("Device Parameters");
                                    string sSerial = "";
                                    uint sInt = 0;
                                    string sModel = "";
                                    string manufact = "";
                                    int yearOfManufacture = 0;
                                    int weekOfManufacture = 0;
                                    // An 18-byte descriptor begins with three zero bytes and a tag
                                    // byte; these strings find the 0xFF and 0xFC tags.
                                    string serialNumberIdent = new string(new char[] { (char)0x0, (char)0x0, (char)0x0, (char)0xFF });
                                    string monitorNameIdent = new string(new char[] { (char)0x0, (char)0x0, (char)0x0, (char)0xFC });

                                    byte[] rawEDID = dParam.GetValue("EDID") as byte[];

                                    if (rawEDID != null)
                                    {
                                        // Convert from edi structure (Integer Values) into Actual week and year of manufacturere 
                                        weekOfManufacture = rawEDID[16];
                                        // EDID stores the year as an offset from 1990, e.g. byte
                                        // 17 = 25 gives 2015.
                                        yearOfManufacture = rawEDID[17] + 1990;
                                        // monitor Identification grab EDID Block Description 8th and 9th bytes must be pulled together 
                                        UInt16 manufCode = (UInt16)((rawEDID[8] << 8) + rawEDID[9]);
                                        // serial number, stored least significant byte first
                                        sInt = (uint)(rawEDID[12] + (rawEDID[13] << 8) + (rawEDID[14] << 16) + (rawEDID[15] << 24));
                                        manufact = DecodeManufacturer(manufCode);

                                        // checking bytes from 54-125 for the blocks we need. Monitor Name and Serial Number.
                                        // Latin-1 turns each byte into the char of the same value, whatever the
                                        // system's code page, so the 0xFF and 0xFC tags are found.
                                        System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding(28591);
                                        foreach (string identifier in new string[] { latin1.GetString(rawEDID, 54, 18),
                                                                                     latin1.GetString(rawEDID, 72, 18),
                                                                                     latin1.GetString(rawEDID, 90, 18),
                                                                                     latin1.GetString(rawEDID, 108, 18) })
                                        {
                                            // If there is a String of data with a 0xFF as a descriptor we have the Serial Number.
                                            if (identifier.Contains(serialNumberIdent))
                                            {
                                                // Text starts after the 4-byte descriptor header;
                                                // padding zeros are dropped and whitespace trimmed.
                                                sSerial = identifier.Substring(4).Replace("\0", "").Trim();
                                            }
                                            // If there is a String of data with a 0xFC as a descriptor we have the Monitor Name.
                                            if (identifier.Contains(monitorNameIdent))
                                            {
                                                sModel = identifier.Substring(4).Replace("\0", "").Trim();
                                            }

                                        }
                                    }
                                    if (rawEDID != null)
                                    {
                                        // The instance key name becomes PnPID and the vendor-model
                                        // key name becomes MonitorID.
                                        var monitorEDID = new EDID_DisplayDetails(rawEDID, sSubName, sSerial, sInt, sModel, sName, manufact, yearOfManufacture, weekOfManufacture, driverKey);
                                        edids.Add(monitorEDID);
                                        //byte comparison debug
                                        string bytes = string.Join<byte>(",", rawEDID);
                                        AppLogger.WriteDebugMessage(null, "RawEDID Length " + rawEDID.Length + ", bytes: " + bytes);
                                    }
                                    dParam.Close();
                                }
                                rkTarget.Close();
                            }
                        }
                        rkSub.Close();
                    }
                }
                rkParent.Close();
            }

            return edids;
        }

        public static List<EDID_DisplayDetails> GetMonitorDetailsList()
        {
            var displayList = new List<EDID_DisplayDetails>();

            var displays = GetMonitorDetails();
            foreach (var display in displays)
            {
                if (display != null)
                {
                    displayList.Add(display);
                }
            }

            return displayList;
        }




        /// <summary>
        /// Each 5-bit value 1 to 26 maps to A to Z by adding 64, e.g. 1 gives 'A'.
        /// </summary>
        private static string DecodeManufacturer(ushort manufacturerCode)
        {
            int alpha1;
            int alpha2;
            int alpha3;
            int alphaBase = 64;

            // Bits 0-4 are the third letter, 5-9 the second, 10-14 the first.
            alpha3 = manufacturerCode & 0x1F;
            alpha2 = (manufacturerCode >> 5) & 0x1F;
            alpha1 = (manufacturerCode >> 10) & 0x1F;

            return "" + (char)(alphaBase + alpha1) + (char)(alphaBase + alpha2) + (char)(alphaBase + alpha3);
        }


        /// <summary>
        /// True when both arrays are the same instance, or have equal length and equal elements by
        /// the default comparer.
        /// </summary>
        private static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            if (ReferenceEquals(a1, a2))
            {
                return true;
            }
            if (a1 == null || a2 == null)
            {
                return false;
            }
            if (a1.Length != a2.Length)
            {
                return false;
            }
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i], a2[i]))
                {
                    return false;
                }
            }
            return true;
        }

    }


        // stuff for getting the information from the Device properties 
    public class SetupAPI_Info  
    {
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint Property, out uint PropertyRegDataType, byte[] PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize);


        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("Setupapi", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiOpenDevRegKey(IntPtr hDeviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int scope, int hwProfile, int parameterRegistryValueKind, int samDesired);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint RegEnumValue(IntPtr hKey, uint dwIndex, System.Text.StringBuilder lpValueName, ref uint lpcValueName, IntPtr lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

        private enum SetupDiGetDeviceRegistryPropertyEnum : uint
        {
            SPDRP_DEVICEDESC = (0x00000000),  // DeviceDesc (R/W)
            SPDRP_HARDWAREID = (0x00000001),  // HardwareID (R/W)
            SPDRP_COMPATIBLEIDS = (0x00000002),  // CompatibleIDs (R/W)
            SPDRP_UNUSED0 = (0x00000003),  // unused
            SPDRP_SERVICE = (0x00000004),  // Service (R/W)
            SPDRP_UNUSED1 = (0x00000005),  // unused
            SPDRP_UNUSED2 = (0x00000006),  // unused
            SPDRP_CLASS = (0x00000007),  // Class (R--tied to ClassGUID)
            SPDRP_CLASSGUID = (0x00000008),  // ClassGUID (R/W)
            SPDRP_DRIVER = (0x00000009),  // Driver (R/W)
            SPDRP_CONFIGFLAGS = (0x0000000A),  // ConfigFlags (R/W)
            SPDRP_MFG = (0x0000000B),  // Mfg (R/W)
            SPDRP_FRIENDLYNAME = (0x0000000C),  // FriendlyName (R/W)
            SPDRP_LOCATION_INFORMATION = (0x0000000D),  // LocationInformation (R/W)
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = (0x0000000E),  // PhysicalDeviceObjectName (R)
            SPDRP_CAPABILITIES = (0x0000000F),  // Capabilities (R)
            SPDRP_UI_NUMBER = (0x00000010),  // UiNumber (R)
            SPDRP_UPPERFILTERS = (0x00000011),  // UpperFilters (R/W)
            SPDRP_LOWERFILTERS = (0x00000012),  // LowerFilters (R/W)
            SPDRP_BUSTYPEGUID = (0x00000013),  // BusTypeGUID (R)
            SPDRP_LEGACYBUSTYPE = (0x00000014),  // LegacyBusType (R)
            SPDRP_BUSNUMBER = (0x00000015),  // BusNumber (R)
            SPDRP_ENUMERATOR_NAME = (0x00000016),  // Enumerator Name (R)
            SPDRP_SECURITY = (0x00000017),  // Security (R/W, binary form)
            SPDRP_SECURITY_SDS = (0x00000018),  // Security (W, SDS form)
            SPDRP_DEVTYPE = (0x00000019),  // Device Type (R/W)
            SPDRP_EXCLUSIVE = (0x0000001A),  // Device is exclusive-access (R/W)
            SPDRP_CHARACTERISTICS = (0x0000001B),  // Device Characteristics (R/W)
            SPDRP_ADDRESS = (0x0000001C),  // Device Address (R)
            SPDRP_UI_NUMBER_DESC_FORMAT = (0X0000001D),  // UiNumberDescFormat (R/W)
            SPDRP_DEVICE_POWER_DATA = (0x0000001E),  // Device Power Data (R)
            SPDRP_REMOVAL_POLICY = (0x0000001F),  // Removal Policy (R)
            SPDRP_REMOVAL_POLICY_HW_DEFAULT = (0x00000020),  // Hardware Removal Policy (R)
            SPDRP_REMOVAL_POLICY_OVERRIDE = (0x00000021),  // Removal Policy Override (RW)
            SPDRP_INSTALL_STATE = (0x00000022),  // Device Install State (R)
            SPDRP_LOCATION_PATHS = (0x00000023),  // Device Location Paths (R)
            SPDRP_BASE_CONTAINERID = (0x00000024),  // Base ContainerID (R)
        }

        // a lot of the rest is just windows stuff
        // Structs
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;    // DEVINST handle
            public uint Reserved;
        }


        // Constructor
        public SetupAPI_Info(DISPLAY_DEVICE deviceInfo)
        { }
        
    }
}
