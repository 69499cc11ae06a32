/*
 * Saves one to three float planes as a TIFF, JPEG or BMP image through FreeImage. WriteImage
 * checks the extension and passes the work to _writeImage. _writeImage picks a FreeImage pixel
 * type from the extension and the total bits per pixel, then allocates a native bitmap. One of the
 * Write*Slice methods copies the planes into that bitmap, and _writeImage saves and unloads it.
 * The slice writers read each plane top row first and fill FreeImage's bottom-up scanlines,
 * skipping scanline padding, and return the plane offset that follows the one they copied.
 */
using System;
using System.IO;
using FreeImageAPI;

namespace CYNOVIK.Core.IO
{
    public class ImageFileWriter
    {
        public ImageFileWriter()
        {
        }

        /// <summary>
        /// The extension is compared in lower case, so ".TIF" is accepted too. nrBitsPerPixelColor
        /// is bits per channel, not per pixel; _writeImage multiplies it by three when more than
        /// one plane is given.
        /// </summary>
        public static void WriteImage(Image[] images, String filepath, int nrBitsPerPixelColor = 8)
        {
            String ext = Path.GetExtension(filepath).ToLower();

            switch (ext)
            {
                case ".tif":
                case ".tiff":
                case ".hdr":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                    _writeImage(images, filepath, nrBitsPerPixelColor);
                    break;
                default:
                    throw new ArgumentException("Failed to write Image5D to file: unsupported format");
            }
        }

        /// <summary>
        /// Only TIFF looks at bpp: 8 and 24 map to the standard bitmap, 16 to one unsigned 16-bit
        /// channel, 32 to one float channel and 48 to three 16-bit channels, and any other bpp
        /// throws. JPEG and BMP always get the standard bitmap, whatever bpp is.
        /// </summary>
        private static FREE_IMAGE_TYPE GetFreeImageType(String extension, int bpp)
        {
            switch (extension.ToLower())
            {
                case ".tif":
                case ".tiff":
                    switch (bpp)
                    {
                        case 8:
                            return FREE_IMAGE_TYPE.FIT_BITMAP;
                        case 16:
                            return FREE_IMAGE_TYPE.FIT_UINT16;
                        case 24:
                            return FREE_IMAGE_TYPE.FIT_BITMAP;
                        case 32:
                            return FREE_IMAGE_TYPE.FIT_FLOAT;
                        case 48:
                            return FREE_IMAGE_TYPE.FIT_RGB16;
                        default:
                            throw new ArgumentException(extension + " file format does not support " + Math.Abs(bpp) + " bpp");
                    }
                case ".jpg":
                case ".jpeg":
                    return FREE_IMAGE_TYPE.FIT_BITMAP;
                case ".bmp":
                    return FREE_IMAGE_TYPE.FIT_BITMAP;
                default:
                    throw new ArgumentException("Unknown File Format");
            }
        }

        /// <summary>
        /// The returned format is what FreeImage.Save uses to encode the file, so it must agree
        /// with the extension checks in WriteImage and GetFreeImageType.
        /// </summary>
        private static FREE_IMAGE_FORMAT GetFreeImageFormat(String extension)
        {
            switch (extension.ToLower())
            {
                case ".tif":
                case ".tiff":
                    return FREE_IMAGE_FORMAT.FIF_TIFF;
                case ".jpg":
                case ".jpeg":
                    return FREE_IMAGE_FORMAT.FIF_JPEG;
                case ".bmp":
                    return FREE_IMAGE_FORMAT.FIF_BMP;
                case ".hdr":
                    return FREE_IMAGE_FORMAT.FIF_HDR;
                case ".gif":
                    return FREE_IMAGE_FORMAT.FIF_GIF;
                case ".png":
                    return FREE_IMAGE_FORMAT.FIF_PNG;
                default:
                    throw new ArgumentException("Unknown File Format");
            }
        }

        /// <summary>
        /// An 8-bit request is allocated as 24-bit and then run through ConvertTo8Bits, so the
        /// handle returned is the converted bitmap. The 24-bit original is unloaded here, which
        /// leaves the caller with exactly one handle to free.
        /// </summary>
        private static FIBITMAP CreateBuffer(FREE_IMAGE_TYPE fit, int width, int height, int bpp)
        {
            // The three trailing zeros are the red, green and blue masks, left unset.
            FIBITMAP buffer = FreeImage.AllocateT(fit, width, height, (bpp == 8 ? 24 : Math.Abs(bpp)), 0, 0, 0);
            if (bpp == 8)
            {
                FIBITMAP original = buffer;
                buffer = FreeImage.ConvertTo8Bits(original);
                FreeImage.Unload(original);
            }

            return buffer;
        }

        /// <summary>
        /// Returns width * height, the plane offset after the first slice. The first image sets the
        /// size of the bitmap, and the other planes are read with that same width and height.
        /// </summary>
        private static int _writeImage(Image[] images, String filepath, int nrBitsPerPixelColor = 8)
        {
            if (images.Length == 0)
                throw new Exception("Failed to write image: No image in input image[]");

            // Worked values: 8 bits with three planes gives 24 (RGB8), 16 bits with three gives 48
            // (RGB16), and 16 bits with one plane gives 16. Two planes also count as three
            // channels, and the missing third channel is written as 0.
            int paramBpp = nrBitsPerPixelColor * (images.Length > 1 ? 3 : 1);

            FREE_IMAGE_TYPE freeImageType = GetFreeImageType(Path.GetExtension(filepath), paramBpp);
            FIBITMAP buffer = CreateBuffer(freeImageType, images[0].Width, images[0].Height, paramBpp);

            // Formats not listed below keep 0, which is FreeImage's default save behaviour.
            FREE_IMAGE_SAVE_FLAGS flags = 0;
            switch (Path.GetExtension(filepath).ToLower())
            {
                case ".tif":
                    flags = FREE_IMAGE_SAVE_FLAGS.TIFF_NONE;
                    break;
                case ".tiff":
                    flags = FREE_IMAGE_SAVE_FLAGS.TIFF_NONE;
                    break;
                case ".jpg":
                    flags = FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYSUPERB;
                    break;
                case ".jpeg":
                    flags = FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYSUPERB;
                    break;
            }

            int offset = 0;
            switch (freeImageType)
            {
                case FREE_IMAGE_TYPE.FIT_BITMAP:
                    // The standard bitmap covers both single-channel 8-bit and 24-bit colour, so
                    // paramBpp decides between the grey writer and the interleaved RGB writer.
                    if (paramBpp == 8)
                        offset = Write8Slice(buffer, images[0].Data, offset);
                    else
                        offset = WriteRGB8Slice(buffer, images[0].Data, images.Length >= 2 ? images[1].Data : null, images.Length >= 3 ? images[2].Data : null, offset);
                    break;
                case FREE_IMAGE_TYPE.FIT_UINT16:
                    offset = Write16Slice(buffer, images[0].Data, offset);
                    break;
                case FREE_IMAGE_TYPE.FIT_FLOAT:
                    offset = WriteFloatSlice(buffer, images[0].Data, offset);
                    break;
                case FREE_IMAGE_TYPE.FIT_RGB16:
                    offset = WriteRGB16Slice(buffer, images[0].Data, images.Length >= 2 ? images[1].Data : null, images.Length >= 3 ? images[2].Data : null, offset);
                    break;
                default:
                    throw new ArgumentException("Unknown Bpp File Format");
            }

            // The buffer is unloaded before throwing so that a failed save does not leave the
            // native bitmap allocated.
            if (filepath != null && !FreeImage.Save(GetFreeImageFormat(Path.GetExtension(filepath)), buffer, filepath, flags))
            {
                FreeImage.Unload(buffer);
                throw new IOException("Failed to write image: " + filepath);
            }

            FreeImage.Unload(buffer);

            return offset;
        }
     
        /// <summary>
        /// 32bits/pixel float data to 8 bits/pixel unsigned 8 bit conversion with a scalefactor dividing.
        /// </summary>
        private static unsafe int Write8SliceWithFactor(FIBITMAP handle, float[] data, int offset, float factor)
        {
            int bytesPerPixel = 1;

            uint width = FreeImage.GetWidth(handle);
            uint height = FreeImage.GetHeight(handle);
            uint pitch = FreeImage.GetPitch(handle);
            // This skips FreeImage's scanline padding. For example, an 8-bit image 10 pixels wide
            // has a pitch of 12, and 12 % 10 = 2 bytes are skipped after each row.
            uint additionalOffsetInBytes = (pitch % width) / (uint)bytesPerPixel;

            IntPtr bits = FreeImage.GetBits(handle);

            // For offset 0, width 4 and height 3: newOffset is 12 and offsetForCopy is 8, the
            // start of the plane's last row. FreeImage's first scanline in memory is the bottom
            // row of the image, so copying starts from the last row of the data.
            int newOffset = offset + (int)(width * height);
            uint offsetForCopy = (uint)newOffset - width;
            uint doubleWidth = 2 * width;

            byte* ptr = (byte*)bits;
            fixed (float* dataptr = data)
            {
                float* dptr = dataptr;
                // The pointer is moved on as a byte pointer, so element counts are multiplied by
                // 4, the size of a float.
                dptr = (float*)((byte*)dptr + offsetForCopy * 4);

                for (int i = 0; i < height; i++)
                {
                    // Each value is divided by factor and cast straight to byte, which truncates
                    // the fraction. Unlike Write8Slice, there is no clamp to 0..255.
                    for (int j = 0; j < width; j++)
                    {
                        *ptr++ = (byte)(*dptr / factor);
                        dptr++;
                    }

                    ptr += additionalOffsetInBytes;
                    // After a row is copied, dptr sits at the start of the next data row, so
                    // stepping back two widths reaches the row above. With width 4, dptr goes from
                    // 12 to 4.
                    dptr = (float*)((byte*)dptr - doubleWidth * 4);
                }
            }

            return newOffset;
        }

        /// <summary>
        /// Uses the same bottom-up walk as Write8SliceWithFactor, but each value is clamped to
        /// 0..255 before the cast, and the cast drops the fraction. For example, 300 becomes 255,
        /// -4 becomes 0 and 12.7 becomes 12.
        /// </summary>
        private static unsafe int Write8Slice(FIBITMAP handle, float[] data, int offset)
        {
            int bytesPerPixel = 1;

            uint width = FreeImage.GetWidth(handle);
            uint height = FreeImage.GetHeight(handle);
            uint pitch = FreeImage.GetPitch(handle);
            uint additionalOffsetInBytes = (pitch % width) / (uint)bytesPerPixel;

            IntPtr bits = FreeImage.GetBits(handle);

            int newOffset = offset + (int)(width * height);
            uint offsetForCopy = (uint)newOffset - width;
            uint doubleWidth = 2 * width;

            byte* ptr = (byte*)bits;
            fixed (float* dataptr = data)
            {
                float* dptr = dataptr;
                dptr = (float*)((byte*)dptr + offsetForCopy * 4);

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        *ptr++ = (byte)(*dptr < 0 ? 0 : (*dptr > 255 ? 255 : *dptr));
                        dptr++;
                    }

                    ptr += additionalOffsetInBytes;
                    dptr = (float*)((byte*)dptr - doubleWidth * 4);
                }
            }

            return newOffset;
        }

        /// <summary>
        /// Fills a single-channel 16-bit bitmap, clamping each value to 0..65535 and truncating its
        /// fraction. The rows are walked in the same bottom-up order as in the 8-bit writers.
        /// </summary>
        private static unsafe int Write16Slice(FIBITMAP handle, float[] data, int offset)
        {
            int bytesPerPixel = 2;

            uint width = FreeImage.GetWidth(handle);
            uint height = FreeImage.GetHeight(handle);
            uint pitch = FreeImage.GetPitch(handle);
            // The padding is counted in pixels here. For width 11, a row is 22 bytes and the pitch
            // is 24, so 24 % 11 = 2, giving 2 / 2 = 1 pixel.
            uint additionalOffsetInBytes = (pitch % width) / (uint)bytesPerPixel;

            IntPtr bits = FreeImage.GetBits(handle);

            int newOffset = offset + (int)(width * height);
            uint offsetForCopy = (uint)newOffset - width;
            uint doubleWidth = 2 * width;

            ushort* ptr = (ushort*)bits;
            fixed (float* dataptr = data)
            {
                float* dptr = dataptr;
                dptr = (float*)((byte*)dptr + offsetForCopy * 4);

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        *ptr++ = (ushort)(*dptr < 0 ? 0 : (*dptr > 65535 ? 65535 : *dptr));
                        dptr++;
                    }

                    // The pixel count of padding is turned back into bytes. In the width-11
                    // example this is 1 * 2 = 2 bytes.
                    ptr = (ushort*)((byte*)ptr + additionalOffsetInBytes * bytesPerPixel);
                    dptr = (float*)((byte*)dptr - doubleWidth * 4);
                }
            }

            return newOffset;
        }

        /// <summary>
        /// Copies the floats unchanged into a FIT_FLOAT bitmap, with no clamping. Rows still go in
        /// bottom-up order.
        /// </summary>
        private static unsafe int WriteFloatSlice(FIBITMAP handle, float[] data, int offset)
        {
            int bytesPerPixel = 4;

            uint width = FreeImage.GetWidth(handle);
            uint height = FreeImage.GetHeight(handle);
            uint pitch = FreeImage.GetPitch(handle);
            uint additionalOffsetInBytes = (pitch % width) / (uint)bytesPerPixel;

            IntPtr bits = FreeImage.GetBits(handle);

            int newOffset = offset + (int)(width * height);
            uint offsetForCopy = (uint)newOffset - width;
            uint doubleWidth = 2 * width;

            float* ptr = (float*)bits;
            fixed (float* dataptr = data)
            {
                float* dptr = dataptr;
                dptr = (float*)((byte*)dptr + offsetForCopy * 4);

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        *ptr++ = *dptr++;
                    }

                    ptr = (float*)((byte*)ptr + additionalOffsetInBytes * bytesPerPixel);
                    dptr = (float*)((byte*)dptr - doubleWidth * 4);
                }
            }

            return newOffset;
        }

        /// <summary>
        /// Interleaves up to three planes into 24-bit pixels, clamping each value to 0..255. data2
        /// goes into the first byte of each pixel and data0 into the third, which matches
        /// FreeImage's blue-green-red byte order on little-endian machines, so data0 ends up as
        /// red.
        /// </summary>
        private static unsafe int WriteRGB8Slice(FIBITMAP handle, float[] data0, float[] data1, float[] data2, int offset)
        {
            int bytesPerPixel = 1;

            uint width = FreeImage.GetWidth(handle);
            uint height = FreeImage.GetHeight(handle);
            uint pitch = FreeImage.GetPitch(handle);
            uint additionalOffsetInBytes = (pitch % width) / (uint)bytesPerPixel;

            IntPtr bits = FreeImage.GetBits(handle);

            int newOffset = offset + (int)(width * height);
            uint offsetForCopy = (uint)newOffset - width;
            uint doubleWidth = 2 * width;

            byte* ptr = (byte*)bits;
            // A null array is pinned as a null pointer. That pointer still moves with the others
            // but is never read, because the null test writes 0 for that channel instead.
            fixed (float* dataptr0 = data0, dataptr1 = data1, dataptr2 = data2)
            {
                float* dptr0 = dataptr0;
                float* dptr1 = dataptr1;
                float* dptr2 = dataptr2;

                dptr0 = (float*)((byte*)dptr0 + offsetForCopy * 4);
                dptr1 = (float*)((byte*)dptr1 + offsetForCopy * 4);
                dptr2 = (float*)((byte*)dptr2 + offsetForCopy * 4);

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        *ptr++ = (byte)(dataptr2 == null ? 0 : (*dptr2 < 0 ? 0 : (*dptr2 > 255 ? 255 : *dptr2)));
                        dptr2++;
                        *ptr++ = (byte)(dataptr1 == null ? 0 : (*dptr1 < 0 ? 0 : (*dptr1 > 255 ? 255 : *dptr1)));
                        dptr1++;
                        *ptr++ = (byte)(dataptr0 == null ? 0 : (*dptr0 < 0 ? 0 : (*dptr0 > 255 ? 255 : *dptr0)));
                        dptr0++;
                    }

                    // The padding is in bytes here: for width 10, a row is 30 bytes and the pitch
                    // is 32, so 32 % 10 = 2 bytes are skipped.
                    ptr += additionalOffsetInBytes;

                    dptr0 = (float*)((byte*)dptr0 - doubleWidth * 4);
                    dptr1 = (float*)((byte*)dptr1 - doubleWidth * 4);
                    dptr2 = (float*)((byte*)dptr2 - doubleWidth * 4);
                }
            }

            return newOffset;
        }

        /// <summary>
        /// Interleaves up to three planes into 48-bit pixels, clamping each value to 0..65535 and
        /// writing 0 for a missing plane.
        /// </summary>
        private static unsafe int WriteRGB16Slice(FIBITMAP handle, float[] data0, float[] data1, float[] data2, int offset)
        {
            int bytesPerPixel = 2;

            uint width = FreeImage.GetWidth(handle);
            uint height = FreeImage.GetHeight(handle);
            uint pitch = FreeImage.GetPitch(handle);
            uint additionalOffsetInBytes = (pitch % width) / (uint)bytesPerPixel;

            IntPtr bits = FreeImage.GetBits(handle);

            int newOffset = offset + (int)(width * height);
            uint offsetForCopy = (uint)newOffset - width;
            uint doubleWidth = 2 * width;

            ushort* ptr = (ushort*)bits;
            // The planes are pinned in swapped order, so data0 is written first and data2 last.
            // FreeImage's 16-bit RGB pixels hold red, green and blue in that order, unlike the
            // 24-bit layout.
            fixed (float* dataptr0 = data2, dataptr1 = data1, dataptr2 = data0)
            {
                float* dptr0 = dataptr0;
                float* dptr1 = dataptr1;
                float* dptr2 = dataptr2;

                dptr0 = (float*)((byte*)dptr0 + offsetForCopy * 4);
                dptr1 = (float*)((byte*)dptr1 + offsetForCopy * 4);
                dptr2 = (float*)((byte*)dptr2 + offsetForCopy * 4);

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        *ptr++ = (ushort)(dataptr2 == null ? 0 : (*dptr2 < 0 ? 0 : (*dptr2 > 65535 ? 65535 : *dptr2)));
                        dptr2++;
                        *ptr++ = (ushort)(dataptr1 == null ? 0 : (*dptr1 < 0 ? 0 : (*dptr1 > 65535 ? 65535 : *dptr1)));
                        dptr1++;
                        *ptr++ = (ushort)(dataptr0 == null ? 0 : (*dptr0 < 0 ? 0 : (*dptr0 > 65535 ? 65535 : *dptr0)));
                        dptr0++;
                    }

                    ptr = (ushort*)((byte*)ptr + additionalOffsetInBytes * bytesPerPixel);

                    dptr0 = (float*)((byte*)dptr0 - doubleWidth * 4);
                    dptr1 = (float*)((byte*)dptr1 - doubleWidth * 4);
                    dptr2 = (float*)((byte*)dptr2 - doubleWidth * 4);
                }
            }

            return newOffset;
        }

    }
}
