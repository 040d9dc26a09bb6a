/*
 * Builds a worksheet with one date and one value per row, runs the extended data calculator on a
 * date axis, and checks the points it returns: their order by date, right-to-left order, blanks
 * shown as a span, and column points that share a date.
 */
using System.Collections.Generic;
using DevExpress.Sparkline.Core;
using DevExpress.XtraSpreadsheet.Internal;
using DevExpress.XtraSpreadsheet.Model;
using Xunit;

namespace DevExpress.XtraSpreadsheet.Tests {
	public class SparklineExtendedDataTests {
		// Dates in column A, values in column B, one row each; a NaN value leaves its cell blank.
		static IList<SparklinePoint> Calculate(SparklineGroupType type, bool rightToLeft, double[] dates, double[] values, bool blanksAsSpan = false) {
			// values must be at least as long as dates; each row i holds a date in column A and
			// its value in column B.
			Worksheet sheet = new Worksheet(new DocumentModel());
			for (int i = 0; i < dates.Length; i++) {
				sheet.Rows.GetRow(i).Cells.Add(new Cell(0, dates[i]));
				if (!double.IsNaN(values[i]))
					sheet.Rows.GetRow(i).Cells.Add(new Cell(1, values[i]));
			}
			SparklineGroup group = new SparklineGroup { Type = type, RightToLeft = rightToLeft, UseDateAxis = true };
			// CellRange takes left column, top row, right column and bottom row, so this is
			// A1:A{n} and the calculator's range below is B1:B{n}.
			group.DateRange = new CellRange(sheet, 0, 0, 0, dates.Length - 1);
			SparklineExtendedDataCalculator calculator = new SparklineExtendedDataCalculator(group, new CellRange(sheet, 1, 0, 1, dates.Length - 1));
			calculator.DisplayBlanksAsSpan = blanksAsSpan;
			return ((SparklineExtendedData)calculator.Calculate()).Points;
		}

		[Fact]
		public void LinePointsAreOrderedByDate() {
			// The dates 3, 1, 2 come out sorted, each keeping the value of its own row.
			IList<SparklinePoint> points = Calculate(SparklineGroupType.Line, false, new double[] { 3, 1, 2 }, new double[] { 30, 10, 20 });
			Assert.Equal(new double[] { 1, 2, 3 }, new[] { points[0].Argument, points[1].Argument, points[2].Argument });
			Assert.Equal(new double[] { 10, 20, 30 }, new[] { points[0].Value, points[1].Value, points[2].Value });
		}

		[Fact]
		public void RightToLeftMirrorsTheDatesAndReversesThePoints() {
			// The arguments stay 1, 3, 5, but the values come out reversed, as if each date d
			// became 1 + 5 − d: the date 5 becomes 1 and carries 50.
			IList<SparklinePoint> points = Calculate(SparklineGroupType.Line, true, new double[] { 1, 3, 5 }, new double[] { 10, 30, 50 });
			Assert.Equal(new double[] { 1, 3, 5 }, new[] { points[0].Argument, points[1].Argument, points[2].Argument });
			Assert.Equal(new double[] { 50, 30, 10 }, new[] { points[0].Value, points[1].Value, points[2].Value });
		}

		[Fact]
		public void BlanksAsSpanDropBlankDatesButTheEnds() {
			double[] dates = { 1, 2, 3 }, values = { double.NaN, double.NaN, 5 };
			// Without span, all three dates stay, including the two blank ones.
			Assert.Equal(3, Calculate(SparklineGroupType.Line, false, dates, values).Count);
			IList<SparklinePoint> points = Calculate(SparklineGroupType.Line, false, dates, values, true);
			// With span, the blank date 2 is dropped, but the blank date 1 stays as the first end,
			// with a NaN value.
			Assert.Equal(new double[] { 1, 3 }, new[] { points[0].Argument, points[1].Argument });
			Assert.True(double.IsNaN(points[0].Value));
		}

		[Fact]
		public void ColumnsKeepTheLargestAndTheSmallestNegativeValueOfADate() {
			// Four values on date 7 give two column points: the largest, 5, and the most negative,
			// −4; 2 and −1 are dropped.
			IList<SparklinePoint> points = Calculate(SparklineGroupType.Column, false, new double[] { 7, 7, 7, 7 }, new double[] { 2, 5, -1, -4 });
			Assert.Equal(2, points.Count);
			Assert.Equal(5, points[0].Value);
			Assert.Equal(-4, points[1].Value);
		}
	}
}
