using ClientPlatform;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalClient
{
    /// <summary>
    /// Interaction logic for FieldPatternControl.xaml
    /// </summary>
    public partial class FieldPatternControl : UserControl, IPatternControl, INotifyPropertyChanged, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// Dependency Property supporting the CurrentPattern Property
        /// </summary>

        public static readonly DependencyProperty CurrentPatternProperty = DependencyProperty.Register("CurrentPattern",
            typeof(ISourcePattern), typeof(FieldPatternControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(UpdateTitleFromPattern)));

        /// <summary>
        /// Dependency Property supporting the ExpandLevels Property
        /// </summary>
        public static readonly DependencyProperty ExpandLevelsProperty = DependencyProperty.Register("ExpandLevels",
           typeof(bool), typeof(FieldPatternControl),
           new FrameworkPropertyMetadata(new PropertyChangedCallback(UpdateTitleFromPattern)));


        #endregion Dependency Properties

        #region Constructor

        public FieldPatternControl()
        {
            InitializeComponent();

            // Both dependency properties are bound to the DataContext, and each change reruns
            // UpdatePattern through UpdateTitleFromPattern.
            SetBinding(FieldPatternControl.CurrentPatternProperty, new Binding("CurrentPattern"));
            SetBinding(FieldPatternControl.ExpandLevelsProperty, new Binding("ExpandLevelsProp.EffectiveCheck"));
        }

        private void CalPatternSource_PatternRedrawRequest(object sender, EventArgs e)
        {// Called when the PatternSource requires the pattern to be redrawn
            // for instance when bringing up a new pattern
            if (IsVisible && !DXPatternClient.Instance.bHDRSupported)
            {
                Util.DoAllDrawEvents(this.Dispatcher);
            }
        }

        #endregion Constructor

        #region Public Properties

        private bool _IsFullScreen = true;
        public bool IsFullScreen
        {
            get { return _IsFullScreen; }
            set
            {
                // The pattern is redrawn before listeners are told, so they see the new layout.
                if (value != this._IsFullScreen)
                {
                    this._IsFullScreen = value;
                    UpdatePattern();
                    OnPropertyChanged("IsFullScreen");
                }
            }
        }

        /// <summary>
        /// Property to expose the 'CurrentPattern' member.
        /// </summary>
        public ISourcePattern CurrentPattern
        {
            get { return (ISourcePattern)GetValue(CurrentPatternProperty); }
            set { SetValue(CurrentPatternProperty, value); }
        }

        /// <summary>
        /// Property to expose the 'ExpandLevels' member.
        /// </summary>
        public bool ExpandLevels
        {
            get { return (bool)GetValue(ExpandLevelsProperty); }
            set { SetValue(ExpandLevelsProperty, value); }
        }


        #endregion Public Members

        #region Private and protected Method(s)

        /// <summary>
        /// Callback function for the 'CurrentPattern' dependency property.
        /// </summary>
        /// <param name="obj">The object whose property is being updated</param>
        /// <param name="e">The new and old values for the property</param>
        private static void UpdateTitleFromPattern(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { // Called automatically when the property is updated
            var patternControl = obj as FieldPatternControl;
            if (patternControl != null)
            {
                // Dependency property callbacks run on the control's own thread, so Invoke on the
                // current dispatcher runs UpdatePattern synchronously.
                Action action = () => patternControl.UpdatePattern();
                Dispatcher.CurrentDispatcher.Invoke(action, null);
            }
        }

        /// <summary>
        /// These are APL layout values in percent of screen area. The window covers 6%, and the
        /// gutter ring adds 4% more, for 10% in total. The border counts as 90% when the border
        /// level is balanced.
        /// </summary>
        private const int aplWindowArea = 6;
        private const int aplGutterArea = 4;
        private const int aplBorderArea = 90;

        private void UpdatePattern()
        {// This method called automatically when the selected pattern changes
            if (this.CurrentPattern == null)
                return;

            string meta = "PATTERN_RGB_TRIPLET";
                       
            SolidColorBrush swatch = GetSwatchColor(this.CurrentPattern, ExpandLevels);
            // A pattern that is not RGB gives null here, and the background then falls back to
            // black.
            SolidColorBrush background = GetBackgroundSwatchColor(this.CurrentPattern as RGB_SourcePattern);
            if (IsFullScreen)
            {
                this.SetPatternSizes(this.CurrentPattern.WindowSize);

                // A WindowSize above 100 carries an APL target, given by the amount over 100. For
                // example, 118 asks for an average level of 18.
                if (CurrentPattern.WindowSize > 100
                        && this.CurrentPattern is RGB_SourcePattern)
                {
                    background = GetAPL_Color(this.CurrentPattern as RGB_SourcePattern, CurrentPattern.WindowSize - 100, aplBorderArea, aplWindowArea, this.ExpandLevels);
                }
            }
            else
                this.SetPatternSizes(100);

            // The gutter takes the background colour only for ordinary windows. For full screen
            // and APL it stays black, so the APL gutter adds nothing to the average.
            if (IsFullScreen && CurrentPattern.WindowSize < 100)
                GutterGrid.Background = background;
            else 
                GutterGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);

            BackgroundGrid.Background = background;
            SwatchGrid.Background = swatch;

            int rows = 1;
            int cols = 1;
            if (this.CurrentPattern is RGB_SourcePattern)
            {
                // Rows or Cols below 1 are clamped to 1, so a bad value gives a single cell.
                rows = Math.Max((this.CurrentPattern as RGB_SourcePattern).Rows, 1);
                cols = Math.Max((this.CurrentPattern as RGB_SourcePattern).Cols, 1);
            }

            // The definitions are cleared on every redraw so a grid from the previous pattern does
            // not remain.
            SwatchGrid.ColumnDefinitions.Clear();
            SwatchGrid.RowDefinitions.Clear();
            if (rows > 1 || cols > 1)
            {
                for (int ii = 0; ii < rows; ii++)
                    SwatchGrid.RowDefinitions.Add(new RowDefinition());
                for (int ii = 0; ii < cols; ii++)
                    SwatchGrid.ColumnDefinitions.Add(new ColumnDefinition());

                // The line colour is picked against the swatch brightness so the lines stay
                // visible.
                var lineColor = GetLineColor(this.CurrentPattern);
                SwatchGrid.GridLineBrush = lineColor;
                SwatchGrid.GridLineThickness = 1;
                SwatchGrid.ShowCustomGridLines = true;
            }
            else
            {
                SwatchGrid.ShowCustomGridLines = true;
                SwatchGrid.GridLineThickness = 0;
            }

            //Title of the Pattern Control.
            this.patternControl.PatternTitle = meta + String.Format(" - {0},{1},{2}",           
                swatch.Color.R,
                swatch.Color.G,
                swatch.Color.B);
        }

        /// <summary>
        /// This computes margins that centre a window covering windowSize percent of the area at
        /// the control's aspect ratio. For example, 10 at 1920x1080 gives a 607x342 window, with
        /// margins of 656 and 369.
        /// </summary>
        private void SetPatternSizes(int windowSize)
        {//Function called when updating the pattern. Sizes the GridControl to match the percentage given and positions it in the center of the pattern window.
            int bonusMargin = 0;

            if (windowSize == 100) //fullscreen. no need to size just remove margins
            {
                this.GutterGrid.Margin = new Thickness(0, 0, 0, 0);
                this.SwatchGrid.Margin = new Thickness(0, 0, 0, 0);

                return;
            }

            // For APL the swatch is fixed at 6% and the gutter at 10%, whatever value above 100
            // was passed.
            if (windowSize > 100)
            {//APL is a special case where the pattern isn't larger than 100% but the border is.
                //We need to adjust the margins to compenstate for the extra area determined by the border
                windowSize = aplWindowArea;
                bonusMargin = aplGutterArea;
            }

            System.Windows.Media.VisualTreeHelper.GetParent(this);
            // ActualWidth and ActualHeight are 0 before the first layout, so 1920x1080 is assumed.
            // GetRectangleSize repeats the same fallback, and the two must agree.
            double actualWidth = this.ActualWidth > 0 ? this.ActualWidth : 1920;
            double actualHeight = this.ActualHeight > 0 ? this.ActualHeight : 1080;

            double widthRatio = actualWidth / actualHeight;
            double totalArea = actualWidth * actualHeight;

            int widthMargin;
            int heightMargin;
            GetRectangleSize(windowSize, widthRatio, totalArea, out widthMargin, out heightMargin);

            int gutterWidthMargin;
            int gutterHeightMargin;
            GetRectangleSize(windowSize + bonusMargin, widthRatio, totalArea, out gutterWidthMargin, out gutterHeightMargin);

            GutterGrid.Margin = new Thickness(gutterWidthMargin, gutterHeightMargin, gutterWidthMargin, gutterHeightMargin);
            // The subtraction assumes SwatchGrid is laid out inside GutterGrid, so its margin is
            // what remains after the gutter's margin.
            SwatchGrid.Margin = new Thickness(widthMargin - gutterWidthMargin, heightMargin - gutterHeightMargin, widthMargin - gutterWidthMargin, heightMargin - gutterHeightMargin);
        }

        private void GetRectangleSize(int targetArea, double widthRatio, double totalArea, out int widthMargin, out int heightMargin)
        {
            double actualWidth = this.ActualWidth > 0 ? this.ActualWidth : 1920;
            double actualHeight = this.ActualHeight > 0 ? this.ActualHeight : 1080;

            // Keeping width/height equal to widthRatio gives height = sqrt(area / ratio), and
            // width = height * ratio.
            var height = Math.Sqrt((targetArea / 100.0 * totalArea) / widthRatio);
            var width = height * widthRatio;

            // The margins are truncated to whole pixels, so the covered area can be slightly
            // larger than requested.
            widthMargin = (int)((actualWidth - width) / 2);
            heightMargin = (int)((actualHeight - height) / 2);
        }

        private static SolidColorBrush GetAPL_Color(RGB_SourcePattern pattern, int aplLevel, int aplPercent, int patternPercent, bool expand)
        {// Get the proper swatch color based on the pattern properties.

            double r = Utility.GetPercentActualFromBit(pattern.RedLevel, pattern.Is8Bit, pattern.IsVideoLevel);
            double g = Utility.GetPercentActualFromBit(pattern.GreenLevel, pattern.Is8Bit, pattern.IsVideoLevel);
            double b = Utility.GetPercentActualFromBit(pattern.BlueLevel, pattern.Is8Bit, pattern.IsVideoLevel);

            // The border level is chosen so that the window plus the border average to aplLevel.
            // Each channel is balanced on its own.
            double r1 = BalanceColor(r, patternPercent, aplPercent, aplLevel);
            double g1 = BalanceColor(g, patternPercent, aplPercent, aplLevel);
            double b1 = BalanceColor(b, patternPercent, aplPercent, aplLevel);

            // The same flag is passed for all three channels, and it is set only for video-level
            // patterns whose levels are not expanded.
            bool isVideoLevel = false;
            if (expand == false
                && pattern.IsVideoLevel == true)
            {
                isVideoLevel = true;
            }

            byte Red = (byte)Utility.GetBitFromPercent(r1, true, isVideoLevel);
            byte Green = (byte)Utility.GetBitFromPercent(g1, true, isVideoLevel);
            byte Blue = (byte)Utility.GetBitFromPercent(b1, true, isVideoLevel);

            return new SolidColorBrush(Color.FromRgb(Red, Green, Blue));
        }

        private static double BalanceColor(double patternStim, int patternSize, int aplArea, int aplTarget)
        {
            double patternPercent = patternSize / 100.0;
            double aplPercent = aplArea / 100.0;
            // For example, a 100% window at 6% with a target of 18 over a 90% border gives (18 -
            // 6) / 0.9 = 13.3%.
            return (aplTarget - (patternStim * patternPercent)) / aplPercent;
        }

        private static SolidColorBrush GetSwatchColor(ISourcePattern pattern, bool expand)
        {// Get the proper swatch color based on the pattern properties.
            Color patternColor = Color.FromRgb(0, 0, 0);

            //Fills
            RGB_SourcePattern rgbPattern = pattern as RGB_SourcePattern;
            // Patterns that are not RGB always render a black swatch.
            if (rgbPattern != null)
            {
                bool isVideoLevel = pattern.IsVideoLevel;
                bool is8Bit = rgbPattern.Is8Bit;

                patternColor = Color.FromRgb(
                    (byte)Utility.PercentToPCLevelByte(rgbPattern.RedLevel, is8Bit, isVideoLevel, expand),
                    (byte)Utility.PercentToPCLevelByte(rgbPattern.GreenLevel, is8Bit, isVideoLevel, expand),
                    (byte)Utility.PercentToPCLevelByte(rgbPattern.BlueLevel, is8Bit, isVideoLevel, expand));

            }

            return new SolidColorBrush(patternColor);
        }

        private static SolidColorBrush GetBackgroundSwatchColor(RGB_SourcePattern pattern)
        {// Get the proper swatch color based on the pattern properties.

            var backgroundBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);

            //Window
            if (pattern != null &&
                pattern.BackgroundBlueLevel != -1 &&
                pattern.BackgroundGreenLevel != -1 &&
                pattern.BackgroundRedLevel != -1)
            {
                backgroundBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(
                    (byte)pattern.BackgroundRedLevel,
                    (byte)pattern.BackgroundGreenLevel,
                    (byte)pattern.BackgroundBlueLevel));
            }

            return backgroundBrush;
        }

        private static SolidColorBrush GetLineColor(ISourcePattern pattern)
        {// Get the proper swatch color based on the pattern properties.
            Color lineColor = Colors.White;

            RGB_SourcePattern rgbPattern = pattern as RGB_SourcePattern;
            if (rgbPattern != null)
            {
                //First get the linear light (which is actually gamma 2.2)
                
                double patternR = Utility.GetPercentActualFromBit(rgbPattern.RedLevel, rgbPattern.Is8Bit, rgbPattern.IsVideoLevel) / 100.0;
                double patternG = Utility.GetPercentActualFromBit(rgbPattern.GreenLevel, rgbPattern.Is8Bit, rgbPattern.IsVideoLevel) / 100.0;
                double patternB = Utility.GetPercentActualFromBit(rgbPattern.BlueLevel, rgbPattern.Is8Bit, rgbPattern.IsVideoLevel) / 100.0;

                // Then get the luminance
                const double lumaR = 0.22;
                // The weights sum to 1.0, so the result is a relative luminance from 0 to 1.
                const double lumaG = 0.7;
                const double lumaB = 0.08;

                double luminanceR = (Math.Pow(patternR, 2.2) * lumaR);
                double luminanceG = (Math.Pow(patternG, 2.2) * lumaG);
                double luminanceB = (Math.Pow(patternB, 2.2) * lumaB);

                // 50% Gray has a luminace of just over 21 percent
                if (luminanceR + luminanceB + luminanceG > 0.35)
                    lineColor = Colors.Black;
            }

            return new SolidColorBrush(lineColor);
        }
        #endregion Private and protected Method(s)

        #region IPatternControl Members

        private string _PatternTitle;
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

        #region IDispose Member
        private bool _disposed = false;
        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        ~FieldPatternControl()
        {
            Dispose(false);
        }
        #endregion IDispose Member
    }
}
