/*
 * Holds a circle marker as an integer center point and a radius.
 */
using System.Drawing;

namespace mylib
{
    public struct CircleMarker
    {
        public Point point;
		public int radius;
		
	    public CircleMarker(int x, int y, int r)
	    {
	    	point = new Point(x, y);
	    	radius = r;
	    }
    }
}
