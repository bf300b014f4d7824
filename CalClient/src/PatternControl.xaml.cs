using System.Windows.Controls;
using ClientPlatform;

namespace CalClient
{
	/// <summary>
	/// The pattern window's content: the current pattern control, or the ICC-converted image of
	/// it, and the pattern's title while titling is on.
	/// </summary>
	public partial class PatternControl : UserControl
	{
		public PatternControl(ClientBootstrapper platform)
		{
			InitializeComponent();
			controlVM = new PatternControlVM(platform);
			DataContext = controlVM;
		}

		public PatternControlVM controlVM { get; private set; }
	}
}
