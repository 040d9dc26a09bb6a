/*
 * Works out where a sparkline is drawn inside its cell bounds. Calculate stores the bounds first.
 * The line branch may shrink them vertically and returns real paddings. The bar branch folds its
 * paddings into the stored bounds and returns an empty Padding. Callers must read Bounds after
 * Calculate.
 */
namespace DevExpress.XtraSpreadsheet.Internal {
	using System;
	using DevExpress.Office.Layout;
	using System.Windows.Forms;
	using DevExpress.XtraSpreadsheet.Model;
	using System.Drawing;

	public class SparklinePaddingCalculator {
		static int defaultHorizontalPaddingInPixels = 5;
		static int defaultVerticalPaddingInPixels = 4;

		public Rectangle Bounds { get; private set; }

		public Padding Calculate(SparklineGroupType sparklineGroupType, Rectangle bounds, DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount, SparklineAxisScaling minAxisScale) {
			Bounds = bounds;
			switch (sparklineGroupType) {
				case SparklineGroupType.Line:
					return CalculateLinePadding(layoutUnitConverter, intervalCount, minAxisScale);
				case SparklineGroupType.Column:
				case SparklineGroupType.Stacked:
					return CalculateBarPadding(layoutUnitConverter, intervalCount);
				default:
					throw new ArgumentException("Unknown sparkline type" + sparklineGroupType.ToString());
			}
		}

		Padding CalculateLinePadding(DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount, SparklineAxisScaling minAxisScale) {
			int horizontalPadding = GetLineHorizontalPadding(layoutUnitConverter, intervalCount);
			int verticalPadding = layoutUnitConverter.PixelsToLayoutUnits(defaultVerticalPaddingInPixels);
			// With a custom minimum axis, the plot area itself is shrunk by the vertical padding
			// at the top and bottom.
			if (minAxisScale == SparklineAxisScaling.Custom) {
				this.Bounds = new Rectangle(Bounds.X, Bounds.Y + verticalPadding, Bounds.Width, Bounds.Height - 2 * verticalPadding);
			}
			return new Padding(horizontalPadding, verticalPadding, horizontalPadding, verticalPadding);
		}

		int GetLineHorizontalPadding(DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount) {
			if (intervalCount == 0)
				return 0;
			int widthInPixels = layoutUnitConverter.LayoutUnitsToPixels(Bounds.Width);
			// The padding is half of one interval's width, at least 5 pixels. For 100 pixels and
			// 20 intervals, 2.5 rounds to 2, so 5 pixels is used.
			int paddingInPixels = (int)Math.Round(widthInPixels / (2.0 * intervalCount));
			if (paddingInPixels < defaultHorizontalPaddingInPixels)
				return layoutUnitConverter.PixelsToLayoutUnits(defaultHorizontalPaddingInPixels);
			return layoutUnitConverter.PixelsToLayoutUnits(paddingInPixels);
		}

		Padding CalculateBarPadding(DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount) {
			int horisontalPadding = GetBarHorizontalPaddings(layoutUnitConverter, intervalCount);
			int verticalPadding = layoutUnitConverter.PixelsToLayoutUnits(defaultVerticalPaddingInPixels);
			// Bar paddings shrink the bounds on both sides, which is why an empty Padding is
			// returned.
			this.Bounds = new Rectangle(Bounds.X + horisontalPadding, Bounds.Y + verticalPadding, Bounds.Width - 2 * horisontalPadding, Bounds.Height - 2 * verticalPadding);
			return new Padding();
		}

		int GetBarHorizontalPaddings(DocumentLayoutUnitConverter layoutUnitConverter, int intervalCount) {
			if (intervalCount == 0)
				return 0;
			int paddingInPixels = SparklineBarDistanceCalculator.СalculateHorizontalPaddingInPixels(Bounds.Width, layoutUnitConverter, intervalCount);
			// With several intervals and a gap wider than 5 pixels, the bars are spread by their
			// own spacing and no extra padding is added. For 100 pixels and 2 intervals the
			// padding is 8, so 0 is returned. For 4 intervals it is 4, which is kept.
			if(intervalCount > 1 && paddingInPixels > defaultHorizontalPaddingInPixels)
				return 0;
			return layoutUnitConverter.PixelsToLayoutUnits(paddingInPixels);
		}
	}
}
