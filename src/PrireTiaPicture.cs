/*
 * Holds an image's raw bytes together with the image format they are encoded in.
 */
using System.Drawing.Imaging;
using PrireTia.Print;

namespace PrireTia
{
    public class PrireTiaPicture
    {
        public ImageFormat Format {
            get;
            set;
        }
        
        public byte[] Data{
            get;
            set;
        }
    }
}
