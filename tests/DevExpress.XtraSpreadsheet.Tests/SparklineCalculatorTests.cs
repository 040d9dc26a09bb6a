/*
 * Checks the bar spacing computed from a width and a point count, and the vertical axis limits
 * chosen by the group's minimum and maximum scale types.
 */
using System;
using DevExpress.Office;
using DevExpress.Office.Layout;
using DevExpress.XtraSpreadsheet.Internal;
using DevExpress.XtraSpreadsheet.Model;
using Xunit;

namespace DevExpress.XtraSpreadsheet.Tests {
	public class SparklineCalculatorTests {
		// At 300 DPI one document layout unit is one pixel, so the figures read as pixels.
		static readonly DocumentLayoutUnitConverter Converter = DocumentLayoutUnitConverter.Create(DocumentLayoutUnit.Document, 300);

		[Fact]
		public void BarDistanceIsTwiceFifteenPercentOfTheWidthPerInterval() {
			// A width of 100 with 5 gives 6; with 1 the distance is 0.
			Assert.Equal(6, SparklineBarDistanceCalculator.Calculate(100, Converter, 5));
			Assert.Equal(0, SparklineBarDistanceCalculator.Calculate(100, Converter, 1));
		}

		[Fact]
		public void VerticalAxisLimitsFollowEachScaling() {
			SparklineGroup group = new SparklineGroup { MinValue = -3, MaxValue = 30, MinAxisValue = -1, MaxAxisValue = 10 };
			group.MinAxisScaleType = SparklineAxisScaling.Individual;
			group.MaxAxisScaleType = SparklineAxisScaling.Group;
			// Individual takes the series limit passed in (min 2), Group takes the group's own
			// value (max 30).
			SparklineMinMaxValues values = SparklineVerticalAxisMinMaxValueCalculator.Calculate(group, 2, 8);
			Assert.Equal(2, values.MinValue);
			Assert.Equal(30, values.MaxValue);
			// Custom takes MinAxisValue, -1; an Individual maximum takes the passed 8.
			group.MinAxisScaleType = SparklineAxisScaling.Custom;
			group.MaxAxisScaleType = SparklineAxisScaling.Individual;
			values = SparklineVerticalAxisMinMaxValueCalculator.Calculate(group, 2, 8);
			Assert.Equal(-1, values.MinValue);
			Assert.Equal(8, values.MaxValue);
			// 7 is no defined scaling, and the calculator throws ArgumentException.
			group.MaxAxisScaleType = (SparklineAxisScaling)7;
			Assert.Throws<ArgumentException>(() => SparklineVerticalAxisMinMaxValueCalculator.Calculate(group, 2, 8));
		}
	}
}
