/*
 * View model that picks a pattern-drawing control for the current source pattern and produces a
 * color-managed bitmap of it for display. A CurrentPattern change in the platform's
 * PatternSettings makes UpdateSelectedItem select one of six pre-built controls, set its pattern
 * and call UpdatePatternImage. UseICC changes and file changes from the owned ICC_Manager also
 * call UpdatePatternImage. That method renders the chosen control at monitor size on its
 * dispatcher thread and converts it using ColorContexts built from the ICC_Manager temp-file Uris.
 * When the platform reports HDR support, it also copies an RGB pattern's levels into
 * DXPatternClient and sends them.
 */
using ClientPlatform;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalClient
{
    public class PatternControlVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the platform
        /// </summary>
        public ClientBootstrapper Platform { get; private set; }
        public PatternGenSettings PatternSettings { get; private set; }
        public MonitorObserverBase MonitorObserver { get; private set; }

        /// <summary>
        /// bUseHDR, mWidth, mHeight, mDpix and mDpiy are set by UpdatePatternImage; their setters
        /// raise no change notification, so bound views are not told of updates.
        /// </summary>
        private bool busehdr;
        public ICC_Manager ICC_ManagerData { get; set; }
        public bool bUseHDR {
            get {
                return busehdr;
            }
            set { 
                busehdr = value;
            }
        }

        private int mwidth;
        public int mWidth {
            get
            {
                return mwidth;
            }
            set
            {
                mwidth = value;
            }
        }

        private int mheight;
        public int mHeight {
            get
            {
                return mheight;
            }
            set
            {
                mheight = value;
            }
        }
        private int mdpix;
        public int mDpix
        {
            get
            {
                return mdpix;
            }
            set
            {
                mdpix = value;
            }
        }
        private int mdpiy;
        public int mDpiy
        {
            get
            {
                return mdpiy;
            }
            set
            {
                mdpiy = value;
            }
        }
        /// <summary>
        /// One instance of each control is created per view model and reused; switching patterns
        /// only changes which one CurrentPatternControl refers to.
        /// </summary>
        FieldPatternControl rgbPatterns = new FieldPatternControl();
        BrightnessContrastPatternControl brightPattern = new BrightnessContrastPatternControl();
        GrayscaleRampPatternControl rampsPattern = new GrayscaleRampPatternControl();
        ColorTintControl tintPattern = new ColorTintControl();
        ImagePattern imagePattern = new ImagePattern();
        SharpnessPattern sharpnessPattern = new SharpnessPattern();

        public PatternControlVM(ClientBootstrapper platform)
        {
            this.Platform = platform;
            this.PatternSettings = Platform.PatternSettings;
            this.MonitorObserver = Platform.MonitorObserver;
            PatternSettings.PropertyChanged += PatternSettings_PropertyChanged;
            // The target binding reads PatternSettings.TargetICC_Profile through this view model
            // and the monitor binding reads CurrentMonitor.CurrentICC_Bytes through the observer,
            // so profile changes on either side reach ICC_Manager without further code here.
            ICC_ManagerData = new ICC_Manager(
                new Binding("PatternSettings.TargetICC_Profile") { Source = this},
                new Binding("CurrentMonitor.CurrentICC_Bytes") { Source = MonitorObserver },
                MonitorObserver);
            // The handler is attached after construction, so resource changes raised while the
            // bindings first attach trigger no redraw here.
            ICC_ManagerData.ICC_ResourceChanged += ICC_ManagerData_ICC_ResourceChanged;
        }

        void ICC_ManagerData_ICC_ResourceChanged(object sender, EventArgs e)
        {
            UpdatePatternImage();
        }

        void ICC_ResourceChanged(object sender, EventArgs e)
        {
            UpdatePatternImage();
        }


        /// <summary>
        /// Other property names are ignored; a TargetICC_Profile change redraws only through the
        /// ICC_Manager binding and its ICC_ResourceChanged event.
        /// </summary>
        void PatternSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPattern":
                    UpdateSelectedItem(PatternSettings.CurrentPattern);
                    break;
                case "UseICC":
                    UpdatePatternImage();
                    break;
                default:
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        private IPatternControl _CurrentPatternControl;
        public IPatternControl CurrentPatternControl
        {
            get { return _CurrentPatternControl; }
            set
            {
                // Comparison is by reference, which suits the fixed control instances assigned
                // here.
                if (value != _CurrentPatternControl)
                {
                    _CurrentPatternControl = value;
                    OnPropertyChanged("CurrentPatternControl");
                }
            }
        }


        private ColorConvertedBitmap _PatternImage;
        public ColorConvertedBitmap PatternImage
        {
            get { return _PatternImage; }
            set
            {
                if (value != _PatternImage)
                {
                    _PatternImage = value;
                    OnPropertyChanged("PatternImage");
                }
            }
        }


        /// <summary>
        /// Updates the seleted pattern
        /// </summary>
        private void UpdateSelectedItem(ISourcePattern newPattern)
        {
            if (newPattern != null)
            {
                // Matching is case-insensitive because MetaCommand is upper-cased; CONTRAST and
                // BRIGHTNESS share one control, as do COLOR and TINT.
                switch (newPattern.MetaCommand.ToUpper())
                {
                    case "CONTRAST":
                    case "BRIGHTNESS":
                        CurrentPatternControl = brightPattern;
                        break;

                    case "GRADIENT":
                        CurrentPatternControl = rampsPattern;
                        break;

                    case "COLOR":
                    case "TINT":
                        CurrentPatternControl = tintPattern;
                        break;

                    case "SHARPNESS":
                        CurrentPatternControl = sharpnessPattern;
                        break;

                    default:
                        // The X_USER test runs on the original string and is case-sensitive; every
                        // other command falls back to rgbPatterns.
                        if (newPattern.MetaCommand != null && newPattern.MetaCommand.Contains("X_USER"))
                        {
                            CurrentPatternControl = imagePattern;
                        }
                        else
                        {
                            CurrentPatternControl = rgbPatterns;
                        }
                        break;
                }
            }

            // When newPattern is null, the previous control stays selected and its CurrentPattern
            // is set to null. Invoke runs the update synchronously on that control's UI thread, so
            // this method returns only after UpdatePatternImage has run.
            if (CurrentPatternControl != null)
            {
                ((UserControl)CurrentPatternControl).Dispatcher.Invoke(new Action(() =>
                {
                    if (Platform.bHdrSupported)
                    {
                        CurrentPatternControl.CurrentPattern = newPattern;
                        UpdatePatternImage();
                    }
                    else
                    {
                        Util.DoAllDrawEvents(((UserControl)CurrentPatternControl).Dispatcher);
                        CurrentPatternControl.CurrentPattern = newPattern;
                        Util.DoAllDrawEvents(((UserControl)CurrentPatternControl).Dispatcher);
                        UpdatePatternImage();
                        Util.DoAllDrawEvents(((UserControl)CurrentPatternControl).Dispatcher);
                    }
                }));
            }

        }


        public void UpdatePatternImage()
        {
            // The HDR branch ignores PatternSettings.UseICC and always converts the bitmap; the
            // other branch converts only when UseICC is true and otherwise clears PatternImage.
            if (Platform.bHdrSupported == true)
            {
                bUseHDR = true;
                if (this.CurrentPatternControl is UserControl)
                {
                    // Rendering at 96 DPI makes one device-independent unit equal one pixel, so
                    // the bitmap matches the monitor bounds pixel for pixel.
                    mDpix = 96;
                    mDpiy = 96;
                    mWidth = Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Width;
                    mHeight = Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Height;
                    // Only RGB_SourcePattern instances are forwarded to DXPatternClient; other
                    // patterns still get a bitmap but send nothing.
                    RGB_SourcePattern pattern = this.CurrentPatternControl.CurrentPattern as RGB_SourcePattern;
                    if (pattern != null)
                    {
                        // Update DXPatternClient data
                        DXPatternClient.Instance.RedPercent = (float)(pattern.RedLevel / 1023.0);
                        DXPatternClient.Instance.GreenPercent = (float)(pattern.GreenLevel / 1023.0);
                        DXPatternClient.Instance.BluePercent = (float)(pattern.BlueLevel / 1023.0);

                        // The raw levels and layout fields are copied unchanged into patternData,
                        // which SendHDRPattern uses inside the dispatcher call below.
                        DXPatternClient.Instance.patternData.BackgroundBlueLevel = pattern.BackgroundBlueLevel;
                        DXPatternClient.Instance.patternData.BackgroundRedLevel = pattern.BackgroundRedLevel;
                        DXPatternClient.Instance.patternData.BackgroundGreenLevel = pattern.BackgroundGreenLevel;
                        DXPatternClient.Instance.patternData.BlueLevel = pattern.BlueLevel;
                        DXPatternClient.Instance.patternData.RedLevel = pattern.RedLevel;
                        DXPatternClient.Instance.patternData.GreenLevel = pattern.GreenLevel;
                        DXPatternClient.Instance.patternData.Cols = pattern.Cols;
                        DXPatternClient.Instance.patternData.Rows = pattern.Rows;
                        DXPatternClient.Instance.patternData.WindowSize = pattern.WindowSize;
                        DXPatternClient.Instance.patternData.Is8Bit = pattern.Is8Bit;
                        DXPatternClient.Instance.patternData.Interpolated = pattern.Interpolated;
                        DXPatternClient.Instance.patternData.IsSpecialty = pattern.IsSpecialty;
                        DXPatternClient.Instance.patternData.IsUniformity = pattern.IsUniformity;
                        DXPatternClient.Instance.patternData.IsVideoLevel = pattern.IsVideoLevel;
                        DXPatternClient.Instance.patternData.MetaCommand = pattern.MetaCommand;
                        DXPatternClient.Instance.patternData.PatternType = (int)pattern.PatternType;
                        DXPatternClient.Instance.patternData.Command = pattern.Command;
                    }
                    ((UserControl)this.CurrentPatternControl).Dispatcher.Invoke(new Action(() =>
                    {
                        // Bounds are checked again at render time, and a zero width or height
                        // clears PatternImage instead of creating a bitmap, since
                        // RenderTargetBitmap rejects zero sizes.
                        if (Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Width > 0 && Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Height > 0)
                        {
                            RenderTargetBitmap imageSource = new RenderTargetBitmap(mWidth, mHeight,
                                mDpix, mDpiy, PixelFormats.Pbgra32);
                            // Render captures the control's current visual, so the pattern must
                            // already be assigned to the control, as UpdateSelectedItem does
                            // before calling here.
                            imageSource.Render((UserControl)this.CurrentPatternControl);
                            PatternImage = GenerateICC_Image_HDR(imageSource);
                            if (pattern != null)
                            {
                                // pattern is captured from the enclosing scope, so only RGB
                                // patterns are sent, and only after the bitmap has been produced.
                                DXPatternClient.Instance.SendHDRPattern();
                            }
                        }
                        else
                        {
                            PatternImage = null;
                        }
                    }));
                }
                else
                {
                    // Without a UserControl to render there is nothing to draw, so the image is
                    // cleared.
                    PatternImage = null;
                }
            }
            else
            {
                bUseHDR = false;
                if (Platform.PatternSettings.UseICC && this.CurrentPatternControl is UserControl)
                {
                    mDpix = 96;
                    mDpiy = 96;
                    mWidth = Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Width;
                    mHeight = Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Height;
                    ((UserControl)this.CurrentPatternControl).Dispatcher.Invoke(new Action(() =>
                        {
                            if (Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Width > 0 && Platform.MonitorObserver.CurrentMonitor.MonitorBounds.Height > 0)
                            {
                                RenderTargetBitmap imageSource = new RenderTargetBitmap(mWidth, mHeight,
                                    mDpix, mDpiy, PixelFormats.Pbgra32);
                                imageSource.Render((UserControl)this.CurrentPatternControl);
                                PatternImage = GenerateICC_Image(imageSource);
                            }
                            else
                            {
                                PatternImage = null;
                            }
                        }));
                }
                else
                {
                    PatternImage = null;
                }
            }
        }

        /// <summary>
        /// Both contexts start from the bitmap's own pixel format, giving a conversion with no
        /// profile change; the ICC files are loaded only when both Uris exist. The target profile
        /// is passed as the source context and the monitor profile as the destination, so rendered
        /// pixels are read as target colors and mapped into the monitor's color space.
        /// </summary>
        private ColorConvertedBitmap GenerateICC_Image(RenderTargetBitmap imageSource)
        {
            ColorContext sourceContext = new ColorContext(imageSource.Format);
            ColorContext targetContext = new ColorContext(imageSource.Format);

            if (ICC_ManagerData.TargetICC_Resource != null && ICC_ManagerData.MonitorICC_Resource != null)
            {
                targetContext = new ColorContext(ICC_ManagerData.TargetICC_Resource);
                sourceContext = new ColorContext(ICC_ManagerData.MonitorICC_Resource);
            }

            ColorConvertedBitmap convertedImage = new ColorConvertedBitmap(imageSource, targetContext, sourceContext, PixelFormats.Pbgra32);

            return convertedImage;
        }

        /// <summary>
        /// Runs exactly the same steps as GenerateICC_Image, with the same Pbgra32 output, for the
        /// HDR branch.
        /// </summary>
        private ColorConvertedBitmap GenerateICC_Image_HDR(RenderTargetBitmap imageSource)
        {
            ColorContext sourceContext = new ColorContext(imageSource.Format);
            ColorContext targetContext = new ColorContext(imageSource.Format);

            if (ICC_ManagerData.TargetICC_Resource != null && ICC_ManagerData.MonitorICC_Resource != null)
            {
                targetContext = new ColorContext(ICC_ManagerData.TargetICC_Resource);
                sourceContext = new ColorContext(ICC_ManagerData.MonitorICC_Resource);
            }

            ColorConvertedBitmap convertedImage = new ColorConvertedBitmap(imageSource, targetContext, sourceContext, PixelFormats.Pbgra32);

            return convertedImage;
        }
        /// <summary>
        /// Method to allow a derived class to set the <see cref="PropertyChanged"/> value.
        /// </summary>
        /// <param name="propertyName">Property to update</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check so a concurrent unsubscribe
            // cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
