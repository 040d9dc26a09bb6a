/*
 * Sort orders with implicit values: Natural 0, Ascending 1 and Descending 2.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region OlapSlicerCacheSortOrder
	public enum OlapSlicerCacheSortOrder {
		Natural,
		Ascending,
		Descending
	}
	#endregion
}
