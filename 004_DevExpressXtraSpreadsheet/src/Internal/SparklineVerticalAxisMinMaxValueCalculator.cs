/*
 * Picks the vertical axis range of a sparkline from the group's scaling settings. The minimum and
 * the maximum are chosen separately, so each end can use a different scaling type.
 */
namespace DevExpress.XtraSpreadsheet.Internal {
	using System;
	
	using DevExpress.XtraSpreadsheet.Model;
	/// <summary>
	/// Holds the chosen axis minimum and maximum.
	/// </summary>
	public struct SparklineMinMaxValues {
		public SparklineMinMaxValues(double minValue, double maxValue) : this() {
			MinValue = minValue;
			MaxValue = maxValue;
		}

		public Double MinValue { get; private set; }
		public Double MaxValue { get; private set; }
	}

	public static class SparklineVerticalAxisMinMaxValueCalculator {
		public static SparklineMinMaxValues Calculate(SparklineGroup group, double sourceRangeMinValue, double sourceRangeMaxValue) {
			double minValue = ChooseMinValue(group, sourceRangeMinValue);
			double maxValue = ChooseMaxValue(group, sourceRangeMaxValue);
			return new SparklineMinMaxValues(minValue, maxValue);			
		}

		static double ChooseMinValue(SparklineGroup group, double sourceRangeMinValue) {
			// Individual uses this sparkline's own series minimum, Group uses the group's value,
			// and Custom uses the axis value set on the group. Any other setting throws.
			switch (group.MinAxisScaleType) {
				case SparklineAxisScaling.Individual: return sourceRangeMinValue;
				case SparklineAxisScaling.Group: return group.MinValue;
				case SparklineAxisScaling.Custom: return group.MinAxisValue;
				default: throw new ArgumentException("Unknown sparkline MinAxisScaleType" + group.MinAxisScaleType.ToString());
			}
		}

		static double ChooseMaxValue(SparklineGroup group, double sourceRangeMaxValue) {
			// Same choice as for the minimum, but driven by MaxAxisScaleType, so for example a
			// custom maximum can be paired with an individual minimum.
			switch (group.MaxAxisScaleType) {
				case SparklineAxisScaling.Individual: return sourceRangeMaxValue;
				case SparklineAxisScaling.Group: return group.MaxValue;
				case SparklineAxisScaling.Custom: return group.MaxAxisValue;
				default: throw new ArgumentException("Unknown sparkline MaxAxisScaleType" + group.MaxAxisScaleType.ToString());
			}
		}
	}
}
