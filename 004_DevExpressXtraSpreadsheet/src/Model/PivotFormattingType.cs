/*
 * Pivot formatting kinds. None is explicitly zero, and the rest count up from Grand at 1 to White
 * at 9.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotFormattingType
	public enum PivotFormattingType {
		None = 0,
		Grand,
		Subheading1,
		Subheading2,
		Subheading3,
		SubTotal1,
		SubTotal2,
		SubTotal3,
		Blank,
		White,
	}
	#endregion
}
