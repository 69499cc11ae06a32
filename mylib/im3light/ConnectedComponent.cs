/*
 * A ConnectedComponent holds the pixels of one labelled region as row-major indices, (x, y)
 * points, border points, a bounding box and a pixel count. It keeps a shared labelled image in
 * step by writing its label there as pixels are added and clearing it on Clear.
 */
using System;
using System.Collections.Generic;

namespace im3light
{
    public class ConnectedComponent
    {
        public List<int> Indices = new List<int>();
        public List<int[]> Points = new List<int[]>();
        public List<int[]> SurfacePoints = new List<int[]>();
        public int MinX, MinY, Width, Height;
        public int Volume;

        private Image3DStub _labeledImage;
        private float _label;

        internal ConnectedComponent(Image3DStub labeledImage, float label)
        {
            _labeledImage = labeledImage;
            _label = label;
        }

        /// <summary>
        /// Copies the lists and each point array, but paints into the labeledImage given rather
        /// than into the one of other.
        /// </summary>
        internal ConnectedComponent(ConnectedComponent other, Image3DStub labeledImage)
        {
            _labeledImage = labeledImage;
            _label = other._label;
            Indices = new List<int>(other.Indices);
            Points = other.Points.ConvertAll(p => (int[])p.Clone());
            SurfacePoints = other.SurfacePoints.ConvertAll(p => (int[])p.Clone());
            MinX = other.MinX;
            MinY = other.MinY;
            Width = other.Width;
            Height = other.Height;
            Volume = other.Volume;
        }

        /// <summary>
        /// Adds the pixels at the linear indices (y * width + x) to the component.
        /// </summary>
        public void AddIndices(int[] idx, int width, int height)
        {
            HashSet<int> present = new HashSet<int>(Indices);
            foreach (int i in idx)
            {
                // Pixels already present, or repeated in idx, are skipped, and only new ones get
                // the label. Points, SurfacePoints and the box are then rebuilt from all indices.
                if (present.Add(i))
                {
                    Indices.Add(i);
                    _labeledImage.Data[i] = _label;
                }
            }

            Points = new List<int[]>();
            SurfacePoints = new List<int[]>();
            Volume = Indices.Count;
            if (Volume == 0)
            {
                MinX = MinY = Width = Height = 0;
                return;
            }

            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (int i in Indices)
            {
                int x = i % width;
                int y = i / width;
                Points.Add(new int[] { x, y });
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);

                // A surface point lies on the image border or lacks one of its four neighbours.
                // The border test comes first, so i - 1 at x = 0 never reads the previous row.
                // With width 10, index 25 is a surface point if 24, 26, 15 or 35 is missing.
                if (x == 0 || y == 0 || x == width - 1 || y == height - 1 ||
                    !present.Contains(i - 1) || !present.Contains(i + 1) ||
                    !present.Contains(i - width) || !present.Contains(i + width))
                {
                    SurfacePoints.Add(new int[] { x, y });
                }
            }

            MinX = minX;
            MinY = minY;
            Width = maxX - minX + 1;
            Height = maxY - minY + 1;
        }

        public void Clear()
        {
            foreach (int i in Indices)
            {
                // Only pixels still holding this label are reset to 0, so pixels since given
                // another label keep it.
                if (_labeledImage.Data[i] == _label)
                    _labeledImage.Data[i] = 0;
            }

            Indices = new List<int>();
            Points = new List<int[]>();
            SurfacePoints = new List<int[]>();
            MinX = MinY = Width = Height = Volume = 0;
        }
    }
}
