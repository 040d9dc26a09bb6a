/*
 * Field sort kind, all implicit: Ascending 0, Descending 1 or Manual 2.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotTableSortTypeField
	public enum PivotTableSortTypeField {
		Ascending,
		Descending,
		Manual
	}
	#endregion
}
