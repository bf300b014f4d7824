using System;
using System.IO;
using System.Threading;
using ClientPlatform;
using ClientPlatform.Network_XMLRPC;
using ClientPlatform.SQLCE_ProfileDB;
using ClientPlatform.WindowsClientPlatform;

namespace HeadlessClient
{
    /// <summary>
    /// Starts the client's platform as the tray client's splash does, without a window: the data
    /// folder given on the command line, the profile database (made from the schema when missing),
    /// the log, and the bootstrapper, which answers XML-RPC until Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var paths = new AppPaths(Path.GetFullPath(args.Length > 0 ? args[0] : "CalClientData"));
            string database = ProfileDBSchema.CreateDatabaseIfMissing(paths.Database_Path);
            using (var platform = new WindowsClientBootstrapper(new SynchronizationContext(), new SQLCE_ClientDBProvider(database), new FileLogWriter(paths.Log_Path), paths))
            {
                foreach (IMonitor monitor in platform.MonitorObserver.AvailableMonitors)
                {
                    Console.WriteLine(monitor.UniqueName + ": " + monitor.CurrentProfile.Name);
                }
                Console.WriteLine("Answering XML-RPC on port " + ClientPorts.RPC_PORT + "; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
