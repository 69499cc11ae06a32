using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Lib.Mathematics.Statistics;

namespace CYNOVIK.Lib.Mathematics
{
	/// <summary>
	/// This class implements most common operations on one-dimensional arrays (vectors).
	/// </summary>
	public static class Vector
	{
		// ---==== Binary operations ====---

		/// <summary>
		/// Adds two vectors
		/// </summary>
		/// <param name="v">first vector</param>
		/// <param name="v2">second vector</param>
		/// <returns>result of element-wise sum of the two vectors</returns>
		public static float[] Add(float[] v, float[] v2)
		{
			// The length comes from v, so v2 must be at least as long and any extra elements of v2
			// are ignored. The other element-wise overloads follow the same rule.
			var result = new float[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] + v2[i];
			}
			return result;
		}
		public static int[] Add(int[] v, int[] v2)
		{
			var result = new int[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] + v2[i];
			}
			return result;
		}
		public static void AddInplace(float[] v, float[] v2)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] += v2[i];
			}
		}
		public static void AddInplace(double[] v, double[] v2)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] += v2[i];
			}
		}
		public static void AddInplace(double[] v, double val)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] += val;
			}
		}

		/// <summary>
		/// Adds a number to each element of a vector
		/// </summary>
		/// <param name="input">first vector</param>
		/// <param name="number">number added to each element of input</param>
		/// <returns>result of element-wise sum with a number</returns>
		public static float[] Add(float[] input, float number)
		{
			var res = new float[input.Length];
			for (var i = 0; i < input.Length; i++)
			{
				res[i] = input[i] + number;
			}
			return res;
		}
		public static int[] Add(int[] input, int number)
		{
			var res = new int[input.Length];
			for (var i = 0; i < input.Length; i++)
			{
				res[i] = input[i] + number;
			}
			return res;
		}
		public static double[] Sub(double[] v1, double[] v2)
		{
			var result = new double[v1.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = v1[i] - v2[i];
			return result;
		}
		public static double[] Sub(double v1, double[] v2)
		{
			var result = new double[v2.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = v1 - v2[i];
			return result;
		}

		public static float[] Sub(float v1, float[] v2)
		{
			var result = new float[v2.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = v1 - v2[i];
			return result;
		}
		public static float[] Sub(float[] v1, float[] v2)
		{
			var result = new float[v1.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = v1[i] - v2[i];
			return result;
		}
		public static float[] Sub(this float[] v1, float v2)
		{
			var result = new float[v1.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = v1[i] - v2;
			return result;
		}
		public static int[] Sub(int[] v1, int[] v2)
		{
			var result = new int[v1.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = v1[i] - v2[i];
			return result;
		}
		public static void SubInplace(float[] v1, float v2)
		{
			for (int i = 0; i < v1.Length; i++)
			{
				v1[i] -= v2;
			}
		}
		public static void MulInplace(this float[] v, float val)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] *= val;
			}
		}
		public static float[] Mul(float[] v, float val)
		{
			var result = new float[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] * val;
			}
			return result;
		}
		public static float[] Mul(int[] v, float val)
		{
			var result = new float[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] * val;
			}
			return result;
		}
		public static float[] Mul(float[] v, float[] v2)
		{
			var result = new float[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] * v2[i];
			}
			return result;
		}

		public static void MulInplace(double[] v, double val)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] *= val;
			}
		}
		public static double[] Mul(double[] v, double val)
		{
			var result = new double[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] * val;
			}
			return result;
		}
		public static double[] Mul(double[] v, float[] v2)
		{
			var result = new double[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] * v2[i];
			}
			return result;
		}
		public static double[] Mul(double[] v, double[] v2)
		{
			var result = new double[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = v[i] * v2[i];
			}
			return result;
		}
		// ---==== Unary operations ====---
		public static float[] Reciprocals(float[] v)
		{
			var result = new float[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				// Zero gives an infinity carrying the sign of that zero, as IEEE floating point
				// defines.
				result[i] = 1.0f / v[i];
			}
			return result;
		}

		public static void NegateInplace(float[] v)
		{
			// i only counts the remaining elements while k walks forward, so each element is
			// negated exactly once.
			for (int i = v.Length, k = 0; i > 0; i--, k++)
				v[k] = -v[k];
		}

		/// <summary>
		/// Invert a vector assuming that it is supposed to be binary and its
		/// values lie in the [0,1] range.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public static float[] InvertBinary(float[] v)
		{
			var result = new float[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				result[i] = 1.0f - v[i];
			}
			return result;
		}
		public static void InvertInplace(bool[] v)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = !v[i];
			}
		}
		public static void BinarizeInplace(float[] v, float thr)
		{
			// Values equal to thr map to 1. NaN fails the comparison and maps to 0.
			for (int i = 0; i < v.Length; i++)
				v[i] = v[i] >= thr ? 1 : 0;
		}
		public static float[] Binarize(float[] v, float thr)
		{
			var result = new float[v.Length];
			// Elements below thr, and NaN, keep the array's default of 0.
			for (int i = 0; i < v.Length; i++)
				if (v[i] >= thr)
					result[i] = 1;
			return result;
		}
		public static float[] ClampAbove(float[] v, float thr)
		{
			var result = new float[v.Length];
			// NaN fails the comparison and is copied through unchanged.
			for (int i = 0; i < v.Length; i++)
				if (v[i] >= thr)
					result[i] = thr;
				else result[i] = v[i];
			return result;
		}

		public static float DotProduct(float[] v, float[] v2)
		{
			float res = 0;
			for (int i = 0; i < v.Length; i++)
			{
				res += v[i] * v2[i];
			}
			return res;
		}
		public static int DotProduct(int[] v, int[] v2)
		{
			// Products and the sum wrap around on int overflow unless the code runs in a checked
			// context.
			int res = 0;
			for (int i = 0; i < v.Length; i++)
			{
				res += v[i] * v2[i];
			}
			return res;
		}

		public static float[][] OuterProduct(float[] x, float[] y)
		{
			int nx = x.Length;
			int ny = y.Length;
			var xy = new float[nx][];
			for (int i = 0; i < nx; i++)
			{
				xy[i] = new float[ny];
				for (int j = 0; j < ny; j++)
				{
					xy[i][j] = x[i] * y[j];
				}
			}
			return xy;
		}

		public static void AccumulateInplace(float[] v1, float[] v2)
		{
			int n = v1.Length;
			for (int i = 0; i < n; ++i)
			{
				v1[i] += v2[i];
			}
		}
		public static void AccumulateInplace(double[] v1, double[] v2)
		{
			int n = v1.Length;
			for (int i = 0; i < n; ++i)
			{
				v1[i] += v2[i];
			}
		}

		public static void LogInplace(float[] v, float logBase)
		{
			for (int i = 0; i < v.Length; i++)
			{
				// Zero gives negative infinity and negative values give NaN. The other log
				// overloads behave the same way.
				v[i] = (float)Math.Log(v[i], logBase);
			}
		}

		public static void LogInplace(double[] v)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = Math.Log(v[i]);
			}
		}
		public static void LogInplace(this float[] v)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = (float)Math.Log(v[i]);
			}
		}

		public static void Log10Inplace(this float[] v)
		{
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = (float)Math.Log10(v[i]);
			}
		}

		public static float[] Sqrt(float[] v)
		{
			var result = new float[v.Length];
			for (var i = 0; i < v.Length; i++)
			{
				// Negative values give NaN.
				result[i] = (float)Math.Sqrt(v[i]);
			}

			return result;
		}

		public static void SqrInplace(float[] v)
		{
			for (var i = 0; i < v.Length; i++)
			{
				v[i] *= v[i];
			}
		}
		public static void SqrInplace(double[] v)
		{
			for (var i = 0; i < v.Length; i++)
			{
				v[i] *= v[i];
			}
		}

		public static void AbsInplace(double[] v)
		{
			for (var i = 0; i < v.Length; i++)
			{
				if (v[i] < 0) v[i] = -v[i];
			}
		}
		public static float[] Abs(float[] v)
		{
			var result = new float[v.Length];
			for (var i = 0; i < v.Length; i++)
			{
				result[i] = v[i] >= 0 ? v[i] : -v[i];
			}

			return result;
		}
		public static int[] Abs(int[] v)
		{
			var result = new int[v.Length];
			for (var i = 0; i < v.Length; i++)
			{
				// int.MinValue has no positive counterpart and stays negative in an unchecked
				// context.
				result[i] = v[i] >= 0 ? v[i] : -v[i];
			}

			return result;
		}

		public static double Sum(double[] v)
		{
			// The sum starts from v[0], so v must hold at least one element. The other Sum
			// overloads share this rule.
			var res = v[0];
			for (var j = 1; j < v.Length; j++)
				res += v[j];

			return res;
		}
		public static float Sum(float[] v)
		{
			float res = v[0];
			for (int j = 1; j < v.Length; j++)
				res += v[j];

			return res;
		}
		public static int Sum(int[] v)
		{
			int res = v[0];
			for (int j = 1; j < v.Length; j++)
				res += v[j];

			return res;
		}

		/// <summary>
		/// Multiplies each element of the array by the given value in place.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="value"></param>
		public static void MultiplyScalar(this float[] array, float value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] *= value;
			}
		}

		/// <summary>
		/// multiply by scale and add the offset
		/// </summary>
		/// <param name="v"></param>
		/// <param name="offset"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public static float[] TranslateScale(float[] v, float offset, float scale)
		{
			// Scale is applied before offset: 2 with scale 3 and offset 1 gives 7.
			int len = v.Length;
			var result = new float[len];
			for (int i = 0; i < len; i++)
			{
				result[i] = v[i] * scale + offset;
			}
			return result;
		}
		/// <summary>
		/// multiply by scale and add the offset
		/// </summary>
		/// <param name="v"></param>
		/// <param name="offset"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public static double[] TranslateScale(double[] v, double offset, double scale)
		{
			int len = v.Length;
			var result = new double[len];
			for (int i = 0; i < len; i++)
			{
				result[i] = v[i] * scale + offset;
			}
			return result;
		}

		/// <summary>
		/// Linearly combine a set of vectors into a single vector.
		/// </summary>
		/// <param name="vs"></param>
		/// <param name="weights"></param>
		/// <returns></returns>
		public static float[] WeightedSum(List<float[]> vs, float[] weights)
		{
			// The length comes from vs[0]. Every vector must be at least that long, and weights
			// needs one entry per vector. Example: vs {[1,2],[3,4]} with weights [0.5,2] gives
			// [6.5,9].
			int len = vs[0].Length;
			var result = new float[len];
			for (int i = 0; i < len; i++)
			{
				/* accumulate the vs */
				float tmp = 0;
				for (int j = 0; j < vs.Count; j++)
				{
					tmp += vs[j][i] * weights[j];
				}
				result[i] = tmp;
			}
			return result;
		}

		/// <summary>
		/// Computes the entropy of a vector. This method internally computes the histogram of
		/// the discrete set values and then uses the histogram to compute the entropy.
		/// </summary>
		/// <param name="array"></param>
		/// <returns></returns>
		public static float Entropy(this float[] array)
		{
			// Base-2 entropy of the normalized histogram. Example: {1,1,3} gives probabilities 2/3
			// and 1/3, for an entropy of about 0.918.
			var hist = array.ComputeHistogram();
			float entropy = 0.0f;
			// Empty bins are skipped because 0 * log 0 evaluates to NaN.
			for (int i = 0; i < hist.Length; i++)
				if (hist[i] != 0)
					entropy += (float)(hist[i] * Math.Log(hist[i], 2));
			return -entropy;
		}

		/// <summary>
		/// Computes the histogram of the vector. This function assumes the elements of the vector are
		/// discrete integer values between 0 and max of the vector.
		/// </summary>
		/// <param name="data">The input vector</param>
		/// <returns>A normalized histogram where the vector index indicates the histogram bin.</returns>
		public static float[] ComputeHistogram(this float[] data)
		{
			// Values are truncated to int to pick a bin. Empty input throws from the LINQ Max
			// call.
			var max = data.Max();
			var min = data.Min();
			// The lowest bin is never above 0, so bin 0 stands for value 0 when all data are
			// non-negative; a negative minimum shifts the bins down. Example: {1,1,3} gives 4 bins
			// holding counts [0,2,0,1] before normalization.
			if (min > 0)
				min = 0;

			var hist = new float[(int)max - (int)min + 1];
			for (int i = 0; i < data.Length; i++)
			{
				hist[(int)data[i] - (int)min]++;
			}

			// Dividing by the element count makes the bins sum to 1.
			for (var i = (int)min; i <= max; i++)
				hist[(int)(i - min)] = hist[(int)(i - min)] / data.Length;

			return hist;
		}

		/// <summary>
		/// Given an array data[1..n], element k is set to the value it would have in fully sorted data.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="k">indicates the kth smallest value in the original vector</param>
		/// <returns>Kth smallest value</returns>
		public static int SelectKthSmallestValueByRearrangingArray(this int[] data, int k)
		{
			// Rearranges data in place. l, ir and k are 1-based, so k must lie in 1..data.Length;
			// the active partition is l..ir.
			int i, ir, j, l, mid;
			int a, temp;
			l = 1;
			ir = data.Length;

			for (;;)
			{
				// active partition contains 1 or 2 elements
				if (ir <= l + 1)
				{
					if (ir == l + 1 && (data[ir - 1] < data[l - 1]))
					{
						// 2 ==> switch
						temp = data[l - 1];
						data[l - 1] = data[ir - 1];
						data[ir - 1] = temp;
					}
					return data[k - 1];
				}

				// choose median of left end, middle and right end of partition and get array in order
				mid = (l + ir) >> 1;
				// The middle element is moved next to the left end. The swaps that follow order
				// the values so that data[l] <= data[l-1] <= data[ir-1] (0-based), with the pivot
				// at data[l-1].
				temp = data[mid - 1]; data[mid - 1] = data[l]; data[l] = temp; // swap
				if (data[l] > data[ir - 1])
				{
					temp = data[l + 1 - 1]; data[l] = data[ir - 1]; data[ir - 1] = temp;
				} // swap
				if (data[l - 1] > data[ir - 1])
				{
					temp = data[l - 1]; data[l - 1] = data[ir - 1]; data[ir - 1] = temp;
				} // swap
				if (data[l] > data[l - 1])
				{
					temp = data[l]; data[l] = data[l - 1]; data[l - 1] = temp;
				} // swap

				// The smaller value at data[l] and the larger one at data[ir-1] act as sentinels,
				// so the do-while scans below stop without bounds checks.
				i = l + 1;
				j = ir;
				a = data[l - 1];
				for (;;)
				{
					do
					{
						i++;
					}
					while (data[i - 1] < a);
					do
					{
						j--;
					}
					while (data[j - 1] > a);
					if (j < i)
						break;
					temp = data[i - 1]; data[i - 1] = data[j - 1]; data[j - 1] = temp;
				}
				// Places the pivot at its final sorted position j.
				data[l - 1] = data[j - 1];
				data[j - 1] = a;
				// Only the side holding k stays active. When j == k, both bounds cross, and the
				// next pass returns data[k-1].
				if (j >= k)
					ir = j - 1;
				if (j <= k)
					l = i;
			}
		}
		/// <summary>
		/// Given an array data[1..n], element k is set to the value it would have in fully sorted data.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="k">indicates the kth smallest value in the original vector</param>
		/// <returns>Kth smallest value</returns>
		public static float SelectKthSmallestValueByRearrangingArray(this float[] data, int k)
		{
			// Same selection as the int overload: k is 1-based and data is reordered in place.
			int i, ir, j, l, mid;
			float a;
			float temp;
			l = 1;
			ir = data.Length;

			for (;;)
			{
				// active partition contains 1 or 2 elements
				if (ir <= l + 1)
				{
					if (ir == l + 1 && (data[ir - 1] < data[l - 1]))
					{
						// 2 ==> switch
						temp = data[l - 1];
						data[l - 1] = data[ir - 1];
						data[ir - 1] = temp;
					}
					return data[k - 1];
				}

				// choose median of left end, middle and right end of partition and get array in order
				mid = (l + ir) >> 1;
				temp = data[mid - 1]; data[mid - 1] = data[l]; data[l] = temp; // swap
				if (data[l] > data[ir - 1])
				{
					temp = data[l + 1 - 1]; data[l] = data[ir - 1]; data[ir - 1] = temp;
				} // swap
				if (data[l - 1] > data[ir - 1])
				{
					temp = data[l - 1]; data[l - 1] = data[ir - 1]; data[ir - 1] = temp;
				} // swap
				if (data[l] > data[l - 1])
				{
					temp = data[l]; data[l] = data[l - 1]; data[l - 1] = temp;
				} // swap

				i = l + 1;
				j = ir;
				a = data[l - 1];
				for (;;)
				{
					do
					{
						i++;
					}
					while (data[i - 1] < a);
					do
					{
						j--;
					}
					while (data[j - 1] > a);
					if (j < i)
						break;
					temp = data[i - 1]; data[i - 1] = data[j - 1]; data[j - 1] = temp;
				}
				data[l - 1] = data[j - 1];
				data[j - 1] = a;
				if (j >= k)
					ir = j - 1;
				if (j <= k)
					l = i;
			}
		}
		/// <summary>
		/// Given an array data[1..n], element k is set to the value it would have in fully sorted data.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="k">indicates the kth smallest value in the original vector</param>
		/// <returns>Kth smallest value</returns>
		public static double SelectKthSmallestValueByRearrangingArray(this double[] data, int k)
		{
			// Same selection as the int overload: k is 1-based and data is reordered in place.
			int i, ir, j, l, mid;
			double a;
			double temp;
			l = 1;
			ir = data.Length;

			for (;;)
			{
				// active partition contains 1 or 2 elements
				if (ir <= l + 1)
				{
					if (ir == l + 1 && (data[ir - 1] < data[l - 1]))
					{
						// 2 ==> switch
						temp = data[l - 1];
						data[l - 1] = data[ir - 1];
						data[ir - 1] = temp;
					}
					return data[k - 1];
				}

				// choose median of left end, middle and right end of partition and get array in order
				mid = (l + ir) >> 1;
				temp = data[mid - 1]; data[mid - 1] = data[l]; data[l] = temp; // swap
				if (data[l] > data[ir - 1])
				{
					temp = data[l + 1 - 1]; data[l] = data[ir - 1]; data[ir - 1] = temp;
				} // swap
				if (data[l - 1] > data[ir - 1])
				{
					temp = data[l - 1]; data[l - 1] = data[ir - 1]; data[ir - 1] = temp;
				} // swap
				if (data[l] > data[l - 1])
				{
					temp = data[l]; data[l] = data[l - 1]; data[l - 1] = temp;
				} // swap

				i = l + 1;
				j = ir;
				a = data[l - 1];
				for (;;)
				{
					do
					{
						i++;
					}
					while (data[i - 1] < a);
					do
					{
						j--;
					}
					while (data[j - 1] > a);
					if (j < i)
						break;
					temp = data[i - 1]; data[i - 1] = data[j - 1]; data[j - 1] = temp;
				}
				data[l - 1] = data[j - 1];
				data[j - 1] = a;
				if (j >= k)
					ir = j - 1;
				if (j <= k)
					l = i;
			}
		}

		/// <summary>
		/// Normalizes an array of integers to the range [0,1] in an L1 sense
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static float[] NormalizeL1(int[] data)
		{
			// Divides by the signed sum, not the sum of absolute values. A zero sum gives an
			// infinite factor.
			int sum = Sum(data);
			var norm = Mul(data, 1.0f / sum);
			return norm;
		}
		/// <summary>
		/// Normalizes an array of floats to the range [0,1] in an L1 sense
		/// </summary>
		/// <param name="res"></param>
		/// <returns></returns>
		public static void NormalizeL1Inplace(float[] res)
		{
			// The result lies in [0,1] only for non-negative input, and a zero sum gives an
			// infinite factor.
			float sum = Sum(res);
			MulInplace(res, 1.0f / sum);
		}
		/// <summary>
		/// Normalizes an array of floats to the range [0,1] in an L1 sense
		/// </summary>
		/// <param name="res"></param>
		/// <returns></returns>
		public static void NormalizeL1Inplace(double[] res)
		{
			var sum = Sum(res);
			MulInplace(res, 1.0 / sum);
		}

		public static void Rescale(float[] input, float[] output, int begin, int nrElements, float minBound, float maxBound)
		{
			// Minimum and maximum are taken over the whole input, even though only positions
			// begin..begin+nrElements-1 are written. Example: input {2,4,6} mapped to 0..1 gives
			// 0, 0.5, 1. If all inputs are equal the division is 0/0, which gives NaN.
			var resIdx = Basic.MinMax(input);
			float minInput = resIdx[0];
			float maxInput = resIdx[1];
			for (int i = begin; i < begin + nrElements; ++i)
				output[i] = (maxBound - minBound) * (input[i] - minInput) / (maxInput - minInput) + minBound;
		}
		public static void Rescale(double[] input, double[] output, int begin, int nrElements, double minBound, double maxBound)
		{
			// Same rules as the float overload; output must be at least begin+nrElements long.
			var resIdx = Basic.MinMax(input);
			double minInput = resIdx[0];
			double maxInput = resIdx[1];
			for (int i = begin; i < begin + nrElements; ++i)
				output[i] = (maxBound - minBound) * (input[i] - minInput) / (maxInput - minInput) + minBound;
		}
		public static float[] ToRange(float[] input, float minBound, float maxBound)
		{
			var data = new float[input.Length];
			Rescale(input, data, 0, input.Length, minBound, maxBound);
			return data;
		}
		public static double[] ToRange(double[] input, double minBound, double maxBound)
		{
			var data = new double[input.Length];
			Rescale(input, data, 0, input.Length, minBound, maxBound);
			return data;
		}

		/// <summary>
		/// Returns a pseudo-cyclic vector, that is, a vector with elements <c ref="r">additional</c>
		/// to the first and last first and last r elements of the original 
		/// vector. The original vector v = [0, ..., n-1], r additional elements 
		/// are as follows:
		/// n-r...n-1 | 0...n-1 | 0...r-1
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="v"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static T[] ToPseudoCyclicVector<T>(T[] v, int r)
		{
			// Example: v = [a,b,c,d] with r = 2 gives [c,d, a,b,c,d, a,b].
			int n = v.Length;
			var data = new T[n + 2 * r];

			// Indices wrap modulo n, so r may exceed n, but v must then be non-empty. For r = 5
			// and n = 4 the prefix is d,a,b,c,d.
			for (int i = 0; i < r; i++)
			{
				// prepend elements from the tail
				data[i] = v[(n - r % n + i) % n];

				// append elements from the head
				data[data.Length - (r - i)] = v[i % n];
			}
			for (int i = 0; i < n; i++)
			{
				// copy the original data
				data[i + r] = v[i];
			}

			return data;
		}

		/// <summary>
		/// Generates a monotonically increasing sequence between given values with a fixed number of elements
		/// </summary>
		/// <param name="start">first element of the sequence</param>
		/// <param name="end">last element of the sequence</param>
		/// <param name="count">number of elements in the sequence</param>
		/// <returns>a monotonically increasing sequence between given values with a fixed number of elements</returns>
		public static float[] Sequence(float start, float end, int count)
		{
			// Equal ends return a single element whatever count is. Otherwise step = (end -
			// start)/(count - 1), so 0..1 with count 5 gives [0, 0.25, 0.5, 0.75, 1].
			if (start == end)
				return new[] { start };

			float step = (end - start) / (count - 1);
			return Sequence(start, end, step);
		}

		/// <summary>
		/// Generates a monotonically increasing sequence between given values with a fixed increment
		/// </summary>
		/// <param name="start">first element of the sequence</param>
		/// <param name="end">last element of the sequence</param>
		/// <param name="step">increment between adjacent elements in the sequence</param>
		/// <returns>a monotonically increasing sequence between given values with a fixed increment</returns>
		public static float[] Sequence(float start, float end, float step)
		{
			if (start == end)
				return new[] { start };

			// Adding 0.5 before truncating rounds the step count to the nearest integer, absorbing
			// float error in the division. The last element equals end only when step divides the
			// range: 0..1 with step 0.3 gives [0, 0.3, 0.6, 0.9].
			var size = (int)((end - start) / step + 0.5f) + 1;
			var data = new float[size];

			for (var i = 0; i < size; i++)
				data[i] = start + i * step;

			return data;
		}
		/// <summary>
		/// Generates a monotonically increasing sequence between given values with a fixed increment
		/// </summary>
		/// <param name="start">first element of the sequence</param>
		/// <param name="end">last element of the sequence</param>
		/// <param name="step">increment between adjacent elements in the sequence</param>
		/// <returns>a monotonically increasing sequence between given values with a fixed increment</returns>
		public static double[] Sequence(double start, double end, double step)
		{
			// Same rounding as the float overload but without the equal-ends shortcut. Equal ends
			// still give one element when step is non-zero.
			int size = (int)((end - start) / step + 0.5) + 1;
			var data = new double[size];

			for (int i = 0; i < size; i++)
			{
				data[i] = start + i * step;
			}

			return data;
		}

		public static double[] SequenceGeometric(double start, double end, int size)
		{
			// The ratio needs the logarithm of end/start, so a start that is not positive returns
			// null. A negative end makes the ratio NaN.
			if (start <= 0)
			{
				return null;
			}
			var data = new double[size];
			// r = (end/start)^(1/(size-1)), so 1 to 100 with size 3 gives r = 10 and [1, 10, 100].
			double r = Math.Exp((Math.Log(end / start)) / (size - 1));
			data[0] = start;
			for (int i = 1; i < size; i++)
			{
				data[i] = r * data[i - 1];
			}
			// Overwriting the last element with end removes rounding drift built up by the
			// repeated multiplication.
			data[size - 1] = end;
			return data;
		}

		public static float[] Zeros(int size)
		{
			var data = new float[size];
			return data;
		}
		public static double[] ZerosDouble(int size)
		{
			var data = new double[size];
			return data;
		}

		public static float[] Eye(int size)
		{
			var data = new float[size];
			for (int i = 0; i < size; i++)
				data[i] = 1.0f;
			return data;
		}
		public static double[] EyeDouble(int size)
		{
			var data = new double[size];
			for (int i = 0; i < size; i++)
				data[i] = 1.0;
			return data;
		}
		/// <summary>
		/// Repeats the whole vector: [a,b] with count 3 gives [a,b,a,b,a,b].
		/// </summary>
		public static T[] Replicate<T>(T[] v, int count)
		{
			int n = v.Length;
			int k = n * count;
			var data = new T[k];
			for (int i = 0; i < k; i++)
			{
				data[i] = v[i % n];
			}
			return data;
		}

		/// <summary>
		/// Repeats each element in turn: [a,b] with count 3 gives [a,a,a,b,b,b].
		/// </summary>
		public static T[] ReplicateByElements<T>(T[] v, int count)
		{
			int n = v.Length;
			int k = n * count;
			var data = new T[k];
			for (int i = 0; i < k; i++)
					data[i] = v[i / count];
			return data;
		}
		/// <summary>
		/// Do a deep copy of the given vector
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public static T[] MakeCopy<T>(T[] v)
		{
			// For reference types the copied elements are the same objects as in v.
			var data = new T[v.Length];
			for (int i = 0; i < v.Length; i++)
				data[i] = v[i];
			return data;
		}
		/// <summary>
		/// Returns vector of length 2 containing the largest contiguous power
		/// of 10 encapsulating the range of input values. Suitable to make log-scale plots.
		/// Useful for log-scale plots.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public static double[] GetDecimalRange(double[] v)
		{
			// minmax[0] is used as the minimum and minmax[1] as the maximum.
			var minmax = Basic.MinMax(v);
			var range = new double[2];
			int p = 0;
			// The lower bound rounds the minimum outward to a power of ten: 3.5 gives 1, 0.05
			// gives 0, -35 gives -100, and 0 gives -1.
			if (minmax[0] > 0)
			{
				p = (int)Math.Log10(minmax[0]);
				if (p >= 0)
					range[0] = Math.Pow(10, p);
				else range[0] = 0;
			}
			else if (minmax[0] < 0)
			{
				p = (int)Math.Log10(-minmax[0]) + 1;
				if (p >= 0)
					range[0] = -Math.Pow(10, p);
				else range[0] = -1;
			}
			else
			{
				range[0] = -1;
			}
			// The upper bound rounds the maximum outward: 420 gives 1000, 0.02 gives 1, -35 gives
			// -10, and 0 gives 1.
			if (minmax[1] > 0)
			{
				p = (int)Math.Log10(minmax[1]);
				if (p >= 0)
					range[1] = Math.Pow(10, p + 1);
				else
					range[1] = 1;
			}
			else if (minmax[1] < 0)
			{
				p = (int)Math.Floor(Math.Log10(-minmax[1]));
				if (p >= 0)
					range[1] = -Math.Pow(10, p);
				else range[1] = 0;
			}
			else
			{
				range[1] = 1;
			}
			return range;
		}
		/// <summary>
		/// Determines whether a given vector is a geometric sequence
		/// a_n+1 = k * a_n, for all n, where k is constant
		/// </summary>
		/// <param name="data"></param>
		/// <param name="eps"></param>
		/// <returns></returns>
		public static bool IsGeometricSeries(double[] data, double eps = 1e-6)
		{
			// Needs at least two elements. Each ratio is compared with the first one using an
			// absolute tolerance, so eps does not scale with the size of the ratio.
			double r = data[1] / data[0];
			for (int i = 2; i < data.Length; i++)
			{
				double r2 = data[i] / data[i - 1];
				// stop as soon as tolerance is exceeded
				if (Math.Abs(r2 - r) > eps)
				{
					return false;
				}
			}
			return true;
		}

		public static void MarkExistingEntriesInplace<T>(List<T> v1, List<T> v2, bool[] marks)
		{
			// IndexOf finds only the first match in v1, so later duplicates stay unmarked. marks
			// must be at least as long as v1, and marks already set are never cleared.
			foreach (var t in v2)
			{
				int idx = v1.IndexOf(t);
				if (idx >= 0)
					marks[idx] = true;
			}
		}

		/// <summary>
		/// Returns an array of 'size-1' elements c(i) == (a(i+1)+a(i))/2 where 'size' is the number of elements in the input vector
		/// </summary>
		/// <param name="seq"></param>
		/// <returns></returns>
		public static float[] Middles(float[] seq)
		{
			// seq must hold at least one element, and a single element gives an empty result.
			// Example: [0, 2, 6] gives [1, 4].
			int size = seq.Length - 1;
			var middles = new float[size];
			for (int i = 0; i < size; i++)
			{
				middles[i] = 0.5f * (seq[i] + seq[i + 1]);
			}
			return middles;
		}

		/// <summary>
		/// Returns an array of 'size-1' elements c(i) == (a(i+1)+a(i))/2 where 'size' is the number of elements in the input vector
		/// </summary>
		/// <param name="seq"></param>
		/// <returns></returns>
		public static double[] Middles(double[] seq)
		{
			int size = seq.Length - 1;
			var middles = new double[size];
			for (int i = 0; i < size; i++)
			{
				middles[i] = 0.5 * (seq[i] + seq[i + 1]);
			}
			return middles;
		}

		public static float[] RemoveNaNs(float[] v)
		{
			// Only NaN is removed; infinities are kept.
			var no_nans = new List<float>(v.Length);
			foreach (var f in v)
			{
				if (!float.IsNaN(f))
				{
					no_nans.Add(f);
				}
			}
			return no_nans.ToArray();
		}
		public static double[] RemoveNaNs(this double[] v)
		{
			var no_nans = new List<double>(v.Length);
			foreach (var f in v)
			{
				if (!double.IsNaN(f))
				{
					no_nans.Add(f);
				}
			}
			return no_nans.ToArray();
		}

		public static void ReplaceNaNsInplace(double[] v, double newVal)
		{
			for (int i = 0; i < v.Length; i++)
			{
				if (double.IsNaN(v[i]))
					v[i] = newVal;
			}
		}
		public static void ReplaceNaNsInplace(float[] v, float newVal)
		{
			for (int i = 0; i < v.Length; i++)
			{
				if (float.IsNaN(v[i]))
					v[i] = newVal;
			}
		}
		public static float[] ThresholdCut(float[] src, float[] reference, float thresholdValue)
		{
			var dst = new float[src.Length];
			// Elements whose reference is below the threshold become 0 instead of being removed,
			// so the length stays that of src. reference must be at least as long as src, and a
			// NaN reference gives 0.
			for (int i = 0; i < src.Length; i++)
			{
				if (reference[i] >= thresholdValue)
					dst[i] = src[i];
			}
			return dst;
		}
		public static float[] ThresholdCut(float[] src, float thresholdValue)
		{
			var dst = new float[src.Length];
			// src serves as its own reference, so values below the threshold and NaN become 0.
			for (int i = 0; i < src.Length; i++)
			{
				if (src[i] >= thresholdValue)
					dst[i] = src[i];
			}
			return dst;
		}
		public static float[] GetNonZeroElements(float[] v)
		{
			// Negative zero compares equal to 0 and is dropped; NaN compares unequal and is kept.
			var res = new List<float>(v.Length);
			for (int i = 0; i < v.Length; i++)
				if (v[i] != 0)
					res.Add(v[i]);
			return res.ToArray();
		}

		/// <summary>
		/// Returns the elements that are in 'v1' but not in 'v2'
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static List<T> GetUniques<T>(List<T> v1, List<T> v2)
		{
			// Duplicates in v1 are kept and the order follows v1. Contains uses the default
			// equality comparer.
			var uniques = new List<T>();
			foreach (var t in v1)
			{
				if (!v2.Contains(t))
					uniques.Add(t);
			}
			return uniques;
		}

		public static T[] Subvector<T>(T[] v, int[] idxs)
		{
			// Indices may repeat or come in any order, but each must lie inside v.
			var subv = new T[idxs.Length];
			for (int i = 0; i < idxs.Length; i++)
			{
				subv[i] = v[idxs[i]];
			}
			return subv;
		}

		public static T[] Subvector<T>(T[] v, bool[] marks)
		{
			// marks must be at least as long as v.
			var subv = new List<T>();
			for (int i = 0; i < v.Length; i++)
			{
				if (marks[i])
					subv.Add(v[i]);
			}
			return subv.ToArray();
		}

		/// <summary>
		/// Returns the elements indexed by [idx,idx+1,...,idx+count-1]. Treats boundary cases correctly.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="v"></param>
		/// <param name="startingIdx"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public static List<T> Subvector<T>(List<T> v, int startingIdx, int count)
		{
			var subv = new List<T>();
			// Starting at -startingIdx skips positions before the list, and the bound stops at its
			// end, so the result may hold fewer than count elements. Example: 5 elements, start
			// -2, count 4 gives v[0], v[1].
			for (int i = Math.Max(0, -startingIdx); i < count && i + startingIdx < v.Count; i++)
			{
				subv.Add(v[i + startingIdx]);
			}
			return subv;
		}
		/// <summary>
		/// Returns the elements indexed by [idx,idx+1,...,idx+count-1]. Treats boundary cases correctly.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="v"></param>
		/// <param name="startingIdx"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public static T[] Subvector<T>(T[] v, int startingIdx, int count)
		{
			var subv = new T[count];
			// Unlike the list overload, the result always has count elements, and positions
			// outside v keep default(T). Example: 5 elements, start -2, count 4 gives [default,
			// default, v[0], v[1]].
			for (int i = Math.Max(0, -startingIdx); i < count && i + startingIdx < v.Length; i++)
			{
				subv[i] = v[i + startingIdx];
			}
			return subv;
		}

		public static T[] ResampleRandom<T>(T[] v, Random rand)
		{
			// Draws with replacement, so duplicates and omissions are expected. Random.Next(n)
			// yields 0..n-1.
			var resampled = new T[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				int rnd = rand.Next(v.Length);
				resampled[i] = v[rnd];
			}
			return resampled;
		}

		public static T[] ResampleRandom<T>(T[] v, int count, Random rand)
		{
			var resampled = new T[count];
			for (int i = 0; i < count; i++)
			{
				// v must be non-empty whenever count > 0.
				int rnd = rand.Next(v.Length);
				resampled[i] = v[rnd];
			}
			return resampled;
		}

		/// <summary>
		/// Removes the values from the input vector that are not in the closed interval [low,high].
		/// </summary>
		/// <param name="v"></param>
		/// <param name="low"></param>
		/// <param name="high"></param>
		/// <returns></returns>
		public static double[] FilterByLowHigh(double[] v, double low = double.NaN, double high = double.NaN)
		{
			var keep = new List<double>(v.Length);
			foreach (var g in v)
			{
				// Any comparison with NaN is false, so an omitted NaN bound excludes nothing, and
				// NaN values in v are always kept.
				if (g < low || g > high) continue;
				keep.Add(g);
			}
			return keep.ToArray();
		}
		/// <summary>
		/// Removes the values from the input vector that are not in the closed interval [low,high]
		/// </summary>
		/// <param name="v"></param>
		/// <param name="low"></param>
		/// <param name="high"></param>
		/// <returns></returns>
		public static float[] FilterByLowHigh(float[] v, float low = float.NaN, float high = float.NaN)
		{
			var keep = new List<float>(v.Length);
			foreach (var g in v)
			{
				// Same NaN rules as the double overload.
				if (g < low || g > high) continue;
				keep.Add(g);
			}
			return keep.ToArray();
		}
	}
}
