/*
 * Builds the list of points a sparkline draws from the cells of its source range.
 * PopulateUniqueArgValues reads the value cells and the argument cells in step and groups values
 * under each numeric argument. CreateExtendedData then walks the arguments in ascending order,
 * drops arguments with only blanks when blanks are shown as a span, and turns each group of values
 * into points. The shape of each point depends on the group type and on right-to-left order.
 */
namespace DevExpress.XtraSpreadsheet.Internal {
	#region SparklineExtendedData

	using System;
	using System.Collections.Generic;
	using DevExpress.Sparkline.Core;
	using DevExpress.XtraSpreadsheet.Model;
	using DevExpress.Sparkline;


	public class SparklineExtendedData : ISparklineExtendedData {
		readonly IList<SparklinePoint> data;

		public SparklineExtendedData(IList<SparklinePoint> data) {
			this.data = data;
		}

		public IList<SparklinePoint> Points { get {return data;} }
	}

	#endregion

	#region SparklineExtendedDataCalculator

	public class SparklineExtendedDataCalculator : SparklineDataCalculatorBase {
		/// <summary>
		/// Maps each distinct argument to all values read for it, filled by PopulateUniqueArgValues
		/// before any point is built.
		/// </summary>
		readonly Dictionary<double, List<double>> uniqueArgValues;
		/// <summary>
		/// Stay NaN until a numeric argument is read; GetConvertStrategy uses them to mirror
		/// arguments for right-to-left groups.
		/// </summary>
		double minArg;
		double maxArg;

		public SparklineExtendedDataCalculator(SparklineGroup sparklineGroup, CellRangeBase sourceDataRange)
			: base(sparklineGroup, sourceDataRange) {
			this.uniqueArgValues = new Dictionary<double, List<double>>();
			this.minArg = Double.NaN;
			this.maxArg = Double.NaN;
		}

		protected override SparklineExtendedData CreateExtendedData() {
			// Must run first, because the convert strategy reads minArg and maxArg, which this
			// call fills.
			PopulateUniqueArgValues();

			var data = new List<SparklinePoint>();
			Action<SparklinePoint> add = GetAddStategy(data);
			Func<double, double>  convertArg = GetConvertStrategy();
			PopulateData populateData = GetPopulateDataStratgy();

			List<double> args = new List<double>(uniqueArgValues.Keys);
			args.Sort();


			int groupLeghth = args.Count;
			for (int i = 0; i < groupLeghth; i++) {
				double arg = args[i];
				List<double> values = uniqueArgValues[arg];

				var isFirstOrLastArg = i == 0 || i == groupLeghth - 1;
				// HasNonBlankValues removes NaN entries from values in place, so the list passed
				// on below has no blanks. That happens only when DisplayBlanksAsSpan is set,
				// because the && stops evaluation otherwise.
				if (DisplayBlanksAsSpan && !HasNonBlankValues(values, isFirstOrLastArg))
					continue;

				// Math.Floor drops any fractional part of the argument, so 3.7 is plotted at 3.
				populateData(convertArg(Math.Floor(arg)), values, add);
			}

			return new SparklineExtendedData(data);
		}

		void PopulateUniqueArgValues() {
			var showHidden = Group.ShowHidden;
			int countBlankValuesAtBeginning = 0;
			double currentArgValue = Double.NaN;
			IEnumerator<ICellBase> valueEnumerator = GetValueCellsEnumerator(true, false);
			IEnumerator<ICellBase> argumentEnumerator = GetArgumentCellsEnumerator();

			// The argument enumerator is advanced once for every value cell, including skipped
			// ones, so each value stays paired with the argument cell at the same position.
			while (valueEnumerator.MoveNext()) {
				var valueCell = valueEnumerator.Current;
				double value = GetCellValue(valueCell);
				UpdateMinMax(value);

				// A hidden value is skipped but still counted. If the argument cells run out
				// later, that many leftover values are attached to the last argument read.
				if (!showHidden && !CurrentCellIsVisible) {
					argumentEnumerator.MoveNext();
					countBlankValuesAtBeginning++;
					continue;
				}

				if (argumentEnumerator.MoveNext()) {
					currentArgValue = GetArgumentCellValue(argumentEnumerator.Current);
					// NaN means the argument cell was empty or not numeric, so the value is
					// dropped.
					if (Double.IsNaN(currentArgValue) || (!showHidden && !CurrentCellIsVisible))
						continue;

					minArg = Double.IsNaN(minArg) ? currentArgValue : Math.Min(minArg, currentArgValue);
					maxArg = Double.IsNaN(maxArg) ? currentArgValue : Math.Max(maxArg, currentArgValue);

					if (uniqueArgValues.ContainsKey(currentArgValue))
						uniqueArgValues[currentArgValue].Add(value);
					else
						uniqueArgValues.Add(currentArgValue, new List<double> {value});
				}
				else if (countBlankValuesAtBeginning > 0 && !Double.IsNaN(currentArgValue)) {
					uniqueArgValues[currentArgValue].Add(value);
					countBlankValuesAtBeginning--;
				}
			}
		}

		protected Action<SparklinePoint> GetAddStategy(List<SparklinePoint> data) {
			if (Group.RightToLeft)
				return delegate(SparklinePoint point) { data.Insert(0, point); };
			return delegate(SparklinePoint point) { data.Add(point); };
		}

		double GetArgumentCellValue(ICellBase cell) {
			return cell == null || !cell.Value.IsNumeric ? Double.NaN : cell.Value.NumericValue;
		}

		bool HasNonBlankValues(List<double> argumentValues, bool isFirstOrLastArg) {
			argumentValues.RemoveAll(val => Double.IsNaN(val));
			var result = argumentValues.Count > 0;
			// A blank-only first or last argument keeps one NaN, so the ends of the axis remain
			// even when the gaps between them are closed.
			if (!result && isFirstOrLastArg) {
				argumentValues.Add(Double.NaN);
				return true;
			}
			return result;
		}

		Func<double, double> GetConvertStrategy() {
			if(Group.RightToLeft) {
				// Mirrors arguments around the middle of their range. For minArg 1 and maxArg 5
				// the middle is 3, so 1 maps to 5, 5 to 1 and 3 stays 3. Together with front
				// insertion, the list stays in ascending order of the converted argument.
				var middlePoint = (maxArg - minArg) / 2 + 1;
				return (arg) => arg == middlePoint ? middlePoint : 2 * middlePoint - arg;
			}

			return (arg) => arg;
		}

		delegate void PopulateData(double argument, List<double> values, Action<SparklinePoint> add);

		PopulateData GetPopulateDataStratgy() {
			var groupType = Group.Type;
			switch (groupType) {
				case SparklineGroupType.Line:  return PopulateDataForLineSparkline;
				case SparklineGroupType.Column: 
				// Column and Stacked groups share the bar logic, which keeps at most one positive
				// and one negative point per argument.
				case SparklineGroupType.Stacked: return PopulateDataForBarSparkline;
				default:
					throw new ArgumentException("Unknown sparkline type" + groupType);
			}
		}

		void PopulateDataForLineSparkline(double argument, List<double> values, Action<SparklinePoint> add) {
			foreach (var value in values)
				add(new SparklinePoint(argument, value));
		}

		void PopulateDataForBarSparkline(double argument, List<double> values, Action<SparklinePoint> add) {
			// Keeps the largest value that is zero or more and the smallest negative value. For
			// example, 3, 7, -2 and -5 give points at 7 and -5.
			double? positive = null, negative = null;
			foreach (var value in values) {
				if (value >= 0)
					positive = Math.Max(positive ?? value, value);
				else
					negative = Math.Min(negative ?? value, value);
			}

			if (positive.HasValue)
				add(new SparklinePoint(argument, positive.Value));
			if (negative.HasValue)
				add(new SparklinePoint(argument, negative.Value));
		}		
	}

	#endregion
}
