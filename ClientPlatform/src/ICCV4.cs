using System;

namespace ClientPlatform
{
    public class ICCV4 : ICC_Profile
    {
        public ICCV4()
            : base(new ProfileDescriptionTagV4(), new TextDescriptionTagV4(0x646D6E64), new TextDescriptionTagV4(0x646D6464)) // 'dmnd', 'dmdd'
        {
            Version = 4.3;
            _Header = new ICCV4_Header();
            this._Tags.Add(new CopyrightTagV4());
        }
    }
}
