/*
 * Shared numeric and string constants for image processing: brightness and contrast limits, 8-bit
 * gray-level bounds, luminance weights for gray conversion, noise and radius limits, and
 * file-dialog filters.
 */
using System;

namespace CYNOVIK.Lib.ImageProcessing
{
    public class Const
    {
      
        /// <summary>
        /// BRIGHTNESS_RATE is a const, so it is substituted at compile time, and these static
        /// readonly fields read 0.01 even though it is declared further down.
        /// </summary>
        public static readonly float BRIGHTNESS_RATE_SQRT = (float) Math.Sqrt(BRIGHTNESS_RATE);
        public static readonly float BRIGHTNESS_RATE_EXPMUL = 0.027182817f;
        public static readonly float BRIGHTNESS_RATE_EXP = (float) Math.Exp(BRIGHTNESS_RATE);

        public const float CONTRAST_FACTOR_MIN = -100;
        public const float CONTRAST_FACTOR_MAX = 100;

        public const int GRAYLEVELS_8BIT_COUNT = 256;
        public const int GRAYLEVEL_8BIT_MAX = 255;
        public const int GRAYLEVEL_8BIT_MIN = 0;

        public const float MAX_GRAYSCALE_ENTROPY = 5.545177f;

        //BT.709
        public const float GRAYSCALE_R_COEFF = 0.212671f;
        /// <summary>
        /// The three weights sum to 1.0, so a weighted gray value stays within the channel range.
        /// </summary>
        public const float GRAYSCALE_G_COEFF = 0.71516f;
        public const float GRAYSCALE_B_COEFF = 0.072169f;

        //funcs - Brightness operation
        public const float BRIGHTNESS_RATE = 0.01f;


        //funcs - Noise operation
        public const float NOISE_RATE_MIN = 0;
        public const float NOISE_RATE_MAX = 100;

        //funcs - smoothing generic
        public const int RADIUS_MIN = 1;

        //funcs - io fileDialog
        public static readonly string[] IMG_EXTENSIONS = {"BMP", "JPG", "JPEG", "GIF", "TIF", "TIFF", "PNG"};
        /// <summary>
        /// Dialog filters are pipe-separated description and pattern pairs, the format used by
        /// Windows Forms file dialogs.
        /// </summary>
        public const string IMAGE_FILE_FILTER = "Image Files (*.PNG;*.TIFF;*.JPG;*.GIF)|*.PNG;*.TIFF;*.JPG;*.GIF|All files (*.*)|*.*";
        public const string SAVE_IMAGE_FILE_FILTER = "*.PNG|*.PNG|*.TIFF|*.TIFF|*.JPG|*.JPG|*.GIF|*.GIF";
        public const string FOLDERS_SEPARATOR = "\\";
    }
}
