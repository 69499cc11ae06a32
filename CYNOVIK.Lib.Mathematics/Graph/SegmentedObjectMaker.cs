/*
 * Builds sets of numbered objects from an image stored row by row in a float array. Objects come
 * either from connected-component analysis or from grouping pixels that share a label value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CYNOVIK.Core;
using im3light;

namespace CYNOVIK.Lib.Mathematics.Graph
{
    public class SegmentedObjectMaker
    {
        public static SegmentedObjectSet Make(float[] data, int height)
        {
            // The default neighbourhood is 8-connectivity.
            return Make(data, height, Connectivity2D.Connectivity8);
        }

        /// <summary>
        /// One object per connected region of equal non-zero values, labelled 1..n.
        /// </summary>
        public static SegmentedObjectSet Make(float[] data, int height, Connectivity2D conn)
        {
            // The width is derived from the array length, so 12 values with height 3 give width 4.
            var components = new ConnectedComponentSet(new Image3DStub(data, data.Length / height, height),
                conn == Connectivity2D.Connectivity4 ? Connectivity.TwoD_4 : Connectivity.TwoD_8, 0, float.MaxValue);

            var objects = new SegmentedObjectSet();
            foreach (var cc in components)
                objects.Add(objects.Components.Count + 1, cc.Points.ConvertAll(p => new Point(p[0], p[1])));
            return objects;
        }

        /// <summary>
        /// One object per distinct non-zero label, whether connected or not.
        /// </summary>
        public static SegmentedObjectSet MakeFromLabels(float[] labels, int width, int height)
        {
            var objects = new SegmentedObjectSet();
            // Index i maps to x = i % width and y = i / width, and groups come in ascending label
            // order. Pixels with the same label form one object even when they lie in separate
            // regions.
            foreach (var group in Enumerable.Range(0, width * height).Where(i => labels[i] != 0).GroupBy(i => labels[i]).OrderBy(g => g.Key))
                objects.Add((int)group.Key, group.Select(i => new Point(i % width, i / width)).ToList());
            return objects;
        }
    }
}
