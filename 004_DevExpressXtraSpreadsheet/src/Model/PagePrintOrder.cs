/*
 * Page print order: down then over (zero, the default) or over then down.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PagePrintOrder
	public enum PagePrintOrder {
		DownThenOver = 0,
		OverThenDown = 1
	}
	#endregion
}
