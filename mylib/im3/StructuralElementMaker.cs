/*
 * Builds square masks of side 2*radius+1 for use as structuring elements, a disc, a full square or
 * a plus-shaped cross, with 1 in Data marking members.
 */
using System;
using im3light;

namespace mylib.im3
{	public class StructuralElementMaker
	{
		public static Image3DStub MakeCircle(int radius)
		{
			// The 0.5 margin widens the disc: with radius 2, (0, 1) lies about 2.24 from the
			// centre and is set, while corners at about 2.83 are not.
			double r = radius + 0.5;
			int centerX = radius;
			int centerY = radius;
			
			int width = 2*radius+1;
			Image3DStub temp = new Image3DStub(width, width, 0, 0);
			
			int pos = 0;
			for(int y = 0; y < width; y++)
			{
				for(int x = 0; x < width; x++)
				{
					temp.Data[pos] = (Math.Sqrt((x-centerX)*(x-centerX) + (y-centerY)*(y-centerY)) < r)? 1.0f: 0.0f;
					pos++;
				}
			}
			return temp;
		}
		
		public static Image3DStub MakeSquare(int radius)
		{
			int width = 2*radius+1;
			Image3DStub temp = new Image3DStub(width, width, 0, 0);
			
			int lgt = temp.Data.Length;
			for(int i = 0; i < lgt; i++)
			{ temp.Data[i] = 1; }
			
			return temp;
		}
		
		public static Image3DStub Make2DCross(int radius, int crossWidth)
		{
			if(crossWidth % 2 == 0)
			{ throw new ArgumentException("[crossWidth] must be odd"); }

			int width = 2*radius+1;
			Image3DStub temp = new Image3DStub(width, width, 0, 0);
			
			// crossWidth/2 rounds down, so radius 3 and crossWidth 3 give bands from index 2 to 4
			// in both directions.
			int horStart = radius - crossWidth/2;
			int horEnd = radius + crossWidth/2;
			
			int pos = 0;
			for(int y = 0; y < width; y++)
			{
				for(int x = 0; x < width; x++)
				{
					if((horStart <= x && x <= horEnd) || (horStart <= y && y <= horEnd))
					{ temp.Data[pos] = 1; }
					
					pos++;
				}
			}
			return temp;
		}
	}
}
