/*
 * Static summary statistics over double, int and decimal arrays, plus per-element error bands for
 * a series. Most methods read their array without changing it, but Median sorts the caller's array
 * in place. Average and the standard deviations build on Sum. ErrorBounds gets a spread for each
 * element from WeightedStandardDeviation, which sends a window of neighbours to the double
 * StandardDeviation. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LorviVio.Analysis {
	public enum Risk {
		Failure,
		High,
		Moderate,
		Low,
		Pass
	}

	///	<summary>
	///	A class for storing and performing computations on data
	///	</summary>
	public class Stats {
		/// <summary>
		/// Density of a normal curve with the given mean and deviation, evaluated at d.
		/// </summary>
		private static double NormalDistribution(double d, double mean, double deviation) { return Math.Exp(-1 * ((Math.Pow((d - mean)/deviation, 2)) / 2)) / Math.Sqrt(2 * Math.PI) / deviation; }

		#region AVERAGES
		public static double Average(double[] numbers) { return Sum(numbers) / numbers.Length; }

		/// <summary>
		/// Integer division truncates, so {1, 2} averages to 1, and an empty array throws
		/// DivideByZeroException. The double version returns NaN on an empty array instead.
		/// </summary>
		public static int Average(int[] numbers) { return Sum(numbers) / numbers.Length; }
		
		public static decimal Average(decimal[] numbers) { return Sum(numbers) / numbers.Length; }
		#endregion

		#region GEOMETRIC MEANS 
		/// <summary>
		/// The product is taken first and the nth root second, so an empty array gives 1 (product 1
		/// raised to the power infinity).
		/// </summary>
		public static double GeoMean(double[] numbers) {
			double product = 1;
			foreach (double d in numbers)
				product *= d;
			return Math.Pow(product, 1.0 / numbers.Length);
		}

		public static double GeoMean(int[] numbers) {
			double product = 1;
			foreach (int d in numbers)
				product *= d;
			return Math.Pow(product, 1.0 / numbers.Length);
		}
		
		/// <summary>
		/// Decimal multiplication throws OverflowException when the product grows too large. The
		/// root is taken in double, and a NaN result such as the even root of a negative product
		/// makes Convert.ToDecimal throw.
		/// </summary>
		public static decimal GeoMean(decimal[] numbers) {
			decimal product = 1;
			foreach (decimal d in numbers)
				product *= d;
			return Convert.ToDecimal(Math.Pow((double)product, 1.0 / numbers.Length));
		}
		#endregion

		#region MAXIMUMS
		/// <summary>
		/// Starts from the first element, so an empty array throws IndexOutOfRangeException. A NaN
		/// compares false both ways, so it is kept only if it comes first.
		/// </summary>
		public static double Max(double[] numbers) {
			double largest = numbers[0];
			foreach (double d in numbers)
				largest = largest < d ? d : largest;
			return largest;
		}

		public static int Max(int[] numbers) {
			int largest = numbers[0];
			foreach (int d in numbers)
				largest = largest < d ? d : largest;
			return largest;
		}
		
		public static decimal Max(decimal[] numbers) {
			decimal largest = numbers[0];
			foreach (decimal d in numbers)
				largest = largest < d ? d : largest;
			return largest;
		}
		#endregion

		#region MEDIANS
		/// <summary>
		/// Array.Sort reorders the caller's array. For {3, 1, 4, 2} the sorted array is {1, 2, 3,
		/// 4}, middle is 2, and the median is (2 + 3) / 2 = 2.5.
		/// </summary>
		public static double Median(double[] numbers) {
			Array.Sort(numbers);
			double median = 0;

			//if it's even, then it's the average of the middle two. otherwise it's the middle element
			if (numbers.Length % 2 == 0) {
				int middle = numbers.Length / 2;
				median = (numbers[middle - 1] + numbers[middle]) / 2;
			}
			else {
				int index = numbers.Length / 2;
				median = numbers[index];
			}
			return median;
		}

		public static int Median(int[] numbers) {
			Array.Sort(numbers);
			int median = 0;

			//if it's even, then it's the average of the middle two. otherwise it's the middle element
			if (numbers.Length % 2 == 0) {
				int middle = numbers.Length / 2;
				// The int sum of the two middle values is divided with truncation, so {1, 2} gives
				// 1.
				median = (numbers[middle - 1] + numbers[middle]) / 2;
			}
			else {
				int index = numbers.Length / 2;
				median = numbers[index];
			}
			return median;
		}
		
		public static decimal Median(decimal[] numbers) {
			Array.Sort(numbers);
			decimal median = 0;

			//if it's even, then it's the average of the middle two. otherwise it's the middle element
			if (numbers.Length % 2 == 0) {
				int middle = numbers.Length / 2;
				median = (numbers[middle - 1] + numbers[middle]) / 2;
			}
			else {
				int index = numbers.Length / 2;
				median = numbers[index];
			}
			return median;
		}
		#endregion

		#region MINIMIMS
		/// <summary>
		/// Like Max, this throws on an empty array because it starts at index 0.
		/// </summary>
		public static double Min(double[] numbers) {
			double smallest = numbers[0];
			foreach (double d in numbers)
				smallest = smallest > d ? d : smallest;
			return smallest;
		}

		public static int Min(int[] numbers) {
			int smallest = numbers[0];
			foreach (int d in numbers)
				smallest = smallest > d ? d : smallest;
			return smallest;
		}
		
		public static decimal Min(decimal[] numbers) {
			decimal smallest = numbers[0];
			foreach (decimal d in numbers)
				smallest = smallest > d ? d : smallest;
			return smallest;
		}
		#endregion

		#region STANDARD DEVIATIONS
		public static double StandardDeviation(double[] numbers) {
			double avg = Average(numbers);
			double acc = 0;
			foreach (double d in numbers)
				acc += Math.Pow(d, 2);
			// This is the population deviation, sqrt(mean of squares - square of mean). For
			// example, {1, 3} gives sqrt(5 - 4) = 1. Rounding can take the difference of equal
			// values just below 0, so it is floored at 0.
			return Math.Sqrt(Math.Max(0, acc / numbers.Length - Math.Pow(avg, 2)));
		}

		public static double StandardDeviation(int[] numbers) {
			double avg = Average(numbers);
			double acc = 0;
			foreach (int d in numbers)
				acc += Math.Pow(d, 2);
			return Math.Sqrt(acc / numbers.Length - Math.Pow(avg, 2));
		}
		
		/// <summary>
		/// Squares are summed in double, so the result carries double precision rather than decimal
		/// precision. It uses the same mean-of-squares formula as the double version.
		/// </summary>
		public static decimal StandardDeviation(decimal[] numbers) {
			decimal avg = Average(numbers);
			double acc = 0;
			foreach (decimal d in numbers)
				acc += Math.Pow(Convert.ToDouble(d), 2);
			return Convert.ToDecimal(Math.Sqrt(Math.Max(0, acc / numbers.Length - Math.Pow(Convert.ToDouble(avg), 2))));
		}
		#endregion

		#region SUMS
		public static double Sum(double[] numbers) {
			double sum = 0;
			foreach (double d in numbers)
				sum += d;
			return sum;
		}

		public static int Sum(int[] numbers) {
			int sum = 0;
			foreach (int d in numbers)
				sum += d;
			return sum;
		}

		public static decimal Sum(decimal[] numbers) {
			decimal sum = 0;
			foreach (decimal d in numbers)
				sum += d;
			return sum;
		}
		#endregion

        #region OTHERS
        /// <summary>
        /// A weight of 1 adds no extra copies of the centre value to the window.
        /// </summary>
        public static DataTable ErrorBounds(double[] distribution, int proximity) { return ErrorBounds(distribution, proximity, 1); }
        /// <summary>
        /// Returns one row per input element, in input order, with bounds one weighted deviation
        /// either side of the value. For a nominal of 1 with deviation 1.5, the row is 1, 0, 2.5,
        /// because the lower bound is floored at 0.
        /// </summary>
        public static DataTable ErrorBounds(double[] distribution, int proximity, int weight) {
            DataTable output = new DataTable();
            output.Columns.Add(new DataColumn("Nominal", typeof(double)));
            output.Columns.Add(new DataColumn("Lower Bound", typeof(double)));
            output.Columns.Add(new DataColumn("Upper Bound", typeof(double)));

            // Indices of this array line up with distribution.
            double[] weightedSD = WeightedStandardDeviation(distribution, proximity, weight);
            for (int i = 0; i < distribution.Length; i++)
                output.Rows.Add(
                    distribution[i],
                    Math.Max(0,(distribution[i] - weightedSD[i])),
                    distribution[i] + weightedSD[i]);

            return output; }
        /// <summary>
        /// For each element, takes the population deviation of its neighbours within proximity on
        /// either side, clipped at the array ends, together with weight - 1 extra copies of the
        /// element itself.
        /// </summary>
        public static double[] WeightedStandardDeviation(double[] distribution, int proximity, int weight) {
            //setup boundaries in cases of improper input data
            if (weight < 1) weight = 1;
            if (proximity < 1) proximity = 1;
            // Keeps weight within 1..proximity, so the extra copies never outnumber the neighbours
            // on one side.
            if (weight > proximity) weight = proximity;

            List<double> stdDevs = new List<double>();
            for (int i = 0; i < distribution.Length; i++) {
                //setup boundaries and aggregations
                int startIndex = i - proximity < 0 ? 0 : i - proximity;
                int endIndex = i + proximity >= distribution.Length ? distribution.Length - 1 : i + proximity;
                // The size is the window count (end - start + 1) plus weight - 1 extra slots. For
                // i = 0, proximity 2, weight 2 and length 5, the window is 0..2, so the size is 4.
                double[] temp = new double[(endIndex - startIndex + weight)];
                int indexHelper = 0;
                for (int j = startIndex; j <= endIndex; j++, indexHelper++)
                    temp[indexHelper] = distribution[j];
                // After the copy loop, indexHelper equals the window count, so the copies fill the
                // slots after the window. In the example, index 3 receives distribution[0].
                for (int j = 1; j < weight; j++)
                    temp[j + indexHelper - 1] = distribution[i];

                //calculate and store the standard deviation
                stdDevs.Add(StandardDeviation(temp));
            }
            return stdDevs.ToArray(); }
        #endregion
    }
}
