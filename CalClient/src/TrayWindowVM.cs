/*
 * View model for the tray icon. It rebuilds the context-menu item list from the platform's monitor
 * observer at construction and on every AvailableMonitorsChanged event, then raises a change
 * notification for the bound menu. After each rebuild it asks whether to create DDC defaults for
 * each monitor where DDC is supported and enabled but its defaults are not set.
 */
using ClientPlatform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;



namespace CalClient
{
	/// <summary>
	/// VM for TrayIcon
	/// </summary>
	public class TrayWindowVM : INotifyPropertyChanged
	{
		#region Properties
		public ClientBootstrapper Platform { get; private set; }
		#endregion

		#region Members
		private List<MonitorMenuItemInfo> _MonitorMenuItems;
		#endregion

		#region Constructors
		public TrayWindowVM(ClientBootstrapper platform)
		{
			Platform = platform;
			Platform.MonitorObserver.AvailableMonitorsChanged += MonitorObserver_AvailableMonitorsChanged;
			// The first build runs inside the constructor, so DDC prompts can appear before the
			// tray window is created.
			UpdateAvailableMonitors();
		}
		#endregion

		#region Event Handlers
		private void MonitorObserver_AvailableMonitorsChanged(object sender, EventArgs e)
		{
			UpdateAvailableMonitors();
		}

		// builds menu items
		private void UpdateAvailableMonitors()
		{
			try
			{
				// A fresh list is built each time because the setter notifies only when the
				// reference changes. With two monitors it holds seven items: monitor, monitor,
				// separator, About, Preferences, separator, Exit.
				var monitors = new List<MonitorMenuItemInfo>();

				// make a menu item for each
				foreach (var info in Platform.MonitorObserver.AvailableMonitors)
				{
					monitors.Add(new MonitorMenuItemInfo() { Info = info, Name = info.Name });
				}

				// add a separator
				monitors.Add(new MonitorMenuItemInfo() { IsSeparator = true });

				monitors.Add(new MonitorMenuItemInfo() { IsAbout = true });
				monitors.Add(new MonitorMenuItemInfo() { IsPreferences = true });

				// add a separator
				monitors.Add(new MonitorMenuItemInfo() { IsSeparator = true });

				monitors.Add(new MonitorMenuItemInfo() { IsExit = true });

				// set as our menu items
				MonitorMenuItems = monitors;

				// Autocreate DDC defaults for monitors that need them.
				foreach (var info in Platform.MonitorObserver.AvailableMonitors)
				{
					// The check runs on every rebuild, so a monitor whose defaults are still unset
					// is asked again after the next monitor change.
					if (info.MonitorDDC.DDC_Supported && info.MonitorDDC.DDC_Enabled && !info.MonitorDDC.DDC_DefaultsSet)
					{
						if (MessageBox.Show(
							String.Format("Monitor with DDC Found.\n{0} supports DDC controls. CalMAN needs to detect the default values, would you like to do that now?", info.Name),
							"DDC Autodetect", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							info.MonitorDDC.CreateDefaultDDC();
						}
					}
				}
			}
			catch (Exception exp)
			{
				// A failure while building or prompting is logged and not rethrown. If it happens
				// before the assignment, the previous menu list stays.
				AppLogger.WriteExceptionMessage(exp);
			}
		}
		#endregion

		#region INotifyPropertyChanged Globals
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate before the null test stops a concurrent unsubscribe from
			// nulling it between the check and the call.
			var handler = PropertyChanged;
			if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		public List<MonitorMenuItemInfo> MonitorMenuItems
		{
			get { return _MonitorMenuItems; }
			set
			{
				if (value != _MonitorMenuItems)
				{
					_MonitorMenuItems = value;
					OnPropertyChanged("MonitorMenuItems");
				}
			}
		}

	}
}
