/*
 * Which pivot filters to clear. Implicit values run from 0 for Label to 3 for AllExceptManual.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotFilterClearType
	public enum PivotFilterClearType {
		Label,
		Value,
		All,
		AllExceptManual
	}
	#endregion
}
