using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CL3EventAggregator;
using CL3EventAggregator.Events;

namespace ClientPlatform.WindowsClientPlatform
{
    /// <summary>
    /// One Windows display: identity from its EDID (else its display device), gamma ramp through
    /// gdi32, DDC/CI through dxva2, ICC profile through mscms, and its profiles in the database.
    /// </summary>
    public class Monitor : NotifyingObject, IMonitor, IMonitorDDCSupport
    {
        /// <summary>
        /// VCP codes a profile neither stores nor restores: actions such as factory reset, and
        /// read-only or input and power codes.
        /// </summary>
        private static readonly byte[] NotProfileCodes = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x08, 0x0A, 0x0B, 0x52, 0x60, 0xAC, 0xAE, 0xB2, 0xB6, 0xC0, 0xC6, 0xC8, 0xC9, 0xCA, 0xD6, 0xDF };

        private readonly IMonitorDBStore _Store;
        private readonly IntPtr _PhysicalMonitor;
        private bool _bDisableICC;
        private byte[] _CurrentICC_Bytes;

        public event EventHandler LutChanged;
        public event EventHandler DDC_ValsChanged;

        public Monitor(IClientDBProvider dbProvider, MonitorInitInfo initInfo, bool selectProfile)
        {
            DeviceID = initInfo.CurrentDevice.DeviceID;
            OsName = initInfo.DisplayInfo.DeviceName;
            RectStruct area = initInfo.DisplayInfo.MonitorArea;
            // MonitorArea holds edges, not a size. For example, Left 1920 and Right 3840 give a
            // width of 1920.
            MonitorBounds = new Rectangle(area.Left, area.Top, area.Right - area.Left, area.Bottom - area.Top);
            IEDID_Info edid = initInfo.EDID;
            UsingEDID = edid != null;
            // The device string is used when there is no EDID, or when the EDID gives an empty
            // model.
            Name = UsingEDID && edid.Model != "" ? edid.Model : initInfo.CurrentDevice.DeviceString;
            Manufacturer = UsingEDID ? edid.Manufacturer : "";
            SerialNumber = UsingEDID ? edid.SerialNumber : "";
            PnPID = UsingEDID ? edid.PnPID : "";

            _PhysicalMonitor = GetPhysicalMonitor(initInfo.DisplayInfo.hMonitor);
            Capabilities = ReadCapabilities(_PhysicalMonitor);
            VCP_Description = ParseCapabilities(Capabilities);
            // A display counts as reliable only if its capability string lists at least one VCP
            // code. DDC starts enabled only in that case.
            Reliable = VCP_Description.HexDecoded.Count > 0;
            DDC_Enabled = Reliable;

            // The store reads the identity, DDC state and ramps above, so it is made last.
            int monitorID;
            _Store = dbProvider.GetMonitorDBEntry(this, out monitorID);
            MonitorID = monitorID;
            int disableICC;
            _Store.GetDisableICCFlag(out disableICC);
            // Only a stored value of exactly 1 disables ICC. Every other value leaves it enabled.
            _bDisableICC = disableICC == 1;
            if (selectProfile)
            {
                CurrentProfile.Select(true);
            }
        }

        #region Identity
        public string Name { get; private set; }

        public string UniqueName
        {
            get { return Name + " [" + DisplayName + "]"; }
        }

        /// <summary>
        /// The display's name without its device prefix, e.g. DISPLAY1.
        /// </summary>
        private string DisplayName
        {
            // The device prefix is stripped so the name can be used in UniqueName and as a file
            // name in CurrentICC_Bytes.
            get { return OsName.Replace(@"\\.\", ""); }
        }

        public string Manufacturer { get; private set; }
        public string SerialNumber { get; private set; }
        public string OsName { get; private set; }
        public bool UsingEDID { get; private set; }
        public string PnPID { get; private set; }
        public string DeviceID { get; private set; }
        public int MonitorID { get; private set; }
        public Rectangle MonitorBounds { get; private set; }
        #endregion

        #region Profiles
        public IMonitorDBStore MonitorDB
        {
            get { return _Store; }
        }

        public IMonitorProfileDBStore[] Profiles
        {
            // Each read returns a new array, so later changes to the store do not show in an array
            // already handed out.
            get { return _Store.Profiles.ToArray(); }
        }

        /// <summary>
        /// Setting a profile makes it the active one and selects it on the display.
        /// </summary>
        public IMonitorProfileDBStore CurrentProfile
        {
            get { return _Store.CurrentProfile; }
            set
            {
                // The profile must be made active first, because the next line selects whatever
                // the store reports as current.
                _Store.SetActiveProfile(value.ProfileID);
                _Store.CurrentProfile.Select(true);
                OnPropertyChanged("CurrentProfile");
            }
        }

        public void AddProfile(string name)
        {
            IMonitorProfileDBStore profile;
            // The new profile is not returned to the caller. CurrentProfile is raised as well as
            // Profiles so that bindings re-read both.
            _Store.CreateProfile(name, false, out profile);
            OnPropertyChanged("Profiles");
            OnPropertyChanged("CurrentProfile");
        }

        public bool DeleteCurrentProfile()
        {
            // The change notifications are raised even when nothing was deleted.
            bool deleted = _Store.DeleteCurrentProfile();
            OnPropertyChanged("Profiles");
            OnPropertyChanged("CurrentProfile");
            return deleted;
        }

        /// <summary>
        /// Setting it records the flag through DisableICCEvent; while it is set the display gets
        /// the identity ramp and selecting a profile leaves the display alone.
        /// </summary>
        public bool bDisableICC
        {
            get { return _bDisableICC; }
            set
            {
                _bDisableICC = value;
                // The flag is published before the ramp is reset. Clearing the flag does not
                // restore any ramp here.
                EventAggregator.Instance.Publish(new DisableICCEvent(value, MonitorID));
                if (value)
                {
                    SetUserGammaRamp(DefaultGammaRamp);
                }
                OnPropertyChanged("bDisableICC");
            }
        }

        /// <summary>
        /// The profile is written to a file of this display's under the ICC folder and associated
        /// with the display.
        /// </summary>
        public byte[] CurrentICC_Bytes
        {
            get { return _CurrentICC_Bytes; }
            set
            {
                string path = Path.Combine(AppPaths.CurrentPaths.Local_ICC_Path, DisplayName + ".icc");
                // The file is named after the display, so each write replaces that display's
                // previous file. If the write throws, the bytes are not kept.
                File.WriteAllBytes(path, value);
                // Because of the short-circuit, association is only tried after installation
                // succeeds. A failure of either step is only logged: the bytes are still kept and
                // the change is still raised.
                if (!InstallColorProfile(null, path) || !WcsAssociateColorProfileWithDevice(WCS_PROFILE_MANAGEMENT_SCOPE_CURRENT_USER, path, DeviceID))
                {
                    AppLogger.WriteDebugMessage(this, "Could not associate " + path + " with " + DeviceID);
                }
                _CurrentICC_Bytes = value;
                OnPropertyChanged("CurrentICC_Bytes");
            }
        }
        #endregion

        #region Gamma ramp
        public IRamp DefaultGammaRamp { get; } = RAMP.Linear();

        /// <summary>
        /// The ramp the display has loaded now.
        /// </summary>
        public IRamp UserGammaRamp
        {
            get
            {
                // gdi32 uses one buffer of three channels, each RAMP.Size long, in the order red,
                // green, blue.
                ushort[] ramp = new ushort[3 * RAMP.Size];
                IntPtr hdc = CreateDC("DISPLAY", OsName, null, IntPtr.Zero);
                bool read = GetDeviceGammaRamp(hdc, ramp);
                // The DC is released before the result is checked, so it is freed on both paths.
                DeleteDC(hdc);
                if (!read)
                {
                    // A failed read returns the identity ramp, so callers cannot tell it apart
                    // from a display that really has a linear ramp.
                    return DefaultGammaRamp;
                }
                var result = new RAMP();
                Array.Copy(ramp, 0, result.Red, 0, RAMP.Size);
                Array.Copy(ramp, RAMP.Size, result.Green, 0, RAMP.Size);
                Array.Copy(ramp, 2 * RAMP.Size, result.Blue, 0, RAMP.Size);
                return result;
            }
        }

        public void SetUserGammaRamp(IRamp ramp)
        {
            // The channels are joined in the same order UserGammaRamp reads them. Each channel
            // must hold RAMP.Size entries for the buffer to match.
            ushort[] data = ramp.Red.Concat(ramp.Green).Concat(ramp.Blue).ToArray();
            IntPtr hdc = CreateDC("DISPLAY", OsName, null, IntPtr.Zero);
            bool set = SetDeviceGammaRamp(hdc, data);
            DeleteDC(hdc);
            if (!set)
            {
                AppLogger.WriteDebugMessage(this, "The display refused the gamma ramp");
            }
            // LutChanged is raised even when the display refused the ramp.
            LutChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region DDC/CI
        public IMonitorDDCSupport MonitorDDC
        {
            get { return this; }
        }

        public void InitializeDDC_Enabled(bool enabled)
        {
            DDC_Enabled = enabled;
        }

        public bool Reliable { get; private set; }
        public bool DDC_Enabled { get; private set; }

        public bool DDC_Supported
        {
            // An empty string means there was no physical monitor, or the capability read failed.
            get { return Capabilities != ""; }
        }

        public bool DDC_DefaultsSet
        {
            get { return _Store.GetDefaultDDC().Count > 0; }
        }

        public string Capabilities { get; private set; }
        public VCP_Description VCP_Description { get; private set; }
        public ICollection<byte> ExcludedCaps { get; } = NotProfileCodes;

        /// <summary>
        /// Stores the display's present value of each code it lists as its defaults.
        /// </summary>
        public void CreateDefaultDDC()
        {
            var defaults = new Dictionary<int, int>();
            foreach (VCP_Item item in VCP_Description.HexDecoded)
            {
                // Names hold decimal text written by ParseCapabilities. A name above 255 makes
                // byte.Parse throw.
                byte code = byte.Parse(item.Name);
                ushort val = 0, max = 0, flags = 0, min = 0;
                // Codes the display will not report are left out, so the stored defaults can cover
                // fewer codes than the capability string lists.
                if (!ExcludedCaps.Contains(code) && GetLLCapVals(code, ref val, ref max, ref flags, ref min))
                {
                    defaults[code] = val;
                }
            }
            // Only defaults are recorded. The increment map is passed empty.
            _Store.SetDefaultDDC(defaults, new Dictionary<int, int>());
        }

        public bool GetLLCapVals(byte vcpCode, ref ushort val, ref ushort max, ref ushort flags, ref ushort min)
        {
            uint type, current, maximum;
            if (!GetVCPFeatureAndVCPFeatureReply(_PhysicalMonitor, vcpCode, out type, out current, out maximum))
            {
                return false;
            }
            // The reply carries no minimum, so min is always 0. Current and maximum values are cut
            // to 16 bits.
            val = (ushort)current;
            max = (ushort)maximum;
            flags = (ushort)type;
            min = 0;
            return true;
        }

        public bool SetCapValue(byte vcpCode, ushort value)
        {
            // DDC_ValsChanged is raised whether or not the display accepted the value.
            bool set = SetVCPFeature(_PhysicalMonitor, vcpCode, value);
            DDC_ValsChanged?.Invoke(this, EventArgs.Empty);
            return set;
        }

        public void RestoreCapValues(Dictionary<int, int> capValues)
        {
            // Keys are narrowed to a byte without a range check, so 0x110 would be sent as 0x10.
            // The result of each write is ignored, so one failure does not stop the rest.
            foreach (var cap in capValues.Where(c => !ExcludedCaps.Contains((byte)c.Key)))
            {
                SetVCPFeature(_PhysicalMonitor, (byte)cap.Key, (uint)cap.Value);
            }
            DDC_ValsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static IntPtr GetPhysicalMonitor(IntPtr hMonitor)
        {
            uint count;
            // A zero handle is returned both on failure and when there are no physical monitors.
            // Later DDC calls on it fail, which leaves Capabilities empty.
            if (!GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out count) || count == 0)
            {
                return IntPtr.Zero;
            }
            var monitors = new PHYSICAL_MONITOR[count];
            // Only the first physical monitor behind the HMONITOR is used.
            return GetPhysicalMonitorsFromHMONITOR(hMonitor, count, monitors) ? monitors[0].hPhysicalMonitor : IntPtr.Zero;
        }

        private static string ReadCapabilities(IntPtr physicalMonitor)
        {
            uint length;
            if (!GetCapabilitiesStringLength(physicalMonitor, out length))
            {
                return "";
            }
            // The builder's capacity is set to the reported length so the reply fits into it.
            var caps = new StringBuilder((int)length);
            return CapabilitiesRequestAndCapabilitiesReply(physicalMonitor, caps, length) ? caps.ToString() : "";
        }

        /// <summary>
        /// The codes of the capability string's vcp(...) list, e.g. "vcp(10 12 14(05 08))" gives
        /// 16, 18 and 20; the values in brackets after a code are passed over.
        /// </summary>
        private static VCP_Description ParseCapabilities(string caps)
        {
            var description = new VCP_Description();
            // The list is found case-insensitively. With no vcp( list, the description stays empty
            // and the display is not reliable.
            int start = caps.IndexOf("vcp(", StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return description;
            }
            int depth = 0;
            var code = new StringBuilder();
            // Reading starts just after the four characters "vcp(".
            foreach (char c in caps.Substring(start + 4))
            {
                // Hex digits count only at depth 0, so value lists in brackets after a code are
                // passed over.
                if (depth == 0 && Uri.IsHexDigit(c))
                {
                    code.Append(c);
                    continue;
                }
                // A code ends at the first character that is not a hex digit and is stored in
                // decimal, so "14" becomes "20". This flush happens before the bracket check, so a
                // code directly before ')' is not lost.
                if (code.Length > 0)
                {
                    description.HexDecoded.Add(new VCP_Item { Name = Convert.ToInt32(code.ToString(), 16).ToString() });
                    code.Clear();
                }
                if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) break;
            }
            return description;
        }
        #endregion

        #region Win32
        private const int WCS_PROFILE_MANAGEMENT_SCOPE_CURRENT_USER = 1;

        /// <summary>
        /// The layout matches the dxva2 PHYSICAL_MONITOR struct: a handle followed by a
        /// 128-character Unicode description.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PHYSICAL_MONITOR
        {
            public IntPtr hPhysicalMonitor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPhysicalMonitorDescription;
        }

        /// <summary>
        /// With Ansi, the call binds to CreateDCA, which takes the display name as 8-bit text.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern bool GetDeviceGammaRamp(IntPtr hdc, [Out] ushort[] lpRamp);

        [DllImport("gdi32.dll")]
        private static extern bool SetDeviceGammaRamp(IntPtr hdc, [In] ushort[] lpRamp);

        [DllImport("dxva2.dll")]
        private static extern bool GetNumberOfPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, out uint pdwNumberOfPhysicalMonitors);

        [DllImport("dxva2.dll")]
        private static extern bool GetPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, uint dwPhysicalMonitorArraySize, [Out] PHYSICAL_MONITOR[] pPhysicalMonitorArray);

        [DllImport("dxva2.dll")]
        private static extern bool GetCapabilitiesStringLength(IntPtr hMonitor, out uint pdwCapabilitiesStringLengthInCharacters);

        /// <summary>
        /// The capability string is ASCII, so Ansi marshalling fills the builder directly.
        /// </summary>
        [DllImport("dxva2.dll", CharSet = CharSet.Ansi)]
        private static extern bool CapabilitiesRequestAndCapabilitiesReply(IntPtr hMonitor, StringBuilder pszASCIICapabilitiesString, uint dwCapabilitiesStringLengthInCharacters);

        [DllImport("dxva2.dll")]
        private static extern bool GetVCPFeatureAndVCPFeatureReply(IntPtr hMonitor, byte bVCPCode, out uint pvct, out uint pdwCurrentValue, out uint pdwMaximumValue);

        [DllImport("dxva2.dll")]
        private static extern bool SetVCPFeature(IntPtr hMonitor, byte bVCPCode, uint dwNewValue);

        /// <summary>
        /// With Unicode, the calls bind to the wide versions of the mscms functions, which take
        /// paths and device IDs as UTF-16.
        /// </summary>
        [DllImport("mscms.dll", CharSet = CharSet.Unicode)]
        private static extern bool InstallColorProfile(string pMachineName, string pProfileName);

        [DllImport("mscms.dll", CharSet = CharSet.Unicode)]
        private static extern bool WcsAssociateColorProfileWithDevice(int scope, string pProfileName, string pDeviceName);
        #endregion
    }
}
