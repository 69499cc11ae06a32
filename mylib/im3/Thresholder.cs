/*
 * Derives intensity thresholds that split values into classes by several methods. These are
 * k-means on raw values or on a weighted histogram, a histogram-splitting scheme that calls the
 * histogram k-means, fuzzy c-means, and a Gaussian-mixture EM that labels each value. The
 * raw-value k-means and the fuzzy c-means sort their final centres and place each threshold
 * halfway between neighbours. Two SelectK helpers run the raw-value k-means over a range of class
 * counts and pick one. One compares histogram peaks at the centres with the thresholds; the other
 * matches the lowest threshold to a given value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mylib.im3
{	
	using mylib;

	public class Thresholder
	{
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		
        public static float[] GetKmeansThresholds(float[] data, int classes)
        {
			// One-dimensional k-means; classes must be at least 2, since the thresholds array has
			// classes-1 slots and the initial spacing divides by classes-1. Iteration stops once
			// the summed absolute centre movement falls to 1e-7.
			float minError = 0.0000001F;
            float minValue = Statistics.Min(data);
            float maxValue = Statistics.Max(data);
            float error = Single.MaxValue;
            float[] clu = new float[classes];
            float[] cluPrev = new float[classes];
            float[] cluCount = new float[classes];
            float[] cluVal = new float[classes];
            float[] threshs = new float[classes - 1];
            int cl;

            for (cl = 0; cl < clu.Length; cl++) //Set the initial centers
            {
                // Initial centres are spread evenly from min to max; min 0, max 10 and 3 classes
                // give 0, 5 and 10.
                clu[cl] = minValue + cl * (maxValue - minValue) / (classes - 1);
            }
            while (error > minError)
            {
                error = 0;
                Array.Clear(cluCount, 0, cluCount.Length);
                Array.Clear(cluVal, 0, cluVal.Length);
				foreach(float currVal in data)
				{
                    float currErr = Math.Abs(currVal - clu[0]);
                    int best = 0;
                    for (int cl2 = 1; cl2 < classes; cl2++)
                    {
                        // Strict < keeps the lower-numbered centre on a tie.
                        if (Math.Abs(currVal - clu[cl2]) < currErr)
                        {
                            currErr = Math.Abs(currVal - clu[cl2]);
                            best = cl2;
                        }
                    }
                    cluVal[best] += currVal;
                    cluCount[best]++;
				}
				
                for (cl = 0; cl < classes; cl++)
                {
                    cluPrev[cl] = clu[cl];
                    // A centre that received no values keeps its previous position instead of
                    // dividing by zero.
                    clu[cl] = cluCount[cl] > 0 ? cluVal[cl] / cluCount[cl] : cluPrev[cl];
                    error += Math.Abs(cluPrev[cl] - clu[cl]);
                }
            }
            Array.Sort(clu);
            for (cl = 1; cl < classes; cl++)
            {
                // Each threshold is the midpoint of two neighbouring sorted centres: centres 2 and
                // 8 give 5.
                threshs[cl - 1] = (clu[cl - 1] + clu[cl]) / 2;
            }
            return threshs;
        }
        
		/// <summary>
		/// Same iteration as the overload above, but the centres are also handed back through the
		/// out parameter, sorted ascending.
		/// </summary>
		public static float[] GetKmeansThresholds(float[] data, int classes, out float[] centers)
        {
			float minError = 0.0000001F;
            float minValue = Statistics.Min(data);
            float maxValue = Statistics.Max(data);
            float error = Single.MaxValue;
            centers = new float[classes];
            float[] cluPrev = new float[classes];
            float[] cluCount = new float[classes];
            float[] cluVal = new float[classes];
            float[] threshs = new float[classes - 1];
            int cl;

            for (cl = 0; cl < centers.Length; cl++) //Set the initial centers
            {
                centers[cl] = minValue + cl * (maxValue - minValue) / (classes - 1);
            }
            while (error > minError)
            {
                error = 0;
                Array.Clear(cluCount, 0, cluCount.Length);
                Array.Clear(cluVal, 0, cluVal.Length);
				foreach(float currVal in data)
				{
                    float currErr = Math.Abs(currVal - centers[0]);
                    int best = 0;
                    for (int cl2 = 1; cl2 < classes; cl2++)
                    {
                        if (Math.Abs(currVal - centers[cl2]) < currErr)
                        {
                            currErr = Math.Abs(currVal - centers[cl2]);
                            best = cl2;
                        }
                    }
                    cluVal[best] += currVal;
                    cluCount[best]++;
				}
				
                for (cl = 0; cl < classes; cl++)
                {
                    cluPrev[cl] = centers[cl];
                    centers[cl] = cluCount[cl] > 0 ? cluVal[cl] / cluCount[cl] : cluPrev[cl];
                    error += Math.Abs(cluPrev[cl] - centers[cl]);
                }
            }
            Array.Sort(centers);
            for (cl = 1; cl < classes; cl++)
            {
                threshs[cl - 1] = (centers[cl - 1] + centers[cl]) / 2;
            }
            return threshs;
        }
		
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		public static float[] GetKmeansThresholds(float[] histX, float[] histP, int classes, int start = 0, int end = 0)
		{
			// Weighted k-means over bins start..end, where histX holds bin positions and histP
			// their weights; end 0 is read as the last bin, so a range ending at bin 0 cannot be
			// requested.
			int len = histX.Length;
			
			if(end == 0)
			{ end = len - 1; }
			
			float worldmin = histX[start];
			float worldmax = histX[end];
			
			
			//initialize classes
			float step = (worldmax - worldmin) / (classes + 1);
			// Centres start inside the range, spaced by (max-min)/(classes+1): positions 0 to 9
			// with 2 classes give centres 3 and 6.
			float[] m = new float[classes];
			for(int i = 0; i < classes; i++)
			{	m[i] = worldmin + step * (i + 1); }
			
			//loop until convergence
			float total_diff = Single.MaxValue;
			// Convergence limit on the Euclidean distance between successive centre vectors.
			float thr = 0.01f;
			
			while(total_diff > thr)
			{	
				//arrays to store accumulator variables
				float[] group_sum = new float[classes];
				float[] hist_sum = new float[classes];
				float[] temp;
				
				//classify each point into the closest group
				for(int i = start; i <= end; i++)
				{
					//get distances
					temp = NumericUtils.Sub(m, histX[i]);
					temp = NumericUtils.Abs(temp);
					
					//find index of closest
					int ind = Statistics.IndexOfMin(temp);
					
					//accumulate value and frequency				
					group_sum[ind] += histX[i] * histP[i];
					// Each bin adds its position times its weight, so a centre becomes the
					// weighted mean of the bins nearest to it.
					hist_sum[ind] += histP[i];
				}
				
				//calculate new centers
				float[] prev = (float[])m.Clone();
				for(int i = 0; i < classes; i++)
				{
					// A centre with zero total weight stays where it is.
					if(hist_sum[i] != 0)
					{ m[i] = group_sum[i] / hist_sum[i]; }
				}
				
				//calculate change
				total_diff = NumericUtils.EuclidianDistance(m, prev);
			}
			
			//declare array for thresholds
			float[] ths = new float[classes - 1];
			
			//initialize thresholds to minimum distances
			for(int i = start; i <= end; i++)
			{
				//get distances
				float offset = histX[i];
				
				float[] temp = NumericUtils.Sub(m, offset);
				temp = NumericUtils.Abs(temp);
				
				int ind = Statistics.IndexOfMin(temp);
				// Bins are scanned upward, so ths[ind] ends as the highest bin whose nearest
				// centre is ind; bins nearest the last centre set nothing, and a slot never
				// reached stays 0.
				if(ind < ths.Length)
				{ ths[ind] = offset; }
			}
			
			return ths;
		}
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		
		public static float[] GetAGMCThresholds(float[][] img, float sigma, float w)
		{
			// Adaptive thresholds over a 256-step histogram. A set of bin positions is repeatedly
			// narrowed toward its dominant peak by two-class histogram k-means, and the ends of
			// the narrowed set are recorded. The process then repeats on the bins peeled off,
			// while any of them is at least w times the mean bin height.
			float minValue = Statistics.Min(img);
			float maxValue = Statistics.Max(img);
			
			//values from histogram
			float[] hist_x = NumericUtils.Sequence(minValue, maxValue, (maxValue - minValue) / 256f);
			int[] hist = Statistics.MakeHistogram(Conversion.ToVector(img), hist_x);
			float[] hist_y = NumericUtils.NormalizeL1(hist);
			
			//stop if ranges become smaller than 10% of total
			double rangeStop = (maxValue - minValue) * 0.1;
			
			//middle points from histogram
			hist_x = NumericUtils.Middles(hist_x);;
			// range holds the bin positions still under consideration; bins are identified by
			// their float position, so lookups rely on exact matches with hist_x values.
			HashSet<float> range = new HashSet<float>(hist_x);
			
			//average height
			float avg = w * Statistics.Mean(hist_y);
			
			//declare thresholds
			List<float> ths = new List<float>();
			
			float nextMax;
			
			//segment into dark and light segments until all are uniform
			do
			{
				// Snapshot of the region before narrowing; the bins removed during this pass
				// become the next region.
				HashSet<float> prevRange = new HashSet<float>(range);
				
				while(true)
				{
					//fill points
					float[] hist_temp = new float[hist_x.Length];
					
					//get start and end
					int start = hist_x.Length;
					int end = 0;
					
					for(int i = 0; i < hist_x.Length; i++)
					{
						if(range.Contains(hist_x[i]))
						{
							// Bins outside range stay 0 in hist_temp, so the k-means and peak
							// searches below see only the current region.
							hist_temp[i] = hist_y[i];
							
							if(start > i)
							{ start = i; }
							
							if(end < i)
							{ end = i; }
						}
					}
					
					// Narrowing stops when the region is empty or spans less than a tenth of the
					// full value range.
					if(end < start || hist_x[end] - hist_x[start] < rangeStop)
					{
						break;
					}
					
					//find thresholds
					float[] temp2 = GetKmeansThresholds(hist_x, hist_temp, 2, start, end);
					
					// The split is a histX value written by the histogram k-means, so its index is
					// found by exact lookup.
					int index = Array.IndexOf(hist_x, temp2[0]);
					int minIndex = Statistics.IndexOfMax(hist_temp, 0, index);
					int maxIndex = Statistics.IndexOfMax(hist_temp, index + 1, hist_x.Length - 1);
					
					//continue if maximums are near
					float height = Math.Abs(hist_temp[minIndex] - hist_temp[maxIndex]);
					
					// If the highest bins on either side of the split differ in height by no more
					// than sigma, the region counts as uniform.
					if(height <= sigma)
					{
						break;
					}
					
					//remove points
					int globalIndex = Statistics.IndexOfMax(hist_temp);
					
					// Keep the side holding the global peak: bins below the split are dropped when
					// the peak lies above it, otherwise bins above it are dropped.
					if(globalIndex > index)
					{
						for(int i = 0; i < index; i++)
						{ range.Remove(hist_x[i]); }
					}
					else
					{
						for(int i = hist_x.Length - 1; i > index; i--)
						{ range.Remove(hist_x[i]); }
					}
				}
				
				//add thresholds
				if(!ths.Contains(range.ElementAt(0)))
				{ ths.Add(range.ElementAt(0)); }
				
				// Together with the check above, the first and last elements of range in
				// enumeration order are recorded as thresholds, skipping values already present.
				if(!ths.Contains(range.ElementAt(range.Count - 1)))
				{ ths.Add(range.ElementAt(range.Count - 1)); }
				
				//add new points to range
				prevRange.ExceptWith(range);
				// The next region is the bins present at the start of this pass but removed by the
				// narrowing.
				range = prevRange;
				
				//analyse next heights
				nextMax = 0;
				
				foreach(float r in range)
				{
					int tempIndex = Array.IndexOf(hist_x, r);
					
					// nextMax is the tallest bin of the next region; with w 1 the outer loop
					// repeats while it reaches the mean histogram height.
					if(nextMax < hist_y[tempIndex])
					{ nextMax = hist_y[tempIndex]; }
				}
			}
			while(nextMax >= avg);
			
			return ths.ToArray();
		}
		
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		public static float[] GetFuzzyCmeansThresholds(float[] VectData, int classes, float m)
		{
			// Fuzzy c-means with fuzzifier m, which must exceed 1 because memberships use the
			// exponent 1/(m-1); it stops when the mean absolute change of the centres is at most
			// 0.05.
			int cluster_nb = classes; // nombre de Clusters
			int Num_Pts = VectData.Length; //size of data
			float[] VectCenters = new float[cluster_nb];
			float[] VectCentersPrec = new float[cluster_nb];
			float error = 0.05F;
			float[] Vectths = new float[cluster_nb - 1];
			float minValue = Statistics.Min(VectData);
            float maxValue = Statistics.Max(VectData);
			int cl;
			
			for(cl = 0; cl < VectCenters.Length; cl++) //Set the intial centers
            {
                VectCenters[cl] = minValue + cl * (maxValue - minValue) / (classes - 1);
            }
			
			// U[j][i] is the membership of value i in cluster j.
			float[][] U = new float[cluster_nb][]; //matrix of size cluster_nb * Num_Pts
			for(cl = 0; cl < cluster_nb; cl++)
			{
				U[cl] = new float[Num_Pts];
			}
			
			//Initialize the U matrix
			int i;
			for(i = 0; i < VectData.Length; i++)
			{
				int j;
				for(j = 0; j < VectCenters.Length; j++)
				{
					// Initial memberships come from the evenly spaced starting centres.
					U[j][i] = Compute_u_i_k(VectCenters, VectData, m, j, i);
				}
			}
			
			Array.Copy(VectCenters, VectCentersPrec, VectCenters.Length);
			float maxerror = Single.MaxValue;
			while(maxerror > error)
			{
				// Each pass first moves the centres using the current U, then recomputes U from
				// the moved centres.
				ComputeU(U, VectCenters, VectData, m);
				//Update Error Max:
				maxerror = 0;
				for(int k = 0; k < cluster_nb; k++)
				{
					maxerror = maxerror + Math.Abs(VectCentersPrec[k] - VectCenters[k]);
				}
				maxerror = maxerror / cluster_nb;
				//Update VectCentersPrec
				Array.Copy(VectCenters, VectCentersPrec, VectCenters.Length);
			}
			
			Array.Sort(VectCenters);
            for (int j = 1; j < classes; j++)
            {
                Vectths[j - 1] = (VectCenters[j - 1] + VectCenters[j]) / 2;
            }
            return Vectths;
		}
		
		/// <summary>
		/// New centre j is the mean of the values weighted by their membership in j raised to m.
		/// </summary>
		private static float ComputeCj(float[][] U, float[] VectCenters, float[] VectData, float m, int j)
		{
			float cj = 0;
			float denom = 0;
			{
                float temp;
                for(int i = 0; i < VectData.Length; i++)
                {
                    temp = (float)Math.Pow(U[j][i], m);
                    cj = cj + temp * VectData[i];
                    denom = denom + temp;
                }
            }
            cj = cj / denom;
            return cj;
        }
		
		
		/// <summary>
		/// Membership of value k in cluster i is 1 / sum over j of (d_ik² / d_jk²)^(1/(m-1)), d
		/// being the distance to a centre; with m 2, value 3 and centres 0 and 4 this gives 0.1 for
		/// centre 0 and 0.9 for centre 4.
		/// </summary>
		private static float Compute_u_i_k(float[] VectCenters, float[] VectData, float m, int i, int k)
		{
			float u_i_k = 0;
            float numerator = 0;
            float denom = 0;
            float temp = 0;
            numerator = (VectData[k] - VectCenters[i]) * (VectData[k] - VectCenters[i]);
            for(int j = 0; j < VectCenters.Length; j++)
            {
                denom = (VectData[k] - VectCenters[j]) * (VectData[k] - VectCenters[j]);
                // A value sitting exactly on centre j contributes a ratio of 1 instead of dividing
                // by zero.
                if(denom != 0)
                    temp = numerator / denom;
                else
                    temp = 1;
                temp = (float)Math.Pow(temp, (1 / (m - 1)));
                u_i_k = u_i_k + temp;
            }
            u_i_k = 1 / u_i_k;
            return u_i_k;
        }
		
		private static void ComputeU(float[][] U, float[] VectCenters, float[] VectData, float m)
		{
			//UPDATE
            for(int j = 0; j < VectCenters.Length; j++)
            {
                VectCenters[j] = ComputeCj(U, VectCenters, VectData, m, j);
            }
            
			//Update U Matrix
            for(int i = 0; i < VectData.Length; i++)
            {
                for(int j = 0; j < VectCenters.Length; j++)
                {
                    U[j][i] = Compute_u_i_k(VectCenters, VectData, m, j, i);
                }
            }
        }
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		public static class ExpectationMaximization
		{
			/// <summary>
			/// For faster thresholding
			/// </summary>
			private static int samplenum;
			private static int[] sampleDistributions;
			/// <summary>
			/// Working state shared through static fields by all EM calls:
			/// probabilityDistribution[i, x] is the share of sample x given to class i, and each
			/// private EM call reallocates these arrays.
			/// </summary>
			private static double[,] probabilityDistribution;
			private static double[] mean;
			private static double[] sigma;
			
			/// <summary>
			/// E-step: evaluates each class's Gaussian density at every sample and divides by the
			/// per-sample total, with no per-class mixing weight, so classes count equally.
			/// </summary>
			static void estimateMatchingProbs(float[] sdata, int numberofclasses, double[] sig1, double[] mue1)
			{
				int x;
				double[] sum = new double[samplenum];
				
				for(int i = 0; i < numberofclasses; i++)
				{
					double products = (SQRT_2PI_1) / sig1[i];
					double weights = 1 / (2 * sig1[i] * sig1[i]);
					
					for(x = 0; x < samplenum; x++)
					{
						double temp = sdata[x] - mue1[i];
						probabilityDistribution[i, x] = products * System.Math.Exp(-weights * temp * temp);
						sum[x] = sum[x] + probabilityDistribution[i, x];
					}
				}
				
				for(int i = 0; i < numberofclasses; i++)
				{
					for(x = 0; x < samplenum; x++)
					{ probabilityDistribution[i, x] /= sum[x]; }
				}
			}
			
			
			/// <summary>
			/// M-step: each class takes the responsibility-weighted mean and sqrt(E[x²] - mean²) as
			/// its sigma; the mean and sigma fields are overwritten and the summed squared changes
			/// returned as the convergence measure.
			/// </summary>
			static double estimateDistributionParameter(float[] data, int numberofclasses)
			{
				double[] mueTemp = new double[numberofclasses];
				double[] sigmaTemp = new double[numberofclasses];
				double[] weightTemp = new double[numberofclasses];
				
				double difference = 0;
				for(int i = 0; i < numberofclasses; i++)
				{
					for(int x = 0; x < samplenum; x++)
					{
						mueTemp[i] = mueTemp[i] + probabilityDistribution[i, x] * data[x];
						sigmaTemp[i] = sigmaTemp[i] + probabilityDistribution[i, x] * data[x] * data[x];
						weightTemp[i] = weightTemp[i] + probabilityDistribution[i, x];
					}
				}
				for(int i = 0; i < numberofclasses; i++)
				{
					mueTemp[i] = mueTemp[i] / weightTemp[i];
					sigmaTemp[i] = System.Math.Sqrt(sigmaTemp[i] / weightTemp[i] - mueTemp[i] * mueTemp[i]);
					
					double tempdm = sigma[i] - sigmaTemp[i];
					double tempds = mean[i] - mueTemp[i];
					
					difference = difference + tempdm * tempdm + tempds * tempds;
					
					mean[i] = mueTemp[i];
					sigma[i] = sigmaTemp[i];
				}
				return difference;
			}
			
			public static void EM(float[] data, float[] outData, out double[] mue1, out double[] sig1, int NumberOfClasses, int numberofiterations)
			{
				float m_3DImageY_Max = Statistics.Max(data);
				float m_3DImageY_Min = Statistics.Min(data);
				float std = Statistics.StdDev(data);
				
				mue1 = new double[NumberOfClasses];
				sig1 = new double[NumberOfClasses];
				
				float intervals = 0;
				
				intervals = (m_3DImageY_Max - m_3DImageY_Min) / NumberOfClasses;
				
				for(int i = 0; i < NumberOfClasses; i++)
				{
					// Initial means sit at the top of each equal interval: min 0, max 9 and 3
					// classes give 3, 6 and 9; every sigma starts at the data's standard
					// deviation.
					mue1[i] = m_3DImageY_Min + (i + 1) * intervals;
				}
				
				double increment1 = mue1[1] - mue1[0];
				
				for(int i = 0; i < NumberOfClasses; i++)
				{
					sig1[i] = std;
				}
				
				// Each run iterates to convergence and writes its means and sigmas back into mue1
				// and sig1, so each later run starts from the previous result.
				for(int i = 0; i < numberofiterations; i++)
				{ EM(data, outData, mue1, sig1, NumberOfClasses); }
			}
			
			
			/// <summary>
			/// Copies the parameters into the static fields, alternates E and M steps until the
			/// summed squared change is at most 1e-7, copies them back, then labels the data.
			/// </summary>
			private static void EM(float[] data, float[] outData, double[] mue1, double[] sig1, int NumberOfClasses)
			{
				samplenum = data.Length;
				mean = new double[NumberOfClasses];
				sigma = new double[NumberOfClasses];
				
				sampleDistributions = new int[samplenum];
				probabilityDistribution = new double[NumberOfClasses, samplenum];
				
				for(int i = 0; i < NumberOfClasses; i++)
				{
					mean[i] = mue1[i];
					sigma[i] = sig1[i];
				}
				
				double difference;
				int ite = 0;
				do
				{
					estimateMatchingProbs(data, NumberOfClasses, sigma, mean);
					difference = estimateDistributionParameter(data, NumberOfClasses);
					ite++;
				}
				while(difference > 0.0000001);
				
				for(int i = 0; i < NumberOfClasses; i++)
				{
					mue1[i] = mean[i];
					sig1[i] = sigma[i];
				}
				
				for(int i = 0; i < data.Length; i++)
				{
					int classTemp = 0;
					double max = Double.MinValue;
					
					for(int x = 0; x < NumberOfClasses; x++)
					{
						// Each value gets the class whose Gaussian density is highest at it;
						// outData receives the class number and must be at least as long as data.
						double value = (data[i] - mean[x]) / sigma[x];
						double result = (1 / (System.Math.Sqrt(2 * System.Math.PI) * sigma[x])) * System.Math.Exp(-0.5 * value * value);
						
						if(result > max)
						{
							max = result;
							classTemp = x;
						}
					}
					
					outData[i] = classTemp;
				}
			}
			
			/// <summary>
			/// Squareroot constant of 2*Pi
			/// </summary>
			static double SQRT_2PI_1 = 1 / Math.Sqrt(2 * Math.PI);
		}
		//--------------------------------------------------------------------------
		public static int SelectK(float[][] img, int minK, int maxK)
		{
			// For each k from minK to maxK, compares the mean histogram height at the k-means
			// centres with that at the thresholds and returns the k with the largest ratio,
			// favouring centres on peaks and thresholds in valleys; minK must be at least 2 so
			// each k has a threshold.
			float[] data = Conversion.ToVector(img);
			float max = Statistics.Max(data);
			float hr = max / 1000;
			// Histogram steps of max/1000 starting at 0, so the positions c/hr below assume values
			// at or above 0.
			int[] h1 = Statistics.MakeHistogram(data, NumericUtils.Sequence(0, max, hr));
			List<float> Vinter = new List<float>();
			List<float> tresh = new List<float>();
			List<float> indices = new List<float>();

			for(int k = minK; k <= maxK; k++)
			{
				float[] centers;
				float[] t1 = GetKmeansThresholds(data, k, out centers);
				float V = 0;
				foreach(float c in centers)
				{
					float exactpos = c / hr;
					int lowerpos = (int)exactpos;
					float a = (c - lowerpos * hr) / hr; //lower pos fraction
					float b = 1- a;
					// Linear interpolation between bins lowerpos and lowerpos+1: with hr 1, c 2.5
					// gives half of h1[2] plus half of h1[3].
					V = V + (b * h1[lowerpos]) + (a * h1[lowerpos + 1]);
				}
				Vinter.Add(V / centers.Length);
				float V1 = 0;
				foreach(float c1 in t1)
				{
					float exactpos1 = c1 / hr;
					int lowerpos1 = (int)exactpos1;
					float a1 = (c1 - lowerpos1 * hr) / hr;
					float b1 = 1 - a1;
					V1 = V1 + (b1 * h1[lowerpos1]) + (a1 * h1[lowerpos1 + 1]);
				}
				V1 = V1 / t1.Length;
				tresh.Add(V1);
				indices.Add(Vinter[Vinter.Count - 1] / tresh[tresh.Count - 1]);
			}
			// minIndex holds the position of the largest ratio; adding minK turns it back into a
			// class count.
			int minIndex = Statistics.IndexOfMax(indices.ToArray());
			
			return minIndex + minK;
		}
		//--------------------------------------------------------------------------
		//Kmeans
		public static int SelectK(float[][] img, float segmThr, int minK, int maxK)
		{
			// Returns the class count whose lowest k-means threshold lies closest to segmThr;
			// strict < keeps the smaller k on ties.
			float[] data = Conversion.ToVector(img);
			int mini = 0;
			// The starting bound is the sample count, so only differences below it count; if none
			// does, mini stays 0 and minK is returned.
			float t = data.Length;
			for(int k = minK; k <= maxK; k++)
			{
				float[] t1 = GetKmeansThresholds(data, k);
				float tl = Math.Abs(t1[0] - segmThr);
				if(tl < t)
				{
					t = tl; mini = k;
				}
	        }
	        if(mini <= 0)
	        {
	            return minK;
	        }
	        else
	        {
	            return mini;
	        }
		}
	}
}
