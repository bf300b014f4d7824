using System;
using System.Collections.Generic;
using System.Text;

namespace ClientPlatform
{
    public class CopyrightTag : ICC_Tag
    {
        private const uint tagType = 0x74657874; // 'text'
        private readonly byte[] dataSignature;
        private string _Copyright;

	    public CopyrightTag()
        {
            _TagSignature = 0x63707274; // 'cprt'
	        List<byte> newSignature = new List<byte>();
            newSignature.AddRange(BigEndianConverter.GetBytes(tagType));
            newSignature.AddRange(new byte[4]);
            dataSignature = newSignature.ToArray();

            _Copyright = "PelmeZa Inc, " + DateTime.Now.Year;
        }

        public string Copyright
        {
            get { return _Copyright; }
            set { _Copyright = value; }
        }

        protected override byte[] RawTagData()
        {
            List<byte> data = new List<byte>();
            data.AddRange(dataSignature);
            data.AddRange(GetASCII_Bytes());
            return data.ToArray();
        }

        private byte[] GetASCII_Bytes()
        {
            List<byte> data = new List<byte>();
            byte[] _ascii = Encoding.ASCII.GetBytes(_Copyright);
            data.AddRange(_ascii);
            // This zero terminates the text. For example, a 16-character string gives 8 + 16 + 1 =
            // 25 bytes, which TagData pads to 28.
            data.Add(0x00);
            return data.ToArray();
        }
	}

    internal class CopyrightTagV4 : MultiLocalizedUnicodeTagType
    {
        public CopyrightTagV4()
        {
            _TagSignature = 0x63707274;     // 'cprt'
            string copyright = "PelmeZa Inc, " + DateTime.Now.Year;
            _TranslatedContent.Add(new TypedString { Content = copyright, LangCode = "en", CountryCode = "US" });
        }
    }
}
