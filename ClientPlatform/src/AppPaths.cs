using System.IO;

namespace ClientPlatform
{
    /// <summary>
    /// The folders the client keeps its data in. The bootstrapper sets CurrentPaths.
    /// </summary>
    public class AppPaths
    {
        public static AppPaths CurrentPaths { get; set; }

        public AppPaths(string dataFolder)
        {
            Local_ICC_Path = Path.Combine(dataFolder, "ICC");
            Directory.CreateDirectory(Local_ICC_Path);
            Log_Path = Path.Combine(dataFolder, "CalClient.log");
            Database_Path = Path.Combine(dataFolder, "Profiles.sdf");
        }

        /// <summary>
        /// The log file the starts write to.
        /// </summary>
        public string Log_Path { get; private set; }

        /// <summary>
        /// The profile database file.
        /// </summary>
        public string Database_Path { get; private set; }

        /// <summary>
        /// Where monitor profiles and the licence key file are kept.
        /// </summary>
        public string Local_ICC_Path { get; private set; }
    }
}
