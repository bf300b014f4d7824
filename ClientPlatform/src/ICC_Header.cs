using System;
using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// The 128-byte profile header of a display RGB profile; ICCV2_Header and ICCV4_Header write
    /// the fields in order.
    /// </summary>
    public abstract class ICC_Header
    {
        public enum ProfileClass : uint
        {
            Display = 0x6D6E7472 // 'mntr'
        }

        public enum ColorSpace : uint
        {
            RGB = 0x52474220, // 'RGB '
            XYZ = 0x58595A20  // 'XYZ '
        }

        public enum Platform : uint
        {
            Microsoft = 0x4D534654 // 'MSFT'
        }

        protected uint _ProfileSize;
        protected uint _CMM_TypeSig;
        protected uint _ProfileVersion;
        protected ProfileClass _DeviceClassSig = ProfileClass.Display;
        protected ColorSpace _DataColorSpace = ColorSpace.RGB;
        protected ColorSpace _ProfileConnectionSpace = ColorSpace.XYZ;
        protected DateTimeNumber _CreationDate = new DateTimeNumber(DateTime.UtcNow);
        protected uint acspSignature = 0x61637370; // 'acsp'
        protected Platform _PrimaryPlatform = Platform.Microsoft;
        protected uint _CMM_Flags;
        protected uint _DeviceManufacturer;
        protected uint _DeviceModel;
        protected ulong _MediaFlags;
        protected RenderingIntents _RenderingIntent = RenderingIntents.Perceptual;
        protected ICC_XYZ _D50 = new ICC_XYZ(0.9642f, 1.0f, 0.8249f);
        protected uint _ProfileCreator;
        protected byte[] _Padding;

        public RenderingIntents RenderingIntent
        {
            get { return _RenderingIntent; }
            set { _RenderingIntent = value; }
        }

        /// <summary>
        /// The whole profile's length in bytes; the profile sets it before writing the header.
        /// </summary>
        public uint ProfileSize
        {
            get { return _ProfileSize; }
            set { _ProfileSize = value; }
        }

        public abstract byte[] GetBytes();
    }

    /// <summary>
    /// ICC dateTimeNumber: year, month, day, hours, minutes and seconds as six big-endian ushorts.
    /// </summary>
    public class DateTimeNumber
    {
        private readonly DateTime _Date;

        public DateTimeNumber(DateTime date)
        {
            _Date = date;
        }

        public byte[] GetBytes()
        {
            List<byte> data = new List<byte>();
            foreach (int part in new[] { _Date.Year, _Date.Month, _Date.Day, _Date.Hour, _Date.Minute, _Date.Second })
            {
                data.AddRange(BigEndianConverter.GetBytes((ushort)part));
            }
            return data.ToArray();
        }
    }
}
