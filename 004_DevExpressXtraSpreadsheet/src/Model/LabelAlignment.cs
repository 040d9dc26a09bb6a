/*
 * Three label alignments. Center is zero, so a default-initialized value is Center.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region LabelAlignment
	public enum LabelAlignment {
		Center = 0,
		Left = 1,
		Right = 2
	}
	#endregion
}
