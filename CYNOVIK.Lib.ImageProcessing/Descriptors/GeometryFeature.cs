/*
 * Computes four shape measures of a 2D point set and returns them keyed by the names of the nested
 * enum's members. An image is first turned into a point list by ImageUtils.ToCoordinates2D. A
 * surface contour is then found from those points. Circular variance and convex hull length are
 * measured on that contour, principal axes on all the points, and the volume is simply the number
 * of points in the list.
 */
using System.Collections.Generic;
using System.Drawing;
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics.Geometry;
using CYNOVIK.Lib.ImageProcessing.Segmentation;
using Image = CYNOVIK.Core.Image;

namespace CYNOVIK.Lib.ImageProcessing.Descriptors
{
    public class GeometryFeature : FeatureCalculator
    {
        public enum Type
        {
            CircularVariance = 1, 
            ConvexHullLength, PrincipalAxes, Volume
        }

        public GeometryFeature(){
        }

        public override Dictionary<string, float> CalcFeatureValues(Image img) {
          return CalcFeatureValues(ImageUtils.ToCoordinates2D(img));
        }

        public static Dictionary<string, float> CalcFeatureValues(List<Point> xyList)
        {
          var contour2D = SegmentationUtils.FindSurfaceContour2D(xyList);
          return new Dictionary<string, float>{
            {Type.CircularVariance.ToString(), (float)CircularVariance.CircularVariance2D(contour2D)},
            {Type.ConvexHullLength.ToString(), (float)CYNOVIK.Lib.Mathematics.ConvexHull.ConvexHullLength2D(contour2D)},
            {Type.PrincipalAxes.ToString(), (float)PrincipalAxes.PrincipalAxes2D(xyList)},
            {Type.Volume.ToString(), (float)xyList.Count}
          };
        }


    public override string ToString()
    {
      return "Geometry Feature";
    }
  }
}
