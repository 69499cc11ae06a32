/*
 * Finds connected regions of equal non-zero values by a flood fill with an explicit stack, started
 * from each unvisited pixel in index order. Regions whose size is in range become
 * ConnectedComponents, numbered 1, 2, ... in the order found, and each writes its label into the
 * shared LabeledImage.
 */
using System.Collections;
using System.Collections.Generic;

namespace im3light
{
    public class ConnectedComponentSet : IEnumerable<ConnectedComponent>
    {
        public const Connectivity DEFAULT_CONNECTIVITY = Connectivity.TwoD_8;
        public const float DEFAULT_MAX_VOLUME = GVFSegmentation.DEFAULT_MAX_CELL_SIZE;

        private List<ConnectedComponent> _components = new List<ConnectedComponent>();

        /// <summary>
        /// Image of the components, labelled 1..Count (0 is background).
        /// </summary>
        public Image3DStub LabeledImage;

        /// <summary>
        /// Finds the connected regions of equal non-zero pixels whose pixel count lies in [minVolume, maxVolume].
        /// </summary>
        public ConnectedComponentSet(Image3DStub img, Connectivity conn, float minVolume, float maxVolume)
        {
            int width = img.Width;
            int height = img.Height;
            float[] data = img.Data;
            LabeledImage = new Image3DStub(width, height);

            bool[] visited = new bool[data.Length];
            Stack<int> stack = new Stack<int>();

            for (int start = 0; start < data.Length; start++)
            {
                if (data[start] == 0 || visited[start])
                    continue;

                List<int> region = new List<int>();
                visited[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop();
                    region.Add(i);
                    int x = i % width;
                    int y = i / width;
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            // Only TwoD_4 skips the diagonal neighbours; any other value uses all
                            // eight.
                            if (conn == Connectivity.TwoD_4 && dx != 0 && dy != 0)
                                continue;
                            int nx = x + dx, ny = y + dy, n = nx + ny * width;
                            // A neighbour joins only if it has exactly the seed's value, so
                            // touching regions of different values stay separate. n may be out of
                            // range for a neighbour off the image, but the bounds tests run before
                            // n is used.
                            if (nx < 0 || ny < 0 || nx >= width || ny >= height || visited[n] || data[n] != data[start])
                                continue;
                            visited[n] = true;
                            stack.Push(n);
                        }
                    }
                }

                // Rejected regions stay visited and unlabelled. Labels stay consecutive because
                // each is Count + 1 when accepted; e.g. with minVolume 10, a 4-pixel region is
                // skipped and the next region takes the next number.
                if (region.Count < minVolume || region.Count > maxVolume)
                    continue;

                // Sorting puts Indices in row-major order.
                region.Sort();
                ConnectedComponent cc = new ConnectedComponent(LabeledImage, _components.Count + 1);
                cc.AddIndices(region.ToArray(), width, height);
                _components.Add(cc);
            }
        }

        public ConnectedComponentSet(ConnectedComponentSet other)
        {
            // The copy gets its own label data, and each copied component paints into it.
            LabeledImage = new Image3DStub((float[])other.LabeledImage.Data.Clone(), other.LabeledImage.Width, other.LabeledImage.Height);
            foreach (ConnectedComponent cc in other._components)
            {
                _components.Add(new ConnectedComponent(cc, LabeledImage));
            }
        }

        public int Count
        {
            get { return _components.Count; }
        }

        public ConnectedComponent this[int index]
        {
            get { return _components[index]; }
        }

        public IEnumerator<ConnectedComponent> GetEnumerator()
        {
            return _components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
