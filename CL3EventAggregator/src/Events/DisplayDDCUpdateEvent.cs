/*
 * A message carrying raw wParam and lParam values for a display DDC update, stored unchanged and
 * exposed read-only.
 */
using System;

namespace CL3EventAggregator.Events
{
    public class DisplayDDCUpdateEvent : IMessage
    {
        IntPtr _wParam = IntPtr.Zero;
        IntPtr _lParam = IntPtr.Zero;

        public DisplayDDCUpdateEvent(IntPtr wp, IntPtr lp)
        {
            _wParam = wp;
            _lParam = lp;
        }

        public IntPtr wParam
        {
            get { return _wParam; }
        }

        public IntPtr lParam
        {
            get { return _lParam; }
        }
    }
}
