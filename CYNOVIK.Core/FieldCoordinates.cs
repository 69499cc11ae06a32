/*
 * Plain holder that locates one imaging field by plate name, row, column and field number.
 */
namespace CYNOVIK.Core
{
    public class FieldCoordinates
    {
        public string PlateName;
        public int Row;
        public int Column;
        public int Field;
    }
}
