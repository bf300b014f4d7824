/*
 * Abstract source of a machine fingerprint string; Licensing reads it once and upper-cases it.
 */
namespace ClientPlatform
{
    public abstract class FingerPrint
    {
        public abstract string Value();
    }
}
