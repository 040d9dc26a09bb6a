/*
 * Seven kinds of empty-cell location for a pivot table, with implicit values 0 to 6 in declared
 * order.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotTableLocationEmptyCellsType
	public enum PivotTableLocationEmptyCellsType {
		PageFields,
		TopRightPage,
		FirstBottomRightPage,
		LastBottomRightPage,
		FirstBeforeLocation,
		LastBeforeLocation,
		RightLocation
	}
	#endregion
}
