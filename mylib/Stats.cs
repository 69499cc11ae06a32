using System;
using System.Collections.Generic;

namespace mylib
{
    /// <summary>
    /// Store statistical values
    /// </summary>
	[Serializable]
    public class Stats
    {
        public float Min;
        public float Max;
        public float Mean;
        public float Median;
        public float Variance;
        public float Total;
        public List<float> Data = new List<float>();
                
        /// <summary>
        /// Column order must match GetStatsString: Variance comes before Median, unlike the field
        /// order.
        /// </summary>
        public string Header = "Min\tMax\tMean\tVariance\tMedian\tTotal";
		
		public string GetStatsHeader()
		{
			return Header;
		}

		/// <summary>
		/// append an additional column of data to the saved data
		/// </summary>
		/// <param name="value">value to be saved</param>
		/// <param name="name">name of the value</param>
		public void AppendData(float value, string name)
		{
			Data.Add(value);
			// Each call adds one value and one header column, keeping Header and Data the same
			// length.
			Header += "\t" + name;
		}
		
		public string GetStatsString()
		{
			// Uses the current culture, so the decimal separator depends on the machine.
			string ret = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", Min, Max, Mean, Variance, Median, Total);
			for (int i = 0; i < Data.Count; i++)
				ret += "\t" +  Data[i];
			return ret;
		}
    }
}
