/*
 * Checks that Licensing, with a fixed fingerprint, refuses an empty key, a key with characters
 * outside base32, and a well-formed long key. UnlockedChanged fires on each refusal with Unlocked
 * false. The last key is still saved and reloaded by a new instance.
 */
using System.Collections.Generic;
using System.IO;
using ClientPlatform;
using Xunit;

namespace CalClient.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// A fixed fingerprint keeps the outcome independent of the machine the test runs on.
        /// </summary>
        public class FixedFingerPrint : FingerPrint
        {
            public override string Value() { return "ab12-cd34"; }
        }

        private static string KeyFile
        {
            get { return Path.Combine(TestPaths.Current.Local_ICC_Path, "unlock.txt"); }
        }

        [Fact]
        public void EveryKeyIsRefusedAndKeptForTheNextStart()
        {
            File.Delete(KeyFile);
            var licensing = new Licensing(new FixedFingerPrint());
            var raised = new List<bool>();
            licensing.UnlockedChanged += (s, e) => raised.Add(licensing.Unlocked);
            // Forty zero bytes are 320 bits, which base32 writes as 64 characters.
            string longKey = CalLicensing.ToBase32(new byte[40]);

            Assert.False(licensing.SetKey(""));
            Assert.False(licensing.SetKey("AB12#XYZ"));
            Assert.False(licensing.SetKey(longKey));

            Assert.Equal(new[] { false, false, false }, raised);
            Assert.Equal(longKey, File.ReadAllLines(KeyFile)[0]);
            var restarted = new Licensing(new FixedFingerPrint());
            Assert.Equal(longKey, restarted.UnlockKey);
            Assert.False(restarted.Unlocked);
        }
    }
}
