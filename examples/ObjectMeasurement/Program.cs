using System;
using System.Collections.Generic;
using CYNOVIK.Core;
using CYNOVIK.Core.IO;
using CYNOVIK.Lib.ImageProcessing.Descriptors;
using CYNOVIK.Lib.ImageProcessing.Segmentation;

namespace CYNOVIK.Examples.ObjectMeasurement
{
    /// <summary>
    /// Segments a grey image with Otsu's threshold and prints one line per object:
    /// its label, volume, mean intensity and geometry features.
    /// Usage: ObjectMeasurement.exe image.tif [minSize] [maxSize]
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Image img = ImageFileReader.ReadImage(args[0])[0];
            int minSize = args.Length > 1 ? int.Parse(args[1]) : 10;
            int maxSize = args.Length > 2 ? int.Parse(args[2]) : int.MaxValue;

            List<SegmentedObject> objects = new OtsuSegmentation(img, minSize, maxSize).Segment()[0].Components;
            float[] intens = SegmentationUtils.MeanIntensities(objects, img.Data, img.Width);

            Console.WriteLine("label\tvolume\tmean\tCircularVariance\tConvexHullLength\tPrincipalAxes");
            for (int i = 0; i < objects.Count; i++)
            {
                Dictionary<string, float> geom = GeometryFeature.CalcFeatureValues(objects[i].Points);
                Console.WriteLine("{0}\t{1}\t{2:F1}\t{3:F4}\t{4:F1}\t{5:F3}", objects[i].Label,
                    geom["Volume"], intens[i], geom["CircularVariance"], geom["ConvexHullLength"], geom["PrincipalAxes"]);
            }
        }
    }
}
