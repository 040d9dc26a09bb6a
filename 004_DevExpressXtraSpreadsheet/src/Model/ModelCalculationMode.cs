/*
 * Calculation modes. AutomaticExceptTables is zero and so the default value, while Automatic is 2.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelCalculationMode
	public enum ModelCalculationMode {
		AutomaticExceptTables = 0,
		Manual = 1,
		Automatic = 2
	}
	#endregion
}
