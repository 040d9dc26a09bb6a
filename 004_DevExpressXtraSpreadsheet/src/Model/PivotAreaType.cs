/*
 * Pivot area kinds numbered 0 to 6 in sequence, with None at zero as the default.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotAreaType
	public enum PivotAreaType {
		None = 0,
		Normal = 1,
		Data = 2,
		All = 3,
		Origin = 4,
		Button = 5,
		TopRight = 6
	}
	#endregion
}
