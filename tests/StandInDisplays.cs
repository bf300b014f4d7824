/*
 * Gives each test its own copy of the displays file and its own profile database, and points the
 * platform at them through environment variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ClientPlatform.SQLCE_ProfileDB;
using ClientPlatform.WindowsClientPlatform;

namespace CalClient.Tests
{
    /// <summary>
    /// The display stand-in's displays file (a copy each test may change), its registry data and
    /// a new profile database.
    /// </summary>
    public class StandInDisplays
    {
        /// <summary>
        /// Runs once before any instance and sets MONO_REGISTRY_PATH from the assembly's
        /// StandInRegistry metadata. Single throws if that entry is absent or repeated.
        /// </summary>
        static StandInDisplays()
        {
            string registry = typeof(StandInDisplays).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
                .Cast<AssemblyMetadataAttribute>().Single(a => a.Key == "StandInRegistry").Value;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        public StandInDisplays()
        {
            var paths = TestPaths.Current;
            // The file copy and the database share one GUID name, so a test that edits its file
            // touches no other test's data.
            string name = Guid.NewGuid().ToString("N");
            DisplaysFile = Path.Combine(TestPaths.Root, name + ".txt");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "displays.txt"), DisplaysFile);
            Environment.SetEnvironmentVariable("WIN32_DISPLAYS_FILE", DisplaysFile);
            Database = ProfileDBSchema.CreateDatabaseIfMissing(Path.Combine(TestPaths.Root, name + ".sdf"));
        }

        public string DisplaysFile { get; private set; }
        public string Database { get; private set; }

        /// <summary>
        /// Each call builds a new provider and observer on the same database, which lets a test
        /// reopen it the way a later start would.
        /// </summary>
        public WindowMonitorObserver NewObserver()
        {
            return new WindowMonitorObserver(new SQLCE_ClientDBProvider(Database));
        }
    }
}
