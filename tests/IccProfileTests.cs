/*
 * Builds a matrix/TRC display profile in both ICC versions, serializes it, and reads the bytes
 * back by hand against the ICC layout. The v2 case uses the sRGB defaults, while the v4 case
 * alters colorants and the green ramp so that defaults cannot pass by accident. The test checks
 * the header fields, the tag table bounds, XYZ values, curve points and the description. It also
 * checks that WriteProfile writes exactly the bytes of GetBytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ClientPlatform;
using Xunit;

namespace CalClient.Tests
{
    public class IccProfileTests
    {
        /// <summary>
        /// ICC numbers are big-endian, so the first byte is the most significant.
        /// </summary>
        internal static uint U32(byte[] b, int at) { return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]); }
        private static ushort U16(byte[] b, int at) { return (ushort)(b[at] << 8 | b[at + 1]); }
        /// <summary>
        /// s15Fixed16Number: the signed 32-bit value divided by 65536. For example, 0x00008000
        /// gives 0.5, and the cast to int makes a set top bit negative.
        /// </summary>
        internal static double S15(byte[] b, int at) { return (int)U32(b, at) / 65536.0; }
        private static string Sig(byte[] b, int at) { return Encoding.ASCII.GetString(b, at, 4); }

        /// <summary>
        /// Offset of the tag with this signature, after checking the whole tag table.
        /// </summary>
        internal static int Tag(byte[] b, string signature)
        {
            // The tag count follows the 128-byte header at byte 128. Each 12-byte entry from 132
            // holds a signature, an offset and a size. With 9 tags the table ends at 240, so every
            // offset must be at least 240, a multiple of 4, and end inside the file.
            int count = (int)U32(b, 128);
            int found = -1;
            for (int i = 0; i < count; i++)
            {
                int entry = 132 + 12 * i;
                uint offset = U32(b, entry + 4), size = U32(b, entry + 8);
                Assert.True(offset % 4 == 0 && offset >= 132 + 12 * count && offset + size <= b.Length, Sig(b, entry));
                if (Sig(b, entry) == signature) found = (int)offset;
            }
            Assert.True(found > 0, signature);
            return found;
        }

        [Theory]
        [InlineData(ICC_Version.V2, true)]
        [InlineData(ICC_Version.V4, false)]
        public void ProfileReadsBackAsWritten(ICC_Version version, bool sRGB)
        {
            ICC_Matrix_Data data = ICC_Creator.Get_sRGB_ICC_Struct(version);
            if (!sRGB)
            {
                data.ICC_Colorants.Red_X = 0.5f;
                data.ICC_Colorants.Blue_Z = 0.75f;
                data.ICC_Ramps.GreenRamp = new ushort[] { 0, 1000, 30000, 65535 };
            }
            ICC_Profile profile = ICC_Creator.ICC_FromCMD(data);
            profile.Description = "Display 1 Standard";

            byte[] b = profile.GetBytes();

            Assert.Equal((uint)b.Length, U32(b, 0));
            Assert.Equal("acsp", Sig(b, 36));
            // The version field holds the major version in the first byte and the minor and bugfix
            // versions as nibbles of the second, so 0x04300000 is 4.3.0.
            Assert.Equal(version == ICC_Version.V2 ? 0x02000000u : 0x04300000u, U32(b, 8));
            Assert.Equal(new[] { "mntr", "RGB ", "XYZ " }, new[] { Sig(b, 12), Sig(b, 16), Sig(b, 20) });

            int red = Tag(b, "rXYZ");
            Assert.Equal("XYZ ", Sig(b, red));
            // An XYZ tag has its type and four reserved bytes, then X, Y and Z at 8, 12 and 16.
            // Four decimal places allow for rounding to 1/65536.
            Assert.Equal(data.ICC_Colorants.Red_X, S15(b, red + 8), 4);
            Assert.Equal(data.ICC_Colorants.Red_Y, S15(b, red + 12), 4);
            Assert.Equal(data.ICC_Colorants.Blue_Z, S15(b, Tag(b, "bXYZ") + 16), 4);
            Assert.Equal(data.ICC_Colorants.White_X, S15(b, Tag(b, "wtpt") + 8), 4);

            int green = Tag(b, "gTRC");
            Assert.Equal("curv", Sig(b, green));
            ushort[] points = data.ICC_Ramps.GreenRamp;
            // A curv tag holds its point count at 8, then 16-bit points from 12.
            Assert.Equal((uint)points.Length, U32(b, green + 8));
            Assert.Equal(points, Enumerable.Range(0, points.Length).Select(i => U16(b, green + 12 + 2 * i)));

            int desc = Tag(b, "desc");
            // The v2 desc tag counts its ASCII text from 8 including the trailing NUL, hence the
            // -1. The v4 mluc tag gives the first record's UTF-16BE length at 20 and its offset
            // from the tag start at 24.
            string text = version == ICC_Version.V2
                ? Encoding.ASCII.GetString(b, desc + 12, (int)U32(b, desc + 8) - 1)
                : Encoding.BigEndianUnicode.GetString(b, desc + (int)U32(b, desc + 24), (int)U32(b, desc + 20));
            Assert.Equal(version == ICC_Version.V2 ? "desc" : "mluc", Sig(b, desc));
            Assert.Equal("Display 1 Standard", text);

            string path = Path.Combine(TestPaths.Root, "profile.icc");
            profile.WriteProfile(path);
            Assert.Equal(b, File.ReadAllBytes(path));
        }
    }
}
