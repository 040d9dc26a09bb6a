/*
 * How inserted cells are formatted: like the previous neighbor, like the next one, or cleared.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region InsertCellsFormatMode
	public enum InsertCellsFormatMode {
		FormatAsPrevious = 0,
		FormatAsNext = 1,
		ClearFormat = 2
	}
	#endregion
}
