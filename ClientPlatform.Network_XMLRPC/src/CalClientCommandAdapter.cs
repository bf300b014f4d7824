/*
 * Holds the replies to a client command. Each SetResponse override stores the value it is given in
 * a matching public property. CommandComplete runs the base completion and then signals
 * ProcessingHandle, so a thread blocked on that handle can read the properties once it is
 * released. The handle is created unsignalled and nothing in this class resets it, so it stays
 * signalled after the first completion. No locking guards the properties, and the event is the
 * only coordination shown.
 */
namespace ClientPlatform.Network_XMLRPC
{
    using System.Collections.Generic;
    using System.Threading;
    using System;

    /// <summary>
    /// This class is a placeholder for any pending in process that the normal client needs to do
    /// like a process that updates the screen in between commands or writes a file
    /// </summary>
    /// <seealso cref="PatGenCommandBase" />
    internal class CalClientCommandAdapter : PatGenCommandBase
    {
        #region Non_Public Fields

        /// <summary>
        /// Starts unsignalled, and only CommandComplete sets it.
        /// </summary>
        private readonly ManualResetEvent _ProcessingHandle = new ManualResetEvent(false);

        #endregion Non_Public Fields

        #region Constructors and Destructors

        /// <summary>
        /// CapIncVal starts at 1 and CapMinVal at 0. A DDC value reply later replaces the
        /// increment, but no method here changes the minimum.
        /// </summary>
        public CalClientCommandAdapter(Commands clientCommand)
                : base(clientCommand)
        {
            this.CapIncVal = 1;
            this.CapMinVal = 0;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Returns the same event instance for the whole life of the adapter, so every waiter
        /// shares one signal.
        /// </summary>
        public ManualResetEvent ProcessingHandle
        {
            get
            {
                return this._ProcessingHandle;
            }
        }

        /// <summary>
        /// This and the other reply properties keep their type defaults, null or zero, until the
        /// matching reply is stored.
        /// </summary>
        public Version VersionNumber { get; set; }

        public string FingerPrint { get; set; }

        public IRamp Ramp { get; set; }

        public Dictionary<int, string> MonitorList { get; set; }

        /// <summary>
        /// Holds the default pair (0, null) until a current-monitor reply arrives.
        /// </summary>
        public KeyValuePair<ushort, string> CurrentMonitorID { get; set; }

        public string Caps { get; set; }

        public ushort CapVal { get; set; }

        public ushort CapMinVal { get; set; }

        public ushort CapMaxVal { get; set; }

        public ushort CapIncVal { get; set; }

        public ushort CapDefaultVal { get; set; }

        /// <summary>
        /// Stays false unless an HDR status reply reports support.
        /// </summary>
        public bool bHdrSupported { get; set; } = false;

        public uint HdrEotf { get; set; }

        public uint HdrPrimaries { get; set; }

        public uint HdrWhitePoint { get; set; }

        public double HdrMinL { get; set; }

        public double HdrMaxL { get; set; }

        public double HdrMaxCll { get; set; }

        public double HdrMaxFall { get; set; }


        /// <summary>
        /// Null until a generator options reply is stored.
        /// </summary>
        public GeneratorOptionsSet CurrentOptions { get; set; }


        #endregion Public Properties

        #region Public Methods and Operators

        public override void SetResponse_GetVersion(Version versionNumber)
        {
            this.VersionNumber = versionNumber;
        }

        public override void SetResponse_GetSerial(string fingerPrint)
        {
            this.FingerPrint = fingerPrint;
        }

        public override void SetResponse_GetLUT(IRamp ramp)
        {
            this.Ramp = ramp;
        }

        public override void SetResponse_GetMonitors(Dictionary<int, string> monitorList)
        {
            this.MonitorList = monitorList;
        }

        public override void SetResponse_GetCurrentMonitor(KeyValuePair<ushort, string> currentMonitorID)
        {
            this.CurrentMonitorID = currentMonitorID;
        }

        public override void SetResponse_GetDDC_Caps(string caps)
        {
            this.Caps = caps;
        }

        /// <summary>
        /// The base completion runs before the event is set, so a waiting thread is released only
        /// after the base handling has finished.
        /// </summary>
        public override void CommandComplete(ResponseCommands response)
        {
            base.CommandComplete(response);
            this.ProcessingHandle.Set();
        }

        public override void SetResponse_GetGeneratorOptions(GeneratorOptionsSet currentOptions)
        {
            this.CurrentOptions = currentOptions;
        }

        #endregion Public Methods and Operators

        /// <summary>
        /// Replaces value, maximum, increment and default together, while CapMinVal keeps its
        /// constructor value of 0.
        /// </summary>
        public override void SetResponse_GetDDC_Val(ushort val, ushort maxVal, ushort incVal, ushort defaultVal)
        {
            this.CapVal = val;
            this.CapMaxVal = maxVal;
            this.CapIncVal = incVal;
            this.CapDefaultVal = defaultVal;
        }


        #region HDR Responses

        /// <summary>
        /// Each HDR response is kept in its property; MinCll and MinFall have no request and leave
        /// every property unchanged.
        /// </summary>
        public override void SetResponse_CheckHDRStatus(bool bSupported)
        {
            bHdrSupported = bSupported;
        }


        public override void SetResponse_GetHDRPrimaries(uint value)
        {
            this.HdrPrimaries = value;
        }

        public override void SetResponse_GetHDREotf(uint value)
        {
            this.HdrEotf = value;
        }

        public override void SetResponse_GetHDRWhitePoint(uint value)
        {
            this.HdrWhitePoint = value;
        }

        public override void SetResponse_GetHDRMinL(double value)
        {
            this.HdrMinL = value;
        }

        public override void SetResponse_GetHDRMaxL(double value)
        {
            this.HdrMaxL = value;
        }

        public override void SetResponse_GetHDRMinCll(double value)
        {
            
        }

        public override void SetResponse_GetHDRMaxCll(double value)
        {
            this.HdrMaxCll = value;
        }

        public override void SetResponse_GetHDRMinFall(double value)
        {
            
        }

        public override void SetResponse_GetHDRMaxFall(double value)
        {
            this.HdrMaxFall = value;
        }
        #endregion HDR Responses
    }
}
