/*
 * Provides the profile description ('desc') tag in two forms. The V2 class writes the type
 * signature and four zero bytes, then a four-byte length that counts the terminating zero. After
 * that come the description as ASCII plus that zero, and zero-filled Unicode and Mac sections of 8
 * and 70 bytes. The V4 class stores the description as the single en-US entry of a multi-localized
 * Unicode list, seeded with a fixed default.
 */
using System.Collections.Generic;
using System.Text;

namespace ClientPlatform
{
	public class ProfileDescriptionTag : ICC_Tag, IDescription_Tag // <mluc in v4, desc in v2
	{
		private const uint tagType = 0x64657363; // 'desc'
		private readonly byte[] dataSignature;
		private string _Description = "";

        public ProfileDescriptionTag()
        {
            _TagSignature = tagType;
            List<byte> newSignature = new List<byte>();
            newSignature.AddRange(BigEndianConverter.GetBytes(tagType));
            newSignature.AddRange(new byte[4]);
            dataSignature = newSignature.ToArray();
        }

		public string Description
		{
			get { return _Description; }
			// Assigning null is ignored, so the previous text is kept.
			set { if (value != null) _Description = value;}
		}

		protected override byte[] RawTagData()
		{
		    List<byte> data = new List<byte>();
			data.AddRange(dataSignature);
            data.AddRange(GetASCII_Bytes());
            data.AddRange(GetUnicodeSection());
            data.AddRange(GetMacSection());
			return data.ToArray();
		}

        private byte[] GetASCII_Bytes()
        {
            List<byte> data = new List<byte>();
            byte[] _ascii = Encoding.ASCII.GetBytes(_Description);

            // The count includes the terminator: 'sRGB' gives 5, followed by 4 text bytes and one
            // zero byte.
            data.AddRange(BigEndianConverter.GetBytes((uint)(_ascii.Length + 1)));
            data.AddRange(_ascii);
            data.Add(0x00);
            return data.ToArray();
        }

        private byte[] GetUnicodeSection()
		{
			// These eight bytes are written as zeros, so no Unicode text follows.
			return new byte[8];
		}

		private byte[] GetMacSection()
		{
			// These 70 zero bytes also cover the 2 script-code bytes that TextDescriptionTag
			// writes separately, since 2 + 68 = 70.
			return new byte[70];
		}
	}

    /// <summary>
    /// Defines a 'desc' tag for version 4+ profiles that reads from the UnicodeString base for language. (departs from v2+4 standard, which uses ucs2 and seq-desc)
    /// </summary>
    internal class ProfileDescriptionTagV4 : MultiLocalizedUnicodeTagType, IDescription_Tag  //mluc type
    {
        public ProfileDescriptionTagV4()
        {
            _TagSignature = 0x64657363;     // 'desc'
            string description = "PelmeZa ICC Profile";
            _TranslatedContent.Add(new TypedString { Content = description, LangCode = "en", CountryCode = "US" });
        }

        public string Description
        {
            // Reads and writes entry 0, which the constructor adds; assigning null stores an empty
            // string instead.
            get { return _TranslatedContent[0].Content; }
            set
            {
                if (value == null) value = "";
                _TranslatedContent[0].Content = value;
            }
        }
    }
}
