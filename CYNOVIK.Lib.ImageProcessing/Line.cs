using System.Drawing;


namespace CYNOVIK.Lib.ImageProcessing
{
    /// <summary>
    /// 線を表すstructure。
    /// </summary>
    public struct Line
    {
        /// <summary>
        /// 線の始点の座標
        /// </summary>
        public Point start;
        /// <summary>
        /// 線の終点の座標
        /// </summary>
        public Point end;
        /// <summary>
        /// 線の幅
        /// </summary>
        public float width;

        /// <summary>
        /// Width is a float while both endpoints are whole pixel coordinates; w is stored
        /// unchanged.
        /// </summary>
        public Line(int startX, int startY, int endX, int endY, float w)
        {
            start = new Point(startX, startY);
            end = new Point(endX, endY);
            width = w;
        }
    }
}
