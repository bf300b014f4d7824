// Stand-in for WMI's event watcher (System.Management), which Windows alone has. It answers the
// one query the client makes, for device changes: EventArrived is raised when the display
// stand-in's list of displays (the file WIN32_DISPLAYS_FILE names) changes.
using System.IO;
using System.Threading;

namespace System.Management
{
    public class EventWatcherOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private const int PollMilliseconds = 200;
        private Timer _Timer;
        private string _LastSeen;

        public ManagementEventWatcher(string scope, string query, EventWatcherOptions options)
        {
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            _LastSeen = ReadDisplays();
            _Timer = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
        }

        public void Stop()
        {
            _Timer?.Dispose();
            _Timer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Poll(object state)
        {
            string now = ReadDisplays();
            if (now != _LastSeen)
            {
                _LastSeen = now;
                EventArrived?.Invoke(this, new EventArrivedEventArgs());
            }
        }

        private static string ReadDisplays()
        {
            try
            {
                return File.ReadAllText(Environment.GetEnvironmentVariable("WIN32_DISPLAYS_FILE") ?? "");
            }
            catch (IOException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
