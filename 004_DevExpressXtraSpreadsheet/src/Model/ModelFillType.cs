/*
 * Fill kind, either pattern or gradient. Pattern is zero and the default.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelFillType
	public enum ModelFillType {
		Pattern = 0,
		Gradient = 1
	}
	#endregion
}
