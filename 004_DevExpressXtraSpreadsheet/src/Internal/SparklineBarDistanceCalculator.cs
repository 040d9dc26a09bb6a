/*
 * Turns a sparkline's width into bar spacing for a given number of intervals. The horizontal
 * padding is 15% of the width in pixels divided by the interval count, and the bar distance is
 * twice that padding.
 */
namespace DevExpress.XtraSpreadsheet.Internal {
	using DevExpress.Office.Layout;
	using System;

	public static class SparklineBarDistanceCalculator {
		public static int Calculate(int width, DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount) {
			// With fewer than two intervals there is no gap between bars, so the distance is zero.
			if (intervalCount < 2)
				return 0;
			return layoutUnitConverter.PixelsToLayoutUnits(CalculateInPixels(width, layoutUnitConverter, intervalCount));
		}

		public static int CalculateInPixels(int width, DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount) {
			return СalculateHorizontalPaddingInPixels(width, layoutUnitConverter, intervalCount) * 2;
		}

		public static int СalculateHorizontalPaddingInPixels(int width, DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount) {
			int workAreaWidthInPixel = layoutUnitConverter.LayoutUnitsToPixels(width);
			// Example: 100 pixels and 3 intervals gives Math.Round(15 / 3) = 5 pixels of padding,
			// so CalculateInPixels returns 10.
			return (int)Math.Round(0.15 * workAreaWidthInPixel / intervalCount);
		}
	}
}
