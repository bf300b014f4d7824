/*
 * Stands in for a real display with fixed answers: "No Monitor" as its name, empty strings, -1 ids
 * and empty bounds. Its one profile and its DDC object refuse every change by returning false or
 * doing nothing. Its gamma ramps are both a linear identity ramp, so code that reads or applies
 * them without checking for a real monitor gets a neutral result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ClientPlatform
{
    /// <summary>
    /// Stands for "no monitor" so the observer always has one: its profile and DDC controls do
    /// nothing.
    /// </summary>
    public class NullMonitor : IMonitor
    {
        /// <summary>
        /// Created once in the constructor, so Profiles and CurrentProfile always hand out this
        /// same instance.
        /// </summary>
        private readonly NullProfile _Profile;

        public NullMonitor()
        {
            _Profile = new NullProfile(this);
        }

        public string Name { get { return "No Monitor"; } }
        public string UniqueName { get { return Name; } }
        public string Manufacturer { get { return ""; } }
        public string SerialNumber { get { return ""; } }
        public string OsName { get { return ""; } }
        public bool UsingEDID { get { return false; } }
        public string PnPID { get { return ""; } }
        public string DeviceID { get { return ""; } }
        /// <summary>
        /// -1 here matches the NullProfile's ProfileID of -1.
        /// </summary>
        public int MonitorID { get { return -1; } }
        public Rectangle MonitorBounds { get { return Rectangle.Empty; } }
        public IMonitorDDCSupport MonitorDDC { get; } = new NullDDC();
        /// <summary>
        /// Returns null, unlike the other reference members, so callers must check it before use.
        /// </summary>
        public IMonitorDBStore MonitorDB { get { return null; } }
        public bool bDisableICC { get; set; }
        /// <summary>
        /// Built once by RAMP.Linear, where entry i is i * 257, so 255 gives 65535. UserGammaRamp
        /// returns this same object, and SetUserGammaRamp discards the ramp it is given.
        /// </summary>
        public IRamp DefaultGammaRamp { get; } = RAMP.Linear();
        public IRamp UserGammaRamp { get { return DefaultGammaRamp; } }
        public void SetUserGammaRamp(IRamp ramp) { }
        public byte[] CurrentICC_Bytes { get; set; }
        /// <summary>
        /// Builds a new one-element array on each call, so changing the returned array affects no
        /// later call.
        /// </summary>
        public IMonitorProfileDBStore[] Profiles { get { return new IMonitorProfileDBStore[] { _Profile }; } }
        /// <summary>
        /// The setter discards its value, so the current profile can never change.
        /// </summary>
        public IMonitorProfileDBStore CurrentProfile { get { return _Profile; } set { } }
        public void AddProfile(string name) { }
        public bool DeleteCurrentProfile() { return false; }
        public event EventHandler LutChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read-only profile with id -1. Rename, every save and SetICC have no effect, and the save
        /// and rename calls report failure with false. Select and SelectFromRestore apply nothing,
        /// whatever applyDDC is.
        /// </summary>
        private class NullProfile : IMonitorProfileDBStore
        {
            public NullProfile(IMonitor parent) { Parent = parent; }
            public IMonitor Parent { get; private set; }
            public int ProfileID { get { return -1; } }
            public string Name { get { return "None"; } }
            public bool IsReadonly { get { return true; } }
            public bool Rename(string newName) { return false; }
            public bool Save() { return false; }
            public bool SaveRamp() { return false; }
            public bool SaveDDC_Val(byte vcpCode, IMonitorDDCSupport ddcObj) { return false; }
            public void SetICC(ICC_Profile newProfile) { }
            public void Select(bool applyDDC) { }
            public void SelectFromRestore(bool applyDDC) { }
        }

        /// <summary>
        /// Reports DDC as unsupported, disabled and unreliable, with an empty capability string and
        /// no VCP codes. GetLLCapVals returns false without touching its ref arguments, so callers
        /// keep whatever values they passed in.
        /// </summary>
        private class NullDDC : IMonitorDDCSupport
        {
            public void InitializeDDC_Enabled(bool enabled) { }
            public bool Reliable { get { return false; } }
            public bool DDC_Enabled { get { return false; } }
            public bool DDC_Supported { get { return false; } }
            public bool DDC_DefaultsSet { get { return false; } }
            public void CreateDefaultDDC() { }
            public string Capabilities { get { return ""; } }
            public VCP_Description VCP_Description { get; } = new VCP_Description();
            public ICollection<byte> ExcludedCaps { get; } = new List<byte>();
            public bool GetLLCapVals(byte vcpCode, ref ushort val, ref ushort max, ref ushort flags, ref ushort min) { return false; }
            public bool SetCapValue(byte vcpCode, ushort value) { return false; }
            public void RestoreCapValues(Dictionary<int, int> capValues) { }
            public event EventHandler DDC_ValsChanged;
        }
    }
}
