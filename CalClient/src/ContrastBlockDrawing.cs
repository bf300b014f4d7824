/*
 * Models grey contrast swatches for WPF: each ContrastBlock turns one byte level into a grey brush
 * and a text label, and BlockPattern holds nine such blocks plus background and text brushes.
 */
using System;
using System.Windows.Media;

namespace CalClient
{
    public class ContrastBlock
    {
        public ContrastBlock(byte level)
        {
            Level = level;
        }


        /// <summary>
        /// Name and BlockColor are derived from Level on every read, so changing Level changes
        /// both.
        /// </summary>
        public byte Level { get; set;  }
        public String Name { get { return Level.ToString(); } }
        /// <summary>
        /// Equal red, green and blue give a neutral grey: 0 is black, 255 white. Each read creates
        /// a new brush.
        /// </summary>
        public SolidColorBrush BlockColor { get { return new SolidColorBrush(Color.FromRgb(Level, Level, Level)); } }


    }

    public class BlockPattern
    { 
        public SolidColorBrush BlocksBackground { get; set; }
        public SolidColorBrush TextForeground { get; set; }

        public ContrastBlock Block1 { get; set; }
        public ContrastBlock Block2 { get; set; }
        public ContrastBlock Block3 { get; set; }
        public ContrastBlock Block4 { get; set; }
        public ContrastBlock Block5 { get; set; }
        public ContrastBlock Block6 { get; set; }
        public ContrastBlock Block7 { get; set; }
        public ContrastBlock Block8 { get; set; }
        public ContrastBlock Block9 { get; set; }


        /// <summary>
        /// Leaves every block and brush null until assigned.
        /// </summary>
        public BlockPattern()
        {
        }
        
    }
}
