/*
 * Converts between the library's float images (flat row-major Data with Width and Height, or
 * jagged arrays of rows) and GDI+ bitmaps or WPF image sources, and provides geometric transforms
 * and measurements on those arrays. The pixel loops lock a bitmap as 24 bits per pixel and copy
 * its bytes with Marshal.Copy. They step three bytes per pixel in blue, green, red order, skip
 * each row's stride padding, and copy the buffer back when writing. Translate, Rotate, the Scale
 * variants, Combine and the quadrant split and merge build new output arrays. Other methods
 * compute a spectral slope, directional edge strength, a border-seeded reconstruction mask and
 * window-based curvature along contours, and draw circle, line and arrow markers on copies of
 * bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Graph;
using CYNOVIK.Lib.Mathematics.Morphology;
using CYNOVIK.Lib.Mathematics.Regression;
using CYNOVIK.Lib.Mathematics.Statistics;
using CYNOVIK.Lib.Mathematics.Transforms;
using Image = CYNOVIK.Core.Image;
using static mylib.Conversion;

namespace CYNOVIK.Lib.ImageProcessing
{ 
    public static class ImageUtils
    {
        #region conversions 
       
        /// <summary>
        /// Creates the image from segmented objects.
        /// </summary>
        /// <param name="segms">The list of segmented objects.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="overrideLabels">if set to <c>true</c>, override the labels of segmented objects 
        /// with the indices from the input list.</param>
        /// <returns>The label image.</returns>
        public static Image FromSegmentedObjects(List<SegmentedObject> segms, int width, int height, bool overrideLabels=false)
        {
            // With overrideLabels, objects are numbered 1, 2, 3 in list order, so the background
            // value 0 never matches a label. Otherwise each object's own Label is written.
            float[][] img = Matrix.Zeros(width, height);
            int i = 1;
            foreach (var s in segms)
            {
                Matrix.SetValuesAt(img, s.Points, overrideLabels ? i : s.Label);
                ++i;
            }

            return new Image(width, height, img.ToVector());
        }

       
        
        /// <summary>
        /// Creates the image from segmented objects with values.
        /// </summary>
        /// <param name="segms">The list of segmented objects.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="vals">The values of segmented objects.</param>
        /// <returns>The label image.</returns>
        public static Image FromSegmentedObjects(List<SegmentedObject> segms, int width, int height, float[] vals)
        {
            // vals[i] belongs to segms[i], so vals needs at least segms.Count entries.
            float[][] img = Matrix.Zeros(width, height);

            for (int i = 0; i < segms.Count; ++i)
            {
                var s = segms[i];
                Matrix.SetValuesAt(img, s.Points, vals[i] );
            }

            return new Image(width, height, img.ToVector());
        }


        /// <summary>
        /// Returns the position of every non-zero pixel in row-major scan order. For Width 10,
        /// index 23 gives y = 23 / 10 = 2 and x = 23 - 20 = 3.
        /// </summary>
        public static List<Point> ToCoordinates2D(this Image image)
        {
            List<Point> res = new List<Point>();
            for (int i = 0; i < image.Data.Length; ++i)
            {
                if (image.Data[i] != 0)
                {
                    int y = i / image.Width;
                    int x = i - y * image.Width;
                    res.Add(new Point(x, y));
                }
            }
            return res;
        }
        
        /// <summary>
        /// The size is taken from the first image, so all images must share it; weights pairs one
        /// weight with each image's data.
        /// </summary>
        public static Image CombineLinear( Image[] images, float[] weights)
        {
            List<float[]> image_datas = new List<float[]>();
            foreach (Image im in images)
                image_datas.Add(im.Data);

            var newData = Vector.WeightedSum(image_datas, weights);

            return new Image(images[0].Width, images[0].Height, newData);
        }

        /// <summary>
        /// The images must be in red, green, blue order to match their coefficients.
        /// </summary>
        public static Image ToGrayscale(Image[] rgb)
        {
            // convert to grayscale
            float[] grayWeights = new float[] {Const.GRAYSCALE_R_COEFF, Const.GRAYSCALE_G_COEFF, Const.GRAYSCALE_B_COEFF};
            Image gray = ImageUtils.CombineLinear(rgb, grayWeights);
            return gray;
        }

        #endregion

        #region bitmap conversions

        /// <summary>
        /// Converts image source to image
        /// </summary>
        /// <param name="src">An image source</param>
        /// <returns>Image object</returns>
        public static Bitmap ToBitmap(System.Windows.Media.Imaging.BitmapSource src)
        {
            // Round-trips through a PNG in memory. A Bitmap built from a stream needs that stream
            // for its lifetime, so the decoded bitmap is copied into a new Bitmap before the
            // stream is disposed.
            using (var memoryStream = new MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(src));
                encoder.Save(memoryStream);
                using (var decoded = new Bitmap(memoryStream))
                    return new Bitmap(decoded);
            }
        }

        /// <summary>
        /// Converts a 2D table to an image source.
        /// </summary>
        /// <param name="data">The table.</param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource ToImageSource(float[][] data)
        {
            // data.Length, the row count, is passed as the height.
            var bmp = ToBitmap(data.ToVector(), data.Length);
            return ToImageSource(bmp);
        }

        /// <summary>
        /// Converts image data to an image source.
        /// </summary>
        /// <param name="data">The image data.</param>
        /// <param name="height">The image height.</param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource ToImageSource(float[] data, int height)
        {
            var bmp = ToBitmap(data, height);
            return ToImageSource(bmp);
        }

        public static System.Windows.Media.ImageSource ToImageSource(Image image)
        {
            var bmp = ToBitmap(image.Data, image.Height);
            return ToImageSource(bmp);
        }

        /// <summary>
        /// Converts a bitmap image to an image source.
        /// </summary>
        /// <param name="image">The bitmap.</param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource ToImageSource(System.Drawing.Image image)
        {
            // The bitmap is saved as BMP into a stream that is left open for the BitmapImage;
            // rewinding to position 0 lets it decode from the first byte.
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            var memoryStream = new System.IO.MemoryStream();
            image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            bitmap.StreamSource = memoryStream;
            bitmap.EndInit();

            return bitmap;
        }

        /// <summary>
        /// Copies one colour byte per pixel into a table of rows. In a 24bpp locked buffer each
        /// pixel is stored blue, green, red, so channel 0 reads blue and channel 2 reads red. Rows
        /// start every Stride bytes, padded to a multiple of four: for width 5, a row has 15 pixel
        /// bytes, Stride is 16 and deltaStride is 1.
        /// </summary>
        public static float[][] To2DTable(Bitmap image, int channel)
        {
            int imgWidth = image.Width;
            int imgHeight = image.Height;
            var result = Matrix.Zeros(imgWidth, imgHeight);

            var rect = new Rectangle(0, 0, image.Size.Width, image.Size.Height);
            BitmapData imageData =
                image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;
            int deltaStride = stride - imgWidth * 3;

            int idx = channel;    // counter for current pixel of the selected channel
            for (int i = 0; i < imgHeight; i++)  // lines (y) loop
            {
                for (int j = 0; j < imgWidth; j++)  // collumns (x) loop
                {
                    // result[i][j] is row i, column j, so the table has one row per image line.
                    result[i][j] = rgbValues[idx];

                    idx += 3;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }

            image.UnlockBits(imageData);

            return result;
        }

        /// <summary>
        /// Uses the same walk as To2DTable but writes the chosen channel into one row-major vector
        /// of Width * Height values.
        /// </summary>
        public static float[] ToVector(Bitmap image, int channel)
        {
            int imgWidth = image.Width;
            int imgHeight = image.Height;
            var result = new float[imgWidth * imgHeight];

            var rect = new Rectangle(0, 0, image.Size.Width, image.Size.Height);
            BitmapData imageData =
                image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;
            int deltaStride = stride - imgWidth * 3;

            int idx = channel;    // counter for current pixel of the selected channel
            int res_idx = 0;
            for (int i = 0; i < imgHeight; i++)  // lines (y) loop
            {
                for (int j = 0; j < imgWidth; j++)  // collumns (x) loop
                {
                    result[res_idx] = rgbValues[idx];

                    idx += 3;
                    res_idx += 1;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }

            image.UnlockBits(imageData);
            return result;
        }

        /// <summary>
        /// Unlike To2DTable's channel index, the returned list is ordered red, green, blue.
        /// </summary>
        public static List<float[][]> ToChannels(Bitmap image)
        {
            int imgWidth = image.Width;
            int imgHeight = image.Height;
            List<float[][]> result = new List<float[][]>();

            for (int i = 0; i < 3; ++i)
                result.Add(Matrix.Zeros(imgWidth, imgHeight));

            var rect = new Rectangle(0, 0, image.Size.Width, image.Size.Height);
            BitmapData imageData =
                image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;
            int deltaStride = stride - imgWidth * 3;

            int idx = 0;
            for (int i = 0; i < imgHeight; i++)  // lines (y) loop
            {
                for (int j = 0; j < imgWidth; j++)  // collumns (x) loop
                {
                    // Bitmaps use BGR, not RGB
                    result[0][i][j] = rgbValues[idx + 2];
                    result[1][i][j] = rgbValues[idx + 1];
                    result[2][i][j] = rgbValues[idx];

                    idx += 3;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }

            image.UnlockBits(imageData);
            return result;
        }




        #endregion

        #region image transformations

        /// <summary>
        /// Scales by newMax / max without subtracting the minimum, so zeros stay zero. For example,
        /// max 50 with newMax 255 multiplies every value by 5.1. A maximum of 0 makes the factor
        /// infinite.
        /// </summary>
        public static Image Normalize(this Image image, float newMax = 255)
        {
            float max = Basic.Max(image.Data);
            var normalized = Vector.Mul(image.Data, newMax / max);
            Image newImage = new Image(image.Width, image.Height, normalized);
            return newImage;
        }
        
        /// <summary>
        /// Combines distributed presentations into one whole.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="patches">The patches to be combined.
        /// Y of the point is the row, X is the column</param>
        /// <returns></returns>
        public static T[][] Combine<T>(Dictionary<Point, T[][]> patches)
        {
            // get width of the 2D patch
            var firstPatch = patches.ElementAt(0);
            // The patch size is read from the first entry, so every patch must have that many rows
            // and columns; an empty dictionary throws at ElementAt.
            int patchWidth = firstPatch.Value[0].Length;
            int patchHeight = patches.ElementAt(0).Value.Length;

            // find size
            int maxX = 0, maxY = 0;
            // The minimum starts at patches.Count and the maximum at 0, so grid keys are expected
            // to be small non-negative indices.
            int minX = patches.Count, minY = patches.Count;
            foreach (var coord in patches.Keys)
            {
                if (maxX < coord.X) maxX = coord.X;
                if (maxY < coord.Y) maxY = coord.Y;
                if (minX > coord.X) minX = coord.X;
                if (minY > coord.Y) minY = coord.Y;
            }
            // assume indices are sequences
            int countRows = maxY - minY + 1;
            // Example: keys (0,0), (1,0), (0,1) and (1,1) with 10-wide, 8-high patches give 2 rows
            // and 2 columns, a 16 by 20 result. Gaps in the key grid stay default(T).
            int countCols = maxX - minX + 1;
            // compute size of the combined array
            int patchSizeRows = countRows * patchHeight;
            int patchSizeCols = countCols * patchWidth;

            // create combined array
            var newArray = new T[patchSizeRows][];
            for (int i = 0; i < patchSizeRows; ++i)
                newArray[i] = new T[patchSizeCols];

            // copy blocks into this new array
            foreach (var item in patches)
            {
                var res = item.Key;

                // In that example, patch (1,0) starts at row 0, column 10.
                int startRow = (res.Y - minY) * patchHeight;
                int startCol = (item.Key.X - minX) * patchWidth;
                newArray.SetSubmatrix(item.Value, startRow, startCol);
            }

            return newArray;
        }


        /// <summary>
        /// Combines distributed presentations into one whole.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="patches">The patches to be combined.
        /// Y of the point is the row, X is the column</param>
        /// <param name="patchWidth">Width of the input patch.</param>
        /// <param name="patchHeight">Height of the input patch.</param>
        /// <param name="resWidth">Width of the combined data.</param>
        /// <param name="resHeight">Height of the combined data.</param>
        /// <returns></returns>
        public static T[] Combine<T>(Dictionary<Point, T[]> patches, int patchWidth, int patchHeight, out int resWidth, out int resHeight)
        {
            // find size
            int maxX = 0, maxY = 0;
            // Follows the same layout rule as the jagged Combine, but the patch size is passed in
            // and the result is one row-major array of resWidth * resHeight values, whose size is
            // also returned.
            int minX = patches.Count, minY = patches.Count;
            foreach (var coord in patches.Keys)
            {
                if (maxX < coord.X) maxX = coord.X;
                if (maxY < coord.Y) maxY = coord.Y;
                if (minX > coord.X) minX = coord.X;
                if (minY > coord.Y) minY = coord.Y;
            }
            // assume indices are sequences
            int countRows = maxY - minY + 1;
            int countCols = maxX - minX + 1;
            // compute size of the combined array
            resHeight = countRows * patchHeight;
            resWidth = countCols * patchWidth;

            // create combined array
            
            var res = new T[resHeight * resWidth];

            int startRow, startCol;

            // copy blocks into this new array
            foreach (var item in patches)
            {
                var key = item.Key;
                startRow = (key.Y - minY) * patchHeight;
                startCol = (item.Key.X - minX) * patchWidth;

                res.SetSubmatrix(resWidth, resHeight, startRow, startCol, item.Value, patchWidth, patchHeight);
            }

            return res;
        }


        /// <summary>
        /// Shifts content by dx columns and dy rows inside a grid of the same size. Cells uncovered
        /// by the shift hold default(T), and content pushed past an edge is lost.
        /// </summary>
        public static T[][] Translate<T>(T[][] img, int dx, int dy)
        {
            int h = img.Length;
            int w = img[0].Length;

            int startCol, endCol, startRow, endRow;

            // Only the part that stays in the grid is cut out. For width 5 and dx = 2, columns 0
            // to 2 are kept and land at 2 to 4; for dx = -2, columns 2 to 4 land at 0 to 2.
            if (dx < 0)
            {
                startCol = -dx;
                endCol = w - 1;
            }
            else
            {
                startCol = 0;
                endCol = w - 1 - dx;
            }

            if (dy < 0)
            {
                startRow = -dy;
                endRow = h - 1;
            }
            else
            {
                startRow = 0;
                endRow = h - 1 - dy;
            }

            var sub = img.Submatrix(startRow, endRow, startCol, endCol);

            int th = sub.Length;
            int tw = sub[0].Length;

            var trans = new T[h][];
            for (int i = 0; i < h; ++i)
                trans[i] = new T[w];

            // now move this submatrix to right/down by dx/dy to start at an offset
            int r = dy < 0 ? 0 : dy;
            // Both loops also stop at the grid edge, so the copy never runs past the last row or
            // column.
            for (int y = 0; y < th && r < h; ++y, ++r)
            {
                int c = dx < 0 ? 0 : dx;
                for (int x = 0; x < tw && c < w; ++x, ++c)
                {
                    trans[r][c] = sub[y][x];
                }
            }

            return trans;
        }


        /// <summary>
        /// Rotates 2D matrix 
        /// </summary>
        /// <param name="img">The image to be transformed.</param>
        /// <param name="angleArg">The angle in radians.</param>
        /// <returns></returns>
        public static T[][] Rotate<T>(T[][] img, float angleArg, T defaultValue)
        {
            // An angle of 0 returns Clone of the outer array, which copies only the row
            // references, so the result shares its rows with img.
            if (angleArg == 0) return (T[][])img.Clone();

            // make sure angle is in (0, 2pi)
            float angle = MathUtility.FixAngle(angleArg);


            // For other angles the output is sized to hold the whole rotated image. radius is half
            // the diagonal and alpha is the angle of a corner from the horizontal. The two corner
            // angles give the half-height and half-width, which are doubled and rounded below.
            int imgWidth = img[0].Length;
            int imgHeight = img.Length;

            // radius of given image's circumscribed circle...
            float radius = 0.5f * (float)Math. Sqrt(imgWidth * imgWidth + imgHeight * imgHeight);
            // angle of given image's corner relative to horizontal line
            float alpha = (float)Math.Atan((float)imgHeight / imgWidth);

            float newWidth, newHeight;

            // the (float) imgHeight rotate point is lower...
            float angle1 = MathUtility.FixAngle(-(angle - alpha));

            // the (float) imgHeight rotate point is higher...
            float angle2 = MathUtility.FixAngle(-(angle + alpha));



            angle1 = Math.Abs(angle1);

            if (angle1 > alpha && angle1 < Math.PI - alpha)
            {
                // considering all 4 corners along the X axis 
                newHeight = (float)(radius * Math.Cos(angle1 - (Math.PI / 2)));
                newWidth = (float)(radius * Math.Cos(angle2));
            }
            else
            {
                newHeight = (float)(radius * Math.Cos(angle2 - (Math.PI / 2)));
                newWidth = (float)(radius * Math.Cos(angle1));

            }

            newHeight = Math.Abs(newHeight);
            newWidth = Math.Abs(newWidth);

            int height = (int)Math.Round(newHeight * 2);
            int width = (int)Math.Round(newWidth * 2);

            // create new image that is large enough
            T[][] result = new T[height][];

            // Each output pixel is filled by inverse mapping. Its centre, taken relative to the
            // output centre, is rotated back through the angle and moved to the source centre. The
            // source pixel found by truncating is then copied, with no interpolation.
            float cosAngle = (float)Math.Cos(angle);
            float sinAngle = (float)Math.Sin(angle);

            for (int y = 0; y < height; ++y)
            {
                result[y] = new T[width];

                // ySin and yCos depend only on the row, so they are computed once per output row.
                float ySin = sinAngle * (y + 0.5f - height / 2.0f);
                float yCos = cosAngle * (y + 0.5f - height / 2.0f);
                for (int x = 0; x < width; x++)
                {
                    float oldX = cosAngle * (x + 0.5f - width / 2.0f) + ySin;
                    float oldY = -sinAngle * (x + 0.5f - width / 2.0f) + yCos;

                    oldX += imgWidth / 2.0f;
                    oldY += imgHeight / 2.0f;

                    // The negative test must come before the int casts, because casting -0.5
                    // truncates to 0 and would otherwise map to row or column 0. Positions outside
                    // the source get defaultValue.
                    if (oldX < 0 || oldY < 0) { result[y][x] = defaultValue; continue; }
                    if ((int)oldX >= imgWidth || (int)oldY >= imgHeight) { result[y][x] = defaultValue; continue; }

                    if ((int)oldY < imgHeight && (int)oldX < imgWidth)
                    {
                        result[y][x] = img[(int)oldY][(int)oldX];
                    }
                    else
                        result[y][x] = defaultValue;
                }
            }

            return result;
        }


        /// <summary>
        /// Nearest-neighbour resize of a row-major array. height is img.Length / width, and the new
        /// sizes are truncated. For a 4 by 4 image and scale 0.5 the result is 2 by 2, holding
        /// img[0], img[2], img[8] and img[10]; scales above 1 repeat pixels.
        /// </summary>
        public static T[] Scale<T>(T[] img, int width, float scale)
        {
            int height = img.Length / width;
            int newWidth = (int)(width * scale);
            int newHeight = (int)(height * scale);

            float invScale = 1 / scale;
            T[] result = new T[newHeight * newWidth];

            for (int r = 0; r < newHeight; ++r)
            {
                // oldR is already multiplied by width, giving the start of the source row in the
                // flat array.
                int oldR = (int)(r * invScale) * width;
                int wr = r * newWidth;
                for (int c = 0; c < newWidth; ++c)
                {
                    int oldC = (int)(c * invScale);
                    result[wr + c] = img[oldR + oldC];
                }
            }

            return result;
        }

        /// <summary>
        /// Jagged-array version of the same nearest-neighbour rule; every row must be as long as
        /// the first.
        /// </summary>
        public static T[][] Scale<T>(T[][] img, float scale)
        {
            int width = img[0].Length;
            int height = img.Length;
            int newWidth = (int)(width * scale);
            int newHeight = (int)(height * scale);

            float invScale = 1 / scale;
            T[][] result = new T[newHeight][];

            for (int r = 0; r < newHeight; ++r)
            {
                result[r] = new T[newWidth];
                int oldR = (int)(r * invScale);
                for (int c = 0; c < newWidth; ++c)
                {
                    int oldC = (int)(c * invScale);
                    result[r][c] = img[oldR][oldC];
                }
            }

            return result;
        }



        /// <summary>
        /// newWidth here is the total output length, img.Length times scale squared, and
        /// newRowWidth is the output row length. Output row i starts at flat source index i * width
        /// / scale and steps by 1 / scale. Width 4, 16 values and scale 0.5 give rows from indices
        /// 0, 2 and 8, 10. A row stops early at the end of img, leaving default(T).
        /// </summary>
        public static T[] Downscale<T>(T[] img, int width, float scale)
        {
            int newWidth = (int)(img.Length * scale * scale);
            int newRowWidth = (int)(width * scale);
            int newHeight = newWidth / newRowWidth;

            float invScale = 1 / scale;
            T[] result = new T[newWidth];

            float oldRow = 0;
            int i = 0, j = 0;
            for (; i < newHeight; ++i)
            {
                oldRow = i * width * invScale;
                for (int k = 0; k < newRowWidth; ++k)
                {
                    if ((int)oldRow >= img.Length) break;
                    result[j] = img[(int)oldRow];
                    ++j;
                    oldRow += invScale;
                }
            }

            return result;
        }

        /// <summary>
        /// Positive shifts are first given to Matrix.AddBorders as paddingRight and paddingBottom,
        /// so the grid grows before Translate moves the content. Negative shifts go straight to
        /// Translate, which drops whatever crosses the top or left edge.
        /// </summary>
        public static T[][] TranslateResize<T>(T[][] img, int dx, int dy)
        {
            int h = img.Length;
            int w = img[0].Length;

            int paddingRight = 0, paddingBottom = 0;

            if (dx > 0) paddingRight = dx;
            if (dy > 0) paddingBottom = dy;

            if (dx > 0 || dy > 0)
            {
                var resized = Matrix.AddBorders(img, 0,
                    paddingRight, paddingBottom,
                    0);

                return Translate(resized, dx, dy);
            }
            else
            {
                return Translate(img, dx, dy);
            }

        }


        #endregion

        #region image IO

        /// <summary>
        /// resolution is micrometres per pixel: 0.5 with 10 pixels gives 5. The inverse below
        /// divides, so 5 gives back 10 pixels.
        /// </summary>
        public static double PixelsToMicrometers(double resolution, double pixels)
        {
            return resolution * pixels;
        }

        public static double MicrometersToPixels(double resolution, double mmeters)
        {
            return mmeters / resolution;
        }
        
        /// <summary>
        /// Values are cast to byte without scaling, so they should already lie in 0 to 255; the row
        /// count is the height.
        /// </summary>
        public static void SaveToPng(float[][] data, string filename)
        {
            float[] vec = mylib.Conversion.ToVector(data);
            System.Drawing.Image image = ImageUtils.ToBitmap(vec, data.Length);
            image.Save(filename);
        }

        public static void SaveToPng(List<float[][]> data, string filename)
        {
            System.Drawing.Image bitmap = ToBitmapFromRgbTables(data);
            bitmap.Save(filename);
        }


        /// <summary>
        /// Writes each value as a grey pixel. width is data.Length / height, so data must fill
        /// whole rows. With normalize, values are shifted by the minimum and scaled so the minimum
        /// maps to 0 and the maximum to 255: min 10, max 20 turns 15 into 127.5, stored as 127.
        /// </summary>
        public static System.Drawing.Image ToBitmap(float[] data, int height, bool normalize = false)
        {
            float[] ndata;
            if (normalize)
            {
                var mm = Basic.MinMax(data);
                ndata = data.Sub(mm[0]);
                ndata.MulInplace(255 / (mm[1] - mm[0]));
            }
            else ndata = data;

            int width = data.Length / height;
            Bitmap bmp = new Bitmap(width, height);

            var rect = new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height);
            BitmapData imageData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            // The buffer is read before writing because the whole stride-wide buffer, padding
            // included, is copied back at the end. Reading first keeps those padding bytes
            // unchanged.
            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;

            int deltaStride = stride - width * 3;

            int idx = 0;        // counter for current pixel of the bitmap
            int idState = 0;    // counter for current pixel of state variables' table

            for (int i = 0; i < height; i++)  // lines (y) loop
            {
                for (int j = 0; j < width; j++)  // collumns (x) loop
                {
                    // The byte cast truncates, and the same grey byte goes to blue, green and red.
                    rgbValues[idx] = rgbValues[idx + 1] = rgbValues[idx + 2] = (byte)ndata[idState];

                    idx += 3;
                    ++idState;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, imageData.Scan0, bitmapLen);


            bmp.UnlockBits(imageData);
            return bmp;
        }

        /// <summary>
        /// Builds a 2D array from row-major data, then writes unscaled grey bytes the same way as
        /// ToBitmap and saves to filename.
        /// </summary>
        public static void SaveToPng(float[] data, int width, int height, string filename)
        {
            // img[r, c] holds data[r * width + c]; the loop rebuilds r and c from the flat index.
            float[,] img = new float[height, width];
            for (int i = 0; i < width * height; ++i)
            {
                int r = i / width;
                int c = i - r * width;
                img[r, c] = data[i];
            }

            Bitmap bmp = new Bitmap(width, height);

            var rect = new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height);
            BitmapData imageData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;

            int deltaStride = stride - width * 3;

            int idx = 0;        // counter for current pixel of the bitmap

            for (int i = 0; i < height; i++)  // lines (y) loop
            {
                for (int j = 0; j < width; j++)  // collumns (x) loop
                {
                    rgbValues[idx] = rgbValues[idx + 1] = rgbValues[idx + 2] = (byte)img[i, j];

                    idx += 3;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, imageData.Scan0, bitmapLen);


            bmp.UnlockBits(imageData);

            bmp.Save(filename);
        }

        /// <summary>
        /// data.ToMatrix(height) splits the flat data into rows before the table version runs.
        /// </summary>
        public static void SaveToPngNormalize(float[] data, int height, string filename)
        {
            float[][] img = data.ToMatrix(height);
            ImageUtils.SaveToPngNormalize(img, filename);
        }

        public static void SaveToPngNormalize(float[][] data, string filename)
        {
            float[][] nimg = data.ToRange(0, 255);
             ImageUtils.SaveToPng(nimg, filename);
        }

        /// <summary>
        /// Integer tables are converted to floats and take the same normalizing path.
        /// </summary>
        public static void SaveToPngNormalize(int[][] data, string filename)
        {
            float[][] ndata = data.ToFloats();
            ImageUtils.SaveToPngNormalize(ndata, filename);
        }

        /// <summary>
        /// Channel data is taken red, green, blue from the array. Fewer than three images are
        /// padded with zero channels, so two images fill red and green and leave blue at 0, while
        /// images beyond the third are ignored.
        /// </summary>
        public static System.Drawing.Image ToBitmapFromRgbTables(Image[] imgs, bool normalize = false)
        {
            int width = imgs[0].Width;
            int height = imgs[0].Height;
            List<float[]> data = new List<float[]>();
            foreach (var img in imgs)
                data.Add(img.Data);
            while (data.Count < 3)
                data.Add(Vector.Zeros(width*height));
            return ToBitmapFromRgbTables(data, width, height, normalize);
        }

        public static System.Drawing.Image ToBitmapFromRgbTables(Image2D[] imgs, bool normalize = false)
        {
            int width = imgs[0].Width;
            int height = imgs[0].Height;
            List<float[]> data = new List<float[]>();
            foreach (var img in imgs)
                data.Add(img.Data);
            while (data.Count < 3)
                data.Add(Vector.Zeros(width * height));
            return ToBitmapFromRgbTables(data, width, height, normalize);
        }

        /// <summary>
        /// When requested, normalization scales each channel on its own through NormalizeImageData.
        /// The locked buffer is BGR, so ndata[2] goes to byte 0 and ndata[0] to byte 2. At least
        /// three channels of width * height values are required.
        /// </summary>
        public static System.Drawing.Image ToBitmapFromRgbTables(List<float[]> imgs, int width, int height, bool normalize = false)
        {
            List<float[]> ndata = normalize ? NormalizeImageData(imgs, 255) : imgs;

            Bitmap bmp = new Bitmap(width, height);

            var rect = new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height);
            BitmapData imageData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;
            int deltaStride = stride - width*3;

            int idx = 0;        // counter for current pixel of the bitmap
            int idState = 0;    // counter for current pixel of state variables' table

            for (int i = 0; i < height; i++)  // lines (y) loop
            {
                for (int j = 0; j < width; j++)  // collumns (x) loop
                {
                    rgbValues[idx] = (byte)ndata[2][idState];
                    rgbValues[idx + 1] = (byte)ndata[1][idState];
                    rgbValues[idx + 2] = (byte)ndata[0][idState];
                    idx += 3;
                    ++idState;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, imageData.Scan0, bitmapLen);


            bmp.UnlockBits(imageData);
            return bmp;
        }


        /// <summary>
        /// The size comes from the first plane, and only the first three planes are used, as red,
        /// green and blue.
        /// </summary>
        public static System.Drawing.Image ToBitmapFromRgbTables(List<float[][]> planes)
        {
            int width = planes[0][0].Length;
            int height = planes[0].Length;
            Bitmap bmp = new Bitmap(width, height);

            var rect = new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height);
            BitmapData imageData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bitmapLen = imageData.Height * imageData.Stride;
            byte[] rgbValues = new byte[bitmapLen];

            System.Runtime.InteropServices.Marshal.Copy(imageData.Scan0, rgbValues, 0, bitmapLen);

            int stride = imageData.Stride;
            int deltaStride = stride - width * 3;

            int idx = 0;        // counter for current pixel of the bitmap

            for (int i = 0; i < height; i++)  // lines (y) loop
            {
                for (int j = 0; j < width; j++)  // collumns (x) loop
                {
                    // Bitmaps use BGR, not RGB
                    rgbValues[idx] = (byte)planes[2][i][j];
                    rgbValues[idx + 1] = (byte)planes[1][i][j];
                    rgbValues[idx + 2] = (byte)planes[0][i][j];
                    idx += 3;
                }
                idx += deltaStride;   // skip padding, to jump to next line
            }
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, imageData.Scan0, bitmapLen);


            bmp.UnlockBits(imageData);
            return bmp;
        }


        /// <summary>
        /// Returns one float per pixel: the weighted sum of the blue, green and red bytes with the
        /// Const grayscale coefficients, without rescaling.
        /// </summary>
        public static float[][] ConvertToGrayscaleTable(Bitmap image)
        {
            float[][] arr = new float[image.Height][];
            for (int i = 0; i < image.Height; ++i)
                arr[i] = new float[image.Width];

            try
            {
                int width = image.Width;
                int height = image.Height;

                var rect = new Rectangle(0, 0, image.Size.Width, image.Size.Height);
                // Lock the image's pixels in memory
                BitmapData srcImageData = image.LockBits(
                    rect,
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format24bppRgb
                );
                // Get important input parameters
                int inputBitmapLen = image.Height * srcImageData.Stride;
                // deltaStride is the padding after each row's width * 3 pixel bytes, skipped at
                // the end of every row.
                int deltaStride = srcImageData.Stride - (image.Width * 3);
                // Declare image byte arrays
                byte[] inputPixelData = new byte[inputBitmapLen];
                // Copy image data into byte arrays
                System.Runtime.InteropServices.Marshal.Copy(srcImageData.Scan0, inputPixelData, 0, inputBitmapLen);

                int curInImagePtr = 0;
                for (int irow = 0; irow < height; ++irow)
                {
                    for (int icol = 0; icol < width; ++icol)
                    {
                        float gray = 
                            inputPixelData[curInImagePtr] * Const.GRAYSCALE_B_COEFF +        // B
                            inputPixelData[curInImagePtr + 1] * Const.GRAYSCALE_G_COEFF +    // G
                            inputPixelData[curInImagePtr + 2] * Const.GRAYSCALE_R_COEFF;     // R
                        arr[irow][icol] = gray;

                        curInImagePtr += 3;
                    }
                    curInImagePtr += deltaStride;
                }
                // Unlock the image's pixels
                image.UnlockBits(srcImageData);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return arr;
        }

        #endregion
        /// <summary>
        /// The returned stream is left positioned at the end of the BMP data, so a reader must seek
        /// to 0 first.
        /// </summary>
        public static Stream ToMemoryStream(float[] data, int width, int height, bool normalize = false)
        {
            MemoryStream ms = new MemoryStream();
            System.Drawing.Image stateImage = ImageUtils.ToBitmap(data, height, normalize);
            stateImage.Save(ms, ImageFormat.Bmp);

            return ms;
        }


        /// <summary>
        /// The file stream is returned still open and positioned after the BMP data; the caller
        /// owns it and must dispose it.
        /// </summary>
        public static Stream ToFileStream(string filename, float[] data, int width, int height, bool normalize = false)
        {
            FileStream ms = new FileStream(filename, FileMode.OpenOrCreate);
            System.Drawing.Image stateImage = ImageUtils.ToBitmap(data, height, normalize);
            stateImage.Save(ms, ImageFormat.Bmp);

            return ms;
        }
        
        /// <summary>
        /// Compares the upper-cased text after the last dot with the list, so "a.tif" gives TIF and
        /// true. A name with no dot is compared whole, so "png" itself counts as an image file.
        /// </summary>
        public static bool IsImageFile(string filename)
        {
            string[] imageExtensions = new string[]
            {
                "BMP", "JPG", "JPEG", "GIF", "TIF", "TIFF", "PNG"
            };

            string ext = filename.Substring(filename.LastIndexOf('.') + 1);
            ext = ext.ToUpper();

            if (Array.IndexOf(imageExtensions, ext) >= 0)
            {
                return true;
            }
                
            else return false;
        }

        /// <summary>
        /// Each image is rescaled on its own range. With lo and hi as its minimum and maximum, mul
        /// and add satisfy lo * mul - add = 0 and hi * mul - add = maxValue. For example, lo 10, hi
        /// 20 and maxValue 255 give mul 25.5 and add 255. A constant image becomes all zeros.
        /// </summary>
        public static List<float[]> NormalizeImageData(List<float[]> imgs, float maxValue = 255)
        {
            // normalize if needed
            var vals = new List<float[]>();
            foreach (var img in imgs)
            {
                var mm = Basic.MinMax(img);
                // Equal minimum and maximum would divide by zero, so that case is handled
                // separately.
                if (mm[1] != mm[0])
                {
                    float mul = maxValue/(mm[1] - mm[0]);
                    float add = maxValue*mm[0]/(mm[1] - mm[0]);
                    float[] data = Vector.TranslateScale(img, add, mul);
                    vals.Add(data);
                }
                else vals.Add(Vector.Zeros(img.Length));
            }
            return vals;
        }
        #region AFM image processing tasks


        /// <summary>
        /// Returns a subimage of given width and height.
        /// </summary>
        /// <param name="data">The input image.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="border">The width of the erased border (to be kept black).</param>
        /// <returns></returns>
        public static float[] Crop(float[] data, int width, int height, int border)
        {
            // Pixels within border of any edge stay 0 and the rest are copied, so the output keeps
            // the input size. Width 6 with border 1 keeps columns 1 to 4.
            float[] res = new float[data.Length];
            for (int i = border; i < height - border; i++)
            {
                int ri = i*width;
                for (int j = border; j < width - border; j++)
                {
                    res[ri + j] = data[ri + j];
                }
            }
            return res;
        }

        // to kill image border
        public static float[] BorderKill(float[] data, int width)
        {            
            // The marker is data kept only on the one-pixel image frame. It is passed with data to
            // Morphology3D.Reconstruction. The result is 1 exactly where data is non-zero but the
            // reconstruction is 0, and 0 elsewhere.
            int height = data.Length/width;
            float[] mask = Vector.Mul(CreateBorderMask(width, height, 1.0f), data);
            float[] reconstruction = Morphology3D.Reconstruction(data, width, height, mask);
            float[] diff = new float[reconstruction.Length];
            for (int i = 0; i < reconstruction.Length; ++i)
            {
                diff[i] = (reconstruction[i] == 0 && data[i] != 0) ? 1.0f : 0.0f;
            }
            return diff;
        }

        /// <summary>
        /// Creates border mask, i.e. image valued zero, with ones on the border.
        /// </summary>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="borderValue">The border value.</param>
        /// <returns></returns>
        public static float[] CreateBorderMask(int width, int height, float borderValue = 1.0f)
        {
            // The first loop sets the top and bottom rows together, and the second sets the left
            // and right columns. For width 4 and height 3, indices 0-3, 8-11, 0, 4, 8 and 3, 7, 11
            // get borderValue.
            int size = width*height;
            var mask = new float[size];
            int i = 0;
            int j = (height - 1)*width;
            while (i < width)
            {
                mask[i] = mask[j] = borderValue;
                i++;
                j++;
            }
            i = 0;
            int hw = height*width;
            // j walks the last column from index width - 1 in steps of width while i walks the
            // first column.
            for (j = width - 1; j < hw; j += width)
            {
                mask[i] = mask[j] = borderValue;
                i += width;
            }            
            return mask;
        }


        /// <summary>
        /// Values below the low percentile become 0, not the low threshold, and values at or above
        /// the high one become that threshold. Thresholds 5 and 200 turn 3, 50 and 250 into 0, 50
        /// and 200. A NaN fails both comparisons and also becomes the high threshold.
        /// </summary>
        public static float[] ClipIntensity(float[] data, float lowPercent, float highPercent)
        {
            float[] thres = Percentile.FindPercentile(data, new float[] {lowPercent, highPercent});
            var clipped = new float[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                if (!(data[i] < thres[0]))
                    clipped[i] = (data[i] < thres[1]) ? data[i] : thres[1];
            }
            return clipped;

        }        

        /// <summary>
        /// Quadrants come in the order top-left, top-right, bottom-left, bottom-right, and sizes
        /// holds each one's width and height. Odd sizes give the extra column and row to the right
        /// and bottom, so 5 by 3 gives sizes 2×1, 3×1, 2×2 and 3×2. FromQuadrants expects this
        /// order and these sizes.
        /// </summary>
        public static List<float[]> GetQuadrants(float[] data, int width, int height, out List<Size> sizes)
        {
            sizes = new List<Size>();
            int halfHeight = height/2;
            int halfWidth = width/2;
            var q = new List<float[]>();
            q.Add(Matrix.Submatrix(data, width, height, 0, halfHeight - 1, 0, halfWidth - 1));
            q.Add(Matrix.Submatrix(data, width, height, 0, halfHeight - 1, halfWidth, width - 1));
            q.Add(Matrix.Submatrix(data, width, height, halfHeight, height - 1, 0, halfWidth - 1));
            q.Add(Matrix.Submatrix(data, width, height, halfHeight, height - 1, halfWidth, width - 1));
            sizes.Add(new Size(halfWidth, halfHeight));
            sizes.Add(new Size(width - halfWidth, halfHeight));
            sizes.Add(new Size(halfWidth, height - halfHeight));
            sizes.Add(new Size(width - halfWidth, height - halfHeight));
            return q;
        }

        public static float[] FromQuadrants(List<float[]> quads, List<Size> sizes)
        {
            // The output size is rebuilt from the first quadrant plus its right and lower
            // neighbours. Each quadrant is placed at the offsets implied by the first quadrant's
            // size.
            int newWidth = sizes[0].Width + sizes[1].Width;   
            int newHeight = sizes[0].Height + sizes[2].Height;
            var newData = new float[newWidth*newHeight];
            Matrix.SetSubmatrix(newData, newWidth, newHeight, 0, 0, quads[0], sizes[0].Width, sizes[0].Height);
            Matrix.SetSubmatrix(newData, newWidth, newHeight, 0, sizes[0].Width, quads[1], sizes[1].Width, sizes[1].Height);
            Matrix.SetSubmatrix(newData, newWidth, newHeight, sizes[0].Height, 0, quads[2], sizes[2].Width, sizes[2].Height);
            Matrix.SetSubmatrix(newData, newWidth, newHeight, sizes[0].Height, sizes[0].Width, quads[3], sizes[3].Width, sizes[3].Height);
            return newData;
        }

        // PLLS: Pixel-pixel Local Linear Scaling, a measure of anisotropy
        public static float ComputePLLS(float[][] img)
        {            
            // Removes the mean, takes the 2D FFT, shifts zero frequency to the centre and squares
            // the magnitudes to get a power spectrum. Polar.ToLogPolar2D then resamples that
            // spectrum around its centre.
            float[][] cimg = img.Sub(Basic.Mean(img));
            var fft = Fourier.FFT(cimg);
            fft = Fourier.FftShift(fft);
            var ffta = fft.Abs();
            ffta = ffta.Square();
            var pffta = Polar.ToLogPolar2D(ffta, ffta[0].Length/2, ffta.Length/2, 360);
            var prosums = pffta.SumRows();
            // Row sums divided by the row count of the log-polar table are turned into log10
            // values.
            prosums.MulInplace(1.0f/((float) pffta.Length));
            prosums.Log10Inplace();
            // These values are fitted by least squares against the natural log of
            // Vector.Sequence(1, n, 1), with a second column from Vector.Eye. The first
            // coefficient, the slope on that log axis, is returned.
            var x = Vector.Sequence(1.0f, prosums.Length, 1.0f);
            x.LogInplace();
            var cts = new List<float[]>();
            cts.Add(x);
            cts.Add(Vector.Eye(prosums.Length));
            cts = cts.Transpose();
            var coefs = LinearRegression.LeastSquares(cts.ToArray(), prosums);
            float beta = coefs[0];
            return beta;
        }

        // PLLS: Pixel-pixel Local Linear Scaling, a measure of anisotropy
        public static float ComputePLLS(float[] img, int height)
        {
            // img.ToMatrix(height) rebuilds the table before the 2D version runs.
            float[][] mat = img.ToMatrix(height);
            return ComputePLLS(mat);
        }



        /// <summary>
        /// Runs the same spectral fit as ComputePLLS, except that Basic.AutoCorrelation is applied
        /// to the mean-removed image before the FFT.
        /// </summary>
        public static float ComputePLLSAutocorrelation(float[][] img)
        {
            float[][] cimg = img.Sub(Basic.Mean(img));          
            cimg = Basic.AutoCorrelation(cimg);
            var fft = Fourier.FFT(cimg);
            fft = Fourier.FftShift(fft);
            var ffta = fft.Abs();
            ffta = ffta.Square();
            var pffta = Polar.ToLogPolar2D(ffta, ffta[0].Length/2, ffta.Length/2, 360);
            var prosums = pffta.SumRows();
            prosums.MulInplace(1.0f/((float) pffta.Length));
            prosums.Log10Inplace();
            var x = Vector.Sequence(1.0f, prosums.Length, 1.0f);
            x.LogInplace();
            var cts = new List<float[]>();
            cts.Add(x);
            cts.Add(Vector.Eye(prosums.Length));
            cts = cts.Transpose();
            var coefs = LinearRegression.LeastSquares(cts.ToArray(), prosums);
            float beta = coefs[0];
            return beta;
        }



        /// <summary>
        /// Computes edge strength from four directional differences. For each inner pixel, three
        /// neighbours on one side are summed against the three opposite ones, across the
        /// anti-diagonal, the left and right columns, the main diagonal, and the top and bottom
        /// rows. Results below argT become 0, others are capped at 255 and truncated, so a
        /// difference of 300 gives 255. Border pixels stay 0, images under 3 pixels wide or high
        /// give all zeros, and null returns null.
        /// </summary>
        public static float[] Sobel8bit(float[] imgData, int width, int height, float argT)
        {
            if (imgData == null) return null;

            float[] result = new float[imgData.Length];

            // cnt starts at width, the first pixel of row 1, and advances once per pixel of each
            // inner row, including both edge pixels.
            int cnt = width;
            var gxy = new float[2];
            for (int row = 1; row < height - 1; row++)
            {
                // set the first pixel to 0
                result[cnt] = 0;
                ++cnt;

                // kernel row pointers
                int rr = row * width,
                    rr_p = (row - 1) * width,
                    rr_n = (row + 1) * width;

                for (int col = 1; col < width - 1; ++col)
                {
                    // kernel col pointers
                    int cr = col,
                        cr_p = col - 1,
                        cr_n = col + 1;
                    float a1 = imgData[rr_p + cr] + imgData[rr_p + cr_n] + imgData[rr + cr_n];
                    float a2 = imgData[rr_n + cr] + imgData[rr_n + cr_p] + imgData[rr + cr_p];

                    gxy[0] = Math.Abs(a1 - a2);

                    a1 = imgData[rr_p + cr_p] + imgData[rr + cr_p] + imgData[rr_n + cr_p];
                    a2 = imgData[rr_n + cr_n] + imgData[rr + cr_n] + imgData[rr_p + cr_n];

                    gxy[1] = Math.Abs(a1 - a2);

                    // Each later direction replaces gxy[0] only when its difference is larger,
                    // leaving the maximum of all four.
                    if (gxy[1] > gxy[0]) gxy[0] = gxy[1];

                    // diagonal direction kernel
                    a1 = imgData[rr_p + cr_p] + imgData[rr_p + cr] + imgData[rr + cr_p];
                    a2 = imgData[rr_n + cr_n] + imgData[rr_n + cr] + imgData[rr + cr_n];

                    gxy[1] = Math.Abs(a1 - a2);

                    if (gxy[1] > gxy[0]) gxy[0] = gxy[1];

                    // y direction kernel
                    a1 = imgData[rr_p + cr_p] + imgData[rr_p + cr] + imgData[rr_p + cr_n];
                    a2 = imgData[rr_n + cr_n] + imgData[rr_n + cr] + imgData[rr_n + cr_p];

                    gxy[1] = Math.Abs(a1 - a2);

                    if (gxy[1] > gxy[0]) gxy[0] = gxy[1];

                    byte val;
                    if (gxy[0] < argT) val = 0;
                    else val = (byte)Math.Min(gxy[0], 255f);

                    result[cnt] = val;

                    ++cnt;
                }
                // set the last pixel to 0
                result[cnt] = 0; 
                // line jump
                cnt += 1;
            }
            return result;
        }


        /// <summary>
        /// Marks with 1 the contour pixels that SegmentationUtils.FindSurfaceContour2D returns for
        /// each component built from the label image; all other pixels stay 0.
        /// </summary>
        public static float[] GetSegmentBorders(float[] lblImage, int width)
        {
            int height = lblImage.Length/width;
            var segms = SegmentedObjectMaker.MakeFromLabels(lblImage, width, height);
            var segmentation = new float[lblImage.Length];
            foreach (var s in segms.Components)
            {
                var countour = Segmentation.SegmentationUtils.FindSurfaceContour2D(s.Points);
                Matrix.SetValuesAt(segmentation, width, countour, 1.0f);
            }

            return segmentation;
        }

        /// <summary>
        /// For each contour point (x = surface[i][0], y = surface[i][1]), returns the share of zero
        /// pixels in a square window of radius winRadius clipped to the image. At corner (0,0) with
        /// radius 2 the window is 3 by 3, so 5 zero pixels give 5/9 ≈ 0.56.
        /// </summary>
        public static float[] AreasRatioCurvature(List<int[]> surface, float[][] binImage, int winRadius)
        {
            int width = binImage[0].Length;
            int height = binImage.Length;
            var arc = new float[surface.Count];
            for (int i = 0; i < arc.Length; ++i)
            {
                int x = surface[i][0];
                int y = surface[i][1];

                int top = Math.Max(y - winRadius, 0);
                int bottom = Math.Min(y + winRadius, height - 1);
                int left = Math.Max(x - winRadius, 0);
                int right = Math.Min(x + winRadius, width - 1);

                // The window area shrinks near edges, so the ratio stays a fraction of the pixels
                // actually inside the image.
                float invArea = 1.0f/((bottom - top + 1)*(right - left + 1));
                int empty = 0;
                for (int r = top; r <= bottom; ++r)
                    for (int c = left; c <= right; ++c)
                    {
                        if (binImage[r][c] == 0) ++empty;
                    }
                arc[i] = empty*invArea;
            }
            return arc;
        }


        /// <summary>
        /// Computes the same measure with a disc from DrawFilledCircle instead of a square: zero
        /// image pixels inside the disc are divided by the part of the disc area that lies inside
        /// the image.
        /// </summary>
        public static float[] AreasRatioCurvatureCircle(List<int[]> surface, float[][] binImage, int winRadius)
        {
            int width = binImage[0].Length;
            int height = binImage.Length;

            var circle = DrawFilledCircle(winRadius);

            var arc = new float[surface.Count];

            for (int i = 0; i < arc.Length; ++i)
            {
                int x = surface[i][0];
                int y = surface[i][1];

                int iTop = Math.Max(y - winRadius, 0);
                // The old bounds are the clipped window in disc coordinates. With winRadius 3 and
                // y = 1, iTop is 0 and oldTop is 2, so disc rows 2 to 6 are summed.
                int oldTop = winRadius + (iTop - y);
                int iBottom = Math.Min(y + winRadius, height - 1);
                int oldBottom = winRadius + (iBottom - y);
                int iLeft = Math.Max(x - winRadius, 0);
                int oldLeft = winRadius + (iLeft - x);
                int iRight = Math.Min(x + winRadius, width - 1);
                int oldRight = winRadius + (iRight - x);


                // area of the circle part inside the image
                float circleArea = 0.0f;
                for (int r = oldTop; r <= oldBottom; ++r)
                    for (int c = oldLeft; c <= oldRight; ++c)
                    {
                        circleArea += circle[r][c];
                    }
                
                // circleArea now holds the reciprocal of the in-image disc area, used as a
                // multiplier below.
                circleArea = 1.0f/circleArea;

                // compute number pixel within the Radius from the image
                int empty = 0;
                for (int r = iTop; r <= iBottom; ++r)
                    for (int c = iLeft; c <= iRight; ++c)
                    {
                        // Image row r maps to disc row winRadius + r - y, the same shift as the
                        // old bounds, so both loops cover the same clipped region.
                        if (circle[winRadius + r - y][winRadius + c - x] == 1.0f && binImage[r][c] == 0) ++empty;
                    }

                arc[i] = empty * circleArea;
            }
            return arc;
        }


        /// <summary>
        /// Fills a white ellipse on a (2r + 1)-square bitmap whose untouched pixels read as black,
        /// converts it to grey values and binarizes it; for r = 3 the table is 7 by 7.
        /// </summary>
        public static float[][] DrawFilledCircle(int r)
        {
            int w = 2*r + 1;
            Bitmap bmp = new Bitmap(w, w);
            Graphics g = System.Drawing.Graphics.FromImage(bmp);

            // Draw circle
            SolidBrush sbrush = new SolidBrush(Color.White);
            g.FillEllipse(sbrush, 0, 0, w, w);

            float[][] rgbTable = ConvertToGrayscaleTable(bmp);
            return rgbTable.Binarize(1.0f);
        }


        /// <summary>
        /// Same as DrawFilledCircle but with a one-pixel white outline.
        /// </summary>
        public static float[][] DrawCircle(int r, float width=1.0f)
        {
            int w = 2 * r + 1;
            Bitmap bmp = new Bitmap(w, w);
            Graphics g = System.Drawing.Graphics.FromImage( bmp);

            // Draw circle
            Pen pen = new Pen(Brushes.White, 1);
            g.DrawEllipse(pen, 0, 0, w, w);

            float[][] rgbTable = ConvertToGrayscaleTable(bmp);

            return rgbTable.Binarize(1.0f);
        }

        /// <summary>
        /// Draws on a copy, so img is unchanged. Each marker is a red outline in a (2 * radius +
        /// 1)-square box, so point (10,10) with radius 3 gets a box from (7,7) with side 7.
        /// </summary>
        public static Bitmap SetMarkers(Bitmap img, List<CircleMarker> markers, float width=1.0f)
        {
            Bitmap bb = new Bitmap(img);
            Graphics g = Graphics.FromImage(bb);
            Pen pen = new Pen(Color.Red, width);
            foreach (var m in markers)
            {
                int w = 2 * m.radius + 1;
                // DrawEllipse takes the top-left corner of the bounding box, hence the point minus
                // the radius.
                g.DrawEllipse(pen, m.point.X - m.radius, m.point.Y - m.radius, w, w);
            }

            return bb;
        }


        /// <summary>
        /// Same as the other SetMarkers but with the outline colour given.
        /// </summary>
        public static Bitmap SetMarkers(Bitmap img, List<CircleMarker> markers, Color color, float width = 1.0f)
        {
            Bitmap bb = new Bitmap(img);
            Graphics g = Graphics.FromImage(bb);
            Pen pen = new Pen(color, width);
            foreach (var m in markers)
            {
                int w = 2 * m.radius + 1;
                g.DrawEllipse(pen, m.point.X - m.radius, m.point.Y - m.radius, w, w);
            }

            return bb;
        }

        /// <summary>
        /// Draws each Line in green on a copy, using the marker's own width for its pen.
        /// </summary>
        public static Bitmap SetLineMarkers(Bitmap img, List<Line> markers, float width = 1.0f)
        {
            Bitmap bb = new Bitmap(img);
            Graphics g = Graphics.FromImage(bb);
            
            foreach (var m in markers)
            {
                Pen pen = new Pen(Color.Green, m.width);
                g.DrawLine(pen, m.start.X, m.start.Y, m.end.X, m.end.Y);
            }

            return bb;
        }


        /// <summary>
        /// Draws blue segments on a copy from (starts[i][0], starts[i][1]) to that point plus
        /// dirs[i]. dirs must have an entry for every start, and no arrow head is drawn.
        /// </summary>
        public static Bitmap SetArrowMarkers(Bitmap img, List<int[]> starts, List<PointF> dirs, float width = 1.0f)
        {
            Bitmap bb = new Bitmap(img);
            Graphics g = Graphics.FromImage(bb);

            for (int i = 0; i < starts.Count; ++i)
            {
                Pen pen = new Pen(Color.Blue, width);
                int x = starts[i][0];
                int y = starts[i][1];
                g.DrawLine(pen, x, y, x+dirs[i].X, y+dirs[i].Y);
            }

            return bb;
        }

        /// <summary>
        /// Every cell strictly above t becomes one marker of the given radius at (x, y), listed in
        /// row-major order.
        /// </summary>
        public static List<CircleMarker> GetMarkers(float[][] table, float t, int radius)
        {
            int width = table[0].Length;
            int height = table.Length;

            List<CircleMarker> result = new List<CircleMarker>(); 

            for (int y = 0; y < height; ++y)
                for (int x = 0; x < width; ++x)
                {
                    if (table[y][x] > t)
                    {
                        CircleMarker marker = new CircleMarker();
                        marker.point = new Point(x, y);
                        marker.radius = radius;
                        result.Add(marker);
                    }
                }

            return result;
        }

        #endregion

    }

}
