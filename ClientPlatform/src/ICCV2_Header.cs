/*
 * Writes the version 2 header fields in a fixed order, followed by 44 zero bytes of padding. Most
 * fields go through BigEndianConverter.GetBytes with a false second argument, while the creation
 * date and the D50 value serialize themselves. Enum-typed fields are cast to uint before
 * conversion.
 */
using System.Collections.Generic;
using System.Text;

namespace ClientPlatform
{
    public class ICCV2_Header : ICC_Header
    {
        public const uint ProfileVersionData = 0x02000000;

        public ICCV2_Header()
        {
            // The size starts at zero, and GetBytes writes whatever _ProfileSize holds at the
            // moment it is called.
            _ProfileSize = 0;
            _ProfileVersion = ProfileVersionData;
            // These 44 zero bytes follow the creator signature. The V4 header uses 28 instead,
            // because it spends the other 16 on a profile ID.
            _Padding = new byte[44];
        }
 
        public override byte[] GetBytes()
        {
            List<byte> headerData = new List<byte>();
            // The order of these calls is the byte order in the output, so moving one line shifts
            // every later field.
            headerData.AddRange(BigEndianConverter.GetBytes(_ProfileSize, false));
            headerData.AddRange(BigEndianConverter.GetBytes(_CMM_TypeSig, false));
            headerData.AddRange(BigEndianConverter.GetBytes(_ProfileVersion, false));
            headerData.AddRange(BigEndianConverter.GetBytes((uint)_DeviceClassSig, false));
            headerData.AddRange(BigEndianConverter.GetBytes((uint)_DataColorSpace, false));
            headerData.AddRange(BigEndianConverter.GetBytes((uint)_ProfileConnectionSpace, false));
            headerData.AddRange(_CreationDate.GetBytes());
            headerData.AddRange(BigEndianConverter.GetBytes(acspSignature, false));
            headerData.AddRange(BigEndianConverter.GetBytes((uint)_PrimaryPlatform, false));
            headerData.AddRange(BigEndianConverter.GetBytes(_CMM_Flags, false));
            headerData.AddRange(BigEndianConverter.GetBytes(_DeviceManufacturer, false));
            headerData.AddRange(BigEndianConverter.GetBytes(_DeviceModel, false));
            headerData.AddRange(BigEndianConverter.GetBytes(_MediaFlags, false));
            headerData.AddRange(BigEndianConverter.GetBytes((uint)_RenderingIntent, false));
            headerData.AddRange(_D50.GetBytes());
            headerData.AddRange(BigEndianConverter.GetBytes(_ProfileCreator, false)); 
            headerData.AddRange(_Padding);
            return headerData.ToArray();
        }
    }
}
