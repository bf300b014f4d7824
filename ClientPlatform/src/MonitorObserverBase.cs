/*
 * Holds the list of available monitors and the selected one, and reports changes both as
 * PropertyChanged notifications and as plain events that subclasses raise through the protected
 * On… helpers. A subclass supplies the monitor list through the protected AvailableMonitors
 * setter, which also keeps CurrentMonitor in step. The subclass also implements listing, reading
 * and selecting a monitor and profile by key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ClientPlatform
{
    /// <summary>
    /// Keeps the list of monitors and the current one, and maps monitor and profile to one id.
    /// </summary>
    public abstract class MonitorObserverBase : NotifyingObject, IDisposable
    {
        /// <summary>
        /// Starts as an empty list, so AvailableMonitors is never null before a subclass first sets
        /// it.
        /// </summary>
        private ReadOnlyCollection<IMonitor> _AvailableMonitors = new ReadOnlyCollection<IMonitor>(new List<IMonitor>());
        private IMonitor _CurrentMonitor;

        public event EventHandler AvailableMonitorsChanged;
        public event EventHandler LutChanged;
        public event EventHandler DDC_Changed;
        public event EventHandler MonitorAndProfileUpdated;

        /// <summary>
        /// Setting a new list keeps CurrentMonitor one of its monitors.
        /// </summary>
        public ReadOnlyCollection<IMonitor> AvailableMonitors
        {
            get { return _AvailableMonitors; }
            protected set
            {
                _AvailableMonitors = value;
                // The new list must not be null, since Contains is called on it. If the old
                // selection is not in the new list, the first monitor takes its place, or null
                // when the list is empty. This runs before the notifications, so handlers of
                // either event already see the new CurrentMonitor.
                if (!value.Contains(CurrentMonitor))
                {
                    CurrentMonitor = value.Count > 0 ? value[0] : null;
                }
                OnPropertyChanged("AvailableMonitors");
                AvailableMonitorsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IMonitor CurrentMonitor
        {
            get { return _CurrentMonitor; }
            set
            {
                // Compares by reference for interface types, so notifies only when a different
                // object is selected.
                if (value != _CurrentMonitor)
                {
                    _CurrentMonitor = value;
                    OnPropertyChanged("CurrentMonitor");
                }
            }
        }

        public abstract Dictionary<int, string> GetMonitorProfileList();
        public abstract KeyValuePair<ushort, string> GetCurrentMonitorAndProfileID();
        public abstract void SetMonitorAndProfile(int key);
        public abstract void ResetMonitors();

        protected void OnLutChanged()
        {
            LutChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnDDC_Changed()
        {
            DDC_Changed?.Invoke(this, EventArgs.Empty);
        }

        protected void OnMonitorAndProfileUpdated()
        {
            MonitorAndProfileUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here. Subclasses override it to release their resources when Dispose passes
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
