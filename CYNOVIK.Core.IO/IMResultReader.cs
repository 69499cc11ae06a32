/*
 * Copies each record returned by IM3DataReader.GetResultData into a new IMResultData with the same
 * ID, table, data set name and creation value. A null source gives an empty list, never null.
 */
using System.Collections.Generic;

using IM.OldDB;

namespace CYNOVIK.Core.IO {
	public class IMResultReader {
		public IMResultReader() { 
		}

		public static List<IMResultData> GetResultData(string plateID) {
			var originalData = IM3DataReader.GetResultData(plateID);
			var results = new List<IMResultData>();
			if (originalData != null) {
				foreach (var d in originalData) {
					var imr = new IMResultData() {
						DataID = d.DataID,
						Table = d.Table,
						DataSetName = d.DataSetName,
						DataSetCreated = d.DataSetCreated
					};
					results.Add(imr);
				}
			}
			return results;
		}
	}
}
