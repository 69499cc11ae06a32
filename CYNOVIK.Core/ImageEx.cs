/*
 * Extension helpers on Image: one reads the pixel values at a list of points, the other makes a
 * zero-filled image of the same size.
 */
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Core
{
    public static class ImageEx
    {
        /// <summary>
        /// Get float values given coordinates
        /// </summary>
        public static float[] GetValuesAt(this Image image, List<Point> xyCoordinates)
        {
            float[] data = new float[xyCoordinates.Count];
            for (int i = 0; i < xyCoordinates.Count; i++)
            {
                // Uses the same row-major index as the indexer, so the point X 3, Y 2 in an image
                // 10 wide reads Data[23].
                data[i] = image.Data[xyCoordinates[i].Y * image.Width + xyCoordinates[i].X];
            }
            return data;
        }

        /// <summary>
        /// Clone an image layout
        /// </summary>
        public static Image CloneLayout(this Image image)
        {
            // Only the width and height are copied, and every pixel of the new image is 0.
            return new Image(image.Width, image.Height);
        }
    }
}
