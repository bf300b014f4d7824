using System.ComponentModel;
using System.Windows;

namespace CalClient
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(AboutStatusWindowVM myVM)
        {
            InitializeComponent();
            DataContext = myVM;
        }

        /// <summary>
        /// Cancelling every close keeps this instance alive, so the same window can be shown again
        /// later.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // Cancel the event so the window is only hidden.
            e.Cancel = true;
        }

    }
}
