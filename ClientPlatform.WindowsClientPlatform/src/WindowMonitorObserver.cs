using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using CL3EventAggregator;
using CL3EventAggregator.Events;



namespace ClientPlatform.WindowsClientPlatform
{
    /// <summary>
    /// Keeps the monitor list current from WMI device changes, session and display changes, and
    /// aggregator events, and maps monitor and profile to one id.
    /// </summary>
    public class WindowMonitorObserver : MonitorObserverBase, IHandleEvent<RestoreICCEvent>, IHandleEvent<ConsoleDisplayStateChangedEvent>, IHandleEvent<DisplayDDCUpdateEvent>
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170; // special windows command for the monitor power state

        private IClientDBProvider DB_Provider;
        // for being notified of device change events
        private readonly string query = @"SELECT * FROM Win32_DeviceChangeEvent";
        /// <summary>
        /// An unlimited timeout keeps the watcher waiting for events without erroring out.
        /// </summary>
        private readonly EventWatcherOptions eventOptions = new EventWatcherOptions() { Timeout = TimeSpan.MaxValue };

        private readonly ManagementEventWatcher watcher;

        private System.Threading.Timer refreshMonitorTimer;
        private Object timerLock = new Object();
        private bool _disposed;
        

        public WindowMonitorObserver(IClientDBProvider dbProvider)
        {
            try
            {
                EventAggregator.Instance.Subscribe(this);

                DB_Provider = dbProvider;

                // first setup the list of monitors
                var monitorInitList = Monitors.GetMonitors();
                List<IMonitor> monitorsList = new List<IMonitor>();
                foreach (var monitorInit in monitorInitList)
                {
                    monitorsList.Add(new Monitor(DB_Provider, monitorInit, true));
                }
                // A NullMonitor keeps the list non-empty so AvailableMonitors[0] below and later
                // CurrentMonitor use always have an entry.
                if (monitorsList.Count == 0)
                {
                    // add a null monitor to workaround any crashes when no monitors are available or display is off etc
                    monitorsList.Add(new NullMonitor());
                }
                
                AvailableMonitors = new System.Collections.ObjectModel.ReadOnlyCollection<IMonitor>(monitorsList);

                foreach (var monitor in AvailableMonitors)
                {
                    monitor.LutChanged += this.MonitorLUTChanged;
                    monitor.MonitorDDC.DDC_ValsChanged += MonitorDDC_DDC_ValsChanged;
                }

                // The first monitor starts as current; the list is never empty here.
                CurrentMonitor = AvailableMonitors[0];
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                throw;
            }
            // The watcher starts only after the list is built, so an early device event cannot
            // reset a half-built list.
            watcher = new ManagementEventWatcher("root\\CIMV2", query, eventOptions);
            watcher.EventArrived += watcher_EventArrived;
            // start listening for events from operating system on Monitor changes
            watcher.Start();

            // additional native windows OS events (Used for reloading calibration data)
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ReApplyLUTs();
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            ReApplyLUTs();
        }

        /// <summary>
        /// Reselecting each monitor's current profile writes its LUT again after the system may
        /// have reset it.
        /// </summary>
        private void ReApplyLUTs()
        {
            foreach (var monitor in AvailableMonitors)
            {
                monitor.CurrentProfile.Select(false);
            }
        }

        /// <summary>
        /// Events that arrive within 500 ms of each other push the timer back, so one unplug causes
        /// a single ResetMonitors.
        /// </summary>
        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            lock (timerLock)
            {
               if (refreshMonitorTimer == null)
               {
                    // workaround for the fact that a single BNC being unplugged/plugged shows as multiple events
                    refreshMonitorTimer = new System.Threading.Timer(ResetMonitors, null, 500, Timeout.Infinite);
                    // reset the monitors is done in a single thread to give monitors a chance to reassign proper
                    // numbers
                
                }
               else
               {
                  refreshMonitorTimer.Change(500, Timeout.Infinite);
               }
            }
           
        }

        private void MonitorDDC_DDC_ValsChanged(object sender, EventArgs e)
        {
            OnDDC_Changed();
        }

        private void MonitorLUTChanged(object sender, EventArgs e)
        {
            OnLutChanged();
        }

        // return a list of the monitors and profiles for use by higher level functions
        public override Dictionary<int, String> GetMonitorProfileList()
        {
            Dictionary<int, String> monitorProfileList = new Dictionary<int, string>();
            // lets generate a dictionary for use elsewhere based on our info
            for (int monitorpos = 0; monitorpos < AvailableMonitors.Count; monitorpos++)
            {
                for (int profilepos = 0; profilepos < AvailableMonitors[monitorpos].Profiles.Length; profilepos++)
                {
                    if (!AvailableMonitors[monitorpos].Profiles[profilepos].IsReadonly)
                    {
                        // The id packs the monitor index in the high byte and profile index in the
                        // low byte, e.g. monitor 1, profile 3 gives 259; this needs fewer than 256
                        // profiles per monitor.
                        int mapkey = (monitorpos << 8) + profilepos;
                        string mapValue = AvailableMonitors[monitorpos].UniqueName + " " + AvailableMonitors[monitorpos].Profiles[profilepos].Name;
                        monitorProfileList.Add(mapkey, mapValue);
                    }

                }
            }
            return monitorProfileList;
        }

        public override KeyValuePair<ushort, String> GetCurrentMonitorAndProfileID()
        {
            int monitorPos = AvailableMonitors.IndexOf(CurrentMonitor);
            int profilePos = Array.IndexOf(CurrentMonitor.Profiles, CurrentMonitor.CurrentProfile);
            // Same packing as GetMonitorProfileList; a monitor index above 255 would not fit in
            // the ushort.
            ushort monitorProfileID = (ushort)((monitorPos << 8) + profilePos);
            string monitorProfileName = CurrentMonitor.UniqueName + " " + CurrentMonitor.CurrentProfile.Name;
            return new KeyValuePair<ushort, String>(monitorProfileID, monitorProfileName);
        }


        // given a monitor and profile id update the current platform's monitor and profile
        public override void SetMonitorAndProfile(int key)
        {
            // Reverses the packing, e.g. 259 gives monitor 1 and profile 3; an out-of-range
            // monitor index throws.
            int monitorPos = key >> 8;
            int profilePos = key - (monitorPos << 8);
            CurrentMonitor = AvailableMonitors[monitorPos];
            // An out-of-range profile index leaves the current profile unchanged but still raises
            // the update event.
            if (profilePos < CurrentMonitor.Profiles.Length)
            {
                CurrentMonitor.CurrentProfile = CurrentMonitor.Profiles[profilePos];
            }
            // raise the event to tell any remote clients this has been updated
            OnMonitorAndProfileUpdated();
        }

        public override void ResetMonitors()
        {
            ResetMonitors(null);
        }

        private void ResetMonitors(Object state)
        {
            bool lockTaken = false;
            TimeSpan timeout = TimeSpan.FromMilliseconds(300);
            // If the lock is not taken within 300 ms the reset is skipped, not queued.
            System.Threading.Monitor.TryEnter(timerLock, timeout, ref lockTaken);

            if (lockTaken)
            {
                try
                {
                    // get the current monitor info
                    var monitorInitList = Monitors.GetMonitors();
                    var currentMonitorList = AvailableMonitors.ToList();
                    List<IMonitor> newMonitorList = new List<IMonitor>();
                    bool newMonitorDetected = false;
                    // go through the new list of monitors and see which already exist and which don't
                    foreach (var monitorInit in monitorInitList)
                    {
                        // Monitors are matched by device id so existing ones keep their state and
                        // handlers.
                        var matchingCurrentMonitor = currentMonitorList.FirstOrDefault(mon => mon.DeviceID == monitorInit.CurrentDevice.DeviceID);

                        if (matchingCurrentMonitor == null)
                        {
                            // it's a new monitor, so add a new monitor class for it
                            var tempMonitor = new Monitor(DB_Provider, monitorInit, true);
                            tempMonitor.LutChanged += this.MonitorLUTChanged;
                            tempMonitor.MonitorDDC.DDC_ValsChanged += MonitorDDC_DDC_ValsChanged;
                            newMonitorDetected = true;
                            newMonitorList.Add(tempMonitor);

                        }
                        else
                        {
                            // it's not a new monitor, so reuse the current monitor
                            currentMonitorList.Remove(matchingCurrentMonitor);

                            newMonitorList.Add(matchingCurrentMonitor);
                        }
                    }

                    // cleanup any entries in currentMonitorList which we haven't reused
                    bool missingMonitorDetected = false;
                    if (currentMonitorList.Count > 0)
                    {
                        // we no longer have the original monitors
                        missingMonitorDetected = true;
                    }
                    foreach (var monitor in currentMonitorList)
                    {
                        // cleanup the event handlers
                        monitor.LutChanged -= this.MonitorLUTChanged;
                        monitor.MonitorDDC.DDC_ValsChanged -= MonitorDDC_DDC_ValsChanged;
                    }


                    // Disposing and clearing the timer under the lock stops a pending one and lets
                    // the next device event start a new debounce.
                    refreshMonitorTimer?.Dispose();
                    refreshMonitorTimer = null;
                    // if we've got a new monitor or have detected a missing monitor
                    // update the available list of monitors
                    if (missingMonitorDetected | newMonitorDetected)
                    {
                        // As in the constructor, a NullMonitor stands in when no monitor is left.
                        if (newMonitorList.Count == 0)
                        {
                            newMonitorList.Add(new NullMonitor());
                        }
                        AvailableMonitors = new System.Collections.ObjectModel.ReadOnlyCollection<IMonitor>(newMonitorList);
                    }
                }
                catch(Exception ex)
                {
                    // Logged and not rethrown: on the debounce timer's thread an exception would end
                    // the process, and the monitor list stays as it was.
                    AppLogger.WriteExceptionMessage(ex);
                }
                finally
                {
                    System.Threading.Monitor.Exit(timerLock);
                }
            }
        }

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if ( watcher != null)
                    {
                        watcher.Stop();
                        watcher.Dispose();
                    }
                }
                // Static SystemEvents hold references to this object, so handlers are removed even
                // on the finalizer path.
                Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
                this._disposed = true;
            }
            base.Dispose(disposing);
        }
        #endregion

        public void Handle(RestoreICCEvent message)
        {
            // if the monitor has a valid profile set, write it to the graphic card
            if (CurrentMonitor.MonitorID == message.MonitorID)
            {
                CurrentMonitor.CurrentProfile.SelectFromRestore(true);

            }
        }
        public void Handle(ConsoleDisplayStateChangedEvent message)
        {
            ResetMonitors();
        }

        public void Handle(DisplayDDCUpdateEvent message)
        {
            // DDC changes could in theory alter the number of displays available at the OS level
            ResetMonitors();
        }
    }
}
