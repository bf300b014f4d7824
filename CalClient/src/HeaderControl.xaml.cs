/*
 * Code-behind for a header control that opens its hyperlinks in the shell's default handler rather
 * than inside the control.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CalClient
{
	/// <summary>
	/// Interaction logic for HeaderControl.xaml
	/// </summary>
	public partial class HeaderControl : UserControl
	{
		#region Constructors
		public HeaderControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Hyperlink_RequestNavigate
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Marking the event Handled stops WPF from also navigating the link itself.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}
		#endregion
	}
}
