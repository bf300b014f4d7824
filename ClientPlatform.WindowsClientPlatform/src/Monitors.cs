/*
 * Builds the list of monitors the client works with by joining three Windows sources: monitor
 * rectangles and handles from EnumDisplayMonitors, EDID details read from the registry, and
 * monitor-level display device records from EnumDisplayDevices. GetMonitors walks the display
 * devices and pairs each one with the monitor entry whose name equals the device name minus its
 * monitor suffix. It attaches EDID data through GetEDID and wraps the three pieces in a
 * MonitorInitInfo. Nothing is cached, so every call queries Windows and the registry again, and
 * the remaining helpers only format debug text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ClientPlatform.WindowsClientPlatform
{
    public static class Monitors
    {
        // use the windows api interop to get a list of the monitors, and work
        // out available config options for the monitors (add extra info to EnumDisplayDevices)
        public static List<MonitorInitInfo> GetMonitors()
        {
            var monitorList = new List<MonitorInitInfo>();
            AppLogger.WriteDebugMessage(null, "****Monitor Detection Starting");
            // first get the list of windows API monitors
            var devScreens = Get_EnumDisplayMonitors_List();

            // then get the registry settings with monitor names/serial numbers etc
            var monitorDetails = EDID_DisplayDetails.GetMonitorDetailsList();

            // then get Display Device structs for the monitors
            var displayDevices = Get_EnumDisplayDevices_Monitors();

            MonitorInitInfo tempMonitor= null;

            // Each monitor-level display device adds at most one entry, so the result follows the
            // adapter order of Get_EnumDisplayDevices_Monitors. A device with no matching
            // EnumDisplayMonitors entry is dropped.
            foreach (var displayDevice in displayDevices)
            {
                if (tempMonitor == null)
                {
                    // A monitor device name such as \\.\DISPLAY1\Monitor0 becomes \\.\DISPLAY1,
                    // the adapter name that GetMonitorInfo reports. Only the Monitor0 suffix is
                    // removed, which matches the enumeration, since it asks each adapter for
                    // monitor index 0 only.
                    var matchString = displayDevice.DeviceName.Replace("\\Monitor0", "");
                    var devScreen = devScreens.FirstOrDefault(DisplayInfo => DisplayInfo.DeviceName == matchString);
                    if (devScreen != null)
                    {
                        // The whole device list is passed so GetEDID can decline a match when
                        // several devices share this DeviceKey. The edid value is null when no
                        // single registry entry fits, and the monitor is still added.
                        IEDID_Info edid = GetEDID(displayDevice, displayDevices, monitorDetails);
                        tempMonitor = new MonitorInitInfo(displayDevice, devScreen, edid);
                    }
                }

                if (tempMonitor != null)
                {
                        monitorList.Add(tempMonitor);
                }
                // Cleared so the next device starts without a leftover entry.
                tempMonitor = null;
            }
            
            // debug display info
            AppLogger.WriteDebugMessage(null, FormatRegistryListForDebug(monitorDetails));

            AppLogger.WriteDebugMessage(null, "Returning Monitors");
            foreach (var monitor in monitorList)
            {
                // The observer compares this DeviceID when deciding which monitors are new and
                // which it can reuse after a device change.
                AppLogger.WriteDebugMessage(null, monitor.CurrentDevice.DeviceID);
            }
            AppLogger.WriteDebugMessage(null, "Monitor Detection Ended\n\n");
            return monitorList;
        }


        // extract the edid data for the display device
        // needs to be extracted from the combined dotNetScreen + registry devices and monitors
        // Match with the pnp id + the driver key
        private static IEDID_Info GetEDID(DISPLAY_DEVICE currentDevice, List<DISPLAY_DEVICE> allDisplayDevices, List<EDID_DisplayDetails> edidList)
        {
            // Returns null unless exactly one registry EDID entry can be tied to this device.
            IEDID_Info monitorEDID = null;
            List<EDID_DisplayDetails> matchedMonitors = new List<EDID_DisplayDetails>();
            // The count includes currentDevice itself. If two monitors share a driver key, the
            // DriverKey test below could not tell them apart, so no EDID is assigned to either of
            // them.
            var tempCount = allDisplayDevices.Where(tempDevice => tempDevice.DeviceKey == currentDevice.DeviceKey).ToArray().Length;
            if (tempCount == 1)
            {
                // An entry matches when its PnPID, the instance subkey name under Enum\DISPLAY,
                // occurs in the DeviceID and its Driver registry value occurs in the DeviceKey.
                matchedMonitors = edidList.Where(tempMonitor => (currentDevice.DeviceID.Contains(tempMonitor.PnPID)) && currentDevice.DeviceKey.Contains(tempMonitor.DriverKey)).ToList();
            }
            // Zero matches and several matches both yield null, so an ambiguous registry never
            // attaches another monitor's EDID.
            if (matchedMonitors.Count == 1)
            {
                monitorEDID = matchedMonitors[0];
            }

            return monitorEDID;
        }

        /// <summary>
        /// Walks the display adapters by index with a null device name. For each active adapter
        /// that is not a mirroring driver, it asks for that adapter's first monitor and keeps the
        /// monitor only when it is attached to the desktop. The loop ends when Windows reports no
        /// adapter at the current index.
        /// </summary>
        private static List<DISPLAY_DEVICE> Get_EnumDisplayDevices_Monitors()
        {
            String device = null; // device name
            uint enumFlags =1;
            DISPLAY_DEVICE d = new DISPLAY_DEVICE();
            uint iDevNum = 0;
            // cb must hold the structure size before each call so that Windows fills the
            // structure, which is why it is set again after every reset below.
            d.cb = Marshal.SizeOf(d);
            var monitorDisplaysList = new List<DISPLAY_DEVICE>();
            AppLogger.WriteDebugMessage(null, $"Enum for '{device}', '{iDevNum}', '{enumFlags}'");
            AppLogger.WriteDebugMessage(null, FormatDeviceInfoForDebug(d));
            while (EnumDisplayDevices(device, iDevNum, ref d, enumFlags))
            {
                AppLogger.WriteDebugMessage(null, $"**Enum Loop {iDevNum}:");
                AppLogger.WriteDebugMessage(null, FormatDeviceInfoForDebug(d));
                // Skips mirroring drivers and adapters with no state flags set.
                if ((d.StateFlags & DisplayDeviceStateFlags.MirroringDriver) != DisplayDeviceStateFlags.MirroringDriver && d.StateFlags != 0)
                {
                    // d.DeviceName is evaluated as an argument before the call, so the adapter
                    // name is used to query monitor 0 and d is then overwritten with that
                    // monitor's record.
                    EnumDisplayDevices(d.DeviceName, 0, ref d, enumFlags); // More information about the monitor.
                    AppLogger.WriteDebugMessage(null, FormatDeviceInfoForDebug(d));
                    // The attached test runs on the monitor record. A monitor whose adapter is
                    // active but which is not part of the desktop is therefore left out.
                    if ((d.StateFlags & DisplayDeviceStateFlags.AttachedToDesktop) == DisplayDeviceStateFlags.AttachedToDesktop)
                    {
                        AppLogger.WriteDebugMessage(null, "Monitor '" + d.DeviceName + "' is attached to desktop");
                        monitorDisplaysList.Add(d);
                    }
                }

                // A fresh structure keeps the values of one adapter from carrying over into the
                // next query.
                d = new DISPLAY_DEVICE();
                device = null;
                d.cb = Marshal.SizeOf(d);
                iDevNum++;
                AppLogger.WriteDebugMessage(null, $"Doing Enum for '{device}', '{iDevNum}', '{enumFlags}'");
                AppLogger.WriteDebugMessage(null, FormatDeviceInfoForDebug(d));
            }
            return monitorDisplaysList;
        }


        private static string FormatDeviceInfoForDebug(DISPLAY_DEVICE currentDevice)
        {
            var message = new System.Text.StringBuilder("Current Device Info:\n");
            message.AppendLine("DeviceID: '" + currentDevice.DeviceID + "'");
            message.AppendLine("DeviceKey: '" + currentDevice.DeviceKey + "'");
            message.AppendLine("DeviceName: '" + currentDevice.DeviceName + "'");
            message.AppendLine("DeviceString: '" + currentDevice.DeviceString + "'");
            message.Append("StateFlags: '" + currentDevice.StateFlags + "'");
            return message.ToString();
        }

        private static string FormatDotNetScreensForDebug(List<Screen> screens)
        {
            var message = new System.Text.StringBuilder("List from DotNetScreens");
            bool firstTime = true;
            foreach (var screen in screens)
            {
                // Entries are separated by an empty line, which is written before every entry
                // except the first.
                if (!firstTime)
                {
                    message.AppendLine();
                }
                firstTime = false;
                message.AppendLine("Screen Info:");
                message.AppendLine("DeviceName: '" + screen.DeviceName + "'");
                message.AppendLine("Primary: '" + screen.Primary.ToString() + "'");
                message.AppendLine("Bounds.Left: '" + screen.Bounds.Left + "'");
                message.AppendLine("Bounds.Top: '" + screen.Bounds.Top + "'");
                message.AppendLine("Bounds.Width: '" + screen.Bounds.Width + "'");
                message.Append("Bounds.Height: '" + screen.Bounds.Height + "'");
            }
            return message.ToString();
        }


        /// <summary>
        /// Uses the same layout as the screen formatter, with one block for each registry EDID
        /// entry.
        /// </summary>
        private static string FormatRegistryListForDebug(List<EDID_DisplayDetails> displays)
        {
            var message = new System.Text.StringBuilder("List from Registry");
            bool firstTime = true;
            foreach (var display in displays)
            {
                if (!firstTime)
                {
                    message.AppendLine();
                }
                firstTime = false;
                message.AppendLine("DisplayDetails Info:");
                message.AppendLine("MonitorID: '" + display.MonitorID + "'");
                message.AppendLine("PnPID: '" + display.PnPID + "'");
                message.AppendLine("DriverKey: '" + display.DriverKey  + "'");
                message.AppendLine("Manufacturer: '" + display.Manufacturer + "'");
                message.AppendLine("Model: '" + display.Model + "'");
                message.Append("SerialNumber: '" + display.SerialNumber + "'");
                message.Append("SerialNumberInt: '" + display.SerialNumberInt + "'");
            }
            return message.ToString();
        }



        // Windows API codes below
        [DllImport("user32.dll")]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfoEx lpmi);

        // Delegate for screen tests
        private delegate bool MonitorEnumDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref RectStruct lprcMonitor, IntPtr dwData);

        /// <summary>
        /// With no device context and no clip rectangle, every monitor of the desktop is
        /// enumerated, and the callback runs once per monitor before the call returns.
        /// </summary>
        [DllImport("user32")]
        static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumDelegate lpfnEnum, IntPtr dwData);

        /// <summary>
        /// Returns one DisplayInfo for each monitor whose GetMonitorInfo call succeeds. Its
        /// DeviceName is the value GetMonitors matches display devices against.
        /// </summary>
        public static List<DisplayInfo> Get_EnumDisplayMonitors_List()
        {
            var col = new List<DisplayInfo>();
            AppLogger.WriteDebugMessage(null, "Doing EnumDisplayMonitors for monitors_EnumDisplayMonitor");
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, delegate (IntPtr hMonitor, IntPtr hdcMonitor, ref RectStruct lprcMonitor, IntPtr dwData)
            {
                var mi = new MonitorInfoEx();
                mi.Init();
                // The size tells GetMonitorInfo which structure it receives. The full
                // MonitorInfoEx size is what makes it fill in DeviceName.
                mi.Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(mi);
                bool success = GetMonitorInfo(hMonitor, ref mi);
                if (success)
                {
                    DisplayInfo di = new DisplayInfo();
                    // Sizes come from the monitor rectangle in desktop coordinates, where left or
                    // top can be negative. For example, Left -1920 and Right 0 give a width of
                    // 1920, which is kept as a string.
                    di.ScreenWidth = (mi.Monitor.Right - mi.Monitor.Left).ToString();
                    di.ScreenHeight = (mi.Monitor.Bottom - mi.Monitor.Top).ToString();
                    di.MonitorArea = mi.Monitor;
                    di.WorkArea = mi.WorkArea;
                    di.Availability = mi.Flags.ToString();
                    di.DeviceName = mi.DeviceName;
                    di.hMonitor = hMonitor;
                    AppLogger.WriteDebugMessage(null, "DisplayInfo info:");
                    AppLogger.WriteDebugMessage(null, $"Monitor name '{mi.DeviceName}' monitor handle '{hMonitor}'");
                    AppLogger.WriteDebugMessage(null, $"Width, Height '{di.ScreenWidth}','{di.ScreenHeight}'");
                    AppLogger.WriteDebugMessage(null, $"Left,Top '{di.MonitorArea.Left}' monitor handle '{di.MonitorArea.Top}'");
                    col.Add(di);
                }
                // Returning true keeps the enumeration going even when the info call for one
                // monitor fails.
                return true;
            }, IntPtr.Zero);
            return col;
        }
                
    }
}
