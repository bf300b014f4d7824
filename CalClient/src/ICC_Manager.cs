/*
 * Turns two bound inputs into .icm files in the temp folder and exposes them as Uris: an
 * ICC_Profile object for the pattern target, and raw profile bytes for the current monitor. Each
 * binding update reaches a static dependency-property callback. That callback writes a fresh
 * GUID-named file through GetTempUri and assigns the matching Uri property, whose setter raises
 * PropertyChanged and ICC_ResourceChanged. Every written path goes through UpdateTempFiles, which
 * keeps a short queue of recent files and deletes older ones. Dispose or the finalizer deletes
 * whatever is still queued.
 */
using ClientPlatform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace CalClient
{
    /// <summary>
    /// Derives from DependencyObject so the two inputs can be binding targets; the Uri outputs are
    /// plain CLR properties reported through INotifyPropertyChanged.
    /// </summary>
    public class ICC_Manager : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        ///  The TargetICC_Property
        /// </summary>
        public static DependencyProperty ICC_TargetProperty = DependencyProperty.Register("ICC_Target", typeof(ICC_Profile), typeof(ICC_Manager), new PropertyMetadata(TargetICC_Changed));
        /// <summary>
        ///  The MonitorICC_BytesProperty
        /// </summary>
        public static DependencyProperty MonitorICC_BytesProperty = DependencyProperty.Register("MonitorICC_Bytes", typeof(byte[]), typeof(ICC_Manager), new PropertyMetadata(MonitorICC_Changed));

        private MonitorObserverBase observer;
        /// <summary>
        /// Backing field of currentMonitor, whose setter keeps the PropertyChanged subscription
        /// attached to exactly the instance held here.
        /// </summary>
        private IMonitor _currentMonitor;

        /// <summary>
        /// Event for data change
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event for resource change
        /// </summary>
        public event EventHandler ICC_ResourceChanged;

        /// <summary>
        ///  Holds the temporary file names for removal
        /// </summary>
        private readonly Queue<string> tempFiles = new Queue<string>();

        public ICC_Manager(Binding sourceBinding, Binding targetBinding, MonitorObserverBase observer)
        {
            // Attaching a binding can push the current source value at once, so the change
            // callbacks may write temp files and raise ICC_ResourceChanged before the constructor
            // returns and before any caller has subscribed.
            BindingOperations.SetBinding(this, ICC_Manager.ICC_TargetProperty, sourceBinding);
            BindingOperations.SetBinding(this, ICC_Manager.MonitorICC_BytesProperty, targetBinding);
            this.observer = observer;
        }

        void observer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        private IMonitor currentMonitor
        {
            get { return _currentMonitor; }
            set
            {
                // The old monitor is unsubscribed before the switch so a replaced monitor no
                // longer calls the handler; both casts throw if a monitor does not implement
                // INotifyPropertyChanged.
                if (value != _currentMonitor)
                {
                    if (_currentMonitor != null)
                    {
                        ((INotifyPropertyChanged)_currentMonitor).PropertyChanged -= _currentMonitor_PropertyChanged;
                    }
                    _currentMonitor = value;
                    if (_currentMonitor != null)
                    {
                        ((INotifyPropertyChanged)_currentMonitor).PropertyChanged += _currentMonitor_PropertyChanged;
                    }
                }
            }
        }

        void _currentMonitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }




        /// <summary>
        /// Changes the ICC_Target resource to a temporary file location.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void TargetICC_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ICC_Manager mgr = d as ICC_Manager;
            if (mgr != null)
            {
                ICC_Profile newProfile = e.NewValue as ICC_Profile;
                // A null or non-ICC_Profile value is ignored, so TargetICC_Resource keeps pointing
                // at the last written file.
                if (newProfile != null)
                {
                    mgr.TargetICC_Resource = mgr.GetTempUri(newProfile);
                }
            }
        }

        public ICC_Profile ICC_Target
        {
            get { return (ICC_Profile)GetValue(ICC_TargetProperty); }
            set { SetValue(ICC_TargetProperty, value); }
        }

        /// <summary>
        /// Changes the MonitorICC_Resource resource to a temporary file location.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MonitorICC_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ICC_Manager mgr = d as ICC_Manager;
            if (mgr != null)
            {
                byte[] bytes = e.NewValue as byte[];
                // A null value is ignored and leaves the old Uri; an empty array still writes an
                // empty file and yields a new Uri.
                if (bytes != null)
                {
                    mgr.MonitorICC_Resource = mgr.GetTempUri(bytes);
                }
            }
        }

        public byte[] MonitorICC_Bytes
        {
            get { return (byte[])GetValue(MonitorICC_BytesProperty); }
            set { SetValue(MonitorICC_BytesProperty, value); }
        }


        private Uri _MonitorICC_Resource;
        /// <summary>
        /// The current monitor ICC 
        /// </summary>
        public Uri MonitorICC_Resource
        {
            get { return _MonitorICC_Resource; }
            set
            {
                // Every temp path contains a new GUID, so each accepted input gives an unequal Uri
                // and both events fire; Uri equality compares values, not references.
                if (value != _MonitorICC_Resource)
                {
                    _MonitorICC_Resource = value;
                    OnPropertyChanged("MonitorICC_Resource");
                    OnICC_ResourceChanged();
                }
            }
        }

        private Uri _TargetICC_Resource;
        /// <summary>
        /// The pattern ICC
        /// </summary>
        public Uri TargetICC_Resource
        {
            get { return _TargetICC_Resource; }
            set
            {
                if (value != _TargetICC_Resource)
                {
                    _TargetICC_Resource = value;
                    OnPropertyChanged("TargetICC_Resource");
                    OnICC_ResourceChanged();
                }
            }
        }

        private Uri GetTempUri(ICC_Profile profile)
        {
            // The rendering intent is set to AbsoluteColorimetric on the passed object itself, so
            // the bound ICC_Target instance keeps that intent after the file is written.
            string path = Path.GetTempPath() + Guid.NewGuid().ToString() + ".icm";
            profile.Header.RenderingIntent = RenderingIntents.AbsoluteColorimetric;
            profile.WriteProfile(path);
            // This runs before the caller assigns the returned Uri, so inside UpdateTempFiles the
            // resource properties still name the previous files.
            UpdateTempFiles(this.tempFiles, path);
            return new Uri(path);
        }

        private Uri GetTempUri(byte[] profileBytes)
        {
            string file = Guid.NewGuid().ToString() + ".icm";
            string path = Path.Combine(Path.GetTempPath(), file);

            // Both using blocks end before the Uri is returned, so the file is fully written and
            // released when ColorContext opens it; SetLength makes the file exactly as long as the
            // profile data.
            using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                stream.SetLength(profileBytes.Length);
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(profileBytes, 0, profileBytes.Length);
                    writer.Close();
                }
                stream.Close();
            }

            UpdateTempFiles(this.tempFiles, path);

            return new Uri(path);

        }

        /// <summary>
        /// Adds the path name of the new temporary file to the queue and removes older files from the queue, deleting them as it goes.
        /// </summary>
        /// <param name="tempFiles"></param>
        /// <param name="path"></param>
        private void UpdateTempFiles(Queue<string> tempFiles, string path)
        {
            bool canDeleteMon = false;
            bool canDeleteTarget = false;
            // Locking on the queue serializes concurrent calls to this method.
            lock (tempFiles)
            {
                tempFiles.Enqueue(path);
                // While more than three paths are queued, the oldest is dequeued. If it is the
                // file behind MonitorICC_Resource or TargetICC_Resource, it goes back to the tail
                // and the loop ends. Otherwise it is deleted and the next oldest is checked.
                // Example: queue A,B,C plus new D, with A as the monitor file, becomes B,C,D,A and
                // stops at four entries. If A were in use by neither resource, it would be
                // deleted, leaving B,C,D.
                while (tempFiles.Count > 3 && !canDeleteMon && !canDeleteTarget)
                {
                    path = tempFiles.Dequeue();
                    Uri pathUri = new Uri(path);
                    if (this.MonitorICC_Resource != null && pathUri.AbsolutePath == this.MonitorICC_Resource.AbsolutePath)
                    {
                        canDeleteMon = true;
                        tempFiles.Enqueue(path);
                    }
                    else if (this.TargetICC_Resource != null && pathUri.AbsolutePath == this.TargetICC_Resource.AbsolutePath)
                    {
                        canDeleteTarget = true;
                        tempFiles.Enqueue(path);
                    }
                    else
                    {
                        // A failed delete is swallowed and the path has already left the queue, so
                        // that file is not retried by this method or by Dispose.
                        try
                        {
                            File.Delete(path);
                        }
                        catch { }
                    }

                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnICC_ResourceChanged()
        {
            EventHandler handler = ICC_ResourceChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }


        private bool _disposed = false;

        #region Dispose methods

        /// <summary>
        /// Calls <see cref="Dispose(bool)"/> for IDisposable support
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after an explicit Dispose keeps the finalizer from running
            // the deletion pass a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of current ICC_Manager, deleting its temporary files
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>, false from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes later calls do nothing; the deletion runs the same way from
            // Dispose and from the finalizer.
            if (!_disposed)
            {
                // Delete failures are ignored and the queue is cleared anyway, so files that could
                // not be deleted stay on disk untracked.
                foreach (string fileName in tempFiles)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch { }
                }
                tempFiles.Clear();

                _disposed = true;
            }
        }

        ~ICC_Manager()
        {
            Dispose(false);
        }

        #endregion
    }
}
