using System.Linq;
using CYNOVIK.Core;

namespace CYNOVIK.Lib.Mathematics.Graph
{
    public class SegmentedObjectUtils
    {
        /// <summary>
        /// Keeps the objects whose pixel count lies in [minSize, maxSize].
        /// </summary>
        public static SegmentedObjectSet FilterBySize(SegmentedObjectSet objects, int minSize, int maxSize)
        {
            var filtered = new SegmentedObjectSet();
            // Both bounds are inclusive, and a minSize above maxSize yields an empty set.
            filtered.Components.AddRange(objects.Components.Where(o => o.Points.Count >= minSize && o.Points.Count <= maxSize));
            return filtered;
        }
    }
}
