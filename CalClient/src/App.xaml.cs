using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

using ClientPlatform;

namespace CalClient
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Members
		/// <summary>
		/// The Global prefix makes the mutex visible across all sessions, so one instance runs per
		/// machine.
		/// </summary>
		private const string mutex_id = "Global\\{C70E5BDC-FB2E-431D-BC1C-E10915B824DA}";
		private bool AppClosed;
		#endregion

		#region Public Properties
		public static double ScalingFactor { get; private set; }
		#endregion

		private StartUpSplash splashScreen;
		private PatternManager patternManager;
		private Mutex mutex;
		bool hasHandle;

		#region Events
		void DoStartup(object sender, StartupEventArgs e)
		{
			// The app has no visible main window after the splash, so only explicit Shutdown calls
			// end it.
			this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

			mutex = new Mutex(false, mutex_id);
			try
			{
				try
				{
					// Waits up to 2 seconds for an exiting instance. If the mutex was abandoned
					// this throws but ownership is still taken, so the catch sets hasHandle.
					hasHandle = mutex.WaitOne(2000, false);

					if (!hasHandle)
					{
						MessageBox.Show("CalMAN Client core resources are already in use.");
						Shutdown();
						return;
					}
				}
				catch (AbandonedMutexException)
				{
					// Probably mean the Calman Client crashed while open. Continuing is fine.
					hasHandle = true;
				}

				// make sure the working directory for this app is the folder of the exe
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

				try
				{

					// build the boot-strapper
					splashScreen = new StartUpSplash();
					// The factor is cached while the splash has its presentation source; a closed
					// window has none.
					splashScreen.SourceInitialized += (s, args) => GetScalingFactor(splashScreen);
					// Blocks until the splash closes. Success and BootStrapper are read from it
					// afterwards.
					splashScreen.ShowDialog();

					ScalingFactor = GetScalingFactor(splashScreen);

				}
				catch (Exception exp)
				{
					AppLogger.WriteExceptionMessage(exp);
					if (!AppClosed)
					{
						throw;
					}
					return;
				}

				if (splashScreen.Success)
				{
					// make the tray window
					var mainVM = new TrayWindowVM(splashScreen.BootStrapper);
					TrayWindow mainWindow = new TrayWindow(mainVM);
					// Preferences becomes MainWindow. The tray window stays hidden, and its handle
					// already exists for notifications.
					this.MainWindow = mainWindow.Preferences; // show the preferences window...will get closed when applications windows are all closed

					// build the pattern manager
					patternManager = new PatternManager(splashScreen.BootStrapper);
					mainWindow.Hide();
				}
				else
				{
					Shutdown();
				}
			}
			catch (Exception exp)
			{
				AppLogger.WriteExceptionMessage(exp);
				MessageBox.Show(exp.Message);
				Shutdown();
			}

		}

		void Application_Exit(object sender, ExitEventArgs e)
		{
			if (splashScreen != null && splashScreen.BootStrapper != null)
			{
				splashScreen.BootStrapper.Dispose();
			}

			// Only release when owned, since ReleaseMutex from a non-owner throws. Exit runs on
			// the same thread that acquired it.
			if (hasHandle && mutex != null)
			{
				mutex.ReleaseMutex();
				mutex.Dispose();
			}
		}

		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			AppLogger.WriteExceptionMessage(e.Exception);
		}

		/// <summary>
		/// Gets the Windows DPI Scaling to handle xaml elements sizes.
		/// </summary>
		double scalingFactor = double.NaN;
		/// <summary>
		/// Computed once and cached. Without a presentation source it falls back to 1.0. Example:
		/// 144 DPI gives M11 = 144/96 = 1.5.
		/// </summary>
		private double GetScalingFactor(FrameworkElement elementForDPI)
		{
			if (Double.IsNaN(scalingFactor))
			{
				var dpiSource = PresentationSource.FromVisual(elementForDPI);
				if (dpiSource == null)
				{
					scalingFactor = 1.0;
				}
				else
				{
					scalingFactor = dpiSource.CompositionTarget.TransformToDevice.M11;
				}
			}
			return scalingFactor;
		}

		#endregion
	}
}
