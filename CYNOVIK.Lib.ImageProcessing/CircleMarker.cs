using System.Drawing;


namespace CYNOVIK.Lib.ImageProcessing
{
    /// <summary>
    /// 円を表すstructure。
    /// </summary>
    public struct CircleMarker
    {
        /// <summary>
        /// 円の中心座標
        /// </summary>
        public Point point;
        /// <summary>
        /// 円半径
        /// </summary>
        public int radius;

        /// <summary>
        /// x and y give the circle's centre, not a corner; r is stored as given.
        /// </summary>
        public CircleMarker(int x, int y, int r)
        {
            point = new Point(x, y);
            radius = r;
        }
    }
}
