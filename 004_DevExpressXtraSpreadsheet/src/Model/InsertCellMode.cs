/*
 * Direction in which existing cells shift on insertion. Values start at 1, so zero matches no
 * member.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region InsertCellMode
	public enum InsertCellMode {
		ShiftCellsRight = 1,
		ShiftCellsDown = 2
	}
	#endregion
}
