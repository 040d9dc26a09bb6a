/*
 * Declares contracts shared by spreadsheet commands: an interface that turns a selection into a
 * range and gives that range's row and column bounds for inserting or removing cells, modes for
 * enabling and running a multi-command, paste parameters, chart preset categories and a callback
 * that takes a source cell and a target position.
 */
using DevExpress.Office;
using DevExpress.XtraPrinting;
using DevExpress.XtraSpreadsheet.Model;
namespace DevExpress.XtraSpreadsheet.Commands {
	#region IInsertRemoveCellsCommandProcessor
	public interface IInsertRemoveCellsCommandProcessor {
		CellRange GetRange(CellRangeBase selection);
		int TopRowIndex(CellRange range);
		int BottomRowIndex(CellRange range);
		int LeftColumnIndex(CellRange range);
		int RightColumnIndex(CellRange range);
		/// <summary>
		/// Takes the worksheet, so the row limit can depend on the sheet rather than being one
		/// fixed value.
		/// </summary>
		int MaxRowCount(Worksheet sheet);
	}
	#endregion
	#region MultiCommand
	public enum MultiCommandUpdateUIStateMode {
		EnableIfAnyAvailable,
		EnableIfAllAvailable
	}
	public enum MultiCommandExecutionMode {
		ExecuteFirstAvailable,
		ExecuteAllAvailable
	}
	#endregion
	#region IPasteSelectionParameters
	public interface IPasteSelectionParameters {
		ModelPasteSpecialOptions PasteOptions { get; set; }
		ISpreadsheetPasteSource PasteSource { get; set; }
	}
	#endregion
}
namespace DevExpress.XtraSpreadsheet.Commands.Internal {
	#region ChartPresetCategory
	public enum ChartPresetCategory {
		None,
		Column,
		ColumnStacked,
		Bar,
		BarStacked,
		Line,
		LineStacked,
		Pie,
		Doughnut,
		Area,
		AreaStacked,
		Scatter,
		Bubble,
		Radar,
		Stock
	}
	#endregion
	#region PerformFillOperationAction
	internal delegate void PerformFillOperationAction(ICell sourceCell, CellPosition targetPosition);
	#endregion
}
