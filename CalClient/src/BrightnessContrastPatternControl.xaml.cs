using ClientPlatform;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalClient
{
    /// <summary>
    /// Interaction logic for BrightnessContrastPatternControl.xaml
    /// </summary>
    public partial class BrightnessContrastPatternControl : UserControl, INotifyPropertyChanged , IPatternControl
    {
        #region Private/Internal Members
        private string _PatternTitle;
        /// <summary>
        /// The brightness set is nine shades from level 1 to 32 on a black field with white labels.
        /// The contrast set runs from 215 to 254 on a white field with black labels.
        /// </summary>
        public BlockPattern BrightnessBlocks { get { return _BrightnessBlocks; } }
        /// <summary>
        /// Property to expose the 'ContrastBlocks' member.
        /// </summary>
        public BlockPattern ContrastBlocks { get { return _ContrastBlocks; } }

        /// <summary>
        /// Storage variable for 'BrightnessBlocks' member.
        /// </summary>
        public BlockPattern _BrightnessBlocks = new BlockPattern()
            {
                BlocksBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)),
                TextForeground = new SolidColorBrush(System.Windows.Media.Colors.White),
                Block1 = new ContrastBlock(1),
                Block2 = new ContrastBlock(4),
                Block3 = new ContrastBlock(8),
                Block4 = new ContrastBlock(12),
                Block5 = new ContrastBlock(16),
                Block6 = new ContrastBlock(20),
                Block7 = new ContrastBlock(24),
                Block8 = new ContrastBlock(28),
                Block9 = new ContrastBlock(32)

            };
        /// <summary>
        /// Storage variable for 'ContrastBlocks' member.
        /// </summary>
        public BlockPattern _ContrastBlocks = new BlockPattern()
        {
            BlocksBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
            TextForeground = new SolidColorBrush(System.Windows.Media.Colors.Black),
            Block1 = new ContrastBlock(215),
            Block2 = new ContrastBlock(220),
            Block3 = new ContrastBlock(225),
            Block4 = new ContrastBlock(230),
            Block5 = new ContrastBlock(235),
            Block6 = new ContrastBlock(240),
            Block7 = new ContrastBlock(245),
            Block8 = new ContrastBlock(250),
            Block9 = new ContrastBlock(254)
        };



        #endregion Private/Internal Members

        public BrightnessContrastPatternControl()
        {
            InitializeComponent();
        }

        #region properties

        /// <summary>
        /// Dependency Property supporting the CurrentPattern Property
        /// </summary>
        public static DependencyProperty CurrentPatternProperty = DependencyProperty.Register("CurrentPattern",
           typeof(ISourcePattern), typeof(BrightnessContrastPatternControl),
              new PropertyMetadata(new PropertyChangedCallback(UpdateSelectedItemCallback)));

        /// <summary>
        /// Property to expose the 'CurrentPattern' member.
        /// </summary>
        public ISourcePattern CurrentPattern
        {
            get { return (ISourcePattern)GetValue(CurrentPatternProperty); }
            set { SetValue(CurrentPatternProperty, value); }
        }

        /// <summary>
        /// Callback function to support updating the 'CurrentPattern' member.
        /// </summary>
        /// <param name="d">The object whose property is being updated</param>
        /// <param name="e">The new and old values for the property</param>
        private static void UpdateSelectedItemCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {// This method called automatically when the selected pattern changes
            (d as BrightnessContrastPatternControl).UpdateSelectedItem(e);
        }

        private void UpdateSelectedItem(DependencyPropertyChangedEventArgs e)
        {// This method called automatically when the selected pattern changes
            // Only SourcePattern values are handled. Null or any other ISourcePattern leaves the
            // current blocks and title showing.
            SourcePattern pattern = e.NewValue as SourcePattern;
            if (pattern == null)
                return;

            // Commands are upper-cased before matching, so case does not matter. An unrecognised
            // command changes neither the blocks nor the title.
            switch (pattern.MetaCommand.ToUpper())
            {
                case "9SHADES_CONTRAST":
                case "CONTRAST":
                    // The DataContext is swapped before the layout pass so the viewbox measures
                    // the new block set. The title is set last, once the blocks are in place.
                    this.blocksCanvas.DataContext = this.ContrastBlocks;
                    this.patternVB.UpdateLayout();
                    this.PatternTitle = "Contrast";
                    break;
                case "9SHADES_BRIGHTNESS":
                case "BRIGHTNESS":
                    // This mirrors the contrast branch, so keep the same order: DataContext, then
                    // layout, then title.
                    this.blocksCanvas.DataContext = this.BrightnessBlocks;
                    this.patternVB.UpdateLayout();
                    this.PatternTitle = "Brightness";
                    break;
                default: break;
            }
        }

        #endregion properties
        #region IPatternControl Members

        /// <summary>
        /// Property to expose the 'PatternTitle' member.
        /// </summary>
        public string PatternTitle
        {
            get
            {
                return _PatternTitle;
            }
            set
            {
                // Notifying only on a real change means reselecting the same pattern does not
                // raise PropertyChanged again.
                if (value != _PatternTitle)
                {
                    _PatternTitle = value;
                    OnPropertyChanged("PatternTitle");
                }
            }
        }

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

    }
}
