using System;
using System.IO;
using System.Threading;
using System.Windows;

using ClientPlatform;
using ClientPlatform.SQLCE_ProfileDB;
using ClientPlatform.WindowsClientPlatform;

namespace CalClient
{
	/// <summary>
	/// Shown while the platform starts: the data folder in the user's local application data, the
	/// profile database (made from the schema when missing), the log and the bootstrapper. Success
	/// tells the application whether it may go on.
	/// </summary>
	public partial class StartUpSplash : Window
	{
		public StartUpSplash()
		{
			InitializeComponent();
		}

		public bool Success { get; private set; }

		public ClientBootstrapper BootStrapper { get; private set; }

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			try
			{
				var paths = new AppPaths(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalClient"));
				string database = ProfileDBSchema.CreateDatabaseIfMissing(paths.Database_Path);
				BootStrapper = new WindowsClientBootstrapper(SynchronizationContext.Current, new SQLCE_ClientDBProvider(database), new FileLogWriter(paths.Log_Path), paths);
				Success = true;
			}
			catch (Exception ex)
			{
				AppLogger.WriteExceptionMessage(ex);
				MessageBox.Show(ex.Message, "CalMAN Client could not start");
			}
			Close();
		}
	}
}
