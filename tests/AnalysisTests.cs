/*
 * Checks the Stats helpers against small inputs worked by hand: average, median, spread, geometric
 * mean and extremes over arrays of several numeric types, then the table that ErrorBounds builds,
 * row by row.
 */
using LorviVio.Analysis;
using Xunit;

namespace LorviVio.Tests
{
    public class AnalysisTests
    {
        [Fact]
        public void StatsComputeAveragesSpreadAndBounds()
        {
            Assert.Equal(2.5, Stats.Average(new double[] { 1, 2, 3, 4 }));
            Assert.Equal(2, Stats.Average(new int[] { 1, 2, 3, 4 }));   // integer averaging truncates
            Assert.Equal(2.5, Stats.Median(new double[] { 4, 1, 3, 2 }));
            Assert.Equal(3, Stats.Median(new int[] { 5, 1, 3 }));
            // Mean of 1 and 3 is 2 and each value lies 1 away, so dividing by the count gives 1;
            // dividing by count minus one would give about 1.41.
            Assert.Equal(1.0, Stats.StandardDeviation(new double[] { 1, 3 }), 10);
            // The square root of 2 × 8 = 16 is 4.
            Assert.Equal(4.0, Stats.GeoMean(new double[] { 2, 8 }), 10);
            Assert.Equal(9m, Stats.Max(new decimal[] { 3, 9, -1 }));
            Assert.Equal(-1, Stats.Min(new int[] { 3, 9, -1 }));

            var bounds = Stats.ErrorBounds(new double[] { 10, 10, 10, 40 }, 1, 3);
            Assert.Equal(4, bounds.Rows.Count);
            Assert.Equal(10.0, (double)bounds.Rows[0]["Upper Bound"], 10);  // a flat window has no spread
            Assert.True((double)bounds.Rows[3]["Upper Bound"] > 40);
            Assert.True((double)bounds.Rows[3]["Lower Bound"] >= 0);
            // Rounding can't make the spread of a flat window of 0.1s negative, and so NaN.
            Assert.Equal(0.1, (double)Stats.ErrorBounds(new double[] { 0.1, 0.1, 0.1 }, 1).Rows[1]["Upper Bound"], 10);
        }
    }
}
