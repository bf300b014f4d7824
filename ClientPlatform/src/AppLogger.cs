using System;
using System.IO;

namespace ClientPlatform
{
    /// <summary>
    /// The client's log, written through the ICalLogWriter the bootstrapper was given; with none,
    /// nothing is written.
    /// </summary>
    public static class AppLogger
    {
        public static ICalLogWriter LogWriter { get; set; }

        public static void WriteDebugMessage(object sender, string message)
        {
            Write((sender == null ? "" : sender.GetType().Name + ": ") + message);
        }

        public static void WriteExceptionMessage(Exception ex)
        {
            Write("Exception: " + ex);
        }

        private static void Write(string message)
        {
            LogWriter?.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message);
        }
    }

    /// <summary>
    /// Appends each line to a log file.
    /// </summary>
    public class FileLogWriter : ICalLogWriter
    {
        private readonly object _Lock = new object();
        private readonly string _Path;

        public FileLogWriter(string path)
        {
            _Path = path;
        }

        public void WriteLine(string message)
        {
            lock (_Lock)
            {
                File.AppendAllText(_Path, message + Environment.NewLine);
            }
        }
    }
}
