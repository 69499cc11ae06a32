/*
 * Converts a grey image to CIE L*a*b*: Mono2Lab scales each value into three identical XYZ
 * channels via Mono2Xyz, then Xyz2Lab divides each channel by a white point and applies the Lab
 * transfer function fxyz2lab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Core;

namespace CYNOVIK.Lib.ImageProcessing
{
    public class ImageConversion
    {
        public static Image[] Mono2Lab(Image img)
        {
            Image[] retXyz = Mono2Xyz(img);
            Image[] retLab = Xyz2Lab(retXyz);

            return retLab;
        }
        public static Image[] Mono2Xyz(Image img)
        {
            List<Image> retImg = new List<Image>();
            for (int i = 0; i < 3; i++)
            {
                retImg.Add(new Image(img.Width, img.Height));
            }

            // Each grey value is multiplied by this fixed factor and copied into X, Y and Z alike.
            double xyzConversionMax = 5.650675255693056;

            for (int i = 0; i < img.Data.Length; i++)
            {
                float val = img.Data[i];
                double x = val * xyzConversionMax;

                retImg[0].Data[i] = retImg[1].Data[i] = retImg[2].Data[i] = (float)x;
            }
            return retImg.ToArray();
        }

        public static Image[] Xyz2Lab(Image[] xyzImg, float[] xyzWhitePoint = null)
        {
            int w = xyzImg[0].Width;
            int h = xyzImg[0].Height;

            List<Image> retImg = new List<Image>();
            for (int i = 0; i < 3; i++)
            {
                retImg.Add(new Image(w, h));
            }

            float wX, wY, wZ;
            // Without a given white point, each channel's own maximum serves as white, so the
            // brightest value in each channel scales to 1.
            if(xyzWhitePoint == null)
            {
                wX = xyzImg[0].Data.Max();
                wY = xyzImg[1].Data.Max();
                wZ = xyzImg[2].Data.Max();
            }
            else
            {
                wX = xyzWhitePoint[0];
                wY = xyzWhitePoint[1];
                wZ = xyzWhitePoint[2];
            }
            
            float wXr, wYr, wZr;
            // A zero white component gives a zero reciprocal rather than infinity, so that
            // channel's scaled values all become 0.
            wXr = wX == 0f ? 0f : 1/wX;
            wYr = wY == 0f ? 0f : 1/wY;
            wZr = wZ == 0f ? 0f : 1/wZ;

            float[] arrX = xyzImg[0].Data;
            float[] arrY = xyzImg[1].Data;
            float[] arrZ = xyzImg[2].Data;

            for (int i = 0; i < xyzImg[0].Data.Length; i++)
            {
                float rY = arrY[i] * wYr;
                float L = fxyz2lab(rY);

                // L holds f(Y/Yn), not lightness. When the scaled X, Y and Z are equal, as in
                // Mono2Xyz output with the automatic white point, a and b come out 0.
                float lumin = 116f * L - 16f;
                float a = 500f * (fxyz2lab(arrX[i] * wXr) - L);
                float b = 200f * (L - fxyz2lab(arrZ[i] * wZr));

                retImg[0].Data[i] = lumin;
                retImg[1].Data[i] = a;
                retImg[2].Data[i] = b;
            }
            return retImg.ToArray();
        }

        protected static float fxyz2lab(float arg)
        {
            // Above the threshold the cube root is used, and below it a linear segment. For
            // example, 0 gives 0.13793103, and 116 * 0.13793103 - 16 gives an L* of about 0.
            if (arg > 0.008856452f)
            {
                return (float)Math.Pow(arg, 1.0 / 3.0);
            }
            else
            {
                float output = 7.787037f * arg + 0.13793103f;
                return output;
            }
        }

    }
}
