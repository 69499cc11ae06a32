/*
 * Tests image reading and writing through temporary files: 8-, 16- and 32-bit grey and RGB TIFF
 * and BMP round trips, clamping on write, a failed save, pages of a multi-page TIFF, a colour PNG
 * and a raw 512 x 512 format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;
using CYNOVIK.Core.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using CoreImage = CYNOVIK.Core.Image;

namespace DataIOTests.Cynovik
{
    [TestClass]
    public class ImageFileTests
    {
        /// <summary>
        /// Each test gets a fresh folder, made before it runs and deleted with everything in it
        /// afterwards.
        /// </summary>
        private string dir;

        [TestInitialize]
        public void MakeDir()
        {
            dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
        }

        [TestCleanup]
        public void RemoveDir()
        {
            Directory.Delete(dir, true);
        }

        // 5 x 3 pixels: rows are padded in the bitmap, and top and bottom differ
        private static CoreImage Make(Func<int, int, float> value)
        {
            // The indexer takes the row first, then the column.
            CoreImage img = new CoreImage(5, 3);
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 5; x++)
                    img[y, x] = value(x, y);
            return img;
        }

        private static void AssertSame(CoreImage expected, CoreImage actual, string message)
        {
            Assert.AreEqual(expected.Width, actual.Width);
            Assert.AreEqual(expected.Height, actual.Height);
            CollectionAssert.AreEqual(expected.Data, actual.Data, message + ": " + string.Join(",", actual.Data));
        }

        [TestMethod]
        public void WrittenImagesReadBackWithTheirValues()
        {
            // The values fit their bit depth: grey8 reaches at most 50 * 2 + 10 * 4 = 140, grey16
            // stays between 57996 and 60000, and grey32 has fractions and negatives, from -2 to 1.
            CoreImage grey8 = Make((x, y) => 50 * y + 10 * x);
            CoreImage grey16 = Make((x, y) => 60000 - 1000 * y - x);
            CoreImage grey32 = Make((x, y) => 0.25f * x - y);
            CoreImage r = Make((x, y) => 40 * x), g = Make((x, y) => 100 * y), b = Make((x, y) => 255 - x - y);
            CoreImage r16 = Make((x, y) => 1000 * x), g16 = Make((x, y) => 2000 * y + 7), b16 = Make((x, y) => 65535 - x);

            string[] names = { "g8.tif", "g16.tif", "g32.tiff", "rgb.tif", "rgb16.tif", "g8.bmp", "rgb.bmp" };
            CoreImage[][] written = { new[] { grey8 }, new[] { grey16 }, new[] { grey32 }, new[] { r, g, b }, new[] { r16, g16, b16 }, new[] { grey8 }, new[] { r, g, b } };
            // Each entry is the bits per sample for the file of the same index.
            int[] bits = { 8, 16, 32, 8, 16, 8, 8 };
            for (int i = 0; i < names.Length; i++)
            {
                string path = Path.Combine(dir, names[i]);
                ImageFileWriter.WriteImage(written[i], path, bits[i]);
                CoreImage[] read = ImageFileReader.ReadImage(path);
                // Grey files must come back as one channel and RGB files as three.
                Assert.AreEqual(written[i].Length, read.Length, names[i]);
                for (int c = 0; c < read.Length; c++)
                    AssertSame(written[i][c], read[c], names[i] + " channel " + c);
            }

            string clamped = Path.Combine(dir, "clamped.tif");
            // No bit depth is given, and the written values -100, 0, 100, 200, 300 are expected
            // back clamped to 0 and 255.
            ImageFileWriter.WriteImage(new[] { Make((x, y) => 100 * x - 100) }, clamped);
            float[] top = new float[5];
            // Row-major storage puts the first row in the first 5 values.
            Array.Copy(ImageFileReader.ReadImage(clamped)[0].Data, top, 5);
            CollectionAssert.AreEqual(new float[] { 0, 0, 100, 200, 255 }, top);

            // a save that fails is reported
            Assert.ThrowsException<IOException>(() => ImageFileWriter.WriteImage(new[] { grey8 }, Path.Combine(dir, "missing", "g8.tif")));
        }

        [TestMethod]
        public void PagesOfAMultiPageTiffAreRead()
        {
            // three 16-bit pages of 6 x 4, value page * 10000 + 100 * y + x
            string path = Path.Combine(dir, "stack.tif");
            // Each page repeats its tags before WriteDirectory, which closes the page and starts
            // the next.
            using (Tiff tif = Tiff.Open(path, "w"))
            {
                for (int page = 0; page < 3; page++)
                {
                    tif.SetField(TiffTag.IMAGEWIDTH, 6);
                    tif.SetField(TiffTag.IMAGELENGTH, 4);
                    tif.SetField(TiffTag.BITSPERSAMPLE, 16);
                    tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    for (int y = 0; y < 4; y++)
                    {
                        // 6 pixels times 2 bytes make a 12-byte scanline.
                        byte[] line = new byte[12];
                        for (int x = 0; x < 6; x++)
                            BitConverter.GetBytes((ushort)(page * 10000 + 100 * y + x)).CopyTo(line, 2 * x);
                        tif.WriteScanline(line, y);
                    }
                    tif.WriteDirectory();
                }
            }

            // Asking for 2 pages returns only the first two of the three pages.
            CoreImage[] channels = ImageFileReader.ReadMultiPageImage(path, 2);
            // The page index is zero-based, so 2 reads the third page.
            CoreImage third = ImageFileReader.ReadImage2D(path, 2);

            Assert.AreEqual(2, channels.Length);
            for (int page = 0; page < 3; page++)
            {
                CoreImage img = page < 2 ? channels[page] : third;
                Assert.AreEqual(6, img.Width);
                Assert.AreEqual(4, img.Height);
                Assert.AreEqual(page * 10000, img[0, 0]);
                Assert.AreEqual(page * 10000 + 305, img[3, 5]);
                // Row 1, column 2 giving 102 shows that rows and columns are not swapped.
                Assert.AreEqual(page * 10000 + 102, img[1, 2]);
            }
            // Without a page index, the first page is read.
            Assert.AreEqual(0, ImageFileReader.ReadImage2D(path)[0, 0]);
        }

        [TestMethod]
        public void ColourPngIsReadAsRedGreenBlue()
        {
            string path = Path.Combine(dir, "colour.png");
            // A 5-pixel row of 24-bit colour takes 15 bytes, which the bitmap pads.
            using (Bitmap bmp = new Bitmap(5, 3, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 5; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(40 * x, 100 * y, 255 - x - y));
                bmp.Save(path, ImageFormat.Png);

                CoreImage[] rgb = ImageFileReader.ReadImage(path);
                // Reading from the in-memory bitmap must give the same channels as reading the
                // saved file.
                CoreImage[] fromBitmap = new ImageFileReader().GetImageFromBitmap(bmp);

                Assert.AreEqual(3, rgb.Length);
                foreach (CoreImage[] read in new[] { rgb, fromBitmap })
                {
                    // The channels come back in red, green, blue order.
                    AssertSame(Make((x, y) => 40 * x), read[0], "red");
                    AssertSame(Make((x, y) => 100 * y), read[1], "green");
                    AssertSame(Make((x, y) => 255 - x - y), read[2], "blue");
                }
            }
        }

        [TestMethod]
        public void PaulPellavelFileIsRead()
        {
            // 52-byte header, then 512 x 512 little-endian 16-bit values
            byte[] bytes = new byte[52 + 512 * 512 * 2];
            // The first pixel starts right after the 52-byte header.
            BitConverter.GetBytes((ushort)65000).CopyTo(bytes, 52);
            // The byte offset 52 + 2 * (3 * 512 + 7) places 1234 at row 3, column 7.
            BitConverter.GetBytes((ushort)1234).CopyTo(bytes, 52 + 2 * (3 * 512 + 7));
            string path = Path.Combine(dir, "pp.raw");
            File.WriteAllBytes(path, bytes);

            CoreImage img = ImageFileReader.PaulPellavel(path);

            Assert.AreEqual(512, img.Width);
            Assert.AreEqual(512, img.Height);
            Assert.AreEqual(65000, img[0, 0]);
            Assert.AreEqual(1234, img[3, 7]);
            // Zero at row 7, column 3 shows that the image is not transposed.
            Assert.AreEqual(0, img[7, 3]);
        }
    }
}
