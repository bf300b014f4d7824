using ClientPlatform;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CalClient
{
    /// <summary>
    /// Interaction logic for ColorTintControl.xaml
    /// </summary>
    public partial class ColorTintControl : UserControl, IPatternControl, INotifyPropertyChanged
    {
        #region IPatternControl Members

        /// <summary>
        /// Property to expose the 'PatternTitle' member.
        /// </summary>
        public string PatternTitle
        {
            get
            {
                // The title is fixed, and OnPropertyChanged is never called in this class, so
                // bindings read it once.
                return "Color";
            }
        }

        /// <summary>
        /// This is a plain auto-property, not a dependency property, so assigning it neither
        /// redraws nor retitles the control.
        /// </summary>
        public ISourcePattern CurrentPattern
        { get; set; }

        #endregion  IPatternControl Members
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Event handler for property change notification
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }
        /// <summary>
        /// Event fired when a property value is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members

        public ColorTintControl()
        {
            InitializeComponent();
        }
    }
}
