/*
 * Gradient shape, either linear or path. Linear is zero and the default.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelGradientFillType
	public enum ModelGradientFillType {
		Linear = 0,
		Path = 1
	}
	#endregion
}
