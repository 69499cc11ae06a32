// Stand-in for FreeImage's .NET wrapper (FreeImageNET.dll, class FreeImageAPI.FreeImage): the members
// CYNOVIK.Core.IO's ImageFileReader and ImageFileWriter call. Bitmaps live in unmanaged buffers laid
// out as FreeImage lays them: rows bottom-up, pitch padded to 4 bytes, 24/32-bit FIT_BITMAP in
// B,G,R(,A) order, FIT_RGB16/FIT_RGBF in R,G,B. TIFF (multi-page too) is read and written through
// BitMiracle.LibTiff.NET; PNG, BMP, JPEG and GIF through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

namespace FreeImageAPI
{
    public static class FreeImage
    {
        private sealed class Dib
        {
            public FREE_IMAGE_TYPE Type;
            public int Width, Height, Bpp, Pitch;
            public IntPtr Bits;
            public byte[] Palette;

            public Dib(FREE_IMAGE_TYPE type, int width, int height, int bpp)
            {
                Type = type;
                Width = width;
                Height = height;
                Bpp = bpp;
                Pitch = (width * bpp + 31) / 32 * 4;
                Bits = Marshal.AllocHGlobal(Pitch * height);
                Marshal.Copy(new byte[Pitch * height], 0, Bits, Pitch * height);
                if (type == FREE_IMAGE_TYPE.FIT_BITMAP && bpp == 8)
                {
                    Palette = new byte[1024];
                    for (int i = 0; i < 256; i++)
                        Palette[4 * i] = Palette[4 * i + 1] = Palette[4 * i + 2] = (byte)i;
                }
            }

            public int LineBytes { get { return (Width * Bpp + 7) / 8; } }

            /// <summary>Copies scan line y (0 = bottom) out of or into the buffer.</summary>
            public byte[] GetLine(int y)
            {
                byte[] line = new byte[LineBytes];
                Marshal.Copy(Bits + y * Pitch, line, 0, line.Length);
                return line;
            }

            public void SetLine(int y, byte[] line)
            {
                Marshal.Copy(line, 0, Bits + y * Pitch, LineBytes);
            }
        }

        private sealed class MultiPage
        {
            public Tiff Tiff;
        }

        private static FIBITMAP Wrap(Dib dib)
        {
            return dib == null ? default(FIBITMAP) : new FIBITMAP(GCHandle.ToIntPtr(GCHandle.Alloc(dib)));
        }

        private static Dib Get(FIBITMAP dib)
        {
            return (Dib)GCHandle.FromIntPtr(dib.data).Target;
        }

        /// <summary>
        /// The size argument is ignored, and only TIFF, PNG, JPEG, BMP, GIF and HDR signatures are
        /// recognised. FreeImage identifies many more formats, such as PSD or PNM, which give
        /// FIF_UNKNOWN here.
        /// </summary>
        public static FREE_IMAGE_FORMAT GetFileType(string filename, int size)
        {
            if (!File.Exists(filename))
                return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
            byte[] h = new byte[8];
            using (FileStream fs = File.OpenRead(filename))
                fs.Read(h, 0, h.Length);
            if ((h[0] == 'I' && h[1] == 'I' && h[2] == 42 && h[3] == 0) || (h[0] == 'M' && h[1] == 'M' && h[2] == 0 && h[3] == 42))
                return FREE_IMAGE_FORMAT.FIF_TIFF;
            if (h[0] == 0x89 && h[1] == 'P' && h[2] == 'N' && h[3] == 'G')
                return FREE_IMAGE_FORMAT.FIF_PNG;
            if (h[0] == 0xFF && h[1] == 0xD8)
                return FREE_IMAGE_FORMAT.FIF_JPEG;
            if (h[0] == 'B' && h[1] == 'M')
                return FREE_IMAGE_FORMAT.FIF_BMP;
            if (h[0] == 'G' && h[1] == 'I' && h[2] == 'F')
                return FREE_IMAGE_FORMAT.FIF_GIF;
            if (h[0] == '#' && h[1] == '?')
                return FREE_IMAGE_FORMAT.FIF_HDR;
            return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
        }

        /// <summary>
        /// Flags are ignored. FIF_HDR yields an empty handle here even though GetFileType reports
        /// it, whereas FreeImage loads HDR files as FIT_RGBF.
        /// </summary>
        public static FIBITMAP Load(FREE_IMAGE_FORMAT fif, string filename, FREE_IMAGE_LOAD_FLAGS flags)
        {
            switch (fif)
            {
                case FREE_IMAGE_FORMAT.FIF_TIFF:
                    using (Tiff tif = Tiff.Open(filename, "r"))
                        return tif == null ? default(FIBITMAP) : Wrap(ReadTiffPage(tif));
                case FREE_IMAGE_FORMAT.FIF_PNG:
                case FREE_IMAGE_FORMAT.FIF_JPEG:
                case FREE_IMAGE_FORMAT.FIF_BMP:
                case FREE_IMAGE_FORMAT.FIF_GIF:
                    // An unreadable file makes the Bitmap constructor throw, where FreeImage's
                    // Load returns a null handle.
                    using (Bitmap bmp = new Bitmap(filename))
                        return Wrap(FromBitmap(bmp));
                default:
                    return default(FIBITMAP);
            }
        }

        public static void Unload(FIBITMAP dib)
        {
            if (dib == default(FIBITMAP))
                return;
            GCHandle handle = GCHandle.FromIntPtr(dib.data);
            Marshal.FreeHGlobal(((Dib)handle.Target).Bits);
            handle.Free();
        }

        public static FIMULTIBITMAP OpenMultiBitmap(FREE_IMAGE_FORMAT fif, string filename, bool create_new,
            bool read_only, bool keep_cache_in_memory, FREE_IMAGE_LOAD_FLAGS flags)
        {
            // Only an existing TIFF can be opened, and only for reading. create_new, or another
            // format such as GIF, gives an empty handle, whereas FreeImage can create multi-page
            // files and open multi-page GIF and ICO files.
            Tiff tif = fif == FREE_IMAGE_FORMAT.FIF_TIFF && !create_new ? Tiff.Open(filename, "r") : null;
            if (tif == null)
                return default(FIMULTIBITMAP);
            return new FIMULTIBITMAP(GCHandle.ToIntPtr(GCHandle.Alloc(new MultiPage { Tiff = tif })));
        }

        public static int GetPageCount(FIMULTIBITMAP bitmap)
        {
            return bitmap.data == IntPtr.Zero ? 0 : ((MultiPage)GCHandle.FromIntPtr(bitmap.data).Target).Tiff.NumberOfDirectories();
        }

        public static FIBITMAP LockPage(FIMULTIBITMAP bitmap, int page)
        {
            Tiff tif = ((MultiPage)GCHandle.FromIntPtr(bitmap.data).Target).Tiff;
            return tif.SetDirectory((short)page) ? Wrap(ReadTiffPage(tif)) : default(FIBITMAP);
        }

        public static void UnlockPage(FIMULTIBITMAP bitmap, FIBITMAP page, bool changed)
        {
            Unload(page);
        }

        public static bool CloseMultiBitmap(FIMULTIBITMAP bitmap, FREE_IMAGE_SAVE_FLAGS flags)
        {
            if (bitmap.data == IntPtr.Zero)
                return false;
            GCHandle handle = GCHandle.FromIntPtr(bitmap.data);
            ((MultiPage)handle.Target).Tiff.Dispose();
            handle.Free();
            return true;
        }

        public static uint GetWidth(FIBITMAP dib) { return (uint)Get(dib).Width; }

        public static uint GetHeight(FIBITMAP dib) { return (uint)Get(dib).Height; }

        public static uint GetPitch(FIBITMAP dib) { return (uint)Get(dib).Pitch; }

        public static uint GetBPP(FIBITMAP dib) { return (uint)Get(dib).Bpp; }

        public static IntPtr GetBits(FIBITMAP dib) { return Get(dib).Bits; }

        public static FREE_IMAGE_TYPE GetImageType(FIBITMAP dib) { return Get(dib).Type; }

        public static FREE_IMAGE_COLOR_TYPE GetColorType(FIBITMAP dib)
        {
            return ColorOf(Get(dib));
        }

        private static FREE_IMAGE_COLOR_TYPE ColorOf(Dib d)
        {
            if (d.Type == FREE_IMAGE_TYPE.FIT_RGB16 || d.Type == FREE_IMAGE_TYPE.FIT_RGBF || d.Bpp == 24)
                return FREE_IMAGE_COLOR_TYPE.FIC_RGB;
            if (d.Type != FREE_IMAGE_TYPE.FIT_BITMAP)
                return FREE_IMAGE_COLOR_TYPE.FIC_MINISBLACK;
            if (d.Bpp == 32)
            {
                for (int y = 0; y < d.Height; y++)
                {
                    byte[] line = d.GetLine(y);
                    for (int x = 3; x < line.Length; x += 4)
                        if (line[x] != 255)
                            return FREE_IMAGE_COLOR_TYPE.FIC_RGBALPHA;
                }
                return FREE_IMAGE_COLOR_TYPE.FIC_RGB;
            }
            bool black = true, white = true;
            for (int i = 0; i < 256; i++)
            {
                byte b = d.Palette[4 * i], g = d.Palette[4 * i + 1], r = d.Palette[4 * i + 2];
                black &= r == i && g == i && b == i;
                white &= r == 255 - i && g == 255 - i && b == 255 - i;
            }
            return black ? FREE_IMAGE_COLOR_TYPE.FIC_MINISBLACK : white ? FREE_IMAGE_COLOR_TYPE.FIC_MINISWHITE : FREE_IMAGE_COLOR_TYPE.FIC_PALETTE;
        }

        /// <summary>
        /// The masks are ignored, and only an 8-bit FIT_BITMAP gets a palette, so 1- and 4-bit
        /// bitmaps have none, unlike in FreeImage.
        /// </summary>
        public static FIBITMAP AllocateT(FREE_IMAGE_TYPE type, int width, int height, int bpp, uint red_mask, uint green_mask, uint blue_mask)
        {
            switch (type)
            {
                case FREE_IMAGE_TYPE.FIT_UINT16:
                case FREE_IMAGE_TYPE.FIT_INT16:
                    bpp = 16;
                    break;
                case FREE_IMAGE_TYPE.FIT_UINT32:
                case FREE_IMAGE_TYPE.FIT_FLOAT:
                    bpp = 32;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGB16:
                    bpp = 48;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBF:
                    bpp = 96;
                    break;
            }
            return Wrap(new Dib(type, width, height, bpp));
        }

        /// <summary>Greyscale 8-bit copy (luminance, Rec. 709 weights, as FreeImage does).</summary>
        public static FIBITMAP ConvertTo8Bits(FIBITMAP dib)
        {
            Dib d = Get(dib);
            // Only FIT_BITMAP is converted. FreeImage also turns FIT_UINT16 into 8 bits by keeping
            // each sample's high byte.
            if (d.Type != FREE_IMAGE_TYPE.FIT_BITMAP)
                return default(FIBITMAP);
            Dib o = new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, d.Width, d.Height, 8);
            int n = d.Bpp / 8;
            for (int y = 0; y < d.Height; y++)
            {
                byte[] src = d.GetLine(y), dst = new byte[d.Width];
                for (int x = 0; x < d.Width; x++)
                    dst[x] = n == 1 ? src[x] : (byte)(0.2126 * src[n * x + 2] + 0.7152 * src[n * x + 1] + 0.0722 * src[n * x] + 0.5);
                o.SetLine(y, dst);
            }
            if (n == 1)
                o.Palette = (byte[])d.Palette.Clone();
            return Wrap(o);
        }

        public static FIBITMAP ConvertTo32Bits(FIBITMAP dib)
        {
            Dib d = Get(dib);
            // Only FIT_BITMAP is converted. FreeImage also converts FIT_RGB16 and FIT_RGBA16 to 32
            // bits.
            if (d.Type != FREE_IMAGE_TYPE.FIT_BITMAP)
                return default(FIBITMAP);
            Dib o = new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, d.Width, d.Height, 32);
            int n = d.Bpp / 8;
            for (int y = 0; y < d.Height; y++)
            {
                byte[] src = d.GetLine(y), dst = new byte[4 * d.Width];
                for (int x = 0; x < d.Width; x++)
                {
                    for (int c = 0; c < 3; c++)
                        dst[4 * x + c] = n == 1 ? d.Palette[4 * src[x] + c] : src[n * x + c];
                    dst[4 * x + 3] = n == 4 ? src[4 * x + 3] : (byte)255;
                }
                o.SetLine(y, dst);
            }
            return Wrap(o);
        }

        public static bool Save(FREE_IMAGE_FORMAT fif, FIBITMAP dib, string filename, FREE_IMAGE_SAVE_FLAGS flags)
        {
            Dib d = Get(dib);
            if (fif == FREE_IMAGE_FORMAT.FIF_TIFF)
                return WriteTiff(d, filename, flags);
            ImageFormat format = fif == FREE_IMAGE_FORMAT.FIF_BMP ? ImageFormat.Bmp : fif == FREE_IMAGE_FORMAT.FIF_PNG ? ImageFormat.Png
                : fif == FREE_IMAGE_FORMAT.FIF_GIF ? ImageFormat.Gif : fif == FREE_IMAGE_FORMAT.FIF_JPEG ? ImageFormat.Jpeg : null;
            // HDR is not written, whereas FreeImage saves FIT_RGBF as HDR. A 32-bit bitmap goes to
            // JPEG here, although FreeImage's JPEG writer accepts only 8 and 24 bits. JPEG quality
            // is 100 for JPEG_QUALITYSUPERB and 75 for every other flag.
            if (format == null || d.Type != FREE_IMAGE_TYPE.FIT_BITMAP || (d.Bpp != 8 && d.Bpp != 24 && d.Bpp != 32))
                return false;
            using (Bitmap bmp = ToBitmap(d, fif == FREE_IMAGE_FORMAT.FIF_JPEG))
            {
                if (fif != FREE_IMAGE_FORMAT.FIF_JPEG)
                {
                    bmp.Save(filename, format);
                    return true;
                }
                EncoderParameters ps = new EncoderParameters(1);
                ps.Param[0] = new EncoderParameter(Encoder.Quality, (flags & FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYSUPERB) != 0 ? 100L : 75L);
                bmp.Save(filename, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid), ps);
                return true;
            }
        }

        private static Dib ReadTiffPage(Tiff tif)
        {
            int w = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), h = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int bps = tif.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
            int spp = tif.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
            SampleFormat format = (SampleFormat)tif.GetFieldDefaulted(TiffTag.SAMPLEFORMAT)[0].ToInt();
            FieldValue[] photometric = tif.GetField(TiffTag.PHOTOMETRIC);
            Photometric photo = photometric == null ? Photometric.MINISBLACK : (Photometric)photometric[0].ToInt();
            FREE_IMAGE_TYPE type = FREE_IMAGE_TYPE.FIT_UNKNOWN;
            int bpp = bps * spp;
            if (bps == 8 && (spp == 1 || spp == 3 || spp == 4))
                type = FREE_IMAGE_TYPE.FIT_BITMAP;
            else if (bps == 16 && spp == 1)
                type = format == SampleFormat.INT ? FREE_IMAGE_TYPE.FIT_INT16 : FREE_IMAGE_TYPE.FIT_UINT16;
            else if (bps == 32 && spp == 1)
                type = format == SampleFormat.IEEEFP ? FREE_IMAGE_TYPE.FIT_FLOAT : FREE_IMAGE_TYPE.FIT_UINT32;
            else if (bps == 16 && spp == 3)
                type = FREE_IMAGE_TYPE.FIT_RGB16;
            else if (bps == 32 && spp == 3 && format == SampleFormat.IEEEFP)
                type = FREE_IMAGE_TYPE.FIT_RGBF;
            // Tiled images and layouts not matched above, such as 1- or 4-bit or 16-bit RGBA, give
            // null and so an empty handle, whereas FreeImage reads them.
            if (type == FREE_IMAGE_TYPE.FIT_UNKNOWN || tif.IsTiled())
                return null;

            Dib d = new Dib(type, w, h, bpp);
            if (bpp == 8 && photo == Photometric.PALETTE)
            {
                FieldValue[] map = tif.GetField(TiffTag.COLORMAP);
                ushort[] r = map[0].ToUShortArray(), g = map[1].ToUShortArray(), b = map[2].ToUShortArray();
                for (int i = 0; i < 256; i++)
                {
                    d.Palette[4 * i] = (byte)(b[i] >> 8);
                    d.Palette[4 * i + 1] = (byte)(g[i] >> 8);
                    d.Palette[4 * i + 2] = (byte)(r[i] >> 8);
                }
            }
            else if (bpp == 8 && photo == Photometric.MINISWHITE)
            {
                for (int i = 0; i < 256; i++)
                    d.Palette[4 * i] = d.Palette[4 * i + 1] = d.Palette[4 * i + 2] = (byte)(255 - i);
            }
            byte[] line = new byte[tif.ScanlineSize()];
            for (int row = 0; row < h; row++)
            {
                tif.ReadScanline(line, row);
                if (type == FREE_IMAGE_TYPE.FIT_BITMAP && spp > 1)
                    SwapRedBlue(line, w, spp);
                d.SetLine(h - 1 - row, line);
            }
            return d;
        }

        private static bool WriteTiff(Dib d, string filename, FREE_IMAGE_SAVE_FLAGS flags)
        {
            bool bitmap = d.Type == FREE_IMAGE_TYPE.FIT_BITMAP;
            int spp = bitmap ? d.Bpp / 8 : (d.Type == FREE_IMAGE_TYPE.FIT_RGB16 || d.Type == FREE_IMAGE_TYPE.FIT_RGBF ? 3 : 1);
            bool palette = bitmap && spp == 1 && ColorOf(d) == FREE_IMAGE_COLOR_TYPE.FIC_PALETTE;
            using (Tiff tif = Tiff.Open(filename, "w"))
            {
                if (tif == null)
                    return false;
                tif.SetField(TiffTag.IMAGEWIDTH, d.Width);
                tif.SetField(TiffTag.IMAGELENGTH, d.Height);
                tif.SetField(TiffTag.BITSPERSAMPLE, d.Bpp / spp);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, spp);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.ROWSPERSTRIP, d.Height);
                // Every flag other than TIFF_NONE gives LZW, so TIFF_DEFLATE or TIFF_PACKBITS are
                // not honoured as they are in FreeImage.
                tif.SetField(TiffTag.COMPRESSION, (flags & FREE_IMAGE_SAVE_FLAGS.TIFF_NONE) != 0 ? Compression.NONE : Compression.LZW);
                tif.SetField(TiffTag.PHOTOMETRIC, spp >= 3 ? Photometric.RGB : palette ? Photometric.PALETTE : Photometric.MINISBLACK);
                tif.SetField(TiffTag.SAMPLEFORMAT, d.Type == FREE_IMAGE_TYPE.FIT_FLOAT || d.Type == FREE_IMAGE_TYPE.FIT_RGBF ? SampleFormat.IEEEFP
                    : d.Type == FREE_IMAGE_TYPE.FIT_INT16 ? SampleFormat.INT : SampleFormat.UINT);
                if (spp == 4)
                    tif.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
                if (palette)
                {
                    ushort[] r = new ushort[256], g = new ushort[256], b = new ushort[256];
                    for (int i = 0; i < 256; i++)
                    {
                        b[i] = (ushort)(d.Palette[4 * i] * 257);
                        g[i] = (ushort)(d.Palette[4 * i + 1] * 257);
                        r[i] = (ushort)(d.Palette[4 * i + 2] * 257);
                    }
                    tif.SetField(TiffTag.COLORMAP, r, g, b);
                }
                for (int row = 0; row < d.Height; row++)
                {
                    byte[] line = d.GetLine(d.Height - 1 - row);
                    if (bitmap && spp > 1)
                        SwapRedBlue(line, d.Width, spp);
                    tif.WriteScanline(line, row);
                }
            }
            return true;
        }

        private static void SwapRedBlue(byte[] line, int width, int n)
        {
            for (int x = 0; x < width; x++)
            {
                byte t = line[n * x];
                line[n * x] = line[n * x + 2];
                line[n * x + 2] = t;
            }
        }

        private static Dib FromBitmap(Bitmap bmp)
        {
            bool indexed = bmp.PixelFormat == PixelFormat.Format8bppIndexed;
            // 1- and 4-bit indexed images and 16-bit-per-sample images all arrive as an
            // 8-bit-per-sample FIT_BITMAP. FreeImage keeps 1- and 4-bit depths and loads 16-bit
            // PNGs as 16-bit types.
            PixelFormat pf = indexed ? PixelFormat.Format8bppIndexed
                : System.Drawing.Image.IsAlphaPixelFormat(bmp.PixelFormat) ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            Dib d = new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, bmp.Width, bmp.Height, System.Drawing.Image.GetPixelFormatSize(pf));
            if (indexed)
            {
                Color[] entries = bmp.Palette.Entries;
                for (int i = 0; i < 256; i++)
                {
                    Color c = i < entries.Length ? entries[i] : Color.Black;
                    d.Palette[4 * i] = c.B;
                    d.Palette[4 * i + 1] = c.G;
                    d.Palette[4 * i + 2] = c.R;
                }
            }
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, pf);
            byte[] line = new byte[d.LineBytes];
            for (int y = 0; y < d.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, line, 0, line.Length);
                d.SetLine(d.Height - 1 - y, line);
            }
            bmp.UnlockBits(data);
            return d;
        }

        private static Bitmap ToBitmap(Dib d, bool noIndex)
        {
            PixelFormat pf = d.Bpp == 32 ? PixelFormat.Format32bppArgb : d.Bpp == 24 || noIndex ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed;
            Bitmap bmp = new Bitmap(d.Width, d.Height, pf);
            if (pf == PixelFormat.Format8bppIndexed)
            {
                ColorPalette p = bmp.Palette;
                for (int i = 0; i < 256; i++)
                    p.Entries[i] = Color.FromArgb(d.Palette[4 * i + 2], d.Palette[4 * i + 1], d.Palette[4 * i]);
                bmp.Palette = p;
            }
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, d.Width, d.Height), ImageLockMode.WriteOnly, pf);
            int n = System.Drawing.Image.GetPixelFormatSize(pf) / 8;
            for (int y = 0; y < d.Height; y++)
            {
                byte[] src = d.GetLine(d.Height - 1 - y), line = src;
                if (n != d.Bpp / 8)
                {
                    line = new byte[n * d.Width];
                    for (int x = 0; x < d.Width; x++)
                        for (int c = 0; c < 3; c++)
                            line[n * x + c] = d.Palette[4 * src[x] + c];
                }
                Marshal.Copy(line, 0, data.Scan0 + y * data.Stride, line.Length);
            }
            bmp.UnlockBits(data);
            return bmp;
        }
    }
}
