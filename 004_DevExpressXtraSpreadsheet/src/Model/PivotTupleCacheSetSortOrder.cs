/*
 * Sort orders 0 to 6: None, then three ascending variants at 1 to 3 and three descending variants
 * at 4 to 6.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotTupleCacheSetSortOrder
	public enum PivotTupleCacheSetSortOrder {
		None = 0,
		Ascending = 1,
		AscendingAlphabetic = 2,
		AscendingNatural = 3,
		Descending = 4,
		DescendingAlphabetic = 5,
		DescendingNatural = 6
	}
	#endregion
}
