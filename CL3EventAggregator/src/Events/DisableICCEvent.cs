/*
 * A message carrying a bDisableICC flag and a MonitorID, both fixed at construction and exposed
 * read-only.
 */
namespace CL3EventAggregator.Events
{
    public class DisableICCEvent : IMessage
    {
        bool _bDisableICC = false;
        int _MonitorID = 0;

        public DisableICCEvent(bool bDisable, int monID)
        {
            _bDisableICC = bDisable;
            _MonitorID = monID;
        }

        public bool bDisableICC
        {
            get { return _bDisableICC; }
        }

        public int MonitorID
        {
            get { return _MonitorID; }
        }
    }
}
