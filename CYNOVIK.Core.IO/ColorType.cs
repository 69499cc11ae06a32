namespace CYNOVIK.Core.IO
{
    /// <summary>
    /// Colour type of a loaded image, numbered as FreeImage's FREE_IMAGE_COLOR_TYPE
    /// </summary>
    public enum ColorType
    {
        /// <summary>
        /// Values must match FreeImage's numbering, because _readImage casts the library value
        /// straight to this enum.
        /// </summary>
        FIC_MINISBLACK = 1,
        FIC_RGB = 2,
        FIC_PALETTE = 3,
        FIC_RGBALPHA = 4
    }
}
