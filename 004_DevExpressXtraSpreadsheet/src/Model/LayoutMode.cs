/*
 * Layout modes Auto, Factor and Edge. Auto is zero, so it is the default value.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region LayoutMode
	public enum LayoutMode {
		Auto = 0,
		Factor = 1,
		Edge = 2
	}
	#endregion
}
