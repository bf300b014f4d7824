/*
 * Turns the network's commands into work on the client's monitors, profiles, licence, pattern
 * settings and HDR state. The constructor sets the shared paths and logger, builds the platform
 * objects, starts a background thread that hands each queued command to ProcessCommand through
 * CommandQueueManager, and only then asks the derived class for the network client that fills the
 * queue. ProcessCommand runs only on that thread, so commands never overlap, and pattern window
 * requests are posted to the desktop's SynchronizationContext rather than handled there. Dispose
 * undoes this in reverse order: no new commands, drain the queue, wait for the thread, then
 * release the monitor observer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Pelmeza.ClientIII.Network;
using Server_APP;
using WPAT.PatGen.Server;

namespace ClientPlatform
{
    /// <summary>
    /// What the command processor asks of the desktop's pattern window.
    /// </summary>
    public enum PatternWindowRequest
    {
        Show,
        Hide,
        OpenFullScreen,
        OpenNormal,
        Close
    }

    /// <summary>
    /// Builds the platform (licensing, monitors, pattern settings, command queue and network
    /// client) and processes the network's commands on its own thread, one at a time.
    /// </summary>
    public abstract class ClientBootstrapper : IDisposable
    {
        private readonly SynchronizationContext _UiContext;
        private readonly Thread _ProcessingThread;
        private readonly INetworkClient _NetworkClient;
        private bool _Disposed;

        /// <summary>
        /// The three abstract Get methods are called from here, before the derived class's
        /// constructor body runs, so they can rely only on these arguments and the derived class's
        /// field initializers.
        /// </summary>
        protected ClientBootstrapper(SynchronizationContext uiThreadingContext, IClientDBProvider clientDB, ICalLogWriter logWriter, AppPaths paths, ushort messageHeaderDelimiter)
        {
            // With no context given, the base SynchronizationContext is used, whose Post runs the
            // handler on a thread-pool thread.
            _UiContext = uiThreadingContext ?? new SynchronizationContext();
            // These statics are set first so that everything built below and the processor thread
            // use this instance's paths and log writer; creating a second bootstrapper replaces
            // them for all.
            AppPaths.CurrentPaths = paths;
            AppLogger.LogWriter = logWriter;
            MessageHeaderDelimiter = messageHeaderDelimiter;

            // Licensing, the monitor observer, the settings and the queue must exist before the
            // thread starts, because ProcessCommand reads them without null checks.
            Licensing = new Licensing(GetMachineFignerprint());
            MonitorObserver = GetMonitorObserver(clientDB);
            PatternSettings = new PatternGenSettings();
            CommandQueue = new CommandQueue();
            _ProcessingThread = new Thread(() => CommandQueueManager.ProcessCommands(CommandQueue, ProcessCommand))
            {
                IsBackground = true,
                Name = "Command processor"
            };
            // The thread is running before the network client exists, so a command queued as soon
            // as the client is created is taken at once; as a background thread it does not keep
            // the process alive if Dispose is never called.
            _ProcessingThread.Start();
            _NetworkClient = GetNetworkClient(CommandQueue);
        }

        public ushort MessageHeaderDelimiter { get; private set; }
        public Licensing Licensing { get; private set; }
        public MonitorObserverBase MonitorObserver { get; private set; }
        public PatternGenSettings PatternSettings { get; private set; }
        public CommandQueue CommandQueue { get; private set; }

        public bool bHdrSupported
        {
            // Read from the DXPatternClient singleton on every call, not cached.
            get { return DXPatternClient.Instance.bHDRSupported; }
        }

        /// <summary>
        /// Raised on the desktop's SynchronizationContext when a command asks for the pattern
        /// window to be shown, hidden, opened or closed.
        /// </summary>
        public event EventHandler<PatternWindowRequest> PatternWindowRequested;

        protected abstract MonitorObserverBase GetMonitorObserver(IClientDBProvider dbProvider);
        protected abstract FingerPrint GetMachineFignerprint();
        protected abstract INetworkClient GetNetworkClient(CommandQueue commandQueue);

        private void RequestPatternWindow(PatternWindowRequest request)
        {
            // Post returns without waiting, so the command completes as EnumChartBool_Set before
            // the window has changed; the handlers run on the desktop's context with the request
            // value captured for this call.
            _UiContext.Post(state => PatternWindowRequested?.Invoke(this, request), null);
        }

        /// <summary>
        /// Does one command's work on the platform's objects and completes it.
        /// </summary>
        private void ProcessCommand(PatGenCommandBase command)
        {
            // The monitor and its profile are read once, before the switch, so every case works on
            // the monitor current when the command started; after CmdSelectActiveMonitor, later
            // commands see the new one.
            IMonitor monitor = MonitorObserver.CurrentMonitor;
            IMonitorProfileDBStore profile = monitor.CurrentProfile;
            DXPatternClient hdr = DXPatternClient.Instance;
            // Starts true so that cases which only set a response complete as EnumChartBool_Set;
            // cases that can fail overwrite it.
            bool done = true;

            switch (command.Command)
            {
                case Commands.CmdGetMonitorsList:
                    command.SetResponse_GetMonitors(MonitorObserver.GetMonitorProfileList());
                    break;
                case Commands.CmdGetActiveMonitor:
                    command.SetResponse_GetCurrentMonitor(MonitorObserver.GetCurrentMonitorAndProfileID());
                    break;
                case Commands.CmdSelectActiveMonitor:
                    // The MonitorID entry must be a boxed int, since unboxing to any other type
                    // throws.
                    MonitorObserver.SetMonitorAndProfile((int)command.PatternData[PatternDataType.MonitorID]);
                    break;
                case Commands.CmdUseSrgbIcc:
                    // Uses the default version 2 sRGB data and hands the profile's bytes to the
                    // monitor.
                    monitor.CurrentICC_Bytes = ICC_Creator.ICC_FromCMD(ICC_Creator.Get_sRGB_ICC_Struct()).GetBytes();
                    break;
                case Commands.CmdSetLut:
                    monitor.SetUserGammaRamp((IRamp)command.PatternData[PatternDataType.Ramp]);
                    break;
                case Commands.CmdGetLut:
                    command.SetResponse_GetLUT(monitor.UserGammaRamp);
                    break;
                case Commands.CmdUpdateIccAndNewLut:
                    profile.SetICC((ICC_Profile)command.PatternData[PatternDataType.IccLut]);
                    // The ICC is set first; the command's result is only whether the ramp was
                    // saved.
                    done = profile.SaveRamp();
                    break;
                case Commands.CmdVcgtUpdateFromRam:
                    done = profile.SaveRamp();
                    // The save's result is also sent as text, the name of the ResponseCommands
                    // value, through the caps response.
                    command.SetResponse_GetDDC_Caps(Result(done).ToString());
                    break;
                case Commands.CmdGetCaps:
                    command.SetResponse_GetDDC_Caps(monitor.MonitorDDC.Capabilities);
                    break;
                case Commands.CmdSetValue:
                    // The entry must be a boxed ushort, since unboxing to another type throws; it
                    // is then narrowed to the byte VCP code.
                    byte setCode = (byte)(ushort)command.PatternData[PatternDataType.DDC_ValueName];
                    done = monitor.MonitorDDC.SetCapValue(setCode, (ushort)command.PatternData[PatternDataType.DDC_NewValue]);
                    // The value is stored in the profile only when the monitor accepted it, so the
                    // stored value matches the monitor.
                    if (done)
                    {
                        profile.SaveDDC_Val(setCode, monitor.MonitorDDC);
                    }
                    break;
                case Commands.CmdGetValue:
                    done = GetValue(command, monitor);
                    break;
                case Commands.CmdLicenseGetFingerprint:
                    command.SetResponse_GetSerial(Licensing.MachineFingerPrint);
                    // The licence commands complete here and return, skipping the shared
                    // CommandComplete at the end so it cannot overwrite their answer; NotSet here
                    // means the licence is locked, not that the command failed.
                    command.CommandComplete(Licensing.Unlocked ? ResponseCommands.EnumChartBool_Set : ResponseCommands.EnumChartBool_NotSet);
                    return;
                case Commands.CmdLicenceSetKey:
                    bool unlocked = Licensing.SetKey((string)command.PatternData[PatternDataType.Key]);
                    command.CommandComplete(unlocked ? ResponseCommands.EnumChartBool_Set : ResponseCommands.EnumChartBool_NotSet);
                    return;
                case Commands.CmdPG_Settings:
                    ChangeSetting((PatternGenSettingsTypes)command.PatternData[PatternDataType.GenSetting], command.PatternData[PatternDataType.GenSettingValue]);
                    break;
                case Commands.CmdGetPG_Settings:
                    command.SetResponse_GetGeneratorOptions(new GeneratorOptionsSet { ICC_Enabled = PatternSettings.UseICC, Titling = PatternSettings.Titling });
                    break;
                case Commands.CmdTransferSrcPattern:
                    PatternSettings.CurrentPattern = (ISourcePattern)command.PatternData[PatternDataType.Pattern];
                    break;
                case Commands.CmdVForgeOn:
                    RequestPatternWindow(PatternWindowRequest.Show);
                    break;
                case Commands.CmdVForgeOff:
                    RequestPatternWindow(PatternWindowRequest.Hide);
                    break;
                case Commands.CmdOpenFullScreenPatternWindow:
                    RequestPatternWindow(PatternWindowRequest.OpenFullScreen);
                    break;
                case Commands.CmdOpenNormalPatternWindow:
                    RequestPatternWindow(PatternWindowRequest.OpenNormal);
                    break;
                case Commands.CmdCloseHDR_PatternWindow:
                    RequestPatternWindow(PatternWindowRequest.Close);
                    break;
                case Commands.CmdGetVForgeVersion:
                    // The version is the entry assembly's, or, when GetEntryAssembly returns null,
                    // that of the assembly defining the derived bootstrapper type.
                    command.SetResponse_GetVersion((Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Version);
                    break;
                case Commands.CmdCheckHDRStatus:
                    command.SetResponse_CheckHDRStatus(bHdrSupported);
                    break;
                case Commands.CmdHdrEotf:
                case Commands.CmdHdrPrimaries:
                case Commands.CmdHdrWhitePoint:
                case Commands.CmdHdrMaxL:
                case Commands.CmdHdrMinL:
                case Commands.CmdHdrMaxCll:
                case Commands.CmdHdrMaxFall:
                    // Without HDR support the value is left untouched and the command ends with
                    // EnumChartBool_Error.
                    done = bHdrSupported;
                    if (done)
                    {
                        // HDR_ValueType must be a boxed uint; the field written is chosen by this
                        // carried type, not by which of the seven commands arrived, so CmdHdrMaxL
                        // carrying EOTF sets Eotf.
                        SetHDRValue((ValueType)(uint)command.PatternData[PatternDataType.HDR_ValueType], command.PatternData[PatternDataType.HDR_UpdatedValue]);
                    }
                    break;
                case Commands.CmdGetHdrEotf:
                    command.SetResponse_GetHDREotf(hdr.Eotf);
                    break;
                case Commands.CmdGetHdrPrimaries:
                    command.SetResponse_GetHDRPrimaries(hdr.Primaries);
                    break;
                case Commands.CmdGetHdrWhitePoint:
                    command.SetResponse_GetHDRWhitePoint(hdr.WhitePoint);
                    break;
                case Commands.CmdGetHdrMaxL:
                    command.SetResponse_GetHDRMaxL(hdr.MaxLuminance);
                    break;
                case Commands.CmdGetHdrMinL:
                    command.SetResponse_GetHDRMinL(hdr.MinLuminance);
                    break;
                case Commands.CmdGetHdrMaxCll:
                    command.SetResponse_GetHDRMaxCll(hdr.MaxCll);
                    break;
                case Commands.CmdGetHdrMaxFall:
                    command.SetResponse_GetHDRMaxFall(hdr.MaxFall);
                    break;
                default:
                    // An unknown command ends with EnumChartBool_Error.
                    done = false;
                    break;
            }
            // The single completion point for all but the licence cases; an exception thrown above
            // skips it, and CommandQueueManager then completes the command with
            // EnumChartBool_Error.
            command.CommandComplete(Result(done));
        }

        /// <summary>
        /// Never gives EnumChartBool_NotSet; only the licence cases answer with that.
        /// </summary>
        private static ResponseCommands Result(bool done)
        {
            return done ? ResponseCommands.EnumChartBool_Set : ResponseCommands.EnumChartBool_Error;
        }

        /// <summary>
        /// Reads a VCP value; the default and step come from the monitor's stored defaults where
        /// they hold the code.
        /// </summary>
        private static bool GetValue(PatGenCommandBase command, IMonitor monitor)
        {
            // If the monitor read below fails, the method returns false without setting a
            // response.
            byte code = (byte)(ushort)command.PatternData[PatternDataType.DDC_ValueName];
            ushort val = 0, max = 0, flags = 0, min = 0;
            if (!monitor.MonitorDDC.GetLLCapVals(code, ref val, ref max, ref flags, ref min))
            {
                return false;
            }
            Dictionary<int, int> defaults = monitor.MonitorDB.GetDefaultDDC();
            Dictionary<int, int> increments = monitor.MonitorDB.GetIncrementDDC();
            // With a stored default and step the monitor's own values are overridden; for example
            // a code read as 50 with no stored default and no stored step answers default 50 and
            // step 1.
            ushort defaultVal = defaults.ContainsKey(code) ? (ushort)defaults[code] : val;
            ushort increment = increments.ContainsKey(code) ? (ushort)increments[code] : (ushort)1;
            command.SetResponse_GetDDC_Val(val, max, increment, defaultVal);
            return true;
        }

        /// <summary>
        /// A setting not listed here is ignored, and the command still completes as
        /// EnumChartBool_Set; Titling and ICC values need a boxed bool, the output colour space an
        /// ICC_Matrix_Data.
        /// </summary>
        private void ChangeSetting(PatternGenSettingsTypes setting, object value)
        {
            switch (setting)
            {
                case PatternGenSettingsTypes.TitlingEnable:
                    PatternSettings.Titling = (bool)value;
                    break;
                case PatternGenSettingsTypes.ICCValuesEnable:
                    PatternSettings.UseICC = (bool)value;
                    break;
                case PatternGenSettingsTypes.OutputColorSpace:
                    // The stored target profile is version 2 or 4 as the data's Version says.
                    PatternSettings.TargetICC_Profile = ICC_Creator.ICC_FromCMD((ICC_Matrix_Data)value);
                    break;
            }
        }

        /// <summary>
        /// EOTF, primaries and white point need a boxed uint, the four luminance values a boxed
        /// double; any other type throws InvalidCastException, which ends the command with
        /// EnumChartBool_Error.
        /// </summary>
        private static void SetHDRValue(ValueType valueType, object value)
        {
            DXPatternClient hdr = DXPatternClient.Instance;
            switch (valueType)
            {
                case ValueType.EOTF:
                    hdr.Eotf = (uint)value;
                    break;
                case ValueType.PRIMARIES:
                    hdr.Primaries = (uint)value;
                    break;
                case ValueType.WHITE_POINT:
                    hdr.WhitePoint = (uint)value;
                    break;
                case ValueType.MAX_LMINANCE:
                    hdr.MaxLuminance = (double)value;
                    break;
                case ValueType.MIN_LMINANCE:
                    hdr.MinLuminance = (double)value;
                    break;
                case ValueType.MAX_CLL:
                    hdr.MaxCll = (double)value;
                    break;
                case ValueType.MAX_FALL:
                    hdr.MaxFall = (double)value;
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the network client, then the command processor, then the monitor observer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns here and does nothing.
            if (_Disposed)
            {
                return;
            }
            _Disposed = true;
            if (disposing)
            {
                // The network client is stopped first so no new commands arrive while the queue is
                // being shut.
                _NetworkClient?.Stop();
                // After Close, TryTake still returns the commands already queued and returns false
                // only once the queue is empty, which ends the processing loop.
                CommandQueue.Close();
                // Waits for the last command to finish, so the monitor observer is not disposed
                // while a command is still using it.
                _ProcessingThread.Join();
                MonitorObserver.Dispose();
            }
        }
    }
}
