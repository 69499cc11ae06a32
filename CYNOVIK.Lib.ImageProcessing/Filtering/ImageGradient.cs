/*
 * Builds one edge-strength image from a stack of equally sized channel images: at each interior
 * pixel it sums, over every channel, the squared central differences along x and y.
 */
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;

namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    public class ImageGradient
    {
        public static Image Compute(Image[] img)
        {
            int w = img[0].Width;
            int h = img[0].Height;

            Image outimg = new Image(w, h);
            float[] e1 = new float[img.Length];
            float[] e2 = new float[img.Length];

            for (int i = w + 1; i < img[0].Data.Length - w - 1; i++)
            {
                int ip1 = i + 1;
                int it1 = i - 1;
                int iu1 = i + w;
                int id1 = i - w;

                for (int j = 0; j < img.Length; j++)
                {
                    e1[j] = img[j].Data[ip1] - img[j].Data[it1];
                    e2[j] = img[j].Data[iu1] - img[j].Data[id1];
                }
                // The sum of squares across channels; for example, one channel with differences 3
                // and 4 gives 9 + 16 = 25.
                outimg.Data[i] = Vector.DotProduct(e1, e1) + Vector.DotProduct(e2, e2);
            }
            return outimg;
        }
    }
}
