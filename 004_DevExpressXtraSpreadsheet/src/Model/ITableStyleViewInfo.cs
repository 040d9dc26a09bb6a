/*
 * Read-only view of a table style preview. It extends the table base with row and column counts
 * and the owning worksheet. It also gives the text color and each border side's line style and
 * color for a cell, each looked up by a CellPosition. A renderer needs only this interface to draw
 * each preview cell.
 */
#region Using Directives

using DevExpress.Office.Drawing;
using DevExpress.Office.Model;

using DevExpress.XtraSpreadsheet;
using DevExpress.Export.Xl;
using DevExpress.Office.Utils;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Forms;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Localization;
using System.Drawing;
using DevExpress.XtraSpreadsheet.Internal;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ITableStyleViewInfo
	public interface ITableStyleViewInfo : ITableBase {
		int RowCount { get; }
		int ColumnCount { get; }
		Worksheet Worksheet { get; }
		Color GetTextColor(CellPosition position);
	   
		/// <summary>
		/// Every side has a matching pair of calls, line style then color, so drawing one cell's
		/// full border takes eight lookups for the same position.
		/// </summary>
		XlBorderLineStyle GetLeftBorderLineStyle(CellPosition position);
		Color GetLeftBorderColor(CellPosition position);
		XlBorderLineStyle GetRightBorderLineStyle(CellPosition position);
		Color GetRightBorderColor(CellPosition position);
		XlBorderLineStyle GetTopBorderLineStyle(CellPosition position);
		Color GetTopBorderColor(CellPosition position);
		XlBorderLineStyle GetBottomBorderLineStyle(CellPosition position);
		Color GetBottomBorderColor(CellPosition position);
	} 
	#endregion
}
