/*
 * Builds red-to-green-to-blue color lookup tables as three byte arrays (red, green, blue), each
 * indexed from 0 up to the last breakpoint. Five breakpoints split the indices into a solid red
 * band, then linear ramps that raise green, lower red, raise blue and lower green, so the scale
 * ends on pure blue. MakeRGBColorScale2 repeats the construction with the solid red band fixed at
 * zero width.
 */
using System;

namespace Algorithms.ColorScaling
{
    public class ColorScaler
    {
        public static byte[][] MakeRGBColorScale(
            int red, int redGreen, int green, int greenBlue, int blue)
        {
            // Breakpoints must be non-decreasing and redGreen nonzero; equal neighbours make an
            // empty band whose loop never runs, so its infinite slope is never used.
            if (red > redGreen || 
				redGreen > green || 
				green > greenBlue || 
				greenBlue > blue ||
				redGreen==0)
            {

                throw new ArgumentException(
                    "The intervals for the palette are incorrect."
                    );
            }
            // Each channel array has blue+1 entries; with red at zero or above, no loop writes
            // index 0, so it stays black (0,0,0).
            byte[][] ret = new byte[3][];
            for (int i = 0; i < 3; i++)
                ret[i] = new byte[blue+1];

            float slope;

            for (int i = 1; i <= red; ++i)
            {
                ret[0][i] = 255;
                ret[1][i] = 0;
                ret[2][i] = 0;
            }

            // Green ramps up over red+1..redGreen; the 0.1 added before the truncating byte cast
            // stops a product landing just under a whole number, such as the endpoint 255, from
            // dropping a step. Example: red=2, redGreen=4 gives slope 127.5, so index 3 gets 127
            // and index 4 gets 255.
            slope = 255.0f / (redGreen - red);
            for (int i = red + 1; i <= redGreen; ++i)
            {
                ret[0][i] = 255;
                ret[1][i] = (byte)(slope * (i - red) + 0.1);
                ret[2][i] = 0;
            }

            slope = 255.0f / (green - redGreen);
            // Red falls from 255 across this band: at i=green the value is -255+255.1, which
            // truncates to 0.
            float intercept = -255.0f / (green - redGreen);
            for (int i = redGreen + 1; i <= green; ++i)
            {
                ret[0][i] = (byte)(intercept * (i - redGreen) + 255.1);
                ret[1][i] = 255;
                ret[2][i] = 0;
            }

            slope = 255.0f / (greenBlue - green);
            for (int i = green + 1; i <= greenBlue; ++i)
            {
                ret[0][i] = 0;
                ret[1][i] = 255;
                ret[2][i] = (byte)(slope * (i - green) + 0.1);
            }
            
            // Green falls to 0 at index blue, so the last entry is pure blue.
            intercept = -255.0f / (blue - greenBlue);
            for (int i = greenBlue + 1; i <= blue; ++i)
            {
                ret[0][i] = 0;
                ret[1][i] = (byte)(intercept * (i - greenBlue) + 255.1);
                ret[2][i] = 255;
            }
            return ret;
        }
        public static byte[][] MakeRGBColorScale2(
            int redGreen, int green, int greenBlue, int blue)
        {
			// With red fixed at 0 there is no solid red band and the green ramp starts at index 1;
			// the result matches MakeRGBColorScale called with red = 0.
			int red = 0;
            if (redGreen == 0 || red > redGreen || redGreen > green || green > greenBlue || greenBlue > blue)
            {

                throw new ArgumentException(
                    "The intervals for the palette are incorrect."
                    );
            }
            byte[][] ret = new byte[3][];
            for (int i = 0; i < 3; i++)
                ret[i] = new byte[blue + 1];

            float slope;


            slope = 255.0f / (redGreen - red);
            for (int i = red + 1; i <= redGreen; ++i)
            {
                ret[0][i] = 255;
                ret[1][i] = (byte)(slope * (i - red) + 0.1);
                ret[2][i] = 0;
            }

            slope = 255.0f / (green - redGreen);
            float intercept = -255.0f / (green - redGreen);
            for (int i = redGreen + 1; i <= green; ++i)
            {
                ret[0][i] = (byte)(intercept * (i - redGreen) + 255.1);
                ret[1][i] = 255;
                ret[2][i] = 0;
            }

            slope = 255.0f / (greenBlue - green);
            for (int i = green + 1; i <= greenBlue; ++i)
            {
                ret[0][i] = 0;
                ret[1][i] = 255;
                ret[2][i] = (byte)(slope * (i - green) + 0.1);
            }

            intercept = -255.0f / (blue - greenBlue);
            for (int i = greenBlue + 1; i <= blue; ++i)
            {
                ret[0][i] = 0;
                ret[1][i] = (byte)(intercept * (i - greenBlue) + 255.1);
                ret[2][i] = 255;
            }
            return ret;
        }
    }
}
