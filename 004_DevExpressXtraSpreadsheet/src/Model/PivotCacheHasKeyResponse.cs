/*
 * Three-way answer to a key lookup: No, Yes or Filtered.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotCacheHasKeyResponse
	public enum PivotCacheHasKeyResponse {
		No = 0,
		Yes = 1,
		Filtered = 2
	}
	#endregion
}
