/*
 * How error values print: as displayed, blank, as a dash, or as NA. Displayed is zero.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelErrorsPrintMode
	public enum ModelErrorsPrintMode {
		Displayed = 0,
		Blank = 1,
		Dash = 2,
		NA = 3
	}
	#endregion
}
