/*
 * Maps well class names to display colors, and returns gray for any other name.
 */
using System.Windows.Media;

namespace CYNOVIK.Core
{
    public class WellClassColors
    {
        /// <summary>
        /// These are public static fields, not readonly, so any code can replace them. They differ
        /// from the colors stored on the WellClasses objects.
        /// </summary>
        public static Color Negative = Colors.LightPink;
        public static Color Positive = Colors.LightGreen;
        public static Color Compound = Colors.SkyBlue;
        public static Color Empty = Colors.Transparent;
        public static Color Undefined = Colors.Gray;

        /// <summary>
        /// Compares against the names in WellClasses, so "Positive" gives LightGreen, while
        /// "Undefined" or null gives Gray.
        /// </summary>
        public static Color GetColor(string name)
        {
            if (name == WellClasses.Positive.Name) return Positive;
            if (name == WellClasses.Negative.Name) return Negative;
            if (name == WellClasses.Empty.Name) return Empty;
            if (name == WellClasses.Compound.Name) return Compound;
            return Undefined;
        }
    }
}
