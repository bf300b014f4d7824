using System.Collections.Generic;

namespace ClientPlatform
{
	/// <summary>
	/// Serializes one XYZ-valued ICC tag for a primary colorant, the white point, the black point
	/// or luminance. Both constructors build the same eight-byte prefix, which is the type
	/// signature followed by four zero bytes. They then hand off to InitColorant, which picks the
	/// tag signature from the color and stores the XYZ value. RawTagData appends that value's bytes
	/// after the prefix, so changes made through X, Y, Z or SetXYZ before serialization appear in
	/// the output. The x and y properties recompute chromaticity from the current XYZ values on
	/// every read.
	/// </summary>
	public class ColorantTag : ICC_Tag
	{
		private const uint tagType = 1482250784; // 'XYZ '
		private readonly byte[] dataSignature;
		private ICC_XYZ _ColorantLocation;
        private RGBW TagColor;

        /// <summary>
        /// Creates a new calorant transform tag with default position for primary color.
        /// </summary>
        /// <param name="color">Primary Color</param>
	    public ColorantTag(RGBW color)
	    {
            List<byte> newSignature = new List<byte>();
	        newSignature.AddRange(BigEndianConverter.GetBytes(tagType));
	        newSignature.AddRange(new byte[4]);
	        dataSignature = newSignature.ToArray();

	        // The default location is a freshly constructed ICC_XYZ, so its starting values are
	        // whatever that type initializes.
	        InitColorant(color, new ICC_XYZ());
	    }

        /// <summary>
        /// Creates a new calorant transform tag with specified location.
        /// </summary>
        /// <param name="color">Color</param>
        /// <param name="chromacity">XYZ chromacity</param>
        public ColorantTag(RGBW color, ICC_XYZ chromacity)
        {
            List<byte> newSignature = new List<byte>();
            newSignature.AddRange(BigEndianConverter.GetBytes(tagType));
            newSignature.AddRange(new byte[4]);
            dataSignature = newSignature.ToArray();

            InitColorant(color, chromacity);
        }

        public void InitColorant(RGBW color, ICC_XYZ chromacity)
        {
            // A color outside the six cases leaves _TagSignature unchanged, which on a new tag is
            // the field's default of zero.
            switch (color) {
                case RGBW.Red:
                    _TagSignature = 0x7258595A; // 'rXYZ'
                    break;
                case RGBW.Green:
                    _TagSignature = 0x6758595A; // 'gXYZ'
                    break;
                case RGBW.Blue:
                    _TagSignature = 0x6258595A; // 'bXYZ'
                    break;
                case RGBW.White:
                    _TagSignature = 0x77747074; // 'wtpt'
                    break;
                case RGBW.Black:
                    _TagSignature = 0x626B7074; // 'bkpt'
                    break;
                case RGBW.Luminance:
                    _TagSignature = 0x6C756D69; //'lumi'
                    break;
            }

            TagColor = color;
            _ColorantLocation = chromacity;
        }

        protected override byte[] RawTagData()
		{
			List<byte> data = new List<byte>();
			data.AddRange(dataSignature);
			// The output is the eight-byte prefix followed by whatever ICC_XYZ.GetBytes produces;
			// ICC_Tag.TagData later pads the total to a multiple of four.
			data.AddRange(_ColorantLocation.GetBytes());
			return data.ToArray();
		}

        /// <summary>
        /// X
        /// </summary>
	    public float X
	    {
	        get { return _ColorantLocation.X; }
	        set { _ColorantLocation.X = value; }
	    }

        /// <summary>
        /// Y
        /// </summary>
	    public float Y
	    {
	        get { return _ColorantLocation.Y; }
	        set { _ColorantLocation.Y = value; }
	    }

        /// <summary>
        /// Z
        /// </summary>
	    public float Z
	    {
	        get { return _ColorantLocation.Z; }
	        set { _ColorantLocation.Z = value; }
	    }

	    public float x
	    {
	        get
	        {
	            double x, y, z;
	            // Formulas.xyz receives the current X, Y, Z values and returns three outputs; only
	            // the first is kept, narrowed to float.
	            Formulas.xyz(X, Y, Z, out x, out y, out z);
                return (float)x; }
	    }

        public float y
        {
            get
            {
                double x, y, z;
                // This is the same computation as x, but it keeps the second output instead.
                Formulas.xyz(X, Y, Z, out x, out y, out z);
                return (float)y;
            }
        }

        /// <summary>
        /// The parameters shadow the X, Y and Z properties, so each assignment writes the parameter
        /// straight into the stored location.
        /// </summary>
        public void SetXYZ(float X, float Y, float Z)
        {
            _ColorantLocation.X = X;
            _ColorantLocation.Y = Y;
            _ColorantLocation.Z = Z;
        }

	}
}
