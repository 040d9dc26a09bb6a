/*
 * Collects everything the sparkline renderer needs for one group. It builds a view matching the
 * group type and takes the value range from the vertical axis calculator. It then gets paddings
 * and adjusted bounds from SparklinePaddingCalculator. All sizes are converted from pixels or
 * points into layout units with the given converter.
 */
namespace DevExpress.XtraSpreadsheet.Internal {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DevExpress.Office.Layout;
	using DevExpress.Sparkline;
	using DevExpress.Sparkline.Core;
	using DevExpress.XtraSpreadsheet.Model;

	public class SparklineSettingsProvider : ISparklineSettings {
		static int defaultMarkerSizeInPixels = 4;
		readonly SparklineViewBase view;
		readonly SparklineRange valueRange;
		readonly Padding paddings;
		Rectangle bounds;

		public SparklineSettingsProvider(SparklineGroup group, double minValue, double maxValue, Rectangle bounds, int intervalsCount, DocumentLayoutUnitConverter layoutUnitConverter) {
			// Bounds must be set before CreateView, because the bar views size their gaps from
			// bounds.Width. They use the full width, before any padding is taken off.
			this.bounds = bounds;
			this.view = CreateView(group, intervalsCount, layoutUnitConverter);
			this.valueRange = CreateValueRange(group, minValue, maxValue);
			var paddingCalculator = new SparklinePaddingCalculator();
			this.paddings = paddingCalculator.Calculate(group.Type, bounds, layoutUnitConverter, intervalsCount, group.MinAxisScaleType);
			// Replaces the bounds with the version shrunk by the padding calculator, which is what
			// the Bounds property then returns.
			this.bounds = paddingCalculator.Bounds;
		}

		public Padding Padding { get { return paddings; } }
		public SparklineRange ValueRange { get { return valueRange; } }
		public SparklineViewBase View { get { return view; } }
		public Rectangle Bounds { get { return bounds; } }

		SparklineViewBase CreateView(SparklineGroup group, int intervalCount, DocumentLayoutUnitConverter layoutUnitConverter) {
			var groupType = group.Type;
			switch (groupType) {
				case SparklineGroupType.Line: return CreateLineSparklineView(group, intervalCount, layoutUnitConverter);
				case SparklineGroupType.Column: return CreateBarSparklineView(group, intervalCount, layoutUnitConverter);
				// Stacked groups are drawn as win/loss views, while Column groups get plain bar
				// views.
				case SparklineGroupType.Stacked: return CreateWinLossSparklineView(group, intervalCount, layoutUnitConverter);
				default:
					throw new ArgumentException("Unknown sparkline type" + groupType);
			}
		}

		LineSparklineView CreateLineSparklineView(SparklineGroup group, int intervalCount, DocumentLayoutUnitConverter layoutUnitConverter) {
			var view = new LineSparklineView();
			InitializeBaseProperties(view, group);
			InitializeMarkerSizes(view, layoutUnitConverter);
			view.MarkerColor = group.ColorOf.Markers;
			view.HighlightNegativePoints = group.ShowNegative;
			view.ShowMarkers = group.ShowMarkers;
			// LineWeightInPoints is converted to layout units and rounded to a whole width.
			view.LineWidth = (int)Math.Round(layoutUnitConverter.PointsToLayoutUnitsF((float)group.LineWeightInPoints));
			return view;
		}

		BarSparklineView CreateBarSparklineView(SparklineGroup group, int intervalCount, DocumentLayoutUnitConverter layoutUnitConverter) {
			var view = new BarSparklineView();
			InitializeBaseProperties(view, group);
			view.HighlightNegativePoints = group.ShowNegative;
			// Calculate returns 0 when there are fewer than two intervals.
			view.BarDistance = SparklineBarDistanceCalculator.Calculate(bounds.Width, layoutUnitConverter, intervalCount);
			return view;
		}

		WinLossSparklineView CreateWinLossSparklineView(SparklineGroup group, int intervalCount, DocumentLayoutUnitConverter layoutUnitConverter) {
			var view = new WinLossSparklineView();
			InitializeBaseProperties(view, group);
			view.BarDistance = SparklineBarDistanceCalculator.Calculate(bounds.Width, layoutUnitConverter, intervalCount);
			return view;
		}

		void InitializeBaseProperties(SparklineViewBase view, SparklineGroup group) {
			var colors = group.ColorOf;
			view.Color = colors.Series;
			view.MaxPointColor = colors.Highest;
			view.MinPointColor = colors.Lowest;
			view.NegativePointColor = colors.Negative;
			view.HighlightMaxPoint = group.ShowHighest;
			view.HighlightMinPoint = group.ShowLowest;
			// Right-to-left data is mirrored, so the first point drawn is the last cell. The
			// colors and highlight flags for first and last are swapped to match.
			if (group.RightToLeft) {
				view.StartPointColor = colors.Last;
				view.EndPointColor = colors.First;
				view.HighlightStartPoint = group.ShowLast;
				view.HighlightEndPoint = group.ShowFirst;
			}
			else {
				view.StartPointColor = colors.First;
				view.EndPointColor = colors.Last;
				view.HighlightStartPoint = group.ShowFirst;
				view.HighlightEndPoint = group.ShowLast;
			}
		}

		void InitializeMarkerSizes(LineSparklineView view, DocumentLayoutUnitConverter layoutUnitConverter) {
			// Each marker kind gets the same size, 4 pixels in layout units.
			var markerSize = layoutUnitConverter.PixelsToLayoutUnits(defaultMarkerSizeInPixels);
			view.MaxPointMarkerSize = markerSize;
			view.MinPointMarkerSize = markerSize;
			view.StartPointMarkerSize = markerSize;
			view.EndPointMarkerSize = markerSize;
			view.NegativePointMarkerSize = markerSize;
			view.MarkerSize = markerSize;
		}

		SparklineRange CreateValueRange(SparklineGroup group, double seriesMinValue, double seriesMaxValue) {
			var valueRange = SparklineVerticalAxisMinMaxValueCalculator.Calculate(group, seriesMinValue, seriesMaxValue);
			return new SparklineRange(valueRange.MinValue, valueRange.MaxValue);
		}
	}
}
