/*
 * This hidden window owns the tray icon, the shared preferences and about windows, and a Win32
 * message hook. The constructor forces a window handle and registers it for console-display-state
 * and monitor-power-on notifications. It then hooks the window's messages. WndProc turns those
 * power-setting changes and device-node changes into aggregator events. Tray menu clicks switch a
 * monitor's current profile, open the preferences or about window, or shut the application down.
 * The finalizer removes the hook and unregisters both notifications.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop; // HwndSource

namespace CalClient
{
	/// <summary>
	/// Interaction logic for TrayWindow.xaml
	/// </summary>
	public partial class TrayWindow : Window
	{
		#region Members
		private TrayWindowVM trayVM;
		#endregion

		#region Hardware Notifications
		public const int WM_POWERBROADCAST = 0x0218;
		public const int WM_DEVICECHANGE = 0x0219;
		public const int WM_DISPLAYCHANGE = 0x007E;

		public const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

		//   Notification Events
		public const Int32 PBT_POWERSETTINGCHANGE = 0x8013;

		#region GUID_CONSOLE_DISPLAY_STATE
		/// <summary>
		/// These GUIDs are static fields and not readonly because the interop call takes them by
		/// ref, which needs an assignable variable.
		/// </summary>
		public static Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6fe69556-704a-47a0-8f24-c28d936fda47");
		#endregion
		#region GUID_MONITOR_POWER_ON
		public static Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99e6-e5a17ebd1aea");
		#endregion

		/// <summary>
		/// Mirrors the Win32 POWERBROADCAST_SETTING header that lParam points to. Data holds only
		/// the first byte of the setting's value.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		internal struct POWERBROADCAST_SETTING
		{
			public Guid PowerSetting;
			public Int32 DataLength;
			public Byte Data;
		}

		[DllImport(@"User32", SetLastError = true, EntryPoint = "RegisterPowerSettingNotification",
	 CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

		[DllImport(@"User32", SetLastError = true, EntryPoint = "UnregisterPowerSettingNotification", CallingConvention = CallingConvention.StdCall)]
		private static extern bool UnregisterPowerSettingNotification(IntPtr handle);

		public const int DBT_DEVNODES_CHANGED = 0x0007;

		/// <summary>
		/// The two power-setting handles are kept so the finalizer can unregister them.
		/// </summary>
		private readonly IntPtr _ConsoleDisplayStateNotify, _MonitorPowerOnNotify, _DeviceChangedNotify;
		private HwndSource _HwndSource;
		#endregion

		#region Public Properties
		public PreferencesWindow Preferences { get; private set; }
		public AboutWindow About { get; private set; }
		#endregion

		#region Constructors / Destructors
		public TrayWindow(TrayWindowVM trayVM)
		{
			InitializeComponent();
			
			DataContext = trayVM;
			this.trayVM = trayVM;

			// One status view model is shared by the preferences and about windows, so both show
			// the same monitor state.
			AboutStatusWindowVM statusProvider = new AboutStatusWindowVM(trayVM.Platform);
			Preferences = new PreferencesWindow(statusProvider);
			About = new AboutWindow(statusProvider);

			ShowInTaskbar = false;
			AppTrayIcon.DoubleClickCommand = new TogglePreferencesCommand();
			AppTrayIcon.DoubleClickCommandParameter = this;
			// This window is never shown, so the icon is not created on Loaded.
			AppTrayIcon.ForceCreate(false);

			// Add Hardware Notifications, so we can reload the ICC Profile after Sleep/Resume
			WindowInteropHelper helper = new WindowInteropHelper(this);
			// EnsureHandle creates the HWND without showing the window. The registrations and the
			// hook below both need that handle.
			IntPtr handle = helper.EnsureHandle();

			_ConsoleDisplayStateNotify = RegisterPowerSettingNotification(handle, ref GUID_CONSOLE_DISPLAY_STATE, DEVICE_NOTIFY_WINDOW_HANDLE);
			_MonitorPowerOnNotify = RegisterPowerSettingNotification(handle, ref GUID_MONITOR_POWER_ON, DEVICE_NOTIFY_WINDOW_HANDLE);

			_HwndSource = HwndSource.FromHwnd(handle);
			_HwndSource.AddHook(WndProc);
		}

		~TrayWindow()
		{
			_HwndSource.RemoveHook(WndProc);
			UnregisterPowerSettingNotification(_ConsoleDisplayStateNotify);
			UnregisterPowerSettingNotification(_MonitorPowerOnNotify);
		}
		#endregion

		#region TrayIcon Events
		/// <summary>
		/// The clicked menu item's DataContext is a profile, and making it its parent monitor's
		/// current profile switches that monitor. Any other sender or data context is ignored.
		/// </summary>
		private void SelectProfileClick(object sender, RoutedEventArgs e)
		{
			var item = sender as System.Windows.Controls.MenuItem;
			if (item != null)
			{
				// what item was clicked?
				var profile = item.DataContext as ClientPlatform.IMonitorProfileDBStore;
				if (profile != null)
				{
					profile.Parent.CurrentProfile = profile;
				}
			}
		}

		/// <summary>
		/// Acts on the flag of the clicked MonitorMenuItemInfo, checking Exit first. Monitor and
		/// separator items match no branch and do nothing.
		/// </summary>
		private void CloseApp(object sender, RoutedEventArgs e)
		{
			var item = sender as System.Windows.Controls.MenuItem;
			if (item != null)
			{
				// what item was clicked?
				var info = item.DataContext as MonitorMenuItemInfo;

				if (info != null)
				{
					if (info.IsExit)
					{
						Application.Current.Shutdown();
					}
					else if (info.IsPreferences)
					{
						// show the preferences window & bring it to the front
						Preferences.Show();
						Preferences.Activate();
					}
					else if (info.IsAbout)
					{
						// show the about window & bring it to the front
						About.Show();
						About.Activate();
					}
				}
			}
		}
		#endregion

		#region Override Events
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			AppTrayIcon.Dispose();
		}
		#endregion

		#region Hardware Notification Methods
		/// <summary>
		/// Republishes two kinds of message with their raw wParam and lParam. The first is
		/// PBT_POWERSETTINGCHANGE broadcasts for the two registered GUIDs. The second is
		/// DBT_DEVNODES_CHANGED device changes. handled is never set and zero is returned, so every
		/// message still goes on to normal processing.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case WM_POWERBROADCAST:
					if (wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
					{
						// lParam points to a setting structure only when wParam is
						// PBT_POWERSETTINGCHANGE (0x8013), so it is read only inside this check.
						var ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));

						// Alert for Screen Off/On. Send ICC Profiles. Should Only be sent if Display resuming from suspended power state
						if (ps.PowerSetting == GUID_CONSOLE_DISPLAY_STATE || ps.PowerSetting == GUID_MONITOR_POWER_ON)
						{
							CL3EventAggregator.EventAggregator.Instance.Publish(new CL3EventAggregator.Events.ConsoleDisplayStateChangedEvent(wParam, lParam));
						}
					}
					break;
				case WM_DEVICECHANGE:
					if (wParam.ToInt32() == DBT_DEVNODES_CHANGED)
					{
						CL3EventAggregator.EventAggregator.Instance.Publish(new CL3EventAggregator.Events.DisplayDDCUpdateEvent(wParam, lParam));
					}
					break;
			}

			return IntPtr.Zero;
		}
		#endregion
	}
}
