// Stand-in for DevExpress.Sparkline.Core (sparkline views and data points), written from the callers in 004.
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Sparkline {
	/// <summary>Colours and highlight flags every sparkline kind shares.</summary>
	public abstract class SparklineViewBase {
		public Color Color { get; set; }
		public Color StartPointColor { get; set; }
		public Color EndPointColor { get; set; }
		public Color MaxPointColor { get; set; }
		public Color MinPointColor { get; set; }
		public Color NegativePointColor { get; set; }
		public bool HighlightStartPoint { get; set; }
		public bool HighlightEndPoint { get; set; }
		public bool HighlightMaxPoint { get; set; }
		public bool HighlightMinPoint { get; set; }
	}

	public class LineSparklineView : SparklineViewBase {
		public int LineWidth { get; set; }
		public bool ShowMarkers { get; set; }
		public bool HighlightNegativePoints { get; set; }
		public Color MarkerColor { get; set; }
		public int MarkerSize { get; set; }
		public int StartPointMarkerSize { get; set; }
		public int EndPointMarkerSize { get; set; }
		public int MaxPointMarkerSize { get; set; }
		public int MinPointMarkerSize { get; set; }
		public int NegativePointMarkerSize { get; set; }
	}

	public class BarSparklineView : SparklineViewBase {
		public int BarDistance { get; set; }
		public bool HighlightNegativePoints { get; set; }
	}

	public class WinLossSparklineView : SparklineViewBase {
		public int BarDistance { get; set; }
	}
}

namespace DevExpress.Sparkline.Core {
	/// <summary>What a sparkline painter reads: view, value range, padding and bounds.</summary>
	public interface ISparklineSettings {
	}

	/// <summary>The points a sparkline painter draws.</summary>
	public interface ISparklineExtendedData {
	}

	public class SparklinePoint {
		public SparklinePoint(double argument, double value) {
			Argument = argument;
			Value = value;
		}
		public double Argument { get; private set; }
		public double Value { get; private set; }
	}

	public class SparklineRange {
		public SparklineRange(double min, double max) {
			Min = min;
			Max = max;
		}
		public double Min { get; private set; }
		public double Max { get; private set; }
	}
}
