/*
 * Converts images for WPF display: raw 32-bit pixel bytes become a GDI+ bitmap, and any GDI+ image
 * is re-encoded as BMP in memory and decoded into a BitmapImage.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Frontend
{
    class UIImageConverting
    {
        /// <summary>  
        /// Image to BitmapImage  
        /// </summary>  
        public static ImageSource ToImageSource(System.Drawing.Image image)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            // Save leaves the stream at its end; rewinding lets the decoder read from the start.
            ms.Seek(0, SeekOrigin.Begin);
            bitmap.StreamSource = ms;
            bitmap.EndInit();

            return bitmap;
        }

        public static ImageSource ToImageSource(byte[] bytes, int width, int height)
        {
            var bitmap = CreatBmpFromBytes(bytes, width, height);
            return ToImageSource(bitmap);
        }

        public static Bitmap CreatBmpFromBytes(byte[] bytes, int width, int height)
        {
            var bitmap = new Bitmap(width, height); //created a new Bitmap from the RGB Bytes
            var rect = new Rectangle(0, 0, bitmap.Size.Width, bitmap.Size.Height);
            var bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);//Gets the BitmapData representation
            // Format32bppArgb uses 4 bytes per pixel, so a 10×5 image has stride 40 and copies 200
            // bytes; the input array must hold at least that many.
            var byte_length = (bmpData.Height * bmpData.Stride);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bmpData.Scan0, byte_length); //Writes the byte array containing RGB values to the bitmap
            bitmap.UnlockBits(bmpData);

            return bitmap;
        }
    }
}
