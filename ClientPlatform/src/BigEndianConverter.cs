/*
 * Converts unsigned integers to the big-endian byte order ICC profile data uses, or to
 * little-endian on request, whatever the machine's own order is. Each overload takes
 * BitConverter's machine-order bytes and passes them to Order, which reverses them only when the
 * machine order differs from the order asked for.
 */
using System;

namespace ClientPlatform
{
    /// <summary>
    /// Writes numbers in the byte order ICC profiles use: big-endian unless littleEndian is set.
    /// </summary>
    public static class BigEndianConverter
    {
        public static byte[] GetBytes(uint value)
        {
            return GetBytes(value, false);
        }

        /// <summary>
        /// The ushort overload always gives big-endian bytes.
        /// </summary>
        public static byte[] GetBytes(ushort value)
        {
            return Order(BitConverter.GetBytes(value), false);
        }

        public static byte[] GetBytes(uint value, bool littleEndian)
        {
            return Order(BitConverter.GetBytes(value), littleEndian);
        }

        public static byte[] GetBytes(ulong value, bool littleEndian)
        {
            return Order(BitConverter.GetBytes(value), littleEndian);
        }

        private static byte[] Order(byte[] bytes, bool littleEndian)
        {
            // For example, 0x12345678 on a little-endian machine comes from BitConverter as 78 56
            // 34 12, and is reversed in place to 12 34 56 78.
            if (BitConverter.IsLittleEndian != littleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
