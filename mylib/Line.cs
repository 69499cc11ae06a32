/*
 * Holds a line segment from start to end in integer coordinates, with a float width.
 */
using System.Drawing;

namespace mylib
{
    public struct Line
    {
		public Point start;
		public Point end;

		public float width;

		public Line(int startX, int startY, int endX, int endY, float w)
		{
			start = new Point(startX, startY);
			end = new Point(endX, endY);
			width = w;
		}
    }
}
