/*
 * Maps an IRamp to and from an XML-RPC struct whose Red_Lut, Green_Lut and Blue_Lut members hold
 * int arrays. SerializeRamp widens each ushort channel with AsInt. ExtractRamp casts the members
 * back to int arrays and narrows them with AsUInt16 into a new RAMP. It throws when the red
 * array's length differs from RAMP.Size.
 */
using System;

namespace ClientPlatform.Network_XMLRPC
{
    using CookComputing.XmlRpc;
    public static class IRamp_Formatter
    {
        public static XmlRpcStruct SerializeRamp(IRamp ramp)
        {
            return new XmlRpcStruct()
            {
                { "Red_Lut",   ramp.Red.AsInt()},
                { "Green_Lut", ramp.Green.AsInt() },
                { "Blue_Lut",  ramp.Blue.AsInt() }
            };
        }

        public static IRamp ExtractRamp(XmlRpcStruct parameters)
        {
            var red = (int[])parameters["Red_Lut"];
            var green = (int[])parameters["Green_Lut"];
            var blue = (int[])parameters["Blue_Lut"];
            if (red.Length == RAMP.Size)
            {
                return new RAMP
                {
                    Red = red.AsUInt16(),
                    Green = green.AsUInt16(),
                    Blue = blue.AsUInt16()
                };
            }
            throw new ArgumentOutOfRangeException("Arrays were expected to be 256 entires long");
        }
    }
}
