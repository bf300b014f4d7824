using System;

namespace ClientPlatform
{
	/// <summary>
	/// A version 2 ICC profile.
	/// </summary>
	public class ICCV2 : ICC_Profile
	{
	    public ICCV2()
            : base(new ProfileDescriptionTag(), new TextDescriptionTag(0x646D6E64), new TextDescriptionTag(0x646D6464)) // 'dmnd', 'dmdd'
        {
	        Version = 2.0;
	        // The header is replaced after the base constructor has run, so the base must not
	        // depend on a version 2 header before this line.
	        _Header = new ICCV2_Header();
            _Tags.Insert(0, new CopyrightTag());
            
		}
        public override void BalanceMatrix()
        {
            base.BalanceMatrix();
        }
	}
}
