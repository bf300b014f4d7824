/*
 * Code-behind for the preferences window. Its buttons and checkbox act on the current monitor of
 * the shared view model: re-detecting monitors, adding, renaming, saving or deleting profiles,
 * starting DDC default detection and toggling ICC handling. Closing only hides the window, so the
 * one instance can be shown again from the tray.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using CL3EventAggregator;
using CL3EventAggregator.Events;

using ClientPlatform;

namespace CalClient
{
	public partial class PreferencesWindow : Window
	{
		private AboutStatusWindowVM myVM;

		public PreferencesWindow(AboutStatusWindowVM myVM)
		{
			this.myVM = myVM;
			InitializeComponent();
			DataContext = myVM;
		}

		#region Button Events
		/// <summary>
		/// Cancelling the close keeps this instance alive for the tray menu to show again.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// just hide him, don't close
			Hide();
			e.Cancel = true;
		}

		private void RedetectMonitorsClick(object sender, RoutedEventArgs e)
		{
			myVM.Monitors.ResetMonitors();
		}

		private void AddProfileClick(object sender, RoutedEventArgs e)
		{
			myVM.Monitors.CurrentMonitor.AddProfile("Untitled Profile");
		}

		/// <summary>
		/// The current profile is deleted only after OK in the confirmation box; Cancel or
		/// dismissing the box leaves it unchanged.
		/// </summary>
		private void DeleteProfileClick(object sender, RoutedEventArgs e)
		{
			string currentProfileName = myVM.Monitors.CurrentMonitor.CurrentProfile.Name;

			if (MessageBox.Show("Are you sure you want to delete '" + currentProfileName + "' profile?", "Confirm Delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
			{
				myVM.Monitors.CurrentMonitor.DeleteCurrentProfile();
			}
		}

		/// <summary>
		/// The text box name is applied before Save, so the stored profile carries the new name.
		/// </summary>
		private void SaveProfileClick(object sender, RoutedEventArgs e)
		{
			myVM.Monitors.CurrentMonitor.CurrentProfile.Rename(renameTB.Text);
			myVM.Monitors.CurrentMonitor.CurrentProfile.Save();
		}

		private void PromptDDCScan(object sender, RoutedEventArgs e)
		{
			var monitor = myVM.Monitors.CurrentMonitor;
			if (MessageBox.Show(
					String.Format("{0} supports DDC controls. CalMAN needs to detect the default values, would you like to do that now?", monitor.Name),
					"DDC Autodetect", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				monitor.MonitorDDC.CreateDefaultDDC();
			}
		}

		/// <summary>
		/// 'Disable ICC Profiling' checkbox, restores the ICC profile when unchecked
		/// </summary>
		public void DisableIcc_Changed(object sender, RoutedEventArgs e)
		{
			// Sets the selected monitor's flag; unchecking then restores its profile.
			myVM.Monitors.CurrentMonitor.bDisableICC = (sender as CheckBox).IsChecked == true;
			// Only an explicit unchecked state publishes RestoreICCEvent with the monitor's ID. An
			// indeterminate (null) state sets the flag to false but publishes nothing, and
			// checking publishes nothing either.
			if ((sender as CheckBox).IsChecked == false)
			{
				EventAggregator.Instance.Publish(new RestoreICCEvent(myVM.Monitors.CurrentMonitor.MonitorID));
			}
		}

		#endregion
	}
}
