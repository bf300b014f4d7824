/*
 * A message carrying two raw window-message parameters, wParam and lParam, for a console display
 * state change, passed through unchanged.
 */
using System;

namespace CL3EventAggregator.Events
{
    public class ConsoleDisplayStateChangedEvent : IMessage
    {
        IntPtr _wParam = IntPtr.Zero;
        IntPtr _lParam = IntPtr.Zero;

        public ConsoleDisplayStateChangedEvent(IntPtr wp, IntPtr lp)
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
