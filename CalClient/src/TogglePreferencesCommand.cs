using System;
using System.Windows.Input;

namespace CalClient
{
	/// <summary>
	/// Shows the Preferences window of the TrayWindow given as the parameter, or hides it when shown.
	/// </summary>
	public class TogglePreferencesCommand : ICommand
	{
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return parameter is TrayWindow;
		}

		public void Execute(object parameter)
		{
			var preferences = ((TrayWindow)parameter).Preferences;
			if (preferences.IsVisible)
			{
				preferences.Hide();
			}
			else
			{
				preferences.Show();
				preferences.Activate();
			}
		}
	}
}
