// Stand-in for DevExpress.Spreadsheet.Core (the sparkline groups of a worksheet), written from the callers in 004.
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.XtraSpreadsheet.Model {
	public enum SparklineGroupType { Line, Column, Stacked }
	public enum SparklineAxisScaling { Individual, Group, Custom }

	/// <summary>The colours of one sparkline group.</summary>
	public class SparklineColors {
		public Color Series { get; set; }
		public Color Negative { get; set; }
		public Color Markers { get; set; }
		public Color First { get; set; }
		public Color Last { get; set; }
		public Color Highest { get; set; }
		public Color Lowest { get; set; }
	}

	public class SparklineGroup {
		public SparklineGroup() {
			ColorOf = new SparklineColors();
			Sparklines = new List<ModelSparkline>();
		}
		public SparklineGroupType Type { get; set; }
		public SparklineColors ColorOf { get; private set; }
		public List<ModelSparkline> Sparklines { get; private set; }
		public CellRangeBase DateRange { get; set; }
		public bool UseDateAxis { get; set; }
		public bool RightToLeft { get; set; }
		public bool ShowHidden { get; set; }
		public bool ShowFirst { get; set; }
		public bool ShowLast { get; set; }
		public bool ShowHighest { get; set; }
		public bool ShowLowest { get; set; }
		public bool ShowNegative { get; set; }
		public bool ShowMarkers { get; set; }
		public double LineWeightInPoints { get; set; }
		public SparklineAxisScaling MinAxisScaleType { get; set; }
		public SparklineAxisScaling MaxAxisScaleType { get; set; }
		public double MinAxisValue { get; set; }
		public double MaxAxisValue { get; set; }
		/// <summary>The group's lowest and highest values, used by group axis scaling.</summary>
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
	}

	public class ModelSparkline {
		public CellPosition Position { get; set; }
		public CellRangeBase SourceDataRange { get; set; }
	}
}
