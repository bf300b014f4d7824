/*
 * Runs a nested dispatcher frame that an ApplicationIdle callback ends, so work queued at higher
 * priorities, such as layout and rendering, is processed before Refresh returns.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace CalClient
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate() { };

        public static void Refresh(this UIElement uiElement)
        {
            DispatcherFrame frame = new DispatcherFrame();

            uiElement.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new DispatcherOperationCallback(ExitFrame), frame);

            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }
    }
}
