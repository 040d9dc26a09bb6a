/*
 * Pivot cache source kinds, from Consolidation at zero to Worksheet at 3.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotCacheType
	public enum PivotCacheType {
		Consolidation = 0,
		External = 1,
		Scenario = 2,
		Worksheet = 3
	}
	#endregion
}
