/*
 * Wraps a DataTable of results with an ID, a data set name and a creation time. The constants give
 * the default column positions: plate 0, column 1, row 2, and features from 3 onward.
 */
using System;
using System.Data;

namespace CYNOVIK.Core
{
    public class IMResultData
    {
        public string DataID { get; set; }
        public DataTable Table { get; set; }

        public string DataSetName { get; set; }
        public DateTime DataSetCreated { get; set; }
        public const int DEFAULT_PLATE_COLUMN_INDEX = 0;
        public const int DEFAULT_COLUMN_COLUMN_INDEX = 1;
        public const int DEFAULT_ROW_COLUMN_INDEX = 2;
        public const int DEFAULT_FIRST_FEATURE_INDEX = 3;
    }
}
