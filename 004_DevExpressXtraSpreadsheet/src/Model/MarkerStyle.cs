/*
 * Twelve marker styles numbered 0 to 11 in sequence. Auto is zero, and None is a separate member
 * with value 1.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region MarkerStyle
	public enum MarkerStyle {
		Auto = 0,
		None = 1,
		Circle = 2,
		Dash = 3,
		Diamond = 4,
		Dot = 5,
		Picture = 6,
		Plus = 7,
		Square = 8,
		Star = 9,
		Triangle = 10,
		X = 11
	}
	#endregion
}
