/*
 * Exposes XML-RPC methods that turn remote requests into commands for HDR metadata, licensing,
 * output colour handling, DDC values, ICC and LUT uploads, monitor selection and generator
 * settings. Each handler builds a CalClientCommandAdapter for a Commands value and fills its
 * PatternData from the request. It then hands the adapter to the shared static commandQueue
 * through EnqueueSyncCommand and blocks on the adapter's ProcessingHandle before reading the
 * adapter's result fields. The queue must be supplied through the constructor taking a
 * CommandQueue before any request arrives, because every instance reads the same static field.
 * Most handlers catch and log exceptions through AppLogger and fall back to an empty struct, an
 * empty array or the EnumChartBool_Error text. TryExtractICC_FromRPC and Format_XMLParams are the
 * shared helpers for parsing colorant data and for describing rejected input.
 */
using CookComputing.XmlRpc;
using Server_APP;
using Pelmeza.ClientIII.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using static WPAT.PatGen.Server.CommandQueueManager;

namespace ClientPlatform.Network_XMLRPC
{
    /// <summary>
    /// XmlRpcListenerService routes each incoming call to the method whose XmlRpcMethod attribute
    /// carries the call's name. Methods declared to return object can answer with a string, a
    /// struct or an array, depending on the branch taken.
    /// </summary>
    public class ClientIII_Listener : XmlRpcListenerService
    {
        /// <summary>
        /// Static, so instances built with the parameterless constructor still reach the queue set
        /// by the other constructor. While it is null, any attempt to enqueue throws a
        /// NullReferenceException.
        /// </summary>
        public static CommandQueue commandQueue;

        #region Methods

        /// <summary>
        /// Only the "Get" request is accepted, and it answers with a one-element array holding a
        /// struct whose HDR_Status is the text form of bHdrSupported. Any other request name, or a
        /// Request value that is not a string, ends in the catch, and the client receives the empty
        /// structResult instead.
        /// </summary>
        [XmlRpcMethod("CmdCheckHDRStatus")]
        public object CmdCheckHDRStatus(XmlRpcStruct parameters)
        {
            XmlRpcStruct structResult = new XmlRpcStruct();

            try
            {
                string requestName = (string) parameters["Request"];
                if (requestName == "Get")
                {
                    CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdCheckHDRStatus);
                    commandQueue.EnqueueSyncCommand(command);
                    // WaitOne with no argument blocks this call's thread without a timeout until
                    // the handle is signalled, so the result fields are read only after
                    // processing.
                    command.ProcessingHandle.WaitOne();

                    XmlRpcStruct response = new XmlRpcStruct();

                    response.Add("HDR_Status", command.bHdrSupported.ToString());

                    return new[] {response};
                }
                else
                    throw new ArgumentOutOfRangeException("request", "'" + requestName + "' is not supported");
            }
            catch (Exception error)
            {
                // Logging is the only handling here; the reply carries no error text.
                AppLogger.WriteExceptionMessage(error);
            }

            return structResult;
        }

        /// <summary>
        /// Each Set request puts a ValueType tag and the new value into PatternData and returns the
        /// command's CommandResult as text. Each Get request returns a one-element array of a
        /// struct holding the current value. EOTF, primaries and white point must arrive as XML-RPC
        /// integers, while luminance, MaxCLL and MaxFALL must arrive as XML-RPC doubles. Unboxing
        /// needs the exact boxed type, so a wrongly typed value throws InvalidCastException and the
        /// reply is the empty structResult.
        /// </summary>
        [XmlRpcMethod("CmdHDRParams")]
        public object CmdHDRParams(XmlRpcStruct parameters)
        {
            XmlRpcStruct structResult = new XmlRpcStruct();

            try
            {
                string requestName = (string)parameters["Request"];
                switch (requestName)
                {
                    case "SetHdrEotf":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrEotf);
                        // Every set request uses the same two PatternData slots. Only the tag in
                        // HDR_ValueType tells which setting HDR_UpdatedValue updates.
                        command.PatternData[PatternDataType.HDR_ValueType]     = (uint) ValueType.EOTF;
                        // The boxed XML-RPC integer is unboxed as int first, because unboxing it
                        // straight to uint would throw.
                        command.PatternData[PatternDataType.HDR_UpdatedValue]  = (uint) (int) parameters["HdrEotf"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrEotf":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrEotf);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        response.Add("HdrEotf", command.HdrEotf);

                        return new[] { response };
                    }
                    case "SetHdrPrimaries":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrPrimaries);
                        command.PatternData[PatternDataType.HDR_ValueType]    = (uint) ValueType.PRIMARIES;
                        command.PatternData[PatternDataType.HDR_UpdatedValue] = (uint) (int) parameters["HdrPrimaries"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrPrimaries":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrPrimaries);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        response.Add("HdrPrimaries", command.HdrPrimaries);

                        return new[] { response };
                    }
                    case "SetHdrWhitePoint":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrWhitePoint);
                        command.PatternData[PatternDataType.HDR_ValueType]    = (uint) ValueType.WHITE_POINT;
                        command.PatternData[PatternDataType.HDR_UpdatedValue] = (uint) (int) parameters["HdrWhitePoint"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrWhitePoint":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrWhitePoint);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        response.Add("HdrWhitePoint", command.HdrWhitePoint);

                        return new[] { response };
                    }
                    case "SetHdrMaxL":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrMaxL);
                        command.PatternData[PatternDataType.HDR_ValueType]     = (uint) ValueType.MAX_LMINANCE;
                        // Unlike the three set requests above, this value stays a double. A client
                        // sending 1000 as an integer instead of 1000.0 fails the unbox here.
                        command.PatternData[PatternDataType.HDR_UpdatedValue] = (double) parameters["HdrMaxL"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrMaxL":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrMaxL);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        // The reply key is HdrMaxLuminance, not the HdrMaxL key used by the
                        // matching set request.
                        response.Add("HdrMaxLuminance", command.HdrMaxL);

                        return new[] { response };
                    }
                    case "SetHdrMinL":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrMinL);
                        command.PatternData[PatternDataType.HDR_ValueType]     = (uint) ValueType.MIN_LMINANCE;
                        command.PatternData[PatternDataType.HDR_UpdatedValue] = (double) parameters["HdrMinL"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrMinL":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrMinL);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        // Likewise, the reply uses HdrMinLuminance rather than HdrMinL.
                        response.Add("HdrMinLuminance", command.HdrMinL);

                        return new[] { response };
                    }
                    case "SetHdrMaxCll":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrMaxCll);
                        command.PatternData[PatternDataType.HDR_ValueType]     = (uint) ValueType.MAX_CLL;
                        command.PatternData[PatternDataType.HDR_UpdatedValue] = (double) parameters["HdrMaxCll"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrMaxCll":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrMaxCll);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        response.Add("HdrMaxCll", command.HdrMaxCll);

                        return new[] { response };
                    }
                    case "SetHdrMaxFall":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdHdrMaxFall);
                        command.PatternData[PatternDataType.HDR_ValueType]     = (uint) ValueType.MAX_FALL;
                        command.PatternData[PatternDataType.HDR_UpdatedValue] = (double) parameters["HdrMaxFall"];

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        return command.CommandResult.ToString();
                    }
                    case "GetHdrMaxFall":
                    {
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetHdrMaxFall);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        XmlRpcStruct response = new XmlRpcStruct();

                        response.Add("HdrMaxFall", command.HdrMaxFall);

                        return new[] { response };
                    }

                    default:
                        // Unknown request names are thrown into the catch below, where they are
                        // logged and answered with the empty struct.
                        throw new ArgumentOutOfRangeException("request", "'" + requestName + "' is not supported");
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            return structResult;
        }

        /// <summary>
        /// Two requests are served: GetFingerprint adds a Fingerprint entry and SetUnlockKey
        /// forwards a key. Both replies also carry UnlockP, which is computed after the try block
        /// from the command's result.
        /// </summary>
        [XmlRpcMethod("CmdLicense")]
        public XmlRpcStruct CmdLicense(XmlRpcStruct parameters)
        {
            //GetFingerprint  - Input is nil
            //SetUnlockKey    - Input=key

            XmlRpcStruct structResult = new XmlRpcStruct();
            // Declared outside the try so the UnlockP step below can still see a command, even
            // after an exception.
            CalClientCommandAdapter command = null;

            try
            {
                string requestName = (string)parameters["Request"];

                switch (requestName)
                {
                    case "GetFingerprint":
                        command = new CalClientCommandAdapter(Commands.CmdLicenseGetFingerprint);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();

                        structResult.Add("Fingerprint", command.FingerPrint);
                        break;

                    case "SetUnlockKey":
                        // The key is forwarded as whatever object the XML-RPC layer produced, with
                        // no type check.
                        object key = parameters["Key"];
                        command = new CalClientCommandAdapter(Commands.CmdLicenceSetKey);
                        command.PatternData[PatternDataType.Key] = key;
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("request", "'" + requestName + "' is not supported");
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            // UnlockP is 1 only when the result equals EnumChartBool_Set and 0 for any other
            // result. When no command was created, as for an unsupported request, the struct is
            // returned without UnlockP.
            if (command != null)
            {
                if (command.CommandResult == ResponseCommands.EnumChartBool_Set)
                    structResult.Add("UnlockP", 1);
                else
                    structResult.Add("UnlockP", 0);
            }

            return structResult;
        }

        /// <summary>
        /// Returns the CommandResult text of whichever command ends up in command, or the
        /// EnumChartBool_Error text when none was made. A failure of any kind, including an
        /// unsupported request name, makes the catch block send CmdVForgeOff, so the client then
        /// gets that command's result.
        /// </summary>
        [XmlRpcMethod("CmdVForge")]
        public object CmdVForge(XmlRpcStruct parameters)
        {
            CalClientCommandAdapter command = null;

            try
            {
                string requestName = (string)parameters["Request"];
                switch (requestName)
                {
                    // Off and Destroy map to the same command.
                    case "Off":
                    case "Destroy":
                        command = new CalClientCommandAdapter(Commands.CmdVForgeOff);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        break;
                    case "On":
                        command = new CalClientCommandAdapter(Commands.CmdVForgeOn);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        break;
                    // Create does not go through the queue. It builds a CmdVForgeOn adapter and
                    // completes it here with EnumChartBool_Set instead of enqueuing it.
                    case "Create":
                        command = new CalClientCommandAdapter(Commands.CmdVForgeOn);
                        command.CommandComplete(ResponseCommands.EnumChartBool_Set);
                        break;

                    case "SetOutputColorspace":
                        ICC_Matrix_Data data;
                        // When the colorant fields cannot be parsed, no command is created and the
                        // method returns the EnumChartBool_Error text. No exception is raised, so
                        // the catch block's CmdVForgeOff is not sent.
                        if(TryExtractICC_FromRPC(parameters, out data) == true)
                        {
                            command = new CalClientCommandAdapter(Commands.CmdPG_Settings);
                            command.PatternData[PatternDataType.GenSetting]      = PatternGenSettingsTypes.OutputColorSpace;
                            command.PatternData[PatternDataType.GenSettingValue] = data;
                            commandQueue.EnqueueSyncCommand(command);
                            command.ProcessingHandle.WaitOne();
                        }
                        break;
                    
                    case "ICCEnable":
                        object val = parameters["Parameter"];
                        // The value goes through its text form, so an XML-RPC boolean (text
                        // "True") or the strings "true" and "false" in any case are accepted. An
                        // integer 1 becomes "1", which Convert.ToBoolean rejects with a
                        // FormatException, sending the method into the catch.
                        bool   enable = Convert.ToBoolean(val.ToString());

                        command = new CalClientCommandAdapter(Commands.CmdPG_Settings);
                        command.PatternData[PatternDataType.GenSetting]      = PatternGenSettingsTypes.ICCValuesEnable;
                        command.PatternData[PatternDataType.GenSettingValue] = enable;
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("request", "'" + requestName + "' is not supported");
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
                // This replaces any command made before the failure, so the off command's result
                // is what the method returns.
                command = new CalClientCommandAdapter(Commands.CmdVForgeOff);
                commandQueue.EnqueueSyncCommand(command);
                command.ProcessingHandle.WaitOne();
            }

            if (command != null)
            {
                return command.CommandResult.ToString();
            }

            return ResponseCommands.EnumChartBool_Error.ToString();
        }

        /// <summary>
        /// GetCaps returns the capability text and SetValue returns the result text. GetValue
        /// returns either a struct of five numeric strings or, when the read did not report
        /// EnumChartBool_Set, the result text. Unsupported requests and failures are logged and
        /// answered with an empty struct.
        /// </summary>
        [XmlRpcMethod("CmdDdc")]
        public object CmdDdc(XmlRpcStruct parameters)
        {
            XmlRpcStruct structResult = new XmlRpcStruct();

            try
            {
                string requestName = (string)parameters["Request"];
                switch (requestName)
                {
                    case "GetCaps":
                        // A variable declared in one switch section is in scope for the whole
                        // switch, which is why the later sections assign command without declaring
                        // it.
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetCaps);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        // A null, empty or whitespace-only Caps string is replaced by a single
                        // space.
                        if(string.IsNullOrWhiteSpace(command.Caps))
                          return " ";
                        else
                          return command.Caps;

                    case "SetValue":
                        // Name must arrive as an XML-RPC integer and Value as an XML-RPC double.
                        // The ushort cast truncates the double toward zero, so 50.7 becomes 50.
                        ushort valueNameToSet = (ushort) (int)parameters["Name"];
                        ushort newValue  = (ushort) (double) parameters["Value"];

                        command = new CalClientCommandAdapter(Commands.CmdSetValue);
                        command.PatternData[PatternDataType.DDC_ValueName] = valueNameToSet;
                        command.PatternData[PatternDataType.DDC_NewValue]  = newValue;
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        return command.CommandResult.ToString();

                    case "GetValue":
                        // Unlike SetValue, Convert.ToInt32 accepts an integer, a double or a
                        // numeric string. Doubles are rounded to the nearest integer with halves
                        // going to the even one, so 16.5 gives 16 and 17.5 gives 18.
                        ushort valueName = (ushort) Convert.ToInt32(parameters["Name"]);
                        command = new CalClientCommandAdapter(Commands.CmdGetValue);
                        command.PatternData[PatternDataType.DDC_ValueName] = valueName;
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        // The five range fields are sent only after a Set result.
                        if (command.CommandResult == ResponseCommands.EnumChartBool_Set)
                        {
                            structResult.Add("val",     command.CapVal.ToString());
                            structResult.Add("default", command.CapDefaultVal.ToString());
                            structResult.Add("min",     command.CapMinVal.ToString());
                            structResult.Add("max",     command.CapMaxVal.ToString());
                            structResult.Add("inc",     command.CapIncVal.ToString());
                            return structResult;
                        }
                        else
                            return command.CommandResult.ToString();

                    default:
                        throw new ArgumentOutOfRangeException("request", "'" + requestName + "' is not mapped to a command");
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            return structResult;
        }

        /// <summary>
        /// VcgtUpdateFromRam returns the command's Caps text, and Reset uploads a version 4 sRGB
        /// profile built by ICC_Creator. Any other request name is treated as a colorant upload
        /// parsed by TryExtractICC_FromRPC. When parsing fails or an exception is logged, the
        /// EnumChartBool_Error text is returned.
        /// </summary>
        [XmlRpcMethod("CmdIcc")]
        public object CmdIcc(XmlRpcStruct parameters)
        {
            try
            {
                string requestName = (string)parameters["Request"];
                switch (requestName)
                {
                    case "VcgtUpdateFromRam":
                        CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdVcgtUpdateFromRam);
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        return command.Caps;

                    case "Reset":
                        command = new CalClientCommandAdapter(Commands.CmdUpdateIccAndNewLut);
                        // The sRGB struct is converted by ICC_FromCMD just as client data is in
                        // the default case, so both paths hand the same kind of value to
                        // CmdUpdateIccAndNewLut.
                        command.PatternData[PatternDataType.IccLut] = ICC_Creator.ICC_FromCMD(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4));
                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        return command.CommandResult.ToString();

                    // There is no unknown-request error here. Every name other than the two above
                    // is treated as an upload and fails only when the colorant fields cannot be
                    // read.
                    default:
                        ICC_Matrix_Data data;
                        if(TryExtractICC_FromRPC(parameters, out data) == true)
                        {
                            command = new CalClientCommandAdapter(Commands.CmdUpdateIccAndNewLut);
                            command.PatternData[PatternDataType.IccLut] = ICC_Creator.ICC_FromCMD(data);
                            commandQueue.EnqueueSyncCommand(command);
                            command.ProcessingHandle.WaitOne();
                            return command.CommandResult.ToString();
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            return ResponseCommands.EnumChartBool_Error.ToString();
        }

        /// <summary>
        /// Fills data and returns true only when every required field was read. The required fields
        /// are fifteen XYZ colorants for white, red, green, blue and black, each an XML-RPC double
        /// narrowed to float, plus a TRC struct holding Red_Lut, Green_Lut and Blue_Lut integer
        /// arrays. A missing or wrongly typed field ends in the catch and returns false, with data
        /// possibly partly filled.
        /// </summary>
        private static bool TryExtractICC_FromRPC(XmlRpcStruct parameter, out ICC_Matrix_Data data)
        {
            bool success = false;
            // An out parameter must be assigned on every path, so data is created before the null
            // check, and a null struct returns false with this fresh value.
            data = new ICC_Matrix_Data();

            if (parameter != null)
            {
                try
                {
                    data.ICC_Colorants.White_X = (float)(double)parameter["White_X"];
                    data.ICC_Colorants.White_Y = (float)(double)parameter["White_Y"];
                    data.ICC_Colorants.White_Z = (float)(double)parameter["White_Z"];

                    data.ICC_Colorants.Red_X = (float)(double)parameter["Red_X"];
                    data.ICC_Colorants.Red_Y = (float)(double)parameter["Red_Y"];
                    data.ICC_Colorants.Red_Z = (float)(double)parameter["Red_Z"];

                    data.ICC_Colorants.Green_X = (float)(double)parameter["Green_X"];
                    data.ICC_Colorants.Green_Y = (float)(double)parameter["Green_Y"];
                    data.ICC_Colorants.Green_Z = (float)(double)parameter["Green_Z"];

                    data.ICC_Colorants.Blue_X = (float)(double)parameter["Blue_X"];
                    data.ICC_Colorants.Blue_Y = (float)(double)parameter["Blue_Y"];
                    data.ICC_Colorants.Blue_Z = (float)(double)parameter["Blue_Z"];

                    data.ICC_Colorants.Black_X = (float)(double)parameter["Black_X"];
                    data.ICC_Colorants.Black_Y = (float)(double)parameter["Black_Y"];
                    data.ICC_Colorants.Black_Z = (float)(double)parameter["Black_Z"];

                    // Each lookup reads the nested TRC struct again and converts that channel's
                    // integer array with AsUInt16.
                    data.ICC_Ramps.RedRamp   = ((int[])((XmlRpcStruct)parameter["TRC"])["Red_Lut"]).AsUInt16();
                    data.ICC_Ramps.GreenRamp = ((int[])((XmlRpcStruct)parameter["TRC"])["Green_Lut"]).AsUInt16();
                    data.ICC_Ramps.BlueRamp  = ((int[])((XmlRpcStruct)parameter["TRC"])["Blue_Lut"]).AsUInt16();

                    // Version is optional: 2 selects V2 and 4 selects V4. Any other number, or an
                    // absent key, leaves the version data was constructed with.
                    if(parameter.ContainsKey("Version"))
                    {
                        int version = (int) parameter["Version"];
                        if (version == 2)
                            data.Version = ICC_Version.V2;
                        else if (version == 4)
                            data.Version = ICC_Version.V4;
                    }

                    // The optional Parameter value is stored as the model. A non-string value
                    // throws on the cast and makes the whole extraction return false.
                    if(parameter.ContainsKey("Parameter"))
                    {
                        data.Model = (string) parameter["Parameter"];
                    }

                    success = true;
                }
                catch
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Set decodes a ramp from the whole parameter struct with IRamp_Formatter and returns the
        /// result text. Get serialises the ramp returned by the command back into a struct with the
        /// same formatter. Unsupported requests and failures leave structResult empty.
        /// </summary>
        [XmlRpcMethod("CmdLut")]
        public object CmdLut(XmlRpcStruct parameters)
        {
            XmlRpcStruct structResult = new XmlRpcStruct();

            try
            {
                string requestName = (string)parameters["Request"];
                switch (requestName)
                {
                    case "Set":
                        IRamp ramp = IRamp_Formatter.ExtractRamp(parameters);
                        var commandSet = new CalClientCommandAdapter(Commands.CmdSetLut);
                        commandSet.PatternData[PatternDataType.Ramp] = ramp;
                        commandQueue.EnqueueSyncCommand(commandSet);
                        commandSet.ProcessingHandle.WaitOne();
                        return commandSet.CommandResult.ToString();

                    case "Get":
                        var commandGet = new CalClientCommandAdapter(Commands.CmdGetLut);
                        commandQueue.EnqueueSyncCommand(commandGet);
                        commandGet.ProcessingHandle.WaitOne();
                        structResult = IRamp_Formatter.SerializeRamp(commandGet.Ramp);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("request", "'" + requestName + "' is not supported");
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            return structResult;
        }

        /// <summary>
        /// Each request maps to one or two queued commands and replies with either an array of
        /// names, a monitor ID or a result text.
        /// </summary>
        [XmlRpcMethod("CmdMonitors")]
        public object CmdMonitors(XmlRpcStruct parameters)
        {
            try
            {
                //GetList | Input=NONE
                //GetActiveProfile | Input=NONE
                //SetActiveProfile | Input=MonitorId from GetList response
                //SetSRGBProfile | Input=NONE
                //ToggleFullScreenHDRPattern | Input="FullScreen" = 1 or 0

                string commandName = (string)parameters["Request"];
                switch (commandName)
                {
                    case "GetList":
                        CalClientCommandAdapter listCommand = new CalClientCommandAdapter(Commands.CmdGetMonitorsList);
                        commandQueue.EnqueueSyncCommand(listCommand);
                        listCommand.ProcessingHandle.WaitOne();
                        // The reply holds only the monitor names and not their integer keys, so
                        // SetActiveProfile has to find a monitor again by its name.
                        return listCommand.MonitorList.Values.ToArray();

                    case "GetActiveProfile":
                        CalClientCommandAdapter activeCommand = new CalClientCommandAdapter(Commands.CmdGetActiveMonitor);
                        commandQueue.EnqueueSyncCommand(activeCommand);
                        activeCommand.ProcessingHandle.WaitOne();

                        return activeCommand.CurrentMonitorID.Value;

                    case "SetActiveProfile":
                        // The list is fetched again so the name can be mapped to its integer key.
                        // When several monitors share a name, the first in the list wins.
                        string monitorName = (string)parameters["MonitorId"];
                        CalClientCommandAdapter monitorsCommand = new CalClientCommandAdapter(Commands.CmdGetMonitorsList);
                        commandQueue.EnqueueSyncCommand(monitorsCommand);
                        monitorsCommand.ProcessingHandle.WaitOne();
                        var monitors = monitorsCommand.MonitorList.ToList();
                        KeyValuePair<int, string> keyValuePair = monitors.FirstOrDefault(monitor => monitor.Value == monitorName);
                        // FirstOrDefault yields a default pair with a null Value when nothing
                        // matches, and this test tells a real match apart from it. Without a
                        // match, no selection is made and the list command's own result text is
                        // returned.
                        if (keyValuePair.Value == monitorName)
                        {
                            CalClientCommandAdapter selectCommand = new CalClientCommandAdapter(Commands.CmdSelectActiveMonitor);
                            selectCommand.PatternData[PatternDataType.MonitorID] = keyValuePair.Key;
                            commandQueue.EnqueueSyncCommand(selectCommand);
                            selectCommand.ProcessingHandle.WaitOne();
                            return selectCommand.CommandResult.ToString();
                        }

                        return monitorsCommand.CommandResult.ToString();

                    case "SetSRGBProfile":
                        CalClientCommandAdapter srgbCommand = new CalClientCommandAdapter(Commands.CmdUseSrgbIcc);
                        commandQueue.EnqueueSyncCommand(srgbCommand);
                        srgbCommand.ProcessingHandle.WaitOne();
                        return srgbCommand.CommandResult.ToString();

                    case "ToggleFullScreenHDRPattern":
                        // FullScreen must arrive as an XML-RPC double. Exactly 1.0 opens the
                        // full-screen window; every other value, 0.0 included, opens the normal
                        // one.
                        double fullScreen = (double)parameters["FullScreen"];

                        CalClientCommandAdapter command;
                        if (fullScreen == 1)
                            command = new CalClientCommandAdapter(Commands.CmdOpenFullScreenPatternWindow);
                        else
                            command = new CalClientCommandAdapter(Commands.CmdOpenNormalPatternWindow);

                        commandQueue.EnqueueSyncCommand(command);
                        command.ProcessingHandle.WaitOne();
                        return command.CommandResult.ToString();

                    case "TerminateHDRPatternWindow":
                        CalClientCommandAdapter closeCommand = new CalClientCommandAdapter(Commands.CmdCloseHDR_PatternWindow);
                        commandQueue.EnqueueSyncCommand(closeCommand);
                        closeCommand.ProcessingHandle.WaitOne();
                        return closeCommand.CommandResult.ToString();

                    default:
                        throw new ArgumentOutOfRangeException("commandName", "'" + commandName + "' is not supported");
                }
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            // Failures are answered with an empty struct array.
            return new XmlRpcStruct[0];
        }

        #endregion

        #region GenOptions

        /// <summary>
        /// Replies with eleven structs, and only the one at index 9 carries settings read from the
        /// queue. No try block surrounds this method, so a failure leaves it as an exception
        /// instead of a fallback reply.
        /// </summary>
        [XmlRpcMethod("GetGenOptions")]
        public object GetGenOptions()
        {
            XmlRpcStruct[] structResults = Enumerable.Range(0, 11).Select(i => new XmlRpcStruct()).ToArray();

            CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetPG_Settings);
            commandQueue.EnqueueSyncCommand(command);
            command.ProcessingHandle.WaitOne();
            // Each flag is reported as "On" when set and as "None" otherwise.
            structResults[9].Add("ICC_Enabled",    command.CurrentOptions.ICC_Enabled ? "On" : "None");
            structResults[9].Add("OutputTitling",  command.CurrentOptions.Titling     ? "On" : "None");

            foreach (XmlRpcStruct result in structResults)
            {
                // Every struct, index 9 included, also gets a PlaceHolder entry, so none of the
                // eleven is sent empty.
                result.Add("PlaceHolder", "SomeData");
            }

            return structResults;
        }

        #endregion GenOptions

        #region SetGen

        /// <summary>
        /// Gateware and Software are both filled from the same VersionNumber, so the two strings
        /// are equal. Like GetGenOptions, this method has no try block.
        /// </summary>
        [XmlRpcMethod("GetVforgeVersion")]
        public XmlRpcStruct[] GetVforgeVersion()
        {
            CalClientCommandAdapter command = new CalClientCommandAdapter(Commands.CmdGetVForgeVersion);
            commandQueue.EnqueueSyncCommand(command);
            command.ProcessingHandle.WaitOne();

            XmlRpcStruct structResult = new XmlRpcStruct();
            structResult.Add("Gateware", command.VersionNumber.ToString());
            structResult.Add("Software", command.VersionNumber.ToString());

            return new[] { structResult };
        }

        /// <summary>
        /// OutputTitling and Pattern are handled independently, and both may be present in one
        /// call. In that case command ends up holding the pattern command, so only its result is
        /// returned. A call with neither key throws with a dump from Format_XMLParams, which is
        /// logged; with no command made, the reply is the EnumChartBool_Error text.
        /// </summary>
        [XmlRpcMethod("SetGen")]
        public object SetGen(XmlRpcStruct parameters)
        {
            CalClientCommandAdapter command = null;

            try
            {
                bool returnSuccess = false;

                if (parameters.ContainsKey("OutputTitling"))
                {
                    // Titling is enabled only for the exact string "Name". Any other text disables
                    // it, and a non-string value throws.
                    bool useName = (string)parameters["OutputTitling"] == "Name";

                    command = new CalClientCommandAdapter(Commands.CmdPG_Settings);
                    command.PatternData[PatternDataType.GenSetting]      = PatternGenSettingsTypes.TitlingEnable;
                    command.PatternData[PatternDataType.GenSettingValue] = useName;
                    commandQueue.EnqueueSyncCommand(command);
                    command.ProcessingHandle.WaitOne();
                    returnSuccess = true;
                }

                if (parameters.ContainsKey("Pattern"))
                {
                    // The whole parameter struct, not just the Pattern entry, is handed to
                    // PatternFromXML.
                    ISourcePattern pattern = PatternFromXML.GetPattern(parameters);
                    command = new CalClientCommandAdapter(Commands.CmdTransferSrcPattern);
                    command.PatternData[PatternDataType.Pattern] = pattern;
                    commandQueue.EnqueueSyncCommand(command);
                    command.ProcessingHandle.WaitOne();
                    returnSuccess = true;
                }

                if (returnSuccess == false)
                    throw new ArgumentOutOfRangeException("parameters", Format_XMLParams(parameters));
            }
            catch (Exception error)
            {
                AppLogger.WriteExceptionMessage(error);
            }

            // If the pattern step fails after the titling step ran, command still refers to the
            // titling command, and its result is returned.
            if (command != null)
            {
                return command.CommandResult.ToString();
            }

            return ResponseCommands.EnumChartBool_Error.ToString();
        }

        #endregion

        /// <summary>
        /// Leaves the static queue untouched, so it relies on the other constructor having run
        /// first.
        /// </summary>
        public ClientIII_Listener()
        {
        }

        public ClientIII_Listener(CommandQueue commandQueue)
        {
            // Assigns the shared static field, so the latest queue passed to any instance replaces
            // the one every instance uses.
            ClientIII_Listener.commandQueue = commandQueue;
        }

        /// <summary>
        /// Builds one "key: value" line per entry in the order the struct enumerates its keys,
        /// quoting string values. For example, Request "Get" and Name 16 give the lines Request:
        /// "Get" and Name: 16, each ending in a newline. An empty struct gives an empty string, and
        /// a null value throws on ToString.
        /// </summary>
        public static string Format_XMLParams(XmlRpcStruct parameter)
        {
            string output = "";

            foreach (object key in parameter.Keys)
            {
                string parValue;
                object value = parameter[key];

                if (value is string)
                    parValue = string.Format("\"{0}\"", value);
                else
                    parValue = value.ToString();

                output += string.Format("{0}: {1}\n", key, parValue);
            }

            return output;
        }
    }
}
