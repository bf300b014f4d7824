/*
 * Serializes the version 4 header. It writes the same field sequence as the V2 header, then a
 * 16-byte profile ID block and 28 bytes of padding. The ID block is never assigned in this class,
 * so it is always written as zeros.
 */
using System.Collections.Generic;

namespace ClientPlatform
{
    public class ICCV4_Header : ICC_Header
    {
        /// <summary>
        /// When written big-endian this gives the bytes 04 30 00 00, matching the Version = 4.3 set
        /// by ICCV4.
        /// </summary>
        public const uint ProfileVersionData = 0x04300000;
        private byte[] _ProfileIDChecksum = new byte[16];

        public ICCV4_Header()
        {
            // Unlike the V2 header, this constructor does not reset _ProfileSize, so it keeps
            // whatever value the base constructor left.
            _ProfileVersion = ProfileVersionData;
            // The 16 ID bytes plus these 28 padding bytes take the same 44 bytes that the V2
            // header spends on padding alone, so both headers come out the same length.
            _Padding = new byte[28];
        }

        public override byte[] GetBytes()
        {
            List<byte> headerData = new List<byte>();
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
            headerData.AddRange(BigEndianConverter.GetBytes(_ProfileCreator, false)); //creator signature
            headerData.AddRange(_ProfileIDChecksum);                                  //16 bytes of 0x00
            headerData.AddRange(_Padding);
            return headerData.ToArray();
        }
    }


}
