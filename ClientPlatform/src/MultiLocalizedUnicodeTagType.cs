using System.Collections.Generic;
using System.Text;

namespace ClientPlatform
{
    /// <summary>
    /// Base for mluc tags: a 16-byte header, then one 12-byte record per string, then all the
    /// UTF-16BE text.
    /// </summary>
    public abstract class MultiLocalizedUnicodeTagType : ICC_Tag
    {
        //list of all locale-localized text strings to be cataloged in this tag object
        protected List<TypedString> TranslatedContent
        {
            get { return _TranslatedContent; }
        }

        /// <summary>
        /// Writes bytes in raw form. Tag data only; no signature or padding.
        /// </summary>
        /// <returns></returns>
        protected override byte[] RawTagData()
        {
            //generate the tag in byte[] format using the raw text. This is used only in version 4 ICC profiles.
            List<byte> data = new List<byte>();
            uint amount_of_localized_strings = (uint)this._TranslatedContent.Count;
            const uint size_of_record = 12;

            //common attributes & NameRecord initial offset is 16, defined in the ICC standard
            data.AddRange(BigEndianConverter.GetBytes(0x6D6C7563, false));  //'mluc' => MultiLocalized Unicode
            data.AddRange(new byte[4]);                       //common attribute, four bytes of NULL padding
            data.AddRange(BigEndianConverter.GetBytes(amount_of_localized_strings, false));       //number of stored Unicode texts -- that is, the amount of strings to be added
            data.AddRange(BigEndianConverter.GetBytes(size_of_record, false));       //size of record, 12 bytes
            // Text starts right after the records. With 2 strings it starts at 16 + 12 * 2 = 40.
            uint current_offset_from_tag_start = 16 + (size_of_record * amount_of_localized_strings); //calculated offset from start of tag to text data

            //text is encoded to Big-Endian Unicode (UTF-16 BE) to conform to the ICC v4 standard.

            //combine all NameRecords and text data respectively in a way that conforms to the ICC v4 standard.
            List<byte> name_records = new List<byte>();
            List<byte> text_record = new List<byte>();
            for (int x = 0; x < this._TranslatedContent.Count; x++)
            {
                // The offset is taken before this string's text is appended, so it points at the
                // string's own first byte.
                name_records.AddRange(GetNameRecord(this._TranslatedContent[x], (uint)(current_offset_from_tag_start + text_record.Count)));
                text_record.AddRange(Encoding.BigEndianUnicode.GetBytes(this._TranslatedContent[x].Content));
            }

            // All records must come before any text, or the offsets worked out above would be
            // wrong.
            data.AddRange(name_records.ToArray());
            data.AddRange(text_record.ToArray());
            return data.ToArray();
        }

        /// <summary>
        /// Return a byte array which will constitute a name record.
        /// </summary>
        /// <param name="content">Language code (2 byte string), county code (2 byte string), class containing the string</param>
        /// <param name="offset">Calculated offset from start of the tag</param>
        /// <returns></returns>
        protected byte[] GetNameRecord(TypedString content, uint offset)
        {
            // Each code must encode to exactly 2 bytes. Otherwise the record is no longer 12
            // bytes, and the stated record size and offsets stop matching the data.
            byte[] langCode = Encoding.UTF8.GetBytes(content.LangCode);         //two bytes
            byte[] countryCode = Encoding.UTF8.GetBytes(content.CountryCode);   //two bytes
            List<byte> nameRecord = new List<byte>();
            nameRecord.AddRange(langCode);                          //two bytes
            nameRecord.AddRange(countryCode);                       //two bytes
            // Length in bytes is the count of UTF-16 code units times 2, which matches the
            // BigEndianUnicode output. For "abc" this is 6.
            nameRecord.AddRange(BigEndianConverter.GetBytes((uint)(content.Content.Length * 2), false));   //four bytes
            nameRecord.AddRange(BigEndianConverter.GetBytes(offset, false));             //four bytes

            return nameRecord.ToArray();
        }

        protected List<TypedString> _TranslatedContent = new List<TypedString>();  
    }

    /// <summary>
    /// Stores a string with language and country codes, which can be encoded into bytes in mluc format
    /// </summary>
    public class TypedString
    {
        public string Content { get; set; }
        public string LangCode { get; set; }
        public string CountryCode { get; set; }

        public TypedString() { }

        ///<uses English (EN) and United States (US) as default language and country codes if none are specified></uses>
        public TypedString(string content)
        {
            this.Content = content;
            this.LangCode = "en";
            this.CountryCode = "US";
        }
    }
}
