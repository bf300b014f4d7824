/*
 * A message carrying only a MonitorID, which is set at construction.
 */
namespace CL3EventAggregator.Events
{
    public class RestoreICCEvent : IMessage
    {
        int _MonitorID = 0;

        public RestoreICCEvent(int monID)
        {
            _MonitorID = monID;
        }

        public int MonitorID
        {
            get { return _MonitorID; }
        }
    }
}
