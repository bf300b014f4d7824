using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace ClientPlatform
{
    /// <summary>
    /// One display: its identity, gamma ramp, DDC/CI controls, ICC profile and stored profiles.
    /// </summary>
    public interface IMonitor : INotifyPropertyChanged
    {
        string Name { get; }
        /// <summary>
        /// The name, told apart from other monitors of the same name.
        /// </summary>
        string UniqueName { get; }
        string Manufacturer { get; }
        string SerialNumber { get; }
        /// <summary>
        /// The display's name in the operating system, e.g. \\.\DISPLAY1.
        /// </summary>
        string OsName { get; }
        bool UsingEDID { get; }
        string PnPID { get; }
        string DeviceID { get; }
        /// <summary>
        /// The monitor's record in the profile database.
        /// </summary>
        int MonitorID { get; }
        Rectangle MonitorBounds { get; }
        IMonitorDDCSupport MonitorDDC { get; }
        IMonitorDBStore MonitorDB { get; }
        bool bDisableICC { get; set; }
        IRamp DefaultGammaRamp { get; }
        IRamp UserGammaRamp { get; }
        void SetUserGammaRamp(IRamp ramp);
        byte[] CurrentICC_Bytes { get; set; }
        IMonitorProfileDBStore[] Profiles { get; }
        IMonitorProfileDBStore CurrentProfile { get; set; }
        void AddProfile(string name);
        bool DeleteCurrentProfile();
        event EventHandler LutChanged;
    }

    /// <summary>
    /// A monitor's DDC/CI controls (VCP codes).
    /// </summary>
    public interface IMonitorDDCSupport
    {
        void InitializeDDC_Enabled(bool enabled);
        bool Reliable { get; }
        bool DDC_Enabled { get; }
        bool DDC_Supported { get; }
        bool DDC_DefaultsSet { get; }
        void CreateDefaultDDC();
        /// <summary>
        /// The monitor's capability string.
        /// </summary>
        string Capabilities { get; }
        VCP_Description VCP_Description { get; }
        ICollection<byte> ExcludedCaps { get; }
        bool GetLLCapVals(byte vcpCode, ref ushort val, ref ushort max, ref ushort flags, ref ushort min);
        bool SetCapValue(byte vcpCode, ushort value);
        void RestoreCapValues(Dictionary<int, int> capValues);
        event EventHandler DDC_ValsChanged;
    }

    /// <summary>
    /// The VCP codes a capability string lists.
    /// </summary>
    public class VCP_Description
    {
        public List<VCP_Item> HexDecoded { get; } = new List<VCP_Item>();
    }

    public class VCP_Item
    {
        /// <summary>
        /// The VCP code in decimal, e.g. "16" for 0x10.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A monitor's record in the profile database.
    /// </summary>
    public interface IMonitorDBStore
    {
        int MonitorID { get; }
        ReadOnlyCollection<IMonitorProfileDBStore> Profiles { get; }
        IMonitorProfileDBStore CurrentProfile { get; }
        void SetActiveProfile(int profileID);
        bool CreateProfile(string profileName, bool readOnly, out IMonitorProfileDBStore createdProfile);
        bool DeleteCurrentProfile();
        Dictionary<int, int> GetDefaultDDC();
        Dictionary<int, int> GetIncrementDDC();
        void SetDefaultDDC(Dictionary<int, int> defaultVals, Dictionary<int, int> incrementVals);
        void GetDisableICCFlag(out int bDisableICC);
    }

    /// <summary>
    /// One stored profile of a monitor: its LUT, ICC profile and DDC values.
    /// </summary>
    public interface IMonitorProfileDBStore
    {
        int ProfileID { get; }
        string Name { get; }
        bool IsReadonly { get; }
        IMonitor Parent { get; }
        bool Rename(string newName);
        bool Save();
        bool SaveRamp();
        bool SaveDDC_Val(byte vcpCode, IMonitorDDCSupport ddcObj);
        void SetICC(ICC_Profile newProfile);
        void Select(bool applyDDC);
        void SelectFromRestore(bool applyDDC);
    }

    public interface IClientDBProvider
    {
        IMonitorDBStore GetMonitorDBEntry(IMonitor monitor, out int monitorID);
    }

    /// <summary>
    /// A monitor's identity as its EDID gives it.
    /// </summary>
    public interface IEDID_Info
    {
        string PnPID { get; }
        string SerialNumber { get; }
        string Model { get; }
        string Manufacturer { get; }
    }

    /// <summary>
    /// What drives the client over the network; stopped when the bootstrapper is disposed.
    /// </summary>
    public interface INetworkClient
    {
        void Stop();
    }

    public interface ICalLogWriter
    {
        void WriteLine(string message);
    }
}
