/*
 * Holds a rectangular grid of microarray spots indexed [row, column], where each spot keeps a
 * square bound around its center and a radius. A grid is built empty, from an existing spot array,
 * or from a jagged array of center points plus one shared radius. SetNodeNames then fills spot
 * names from a property dictionary, and Scale returns a new grid with scaled centers and radius.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Core
{
    public class MicroarrayGrid
    {
        protected int _rows;
        protected int _columns;
        protected MicroarraySpot[,] _nodes;

        public int Rows { get { return _rows; } }
        public int Columns { get { return _columns; } }
        public MicroarraySpot[,] Nodes { get { return _nodes; } }

        /// <summary>
        /// The constructor function
        /// </summary>
        public MicroarrayGrid(int rows, int cols)
        {
            _columns = cols;
            _rows = rows;
            // Every cell starts null until it is set through the indexer.
            _nodes = new MicroarraySpot[rows, cols];
        }

        public MicroarrayGrid(MicroarraySpot[,] nodes)
        {
            // The given array is kept, not copied, so later writes through the indexer also change
            // the caller's array.
            _columns = nodes.GetLength(1);
            _rows = nodes.GetLength(0);
            _nodes = nodes;
        }

        /// <summary>
        /// The row count is grid.Length and the column count is grid[0].Length, so an empty grid
        /// throws, and every row needs at least as many points as the first row.
        /// </summary>
        public MicroarrayGrid(Point[][] grid, int radius)
            : this(grid.Length, grid[0].Length)
        {
            for (int k = 0; k < _columns; k++)
            {
                for (int m = 0; m < _rows; m++)
                {
                    Point pt = grid[m][k];
                    // Note the argument order: x, y, then column before row, then radius.
                    var node = new MicroarraySpot(pt.X, pt.Y, k, m, radius);
                    _nodes[m, k] = node;
                }
            }
        }

        #region indexer

        /// <summary>
        /// Get cell in row i and column j: 
        /// </summary>
        public MicroarraySpot this[int row, int column]
        {
            get { return _nodes[row, column]; }
            set { _nodes[row, column] = value; }
        }

        #endregion

        /// <summary>
        /// Set the names of each node
        /// </summary>
        public void SetNodeNames(Dictionary<string, object> gridProperties)
        {
            // Without a "nodeProperties" entry, the names are left unchanged.
            if (!gridProperties.ContainsKey("nodeProperties"))
            {
                return;
            }

            object[,] nodeProperties = (object[,])gridProperties["nodeProperties"];
            if (nodeProperties == null)
            {
                return;
            }
            for (int k = 0; k < _columns; k++)
            {
                for (int m = 0; m < _rows; m++)
                {
                    // nodeProperties is indexed [column, row], the reverse of the spot array. Each
                    // entry must be a string array with at least five items, and item 4 is the
                    // name.
                    string[] properties = (string[])nodeProperties[k, m];
                    this[m, k].Name = properties[4];
                }
            }
        }

        public MicroarrayGrid Scale(float scale)
        {
            var xyNodes = new Point[Rows][];
            for (int m = 0; m < Rows; m++)
            {
                xyNodes[m] = new Point[Columns];
                for (int n = 0; n < Columns; n++)
                {
                    // Each center is scaled and truncated: a center (105, 40) at scale 0.5 becomes
                    // (52, 20).
                    xyNodes[m][n].X = (int)(_nodes[m, n].CenterX * scale);
                    xyNodes[m][n].Y = (int)(_nodes[m, n].CenterY * scale);
                }
            }
            // The radius comes from spot [0, 0] only, so a radius of 7 at scale 0.5 becomes 3 for
            // every spot.
            var scaledRadius = (int)(_nodes[0, 0].Radius * scale);

            // The spots are rebuilt from points, so names and Printed flags are not carried over:
            // names become null and Printed becomes true.
            var scaledGrid = new MicroarrayGrid(xyNodes, scaledRadius);

            return scaledGrid;
        }
    }

    /// <summary>
    /// spot data structure
    /// </summary>
    public class MicroarraySpot
    {
        public string Name;
        public int Row;
        public int Column;
        /// <summary>
        /// A square of side 2 * Radius whose top-left corner sits one radius left of and above the
        /// center.
        /// </summary>
        public Rectangle Bound;
        /// <summary>
        /// Changing Radius later keeps Bound where it is, which shifts the computed center.
        /// </summary>
        public int Radius;
        public int CenterX
        {
            get
            {
                return Bound.X + Radius;
            }
            set
            {
                Bound.X = value - Radius;
            }
        }
        public int CenterY
        {
            get
            {
                return Bound.Y + Radius;
            }
            set
            {
                Bound.Y = value - Radius;
            }
        }

        /// Have this spot been printed on the plate or not
        public bool Printed = true;

        /// <summary>
        /// Radius is assigned before the centers because the center setters subtract it. Center
        /// (50, 30) with radius 5 gives Bound (45, 25, 10, 10).
        /// </summary>
        public MicroarraySpot(int centerX, int centerY, int column, int row, int radius)
        {
            Radius = radius;
            Bound = new Rectangle(0, 0, 2 * radius, 2 * radius);
            CenterX = centerX;
            CenterY = centerY;
            Row = row;
            Column = column;
        }
    }
}
