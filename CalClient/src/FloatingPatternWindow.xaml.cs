/*
 * Hosts a PatternControl in a window that is placed at half the monitor size and centered, then
 * made borderless and maximized. When the platform reports HDR support, the window is not shown;
 * the view model is switched to HDR and asked to refresh its image. Closing only hides the window,
 * so the same instance is reused on later shows.
 */
using ClientPlatform;
using System;
using System.Windows;
using System.Windows.Input;

namespace CalClient
{
    public partial class FloatingPatternWindow : Window
    {
        private bool hasBeenOpened = false;

        private PatternControl patterns;

        public FloatingPatternWindow(ClientBootstrapper platform)
        {
            InitializeComponent();

            patterns = new PatternControl(platform);
            this.AddChild(patterns);
        }

        private void LayoutRoot_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Cancelling the close keeps the window alive, and ClosePattern hides it instead.
        /// </summary>
        private void JustHide(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.ClosePattern();
            e.Cancel = true;
        }

        private void SetFullScreen()
        {
            if (this.patterns.controlVM.Platform.bHdrSupported)
            {
                if (!hasBeenOpened)
                {
                    hasBeenOpened = true;
                }

                // Only to have ViewModel update itself.
                this.patterns.controlVM.bUseHDR = true;
                this.patterns.controlVM.UpdatePatternImage();
            }
            else
            {
                // Show is called only on the first non-HDR pass; later passes make the window
                // visible through Visibility.
                if (!hasBeenOpened)
                {
                    Show();
                    hasBeenOpened = true;
                }

                this.WindowStyle = System.Windows.WindowStyle.None;
                this.WindowState = System.Windows.WindowState.Maximized;

                this.Visibility = Visibility.Visible;

                (this.Content as UIElement).UpdateLayout();

                // The image update sits between two DoAllDrawEvents calls, after the forced layout
                // of the maximized content.
                Util.DoAllDrawEvents(this.Dispatcher);
                this.patterns.controlVM.UpdatePatternImage();
                Util.DoAllDrawEvents(this.Dispatcher);
            }
        }

        public bool SendCurrentPattern()
        {
            DXPatternClient.Instance.SendHDRPattern();
            return true;
        }

        public void ShowPatternWindow(IMonitor monitor)
        {
            double lfScale = 1;

            this.WindowState = System.Windows.WindowState.Normal;
            // For a 1920x1080 monitor at (0,0), the window becomes 960x540 with Top 270 and Left
            // 480; lfScale is 1, so it changes nothing.
            this.Width = (monitor.MonitorBounds.Width / 2 * lfScale);
            this.Height = (monitor.MonitorBounds.Height / 2 * lfScale);

            // Center the pattern window on the active display.
            double hMargin = monitor.MonitorBounds.Width - this.Width;
            double vMargin = monitor.MonitorBounds.Height - this.Height;

            this.Top = (monitor.MonitorBounds.Top + vMargin / 2) / lfScale;
            this.Left = (monitor.MonitorBounds.Left + hMargin / 2) / lfScale;

            this.patterns.Width = monitor.MonitorBounds.Width * lfScale;
            this.patterns.Height = monitor.MonitorBounds.Height * lfScale;

            SetFullScreen();
        }

        public void ClosePattern()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            this.Hide();
            this.Visibility = Visibility.Collapsed;
        }

        //Used to ensure that we don't resize in answer to our own resizes
        private object updatingSizingLocker = new object();
        private bool updatingSizing;
        /// <summary>
        /// SetFullScreen sets WindowState, which raises StateChanged again; the updatingSizing flag
        /// makes that nested call do nothing instead of recursing.
        /// </summary>
        private void Window_StateChanged_1(object sender, EventArgs e)
        {
            if (!updatingSizing)
            {
                lock (updatingSizingLocker)
                {
                    if (!updatingSizing)
                    {
                        updatingSizing = true;
                        this.SetFullScreen();
                        updatingSizing = false;
                    }
                }
            }
        }
    }
}
