/*
 * Loads image files through the FreeImage library into Image objects whose Data arrays hold float
 * pixels, with one Image per color channel or per page. The public readers open a whole file or
 * one page of a multi-page file and pick a slice reader from FreeImage's image type, color type
 * and bit depth. The slice readers copy raw scanlines into float arrays and flip the rows, so
 * FreeImage's bottom-up row storage comes out top-down. A separate path splits a System.Drawing
 * bitmap into three channel Images, and one method reads a fixed-size raw 16-bit file.
 */
using System;
using System.IO;
using FreeImageAPI;

namespace CYNOVIK.Core.IO
{
    public class ImageFileReader
    {
        /// <summary>
        /// Reading a single page image
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        /// <exception cref="FileLoadException">If image file cannot be read</exception>
        public static Image[] ReadImage(string filepath)
        {
            Image[] i = null;
            // The extension is lower-cased, so ".TIF" and ".tif" both match. A path without an
            // extension yields an empty string and falls to the default case. The extension only
            // gates the call; _readImage takes the real format from FreeImage.GetFileType.
            string ext = Path.GetExtension(filepath).ToLower();
            switch (ext)
            {
                case ".tif":
                case ".tiff":
                case ".flex":
                case ".hdr":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".gif":
                case ".png":
                    {
                        // _readImage returns null when no case matches the image type or color
                        // type, for example an image type not listed in its switch. That null is
                        // turned into a FileLoadException here.
                        i = _readImage(filepath);
                        if (i == null)
                            throw new FileLoadException(filepath + " cannot be read");
                        break;
                    }
                default:
                    throw new ArgumentException("Unknown File Format");
            }
            return i;
        }

        /// <summary>
        /// Treats each page of a multi-page file as one channel and reads pages 0 to nrChannels-1
        /// into separate Images. If nrChannels is 0 or negative, the loop never runs and null is
        /// returned.
        /// </summary>
        public static Image[] ReadMultiPageImage(string filepath, int nrChannels)
        {
            FREE_IMAGE_FORMAT fm = FreeImageAPI.FreeImage.GetFileType(filepath, 0);
            // The positional flags open the file without creating it, read-only and without an
            // in-memory page cache, so pages can be locked but not changed.
            FIMULTIBITMAP stack =  FreeImageAPI.FreeImage.OpenMultiBitmap(fm, filepath, false, true, false, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
            Image[] imgs = null;
            int nrSlices = FreeImageAPI.FreeImage.GetPageCount(stack);
            if (nrChannels > nrSlices)
            {
                // The stack is closed before throwing so the open multi-bitmap is not left behind.
                FreeImageAPI.FreeImage.CloseMultiBitmap(stack, 0);
                throw new ArgumentOutOfRangeException("nrChannels", "The image has fewer pages than requested channels");
            }
            for (int i = 0; i < nrChannels; i++)
            {
                FIBITMAP page = FreeImageAPI.FreeImage.LockPage(stack, i);
                // Every Image is sized from page 0. A later page larger than page 0 fails the
                // CheckSliceBounds test inside the slice reader.
                if (imgs == null)
                {
                    imgs = new Image[nrChannels];
                    for (int j = 0; j < nrChannels; j++)
                        imgs[j] = new Image((int)FreeImageAPI.FreeImage.GetWidth(page), 
                            (int)FreeImageAPI.FreeImage.GetHeight(page));
                }
                // Only an 8-bit page is read as bytes. Any other depth is read as 16-bit words,
                // with the pitch checked against width × 2.
                if (FreeImageAPI.FreeImage.GetBPP(page) == 8)
                    Read8Slice(page, imgs[i].Data, 0);
                else
                    Read16Slice(page, imgs[i].Data, 0);
                // Passing false unlocks without writing the page back, which matches the read-only
                // open.
                FreeImageAPI.FreeImage.UnlockPage(stack, page, false);
            }
            FreeImageAPI.FreeImage.CloseMultiBitmap(stack, 0);
            return imgs;
        }

        /// <summary>
        /// Without a page number, the whole file is loaded and only the first Image of _readImage's
        /// result is returned. For RGB files that is the first channel array.
        /// </summary>
        public static Image ReadImage2D(string filepath, int? pageNumber = null)
        {
            if (!pageNumber.HasValue)
                return _readImage(filepath)[0];
            else
            {
                FREE_IMAGE_FORMAT fm = FreeImageAPI.FreeImage.GetFileType(filepath, 0);
                FIMULTIBITMAP stack = FreeImageAPI.FreeImage.OpenMultiBitmap(fm, filepath, false, true, false,
                    FREE_IMAGE_LOAD_FLAGS.DEFAULT);
                int pageCount = FreeImageAPI.FreeImage.GetPageCount(stack);
                // Pages are zero-based. For a 3-page file, 0 to 2 are accepted and 3 or -1 throw
                // after the stack is closed.
                if (pageNumber.Value < 0 || pageNumber.Value >= pageCount)
                {
                    FreeImageAPI.FreeImage.CloseMultiBitmap(stack, FREE_IMAGE_SAVE_FLAGS.DEFAULT);
                    throw new ArgumentOutOfRangeException("pageNumber");
                }
                FIBITMAP page = FreeImageAPI.FreeImage.LockPage(stack, pageNumber.Value);
                // Handing the locked page to _readImage makes it skip its own Load and Unload. The
                // file type from the path still decides the TIFF palette branch.
                Image i = _readImage(filepath, page)[0];
                // The page can be unlocked here because its pixels have already been copied into
                // the float arrays.
                FreeImageAPI.FreeImage.UnlockPage(stack, page, false);
                FreeImageAPI.FreeImage.CloseMultiBitmap(stack, FREE_IMAGE_SAVE_FLAGS.DEFAULT);
                return i;
            }
        }

        #region generally for ReadImage

        /// <summary>
        /// Reads an image (.tif, .flex, .hdr, .jpg etc) and returns 
        /// an array of Image, multipage images are represented as multiple Image instances
        /// </summary>
        /// <param name="filepath">File name of image</param>
        /// <returns>Array of Bitmaps (represented as arrays)</returns>
        private static Image[] _readImage(string filepath, FIBITMAP handle = default(FIBITMAP))
        {
            // A default handle means the caller gave none. This method then loads the bitmap
            // itself and must unload it in the finally block.
            bool useHandle = handle != default(FIBITMAP);

            Image[] imgs = null;
            FREE_IMAGE_FORMAT fm;
            try
            {
                fm = FreeImageAPI.FreeImage.GetFileType(filepath, 0);
                if (!useHandle)
                    handle = FreeImageAPI.FreeImage.Load(fm, filepath, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
                // FreeImage.Load returns a zero handle on failure, and that is checked before any
                // property is read.
                if (handle == ((FIBITMAP)0))
                    throw new Exception("FreeImage.Load is failed");
                ColorType color = (ColorType)Enum.ToObject(typeof(ColorType), FreeImageAPI.FreeImage.GetColorType(handle));
                int W = (int)FreeImageAPI.FreeImage.GetWidth(handle),
                    H = (int)FreeImageAPI.FreeImage.GetHeight(handle);
                // Each slice reader returns offset + W*H, the next free index. Here every Image
                // gets its own array, so the updated offset is not used further.
                int offset = 0;
                FreeImageAPI.FREE_IMAGE_TYPE fit = FreeImageAPI.FreeImage.GetImageType(handle);
                switch (fit)
                {
                    case FREE_IMAGE_TYPE.FIT_BITMAP:
                        switch (color)
                        {
                            case ColorType.FIC_MINISBLACK:
                                imgs = new Image[] { new Image(W, H) };
                                offset = readByteSlice(handle, imgs[0].Data, offset);
                                break;
                            case ColorType.FIC_PALETTE:
                                // For TIFF, the palette indices are copied as grey values without
                                // a color lookup. Other formats are expanded through the palette
                                // into three channels.
                                if (fm == FREE_IMAGE_FORMAT.FIF_TIFF)
                                {
                                    imgs = new Image[] { new Image(W, H) };
                                    offset = readByteSlice(handle, imgs[0].Data, offset);
                                }
                                else
                                {
                                    imgs = new Image[] { new Image(W, H), new Image(W, H), new Image(W, H) };
                                    offset = readPalettizedSlice(handle, imgs[0], imgs[1], imgs[2], offset);
                                }
                                break;
                            case ColorType.FIC_RGB:
                            // RGBALPHA goes through the same three-channel path; readRGBByteSlice
                            // skips the alpha byte.
                            case ColorType.FIC_RGBALPHA:
                                imgs = new Image[] { new Image(W, H), new Image(W, H), new Image(W, H) };
                                offset = readRGBByteSlice(handle, imgs[0].Data, imgs[1].Data, imgs[2].Data, offset);
                                break;
                        }
                        break;
                    case FREE_IMAGE_TYPE.FIT_UINT16:
                    // INT16 data is read through ushort pointers, so a stored -1 becomes 65535.
                    case FREE_IMAGE_TYPE.FIT_INT16:
                        imgs = new Image[] { new Image(W, H) };
                        offset = readUshortSlice(handle, imgs[0].Data, offset);
                        break;
                    case FREE_IMAGE_TYPE.FIT_FLOAT:
                        imgs = new Image[] { new Image(W, H) };
                        offset = readFloatSlice(handle, imgs[0].Data, offset);
                        break;
                    case FREE_IMAGE_TYPE.FIT_RGB16:
                        imgs = new Image[] { new Image(W, H), new Image(W, H), new Image(W, H) };
                        offset = readRGB16Slice(handle, imgs[0].Data, imgs[1].Data, imgs[2].Data, offset);
                        break;
                    case FREE_IMAGE_TYPE.FIT_RGBF:
                        imgs = new Image[] { new Image(W, H), new Image(W, H), new Image(W, H) };
                        offset = readRGBFloatSlice(handle, imgs[0].Data, imgs[1].Data, imgs[2].Data, offset);
                        break;
                }
            }
            catch (Exception e)
            {
                imgs = null;
                // Whatever was thrown, including the ArgumentException from CheckSliceBounds,
                // reaches callers as a plain Exception that carries only the original message.
                throw new Exception(e.Message);
            }
            finally
            {
                // Only a handle that this method loaded is unloaded; a caller's page handle stays
                // with the caller.
                if (!useHandle)
                    FreeImageAPI.FreeImage.Unload(handle);
            }
            return imgs;
        }

#region Paletted

        private static int readPalettizedSlice(FIBITMAP handle, Image rImage, Image gImage, Image bImage, int offset)
        {
            int pos = -1;
            int bpp = (int)FreeImageAPI.FreeImage.GetBPP(handle);
            FIBITMAP dib = CreateBuffer(FREE_IMAGE_TYPE.FIT_UINT32, rImage.Width, rImage.Height, bpp);
            FreeImageAPI.FreeImage.Unload(dib);
            // ConvertTo32Bits creates a new 32-bit bitmap with the palette applied. Its pitch is
            // then 4 × width, so readRGBByteSlice takes its 4-byte path.
            dib = FreeImageAPI.FreeImage.ConvertTo32Bits(handle);
            try
            {
                pos = readRGBByteSlice(dib, rImage.Data, gImage.Data, bImage.Data, offset);
            }
            finally
            {
                // The converted bitmap is unloaded even if the copy throws, while the source
                // handle stays owned by _readImage.
                FreeImageAPI.FreeImage.Unload(dib);
            }
            return pos;
        }

        /// <summary>
        /// Returns a new bitmap that the caller owns and must unload. For 8 bpp, a 24-bit bitmap is
        /// allocated, converted to 8 bits, and the 24-bit intermediate is unloaded at once.
        /// </summary>
        private static FIBITMAP CreateBuffer(FREE_IMAGE_TYPE fit, int width, int height, int bpp)
        {
            FIBITMAP final = FreeImageAPI.FreeImage.AllocateT(fit, width, height, (bpp == 8) ? 24 : Math.Abs(bpp), 0, 0, 0);
            if (bpp == 8)
            {
                FIBITMAP converted = FreeImageAPI.FreeImage.ConvertTo8Bits(final);
                FreeImageAPI.FreeImage.Unload(final);
                final = converted;
            }
            return final;
        }
#endregion

        /// <summary>
        /// Rejects zero width or height, a negative offset, rows shorter than width ×
        /// bytesPerPixel, and destinations shorter than offset + w*h. The products are taken in
        /// ulong so they cannot wrap. Example: w=100, h=50, offset 0 requires a data length of at
        /// least 5000.
        /// </summary>
        private static void CheckSliceBounds(uint w, uint h, uint pitch, uint bytesPerPixel, int dataLength, int offset)
        {
            if (w == 0 || h == 0 || offset < 0 || (ulong)pitch < (ulong)w * bytesPerPixel
                || (ulong)offset + (ulong)w * h > (ulong)dataLength)
                throw new ArgumentException("Image dimensions do not match the pixel buffer");
        }

        /// <summary>
        /// Copies an 8-bit single-channel bitmap into data starting at offset, converting each byte
        /// to float, and returns offset + w*h.
        /// </summary>
        private static unsafe int readByteSlice(FIBITMAP handle, float[] data, int offset)
        {
            int increment = 1;
            uint w = FreeImageAPI.FreeImage.GetWidth(handle);
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 1, data.Length, offset);
            // The row gap is taken as pitch % w, divided by the element size. Example: w=5 with an
            // 8-bit pitch of 8 gives a pad of 3 bytes skipped after each row.
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            int ret = offset + (int)(w * h);
            // beg is the start of the last destination row. FreeImage's first stored row is the
            // bottom row, so it must land last.
            uint beg = (uint)ret - w;
            // After a row is written, r sits one row past where that row started. Stepping back 2w
            // moves it to the start of the row above. Example: w=4, h=3, offset 0 fills indices
            // 8–11, then 4–7, then 0–3.
            uint ww = w * 2;

            byte* temp = (byte*)bits;
            fixed (float* straight = data)
            {
                float* r = straight + beg;
                for (int j = 0; j < (int)h; j++)
                {
                    for (int i = 0; i < (int)w; i++)
                    {
                        *r++ = *temp++;
                    }
                    temp += pad;
                    r = r - ww;
                }
            }
            return ret;
        }
        /// <summary>
        /// Same bottom-up copy as readByteSlice, but for 16-bit samples. The pad is counted in
        /// ushorts: w=3 with pitch 8 gives 8 % 3 = 2, so one ushort is skipped per row.
        /// </summary>
        private static unsafe int readUshortSlice(FIBITMAP handle, float[] data, int offset)
        {
            int increment = 2;
            uint w = FreeImageAPI.FreeImage.GetWidth(handle);
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 2, data.Length, offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            int ret = offset + (int)(w * h);
            uint beg = (uint)ret - w;
            uint ww = w * 2;

            ushort* temp = (ushort*)bits;
            fixed (float* straight = data)
            {
                float* r = straight + beg;
                for (int j = 0; j < (int)h; j++)
                {
                    for (int i = 0; i < (int)w; i++)
                    {
                        *r++ = *temp++;
                    }
                    temp += pad;
                    r = r - ww;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same bottom-up copy for 32-bit float samples, which are copied unchanged. The pad is
        /// counted in floats.
        /// </summary>
        private static unsafe int readFloatSlice(FIBITMAP handle, float[] data, int offset)
        {
            int increment = 4;
            uint w = FreeImageAPI.FreeImage.GetWidth(handle);
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 4, data.Length, offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            int ret = offset + (int)(w * h);
            uint beg = (uint)ret - w;
            uint ww = w * 2;

            float* temp = (float*)bits;
            fixed (float* straight = data)
            {
                float* r = straight + beg;
                for (int j = 0; j < (int)h; j++)
                {
                    for (int i = 0; i < (int)w; i++)
                    {
                        *r++ = *temp++;
                    }
                    temp += pad;
                    r = r - ww;
                }
            }
            return ret;
        }

        /// <summary>
        /// Splits a System.Drawing bitmap into three channel Images of the same size. Unlike the
        /// other readers, this is an instance method.
        /// </summary>
        public Image[] GetImageFromBitmap(System.Drawing.Bitmap bm)
        {
            Image[] img = new Image[] { new Image(bm.Width, bm.Height), new Image(bm.Width, bm.Height), new Image(bm.Width, bm.Height) };
            readRGBByteSliceFromBitmap(bm, img[0].Data, img[1].Data, img[2].Data, 0);
            return img;
        }

        private unsafe int readRGBByteSliceFromBitmap(System.Drawing.Bitmap bm, float[] data0, float[] data1,
            float[] data2, int offset)
        {
            // Requesting Format32bppArgb makes GDI+ hand back every pixel as 4 bytes in B, G, R, A
            // order, whatever the source format. Rows are copied in memory order with no flip and
            // no padding skip.
            var bmp =
                bm.LockBits(new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            IntPtr bits = bmp.Scan0;
            uint w = (uint)bm.Width;
            uint h = (uint)bm.Height;
            int ret = offset + (int)(w * h);
            byte* temp = (byte*)bits;

            fixed (float* r = data0, g = data1, b = data2)
            {
                float* r1 = r;
                float* g1 = g;
                float* b1 = b;

                for (int i = 0; i < h; i++)
                {
                    for (int j = 0; j < w; j++)
                    {
                        *b1++ = *temp++;
                        *g1++ = *temp++;
                        *r1++ = *temp++;
                        // The fourth byte, alpha, is skipped.
                        temp++;
                    }
                }
            }
            // The bits are unlocked only after the fixed block, once all reads from Scan0 are
            // done.
            bm.UnlockBits(bmp);

            return ret;
        }

        /// <summary>
        /// Splits 24- or 32-bit color pixels into three float arrays. The first byte of each pixel
        /// goes to data2 and the third to data0, so with FreeImage's little-endian B, G, R order,
        /// data0 receives red.
        /// </summary>
        private static unsafe int readRGBByteSlice(FIBITMAP handle, float[] data0, float[] data1, float[] data2, int offset)
        {
            int increment = 1;
            uint w = (FreeImageAPI.FreeImage.GetWidth(handle));
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 3, Math.Min(data0.Length, Math.Min(data1.Length, data2.Length)), offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            int ret = offset + (int)(w * h);
            uint beg = (uint)ret - w;
            uint ww = w * 2;

            // Whole bytes per pixel tell the two layouts apart. Example: w=10 at 32 bpp gives
            // pitch 40, and 40/10 = 4 takes the alpha-skipping path. At 24 bpp the pitch is 32,
            // and 32/10 = 3 takes the 3-byte path.
            if ((pitch / w) > 3)
            {
                byte* temp = (byte*)bits;
                fixed (float* r = data0, g = data1, b = data2)
                {
                    float* r1 = r + (beg);
                    float* g1 = g + (beg);
                    float* b1 = b + (beg);

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++)
                        {
                            *b1++ = *temp++;
                            *g1++ = *temp++;
                            *r1++ = *temp++;
                            temp++;
                        }
                        temp += pad;
                        // All three channel pointers step back 2w together, keeping them on the
                        // same destination row.
                        r1 = r1 - ww;
                        g1 = g1 - ww;
                        b1 = b1 - ww;
                    }
                }
            }
            else
            {
                byte* temp = (byte*)bits;
                fixed (float* r = data0, g = data1, b = data2)
                {
                    float* r1 = r + (beg);
                    float* g1 = g + (beg);
                    float* b1 = b + (beg);

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++)
                        {
                            *b1++ = *temp++;
                            *g1++ = *temp++;
                            *r1++ = *temp++;
                        }
                        temp += pad;
                        r1 = r1 - ww;
                        g1 = g1 - ww;
                        b1 = b1 - ww;
                    }
                }
            }
            return ret;
        }

        private static unsafe int readRGB16Slice(FIBITMAP handle, float[] data0, float[] data1, float[] data2, int offset)
        {
            int increment = 2;
            uint w = (FreeImageAPI.FreeImage.GetWidth(handle));
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 6, Math.Min(data0.Length, Math.Min(data1.Length, data2.Length)), offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            int ret = offset + (int)(w * h);
            uint beg = (uint)ret - w;
            uint ww = w * 2;

            ushort* temp = (ushort*)bits;
            // The arrays are bound in reverse, so the first ushort, written through b1, lands in
            // data0. FreeImage stores FIRGB16 as red, green, blue, so data0 again receives red, as
            // in the 8-bit reader.
            fixed (float* r = data2, g = data1, b = data0)
            {
                float* r1 = r + (beg);
                float* g1 = g + (beg);
                float* b1 = b + (beg);
                for (int i = 0; i < h; i++)
                {
                    for (int j = 0; j < w; j++)
                    {
                        *b1++ = *temp++;
                        *g1++ = *temp++;
                        *r1++ = *temp++;
                    }
                    // The pad is counted in ushorts, because temp steps by whole 16-bit samples.
                    temp += pad;
                    r1 = r1 - ww;
                    g1 = g1 - ww;
                    b1 = b1 - ww;
                }
            }
            return ret;
        }

        private static unsafe int readRGBFloatSlice(FIBITMAP handle, float[] data0, float[] data1, float[] data2, int offset)
        {
            int increment = 4;
            uint w = (FreeImageAPI.FreeImage.GetWidth(handle));
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 12, Math.Min(data0.Length, Math.Min(data1.Length, data2.Length)), offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            int ret = offset + (int)(w * h);
            uint beg = (uint)ret - w;
            uint ww = w * 2;

            float* temp = (float*)bits;
            // The same reversed binding as readRGB16Slice, for FIRGBF pixels of three floats, so
            // data0 receives the first stored component.
            fixed (float* r = data2, g = data1, b = data0)
            {
                float* r1 = r + (beg);
                float* g1 = g + (beg);
                float* b1 = b + (beg);
                for (int i = 0; i < h; i++)
                {
                    for (int j = 0; j < w; j++)
                    {
                        *b1++ = *temp++;
                        *g1++ = *temp++;
                        *r1++ = *temp++;
                    }
                    temp += pad;
                    r1 = r1 - ww;
                    g1 = g1 - ww;
                    b1 = b1 - ww;
                }
            }
            return ret;
        }

        /// <summary>
        /// Bottom-up 8-bit copy used for pages of a multi-page stack. It does the same work as
        /// readByteSlice but returns nothing.
        /// </summary>
        internal unsafe static void Read8Slice(FIBITMAP handle, float[] data, int offset)
        {
            int increment = 1;
            uint w = FreeImageAPI.FreeImage.GetWidth(handle);
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 1, data.Length, offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            // beg is computed directly as the last row's start, offset + w*h - w. Example: w=4,
            // h=3, offset 0 gives 8.
            uint beg = ((uint)offset + (w * h)) - w;
            uint ww = w * 2;

            fixed (float* fwd = data)
            {
                byte* temp = (byte*)bits;
                float* r = fwd + beg;
                for (int j = 0; j < (int)h; j++)
                {
                    for (int i = 0; i < (int)w; i++)
                    {
                        *r = *temp;
                        r = r + 1;
                        temp = temp + 1;
                    }
                    temp = temp + pad;
                    r = r - ww;
                }
            }
        }

        /// <summary>
        /// 16-bit counterpart of Read8Slice; ReadMultiPageImage uses it for every page that is not
        /// 8 bits deep.
        /// </summary>
        internal unsafe static void Read16Slice(FIBITMAP handle, float[] data, int offset)
        {
            int increment = 2;
            uint w = FreeImageAPI.FreeImage.GetWidth(handle);
            uint h = (FreeImageAPI.FreeImage.GetHeight(handle));
            uint pitch = (FreeImageAPI.FreeImage.GetPitch(handle));
            CheckSliceBounds(w, h, pitch, 2, data.Length, offset);
            uint pad = (pitch % w) / (uint)increment;
            IntPtr bits = FreeImageAPI.FreeImage.GetBits(handle);
            uint beg = ((uint)offset + (w * h)) - w;
            uint ww = w * 2;

            fixed (float* fwd = data)
            {
                ushort* temp = (ushort*)bits;
                float* r = fwd + beg;
                for (int j = 0; j < (int)h; j++)
                {
                    for (int i = 0; i < (int)w; i++)
                    {
                        *r++ = *temp++;
                    }
                    temp = temp + pad;
                    r = r - ww;
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Reads a file laid out as a fixed 512 × 512 grid of 16-bit values into one Image. The
        /// first 52 bytes are skipped without being interpreted.
        /// </summary>
        public static Image PaulPellavel(string filename)
        {
            int width = 512;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                br.ReadBytes(52);
                float[] arr = new float[width * width];
                // BinaryReader reads little-endian ushorts in file order with no row flip. A file
                // shorter than 52 + 524,288 bytes ends in an EndOfStreamException from ReadUInt16.
                for(int k = 0; k < (arr.Length); k++)
                {
                    ushort b = br.ReadUInt16();
                    arr[k] = (float)b;
                }
                Image iw = new Image(width, width, arr);
                return iw;
            }
        }
    }
}
