/*
 * Ways to move a pivot item: one step up or down, or to the beginning or end.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotItemMoveType
	public enum PivotItemMoveType {
		Up,
		Down,
		ToBeginning,
		ToEnd
	}
	#endregion
}
