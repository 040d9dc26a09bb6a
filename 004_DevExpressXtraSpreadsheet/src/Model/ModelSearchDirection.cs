/*
 * Search order, by rows or by columns. ByRows is zero and the default.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelSearchDirection
	public enum ModelSearchDirection {
		ByRows = 0,
		ByColumns = 1
	}
	#endregion
}
