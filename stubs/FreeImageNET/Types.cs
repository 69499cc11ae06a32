// Stand-in for FreeImage's .NET wrapper (FreeImageNET.dll): the handle structs and enums that
// CYNOVIK.Core.IO's ImageFileReader and ImageFileWriter use, with FreeImage's numbers.
using System;

namespace FreeImageAPI
{
    /// <summary>Handle of a bitmap held by the stand-in.</summary>
    public struct FIBITMAP
    {
        internal IntPtr data;

        internal FIBITMAP(IntPtr data)
        {
            this.data = data;
        }

        public static explicit operator FIBITMAP(int value)
        {
            return new FIBITMAP(new IntPtr(value));
        }

        public static bool operator ==(FIBITMAP left, FIBITMAP right)
        {
            return left.data == right.data;
        }

        public static bool operator !=(FIBITMAP left, FIBITMAP right)
        {
            return left.data != right.data;
        }

        public override bool Equals(object obj)
        {
            return obj is FIBITMAP && ((FIBITMAP)obj).data == data;
        }

        public override int GetHashCode()
        {
            return data.GetHashCode();
        }
    }

    /// <summary>Handle of a multi-page bitmap held by the stand-in.</summary>
    public struct FIMULTIBITMAP
    {
        internal IntPtr data;

        internal FIMULTIBITMAP(IntPtr data)
        {
            this.data = data;
        }
    }

    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_JPEG = 2,
        FIF_PNG = 13,
        FIF_TIFF = 18,
        FIF_GIF = 25,
        FIF_HDR = 26
    }

    public enum FREE_IMAGE_TYPE
    {
        FIT_UNKNOWN = 0,
        FIT_BITMAP = 1,
        FIT_UINT16 = 2,
        FIT_INT16 = 3,
        FIT_UINT32 = 4,
        FIT_FLOAT = 6,
        FIT_RGB16 = 9,
        FIT_RGBF = 11
    }

    public enum FREE_IMAGE_COLOR_TYPE
    {
        FIC_MINISWHITE = 0,
        FIC_MINISBLACK = 1,
        FIC_RGB = 2,
        FIC_PALETTE = 3,
        FIC_RGBALPHA = 4
    }

    [Flags]
    public enum FREE_IMAGE_LOAD_FLAGS
    {
        DEFAULT = 0
    }

    [Flags]
    public enum FREE_IMAGE_SAVE_FLAGS
    {
        DEFAULT = 0,
        JPEG_QUALITYSUPERB = 0x80,
        TIFF_NONE = 0x0800
    }
}
