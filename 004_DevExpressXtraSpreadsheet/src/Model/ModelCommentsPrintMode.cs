/*
 * How comments print: as displayed (zero, the default), at the end, or not at all.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelCommentsPrintMode
	public enum ModelCommentsPrintMode {
		AsDisplayed = 0,
		AtEnd = 1,
		None = 2
	}
	#endregion
}
