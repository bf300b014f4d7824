using System.Collections.Generic;
using System.IO;

namespace ClientPlatform
{
    /// <summary>
    /// A display RGB matrix/TRC profile: header, tag count, tag table and the tags' data.
    /// </summary>
    public abstract class ICC_Profile
    {
        protected ICC_Header _Header;
        protected List<ICC_Tag> _Tags = new List<ICC_Tag>();

        private readonly IDescription_Tag _Description;
        private readonly IDescription_Tag _ManufacturerDescription;
        private readonly IDescription_Tag _ModelDescription;

        /// <summary>
        /// The white point, black point and primaries ('wtpt', 'bkpt', 'rXYZ', 'gXYZ', 'bXYZ').
        /// </summary>
        public Dictionary<RGBW, ColorantTag> Colorants { get; } = new Dictionary<RGBW, ColorantTag>();

        /// <summary>
        /// The red, green and blue tone curves ('rTRC', 'gTRC', 'bTRC').
        /// </summary>
        public Dictionary<RGBW, ToneReproductionCurve> Curves { get; } = new Dictionary<RGBW, ToneReproductionCurve>();

        protected ICC_Profile(IDescription_Tag description, IDescription_Tag manufacturer, IDescription_Tag model)
        {
            _Description = description;
            _ManufacturerDescription = manufacturer;
            _ModelDescription = model;
            _Tags.Add((ICC_Tag)description);
            _Tags.Add((ICC_Tag)manufacturer);
            _Tags.Add((ICC_Tag)model);

            foreach (RGBW color in new[] { RGBW.White, RGBW.Black, RGBW.Red, RGBW.Green, RGBW.Blue })
            {
                Colorants[color] = new ColorantTag(color);
                _Tags.Add(Colorants[color]);
            }
            foreach (RGBW color in new[] { RGBW.Red, RGBW.Green, RGBW.Blue })
            {
                Curves[color] = new ToneReproductionCurve(color);
                _Tags.Add(Curves[color]);
            }
        }

        /// <summary>
        /// The profile version stored with the profile, e.g. 2.0 or 4.3.
        /// </summary>
        public double Version { get; protected set; }

        public ICC_Header Header
        {
            get { return _Header; }
        }

        public string Description
        {
            get { return _Description.Description; }
            set { _Description.Description = value; }
        }

        public string ManufacturerDescription
        {
            get { return _ManufacturerDescription.Description; }
            set { _ManufacturerDescription.Description = value; }
        }

        public string ModelDescription
        {
            get { return _ModelDescription.Description; }
            set { _ModelDescription.Description = value; }
        }

        /// <summary>
        /// Scales the three primaries so that together they give the white point.
        /// </summary>
        public virtual void BalanceMatrix()
        {
            ColorantTag r = Colorants[RGBW.Red], g = Colorants[RGBW.Green], b = Colorants[RGBW.Blue], w = Colorants[RGBW.White];
            double det = Determinant(r.X, g.X, b.X, r.Y, g.Y, b.Y, r.Z, g.Z, b.Z);
            if (det == 0)
            {
                return;
            }
            // Cramer's rule for the scales s in [r g b] * s = w.
            double sr = Determinant(w.X, g.X, b.X, w.Y, g.Y, b.Y, w.Z, g.Z, b.Z) / det;
            double sg = Determinant(r.X, w.X, b.X, r.Y, w.Y, b.Y, r.Z, w.Z, b.Z) / det;
            double sb = Determinant(r.X, g.X, w.X, r.Y, g.Y, w.Y, r.Z, g.Z, w.Z) / det;
            r.SetXYZ((float)(r.X * sr), (float)(r.Y * sr), (float)(r.Z * sr));
            g.SetXYZ((float)(g.X * sg), (float)(g.Y * sg), (float)(g.Z * sg));
            b.SetXYZ((float)(b.X * sb), (float)(b.Y * sb), (float)(b.Z * sb));
        }

        private static double Determinant(double a, double b, double c, double d, double e, double f, double g, double h, double i)
        {
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }

        /// <summary>
        /// The profile's bytes: the header with the real size, the tag count, the tag table
        /// (signature, offset, unpadded size) and each tag's data padded to 4 bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            List<byte> table = new List<byte>();
            List<byte> data = new List<byte>();
            uint dataStart = (uint)(128 + 4 + 12 * _Tags.Count);
            foreach (ICC_Tag tag in _Tags)
            {
                table.AddRange(BigEndianConverter.GetBytes(tag.TagSignature));
                table.AddRange(BigEndianConverter.GetBytes(dataStart + (uint)data.Count));
                table.AddRange(BigEndianConverter.GetBytes(tag.TagDataSize));
                data.AddRange(tag.TagData);
            }
            _Header.ProfileSize = dataStart + (uint)data.Count;

            List<byte> profile = new List<byte>(_Header.GetBytes());
            profile.AddRange(BigEndianConverter.GetBytes((uint)_Tags.Count));
            profile.AddRange(table);
            profile.AddRange(data);
            return profile.ToArray();
        }

        public void WriteProfile(string path)
        {
            File.WriteAllBytes(path, GetBytes());
        }
    }
}
