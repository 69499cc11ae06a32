/*
 * Static helpers for grey images held as float[][] tables indexed [row][column]. They convert to
 * and from 24-bit System.Drawing bitmaps, rotate, scale and shift with nearest-neighbour sampling,
 * build and overlay label images, and do grey morphology with a disk. The morphology routines
 * flatten a table to a row-major vector, run the im3light operators on it and split the result
 * back into rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using im3light;

namespace mylib
{
    public static class ImageUtils
    {
        #region IO

        /// <summary>
        ///     Loads an image file as a table of grey values
        /// </summary>
        public static float[][] LoadFromFileGrayscale(string path)
        {
            using (Bitmap bmp = new Bitmap(path))
            {
                return ConvertToGrayscaleTableFloat(bmp);
            }
        }

        /// <summary>
        ///     Saves the image stretched to 0..255
        /// </summary>
        public static void SaveToPngNormalize(this float[][] m, string file)
        {
            float min = Statistics.Min(m);
            float max = Statistics.Max(m);
            float scale = 255 / (max - min);
            // The offset -min * scale and the factor scale = 255 / (max - min) form the linear map
            // that sends min to 0 and max to 255; e.g. values 10..60 give scale 5.1, so 35 maps to
            // 127.5.
            SaveToPng(Matrix.TranslateScale(m, -min * scale, scale), file);
        }

        public static void SaveToPng(float[][] m, string file)
        {
            using (Bitmap bmp = ConvertToBitmap(m))
            {
                bmp.Save(file, ImageFormat.Png);
            }
        }

        #endregion

        #region Bitmaps

        /// <summary>
        ///     Grey bitmap of the values, cut to 0..255
        /// </summary>
        public static Bitmap ConvertToBitmap(this float[][] m)
        {
            int height = m.Length, width = m[0].Length;
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // Rows of a locked bitmap can be padded, so the buffer is Stride * height bytes and
            // each row starts at y * Stride, not at y * 3 * width.
            byte[] bytes = new byte[bd.Stride * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Clamps before the byte cast, which then drops the fraction: 300.7 gives 255,
                    // -4 gives 0 and 12.9 gives 12.
                    byte v = (byte)Math.Max(0, Math.Min(255, m[y][x]));
                    int idx = y * bd.Stride + 3 * x;
                    bytes[idx] = bytes[idx + 1] = bytes[idx + 2] = v;
                }
            }
            Marshal.Copy(bytes, 0, bd.Scan0, bytes.Length);
            bmp.UnlockBits(bd);
            // The caller owns the returned bitmap and has to dispose it.
            return bmp;
        }

        public static Bitmap ConvertToBitmap(float[] data, int width)
        {
            return ConvertToBitmap(data.ToMatrix(data.Length / width));
        }

        public static Bitmap Resize(Bitmap bmp, int width, int height)
        {
            return new Bitmap(bmp, width, height);
        }

        /// <summary>
        ///     Grey values (BT.709 luma) of a bitmap
        /// </summary>
        public static float[][] ConvertToGrayscaleTableFloat(Bitmap bmp)
        {
            int height = bmp.Height, width = bmp.Width;
            // Locking as Format24bppRgb makes GDI+ hand back 24-bit pixels, stored blue, green,
            // red, whatever the file's own format.
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] bytes = new byte[bd.Stride * height];
            Marshal.Copy(bd.Scan0, bytes, 0, bytes.Length);
            bmp.UnlockBits(bd);

            float[][] m = Matrix.Zeros(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int idx = y * bd.Stride + 3 * x;
                    // The integer weights over 10000 are the BT.709 luma coefficients, applied to
                    // blue, green and red in that byte order; white (255, 255, 255) gives 10000 *
                    // 255 / 10000 = 255.
                    m[y][x] = (722 * bytes[idx] + 7152 * bytes[idx + 1] + 2126 * bytes[idx + 2]) / 10000f;
                }
            }
            return m;
        }

        #endregion

        #region Geometry (nearest neighbour)

        /// <summary>
        ///     Rotates about the centre; the result is large enough to hold the whole rotated image
        /// </summary>
        public static T[][] Rotate<T>(T[][] m, float angle)
        {
            int h = m.Length, w = m[0].Length;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            int nw = (int)Math.Round(Math.Abs(w * cos) + Math.Abs(h * sin));
            // The result is the bounding box of the rotated rectangle, with the angle in radians;
            // e.g. a 100-wide, 50-high image turned by pi / 2 becomes 50 wide and 100 high.
            int nh = (int)Math.Round(Math.Abs(w * sin) + Math.Abs(h * cos));

            T[][] res = new T[nh][];
            for (int y = 0; y < nh; y++)
            {
                res[y] = new T[nw];
                for (int x = 0; x < nw; x++)
                {
                    double dx = x + 0.5 - nw / 2.0, dy = y + 0.5 - nh / 2.0;
                    int ox = (int)Math.Floor(cos * dx + sin * dy + w / 2.0);
                    // Each target pixel centre, taken relative to the new centre, is rotated back
                    // into the source and floored. Targets that land outside the source keep
                    // default(T).
                    int oy = (int)Math.Floor(-sin * dx + cos * dy + h / 2.0);
                    if (ox >= 0 && oy >= 0 && ox < w && oy < h)
                        res[y][x] = m[oy][ox];
                }
            }
            return res;
        }

        public static T[][] Scale<T>(T[][] m, float factor)
        {
            int nh = (int)(m.Length * factor), nw = (int)(m[0].Length * factor);
            T[][] res = new T[nh][];
            for (int y = 0; y < nh; y++)
            {
                res[y] = new T[nw];
                for (int x = 0; x < nw; x++)
                    res[y][x] = m[(int)(y / factor)][(int)(x / factor)];
            }
            return res;
        }

        /// <summary>
        ///     Shifts by (dx, dy), same size, zero fill
        /// </summary>
        public static T[][] Translate<T>(T[][] m, int dx, int dy)
        {
            int h = m.Length, w = m[0].Length;
            T[][] res = new T[h][];
            for (int y = 0; y < h; y++)
            {
                res[y] = new T[w];
                for (int x = 0; x < w; x++)
                {
                    // The source is the target minus the shift, so a positive dx moves content
                    // right; with dx = 3, column 5 takes source column 2 and columns 0..2 keep
                    // default(T).
                    int sx = x - dx, sy = y - dy;
                    if (sx >= 0 && sy >= 0 && sx < w && sy < h)
                        res[y][x] = m[sy][sx];
                }
            }
            return res;
        }

        /// <summary>
        ///     Shifts by (dx, dy), growing the image to the right/bottom by positive shifts
        /// </summary>
        public static T[][] TranslateResize<T>(T[][] m, int dx, int dy)
        {
            // A negative shift gives a border argument of 0, so content shifted left or up is cut
            // off as in Translate.
            return Translate(Matrix.AddBorders(m, 0, Math.Max(dx, 0), Math.Max(dy, 0), 0), dx, dy);
        }

        #endregion

        #region Labels

        /// <summary>
        ///     Image with the value at the given row-major indices
        /// </summary>
        public static float[][] FromIndices(List<int> indices, int width, int height, float value)
        {
            float[][] m = Matrix.Zeros(width, height);
            foreach (int idx in indices)
                m[idx / width][idx % width] = value;
            return m;
        }

        /// <summary>
        ///     Label of each pixel: the number of thresholds it reaches
        /// </summary>
        public static float[][] ApplyThresholds(float[][] img, float[] thresholds)
        {
            float[][] res = Matrix.Zeros(img[0].Length, img.Length);
            for (int y = 0; y < img.Length; y++)
            {
                for (int x = 0; x < img[y].Length; x++)
                {
                    // Counts the thresholds at or below the pixel, in any order: thresholds {10,
                    // 50} give 0 for 5, 1 for 30 and 2 for 50.
                    foreach (float t in thresholds)
                        if (img[y][x] >= t)
                            res[y][x]++;
                }
            }
            return res;
        }

        /// <summary>
        ///     Overlay values are written only where the base is 0
        /// </summary>
        public static float[][] OverlayNoOverlap(float[][] baseImg, float[][] overlay)
        {
            float[][] res = Matrix.Clone(baseImg);
            for (int y = 0; y < res.Length; y++)
                for (int x = 0; x < res[y].Length; x++)
                    if (res[y][x] == 0)
                        res[y][x] = overlay[y][x];
            return res;
        }

        public static float[][] OverlayMax(List<float[][]> imgs)
        {
            // The result has the shape of the first image, which the loop compares with itself
            // once more. Every image must be at least that large.
            float[][] res = Matrix.Clone(imgs[0]);
            foreach (float[][] img in imgs)
                for (int y = 0; y < res.Length; y++)
                    for (int x = 0; x < res[y].Length; x++)
                        res[y][x] = Math.Max(res[y][x], img[y][x]);
            return res;
        }

        #endregion

        #region Morphology (grey, disk of radius r)

        public static float[] Dilate(float[] data, int width, int height, int radius)
        {
            return MathMorphoDradetix.Dilation(new Image3DStub(data, width, height), StructuralElementMaker.MakeCircle(radius)).Data;
        }

        public static float[] Erode(float[] data, int width, int height, int radius)
        {
            return MathMorphoDradetix.Erosion(new Image3DStub(data, width, height), StructuralElementMaker.MakeCircle(radius)).Data;
        }

        public static float[][] Dilate(float[][] img, int radius)
        {
            return Dilate(img.ToVector(), img[0].Length, img.Length, radius).ToMatrix(img.Length);
        }

        public static float[][] Closing(float[][] img, int radius)
        {
            int w = img[0].Length, h = img.Length;
            // Closing is dilation followed by erosion with the same disk, so dark gaps smaller
            // than the disk are filled. Opening reverses the order and removes bright details
            // smaller than the disk.
            return Erode(Dilate(img.ToVector(), w, h, radius), w, h, radius).ToMatrix(h);
        }

        public static float[][] Opening(float[][] img, int radius)
        {
            int w = img[0].Length, h = img.Length;
            return Dilate(Erode(img.ToVector(), w, h, radius), w, h, radius).ToMatrix(h);
        }

        #endregion
    }
}
