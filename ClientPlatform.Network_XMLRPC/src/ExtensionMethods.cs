/*
 * Converts between int and ushort arrays element by element, always returning a new array of the
 * same length. AsUInt16 narrows each int with a cast, while AsInt widens each value without loss.
 */
namespace ClientPlatform.Network_XMLRPC
{
    public static class ExtensionMethods
    {
        public static ushort[] AsUInt16(this int[] values)
        {
            var result = new ushort[values.Length];
            for (var i = 0; i < values.Length; i++)
            {
                result[i] = (ushort)values[i];
            }
            return result;
        }

        public static int[] AsInt(this ushort[] values)
        {
            var result = new int[values.Length];
            for (var i = 0; i < values.Length; i++)
            {
                result[i] = values[i];
            }
            return result;
        }
    }
}
