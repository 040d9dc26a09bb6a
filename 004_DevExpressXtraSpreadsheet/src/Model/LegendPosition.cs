/*
 * Five legend positions, with Bottom at zero as the default. C# allows the trailing comma after
 * TopRight.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region LegendPosition
	public enum LegendPosition {
		Bottom = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		TopRight = 4,
	}
	#endregion
}
