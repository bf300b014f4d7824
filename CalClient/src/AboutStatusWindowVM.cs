using System;
using ClientPlatform;

namespace CalClient
{
	/// <summary>
	/// What the Preferences and About windows show: the monitors, the client's version and the
	/// licence state.
	/// </summary>
	public class AboutStatusWindowVM
	{
		public AboutStatusWindowVM(ClientBootstrapper platform)
		{
			Monitors = platform.MonitorObserver;
			Licensing = platform.Licensing;
		}

		public MonitorObserverBase Monitors { get; private set; }

		public Licensing Licensing { get; private set; }

		public Version Version
		{
			get { return typeof(AboutStatusWindowVM).Assembly.GetName().Version; }
		}
	}
}
