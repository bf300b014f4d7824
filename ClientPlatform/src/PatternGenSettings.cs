using System.ComponentModel;

namespace ClientPlatform
{
    /// <summary>
    /// What the pattern generator shows and how; the command processor sets it and the pattern
    /// window follows it.
    /// </summary>
    public class PatternGenSettings : NotifyingObject
    {
        private ISourcePattern _CurrentPattern;
        private bool _UseICC;
        private bool _Titling;
        private ICC_Profile _TargetICC_Profile;

        public ISourcePattern CurrentPattern
        {
            get { return _CurrentPattern; }
            set { _CurrentPattern = value; OnPropertyChanged("CurrentPattern"); }
        }

        /// <summary>
        /// Convert the pattern from the target profile into the monitor's profile.
        /// </summary>
        public bool UseICC
        {
            get { return _UseICC; }
            set { _UseICC = value; OnPropertyChanged("UseICC"); }
        }

        /// <summary>
        /// Show the pattern's title on the pattern.
        /// </summary>
        public bool Titling
        {
            get { return _Titling; }
            set { _Titling = value; OnPropertyChanged("Titling"); }
        }

        public ICC_Profile TargetICC_Profile
        {
            get { return _TargetICC_Profile; }
            set { _TargetICC_Profile = value; OnPropertyChanged("TargetICC_Profile"); }
        }

        /// <summary>
        /// Show video-level patterns expanded onto the full range.
        /// </summary>
        public CheckSetting ExpandLevelsProp { get; } = new CheckSetting();
    }

    /// <summary>
    /// An on/off setting that a check box binds to.
    /// </summary>
    public class CheckSetting : NotifyingObject
    {
        private bool _EffectiveCheck;

        public bool EffectiveCheck
        {
            get { return _EffectiveCheck; }
            set { _EffectiveCheck = value; OnPropertyChanged("EffectiveCheck"); }
        }
    }

    public abstract class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
