namespace ClientPlatform
{
	/// <summary>
	/// Base for all tags. Subclasses give the unpadded bytes and set _TagSignature.
	/// </summary>
	public abstract class ICC_Tag
	{
		protected uint _TagSignature;

		/// <summary>
		/// The tag header.
		/// </summary>
		public uint TagSignature
		{
			get { return _TagSignature; }
		}

		/// <summary>
		/// Raw tag data.
		/// </summary>
		public virtual byte[] TagData
		{
			get
			{
				byte[] data = RawTagData();
			    int n = data.Length;
			    // Pads to a 4-byte boundary. For example, 13 bytes gives a remainder of 1, so 3
			    // zero bytes are added for 16 in total.
			    int remainder = n % 4;
			    int padding = (remainder == 0) ? 0 : 4 - remainder;

			    byte[] padData = new byte[n + padding];
			    for (int i = 0; i < data.Length; i++) {
			        padData[i] = data[i];
			    }

				return padData;
			}
		}

		/// <summary>
		/// Raw tag data size without padding;
		/// </summary>
	    public virtual uint TagDataSize
	    {
	        // Unpadded length. It calls RawTagData again, so the bytes are rebuilt on each read.
	        get { return (uint) RawTagData().Length; }
	    }

		protected ICC_Tag() {	}

		protected abstract byte[] RawTagData();
	}

}
