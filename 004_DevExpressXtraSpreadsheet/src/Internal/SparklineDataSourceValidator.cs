/*
 * Decides whether a sparkline's data can be drawn. It checks the sparkline's source range and, if
 * the group uses a date axis, the group's date range too. Each range must exist, belong to a
 * worksheet, and that worksheet must be a regular one.
 */
namespace DevExpress.XtraSpreadsheet.Internal {
	using System.Windows.Forms;

	using DevExpress.XtraSpreadsheet.Model;

	public static class SparklineDataSourceValidator {
		public static bool IsValid(SparklineGroup group, ModelSparkline sparkline) {
			if (!IsValidRange(sparkline.SourceDataRange))
				return false;

			// The date range is only checked when the date axis is on, so a missing DateRange is
			// fine otherwise.
			if (group.UseDateAxis && !IsValidRange(group.DateRange))
				return false;

			return true;
		}

		static bool IsValidRange(CellRangeBase range) {
			if (range == null)
				return false;

			ICellTable cellTable = range.Worksheet;
			if (cellTable == null)
				return false;

			return cellTable.SheetType == SheetType.RegularWorksheet;
		}
	}
}
