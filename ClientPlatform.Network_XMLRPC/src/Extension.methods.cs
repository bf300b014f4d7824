namespace ClientPlatform.Network_XMLRPC
{
    public static class ExtensionMethods
    {
        public static ushort[] AsUInt16(this int[] test)
        {
            var xC = new ushort[test.Length];
            for (var g = 0; g < test.Length; g++)
            {
                // The cast is unchecked by default, so values outside 0..65535 wrap rather than
                // throw, e.g. 65536 becomes 0 and -1 becomes 65535.
                xC[g] = (ushort)test[g];
            }
            return xC;
        }

        public static int[] AsInt(this ushort[] test)
        {
            var xC = new int[test.Length];
            for (var g = 0; g < test.Length; g++)
            {
                // Widening from ushort to int is always exact, so this direction never loses a
                // value.
                xC[g] = test[g];
            }
            return xC;
        }
    }
}   
