using ClientPlatform;

namespace CalClient
{
	/// <summary>
	/// Owns the pattern window and opens or closes it on the current monitor when a command asks.
	/// </summary>
	public class PatternManager
	{
		private readonly ClientBootstrapper platform;
		private readonly FloatingPatternWindow patternWindow;

		public PatternManager(ClientBootstrapper platform)
		{
			this.platform = platform;
			patternWindow = new FloatingPatternWindow(platform);
			platform.PatternWindowRequested += Platform_PatternWindowRequested;
		}

		private void Platform_PatternWindowRequested(object sender, PatternWindowRequest request)
		{
			switch (request)
			{
				case PatternWindowRequest.Show:
				case PatternWindowRequest.OpenFullScreen:
				case PatternWindowRequest.OpenNormal:
					patternWindow.ShowPatternWindow(platform.MonitorObserver.CurrentMonitor);
					break;
				case PatternWindowRequest.Hide:
				case PatternWindowRequest.Close:
					patternWindow.ClosePattern();
					break;
			}
		}
	}
}
