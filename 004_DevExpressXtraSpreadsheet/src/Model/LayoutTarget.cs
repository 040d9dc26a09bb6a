/*
 * Two-way choice of layout target, inner or outer. Inner is zero and the default.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region LayoutTarget
	public enum LayoutTarget {
		Inner = 0,
		Outer = 1
	}
	#endregion
}
