// Stand-in for DevExpress.Spreadsheet.Core (the base of the sparkline data calculators), written from the callers in 004.
using System;
using System.Collections.Generic;
using DevExpress.Sparkline.Core;
using DevExpress.XtraSpreadsheet.Model;

namespace DevExpress.XtraSpreadsheet.Internal {
	/// <summary>
	/// Reads a sparkline's cells: the values from the source range, the arguments from the group's date
	/// range, and keeps the lowest and highest value read. The stand-in's sheets have no hidden cells.
	/// </summary>
	public abstract class SparklineDataCalculatorBase {
		readonly SparklineGroup group;
		readonly CellRangeBase sourceDataRange;

		protected SparklineDataCalculatorBase(SparklineGroup group, CellRangeBase sourceDataRange) {
			this.group = group;
			this.sourceDataRange = sourceDataRange;
			MinValue = Double.NaN;
			MaxValue = Double.NaN;
		}

		protected SparklineGroup Group { get { return group; } }
		public bool DisplayBlanksAsSpan { get; set; }
		public double MinValue { get; private set; }
		public double MaxValue { get; private set; }
		protected bool CurrentCellIsVisible { get { return true; } }

		public ISparklineExtendedData Calculate() {
			return CreateExtendedData();
		}
		protected abstract ISparklineExtendedData CreateExtendedData();

		protected IEnumerator<ICellBase> GetValueCellsEnumerator(bool includeEmptyCells, bool skipHiddenCells) {
			return GetCells(sourceDataRange, includeEmptyCells);
		}
		protected IEnumerator<ICellBase> GetArgumentCellsEnumerator() {
			return GetCells(group.DateRange, true);
		}
		IEnumerator<ICellBase> GetCells(CellRangeBase range, bool includeEmptyCells) {
			if (range == null)
				yield break;
			foreach (CellRange area in range.GetAreasEnumerable())
				for (int row = area.TopRowIndex; row <= area.BottomRowIndex; row++)
					for (int column = area.LeftColumnIndex; column <= area.RightColumnIndex; column++) {
						ICell cell = range.Worksheet.TryGetCell(column, row);
						if (cell != null || includeEmptyCells)
							yield return cell;
					}
		}
		protected double GetCellValue(ICellBase cell) {
			return cell == null || !cell.Value.IsNumeric ? Double.NaN : cell.Value.NumericValue;
		}
		protected void UpdateMinMax(double value) {
			if (Double.IsNaN(value))
				return;
			MinValue = Double.IsNaN(MinValue) ? value : Math.Min(MinValue, value);
			MaxValue = Double.IsNaN(MaxValue) ? value : Math.Max(MaxValue, value);
		}
	}
}
