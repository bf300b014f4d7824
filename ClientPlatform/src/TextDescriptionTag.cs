/*
 * Describes device text tags whose tag signature comes from the caller, while the body type stays
 * 'desc'. The V2 class builds the same byte layout as ProfileDescriptionTag: the prefix and the
 * counted ASCII text with its terminator. These are followed by 8 zero Unicode bytes, 2 zero
 * script-code bytes and 68 zero Mac bytes. The V4 class holds one en-US entry that starts empty
 * and is replaced through Description.
 */
using System.Collections.Generic;
using System.Text;

namespace ClientPlatform
{
	internal class TextDescriptionTag : ICC_Tag, IDescription_Tag
	{
		private const uint tagType = 0x64657363; // 'desc'
		private readonly byte[] dataSignature;
		private string _Description = "";

        public TextDescriptionTag(uint tagSignature)
        {
            // The signature passed in names the tag within the profile; ICCV2 and ICCV4 pass
            // 'dmnd' and 'dmdd'.
            _TagSignature = tagSignature;
            List<byte> newSignature = new List<byte>();
            newSignature.AddRange(BigEndianConverter.GetBytes(tagType));
            newSignature.AddRange(new byte[4]);
            dataSignature = newSignature.ToArray();
        }

		public string Description
		{
			get { return _Description; }
			// Assigning null is ignored.
			set { if (value != null) _Description = value; }
		}

		protected override byte[] RawTagData()
		{
		    List<byte> data = new List<byte>();
			data.AddRange(dataSignature);
            data.AddRange(GetASCII_Bytes());
            data.AddRange(GetUnicodeSection());
            data.AddRange(GetScriptCodeSection());
            data.AddRange(GetMacSection());
			return data.ToArray();
		}

        private byte[] GetASCII_Bytes()
        {
            List<byte> data = new List<byte>();
            byte[] _ascii = Encoding.ASCII.GetBytes(_Description);

            // The length is the ASCII byte count plus one for the zero. An empty description
            // writes 1 and then a single zero byte, so the body is 8 + 4 + 1 + 8 + 2 + 68 = 91
            // bytes, which is padded to 92.
            data.AddRange(BigEndianConverter.GetBytes((uint)(_ascii.Length + 1)));
            data.AddRange(_ascii);
            data.Add(0x00);
            return data.ToArray();
        }

        private byte[] GetUnicodeSection()
		{
			return new byte[8];
		}

		private byte[] GetScriptCodeSection()
		{
			return new byte[2];
		}

		private byte[] GetMacSection()
		{
			return new byte[68];
		}

	}

	/// <summary>
	/// Stores a description as a multi-localized Unicode string
	/// </summary>
	public class TextDescriptionTagV4 : MultiLocalizedUnicodeTagType, IDescription_Tag  //mluc type
	{
        public TextDescriptionTagV4(uint tagSignature)
        {
            _TagSignature = tagSignature;
            string description = "";
            // Description indexes entry 0 directly, so this initial entry has to exist before
            // Description is used.
            _TranslatedContent.Add(new TypedString { Content = description, LangCode = "en", CountryCode = "US" });
        }

        public string Description
        {
            get { return _TranslatedContent[0].Content; }
            set
            {
                if (value == null) value = "";
                _TranslatedContent[0].Content = value;
            }
        }
	}


}
