// Stand-in for QuameRa.Forms.Base.Extensions, a library no registry serves: the image
// extensions the program calls, done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace QuameRa.Forms.Base.Extensions
{
    public static class ImageExtensions
    {
        public static Image Base64ToImage(this string base64)
        {
            return Convert.FromBase64String(base64).ToImage();
        }

        /// <summary>
        /// The image encoded as PNG.
        /// </summary>
        public static byte[] ToBytes(this Image img)
        {
            using (var ms = new MemoryStream())
            {
                img.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public static Image Resize(this Image img, int width, int height, PixelFormat format)
        {
            var retorno = new Bitmap(width, height, format);
            using (var g = Graphics.FromImage(retorno))
                g.DrawImage(img, 0, 0, width, height);
            return retorno;
        }
    }

    public static class ByteExtensions
    {
        public static Image ToImage(this byte[] bytes)
        {
            return Image.FromStream(new MemoryStream(bytes));
        }
    }
}
