using System;

namespace ClientPlatform
{
    /// <summary>
    /// A gamma ramp: 256 entries a channel, as the display's gamma ramp takes them.
    /// </summary>
    public interface IRamp
    {
        ushort[] Red { get; }
        ushort[] Green { get; }
        ushort[] Blue { get; }

        /// <summary>
        /// Red, green then blue, each entry as two little-endian bytes; RAMP(byte[]) reads it back.
        /// </summary>
        byte[] ToBytes();
    }

    public class RAMP : IRamp
    {
        public const int Size = 256;

        public ushort[] Red { get; set; } = new ushort[Size];
        public ushort[] Green { get; set; } = new ushort[Size];
        public ushort[] Blue { get; set; } = new ushort[Size];

        public RAMP() { }

        public RAMP(byte[] data)
        {
            int channel = data.Length / 3;
            Buffer.BlockCopy(data, 0, Red, 0, channel);
            Buffer.BlockCopy(data, channel, Green, 0, channel);
            Buffer.BlockCopy(data, 2 * channel, Blue, 0, channel);
        }

        public byte[] ToBytes()
        {
            int channel = Size * sizeof(ushort);
            byte[] data = new byte[3 * channel];
            Buffer.BlockCopy(Red, 0, data, 0, channel);
            Buffer.BlockCopy(Green, 0, data, channel, channel);
            Buffer.BlockCopy(Blue, 0, data, 2 * channel, channel);
            return data;
        }

        /// <summary>
        /// The identity ramp: entry i is i * 257, so 255 gives 65535.
        /// </summary>
        public static RAMP Linear()
        {
            RAMP ramp = new RAMP();
            for (int i = 0; i < Size; i++)
            {
                ramp.Red[i] = ramp.Green[i] = ramp.Blue[i] = (ushort)(i * 257);
            }
            return ramp;
        }
    }
}
