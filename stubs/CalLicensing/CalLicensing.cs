// Stand-in for the maker's licence library (CalLicensing). The maker's key scheme is not here:
// this library issues no key and accepts none. Only Base32 is real.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public static class CalLicensing
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>
    /// The key generator: no key is ever issued, so it always answers false.
    /// </summary>
    public static bool g(string seed, int product, out string key, bool trial, DateTime date)
    {
        key = null;
        return false;
    }

    /// <summary>
    /// The hash a long key must carry. Without the maker's secret it is a fresh random value on
    /// every call, so no key can match it.
    /// </summary>
    public static byte[] GetLicenseHash(int product, string fingerPrint, string key)
    {
        byte[] hash = new byte[20];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(hash);
        }
        return hash;
    }

    /// <summary>
    /// RFC 4648 Base32 without padding.
    /// </summary>
    public static string ToBase32(byte[] data)
    {
        var text = new StringBuilder();
        int buffer = 0, bits = 0;
        foreach (byte b in data)
        {
            buffer = ((buffer << 8) | b) & 0xFFF;
            bits += 8;
            while (bits >= 5)
            {
                bits -= 5;
                text.Append(Alphabet[(buffer >> bits) & 31]);
            }
        }
        if (bits > 0)
        {
            text.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        }
        return text.ToString();
    }

    /// <summary>
    /// Decodes RFC 4648 Base32, case-insensitively; padding and characters outside the alphabet
    /// (such as a key's separators) are skipped.
    /// </summary>
    public static byte[] FromBase32(string text)
    {
        var data = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (char c in text.ToUpperInvariant())
        {
            int value = Alphabet.IndexOf(c);
            if (value < 0)
            {
                continue;
            }
            buffer = ((buffer << 5) | value) & 0xFFF;
            bits += 5;
            if (bits >= 8)
            {
                bits -= 8;
                data.Add((byte)(buffer >> bits));
            }
        }
        return data.ToArray();
    }
}
