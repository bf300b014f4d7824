using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Pelmeza.ClientIII.Network;

namespace ClientPlatform
{
    /// <summary>
    /// The commands the network listener hands the command processor.
    /// </summary>
    public enum Commands
    {
        CmdGetMonitorsList,
        CmdGetActiveMonitor,
        CmdSelectActiveMonitor,
        CmdUseSrgbIcc,
        CmdSetLut,
        CmdGetLut,
        CmdUpdateIccAndNewLut,
        CmdVcgtUpdateFromRam,
        CmdGetCaps,
        CmdSetValue,
        CmdGetValue,
        CmdLicenseGetFingerprint,
        CmdLicenceSetKey,
        CmdPG_Settings,
        CmdGetPG_Settings,
        CmdTransferSrcPattern,
        CmdVForgeOn,
        CmdVForgeOff,
        CmdOpenFullScreenPatternWindow,
        CmdOpenNormalPatternWindow,
        CmdCloseHDR_PatternWindow,
        CmdGetVForgeVersion,
        CmdCheckHDRStatus,
        CmdHdrEotf,
        CmdHdrPrimaries,
        CmdHdrWhitePoint,
        CmdHdrMaxL,
        CmdHdrMinL,
        CmdHdrMaxCll,
        CmdHdrMaxFall,
        CmdGetHdrEotf,
        CmdGetHdrPrimaries,
        CmdGetHdrWhitePoint,
        CmdGetHdrMaxL,
        CmdGetHdrMinL,
        CmdGetHdrMaxCll,
        CmdGetHdrMaxFall
    }

    /// <summary>
    /// How a command ended: NotSet until the processor answers.
    /// </summary>
    public enum ResponseCommands
    {
        EnumChartBool_NotSet,
        EnumChartBool_Set,
        EnumChartBool_Error
    }

    /// <summary>
    /// The HDR metadata values.
    /// </summary>
    public enum ValueType : uint
    {
        EOTF,
        PRIMARIES,
        WHITE_POINT,
        MAX_LMINANCE,
        MIN_LMINANCE,
        MAX_CLL,
        MAX_FALL
    }

    public class GeneratorOptionsSet
    {
        public bool ICC_Enabled { get; set; }
        public bool Titling { get; set; }
    }

    /// <summary>
    /// A command with its data; the processor answers through the SetResponse_ methods and ends it
    /// with CommandComplete.
    /// </summary>
    public class PatGenCommandBase
    {
        public PatGenCommandBase(Commands command)
        {
            Command = command;
        }

        public Commands Command { get; private set; }

        public Dictionary<PatternDataType, object> PatternData { get; } = new Dictionary<PatternDataType, object>();

        public ResponseCommands CommandResult { get; private set; }

        public virtual void CommandComplete(ResponseCommands response)
        {
            CommandResult = response;
        }

        public virtual void SetResponse_GetVersion(Version versionNumber) { }
        public virtual void SetResponse_GetSerial(string fingerPrint) { }
        public virtual void SetResponse_GetLUT(IRamp ramp) { }
        public virtual void SetResponse_GetMonitors(Dictionary<int, string> monitorList) { }
        public virtual void SetResponse_GetCurrentMonitor(KeyValuePair<ushort, string> currentMonitorID) { }
        public virtual void SetResponse_GetDDC_Caps(string caps) { }
        public virtual void SetResponse_GetDDC_Val(ushort val, ushort maxVal, ushort incVal, ushort defaultVal) { }
        public virtual void SetResponse_GetGeneratorOptions(GeneratorOptionsSet currentOptions) { }
        public virtual void SetResponse_CheckHDRStatus(bool bSupported) { }
        public virtual void SetResponse_GetHDREotf(uint value) { }
        public virtual void SetResponse_GetHDRPrimaries(uint value) { }
        public virtual void SetResponse_GetHDRWhitePoint(uint value) { }
        public virtual void SetResponse_GetHDRMinL(double value) { }
        public virtual void SetResponse_GetHDRMaxL(double value) { }
        public virtual void SetResponse_GetHDRMinCll(double value) { }
        public virtual void SetResponse_GetHDRMaxCll(double value) { }
        public virtual void SetResponse_GetHDRMinFall(double value) { }
        public virtual void SetResponse_GetHDRMaxFall(double value) { }
    }

    /// <summary>
    /// The commands waiting for the processor, in the order they came.
    /// </summary>
    public class CommandQueue
    {
        private readonly BlockingCollection<PatGenCommandBase> _Commands = new BlockingCollection<PatGenCommandBase>();

        /// <summary>
        /// Queues the command; the caller waits for its CommandComplete.
        /// </summary>
        public void EnqueueSyncCommand(PatGenCommandBase command)
        {
            _Commands.Add(command);
        }

        /// <summary>
        /// The next command; false once Close was called and the queue is empty.
        /// </summary>
        public bool TryTake(out PatGenCommandBase command)
        {
            return _Commands.TryTake(out command, Timeout.Infinite);
        }

        public void Close()
        {
            _Commands.CompleteAdding();
        }
    }
}

namespace Pelmeza.ClientIII.Network
{
    /// <summary>
    /// The keys of a command's data.
    /// </summary>
    public enum PatternDataType
    {
        MonitorID,
        Ramp,
        IccLut,
        DDC_ValueName,
        DDC_NewValue,
        Key,
        GenSetting,
        GenSettingValue,
        Pattern,
        HDR_ValueType,
        HDR_UpdatedValue
    }
}

namespace Server_APP
{
    /// <summary>
    /// The pattern generator settings CmdPG_Settings changes.
    /// </summary>
    public enum PatternGenSettingsTypes
    {
        TitlingEnable,
        OutputColorSpace,
        ICCValuesEnable
    }
}

namespace WPAT.PatGen.Server
{
    using ClientPlatform;

    /// <summary>
    /// The worker that drains a CommandQueue: one command at a time, in order. A command whose
    /// work throws is logged and ends with EnumChartBool_Error, so no caller waits for ever.
    /// </summary>
    public static class CommandQueueManager
    {
        public static void ProcessCommands(CommandQueue queue, Action<PatGenCommandBase> process)
        {
            PatGenCommandBase command;
            while (queue.TryTake(out command))
            {
                try
                {
                    process(command);
                }
                catch (Exception ex)
                {
                    AppLogger.WriteExceptionMessage(ex);
                    command.CommandComplete(ResponseCommands.EnumChartBool_Error);
                }
            }
        }
    }
}
