/*
 * One bit for each kind of range check, eight bits in all.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region NotificationChecks
	public enum NotificationChecks {
		ArrayFormula       = 0x01,
		AutoFilter         = 0x02,
		MergedCells        = 0x04,
		PivotTable         = 0x08,
		ProtectedCells     = 0x10,
		RangeBounds        = 0x20,
		Table              = 0x40,
		RangeDataSource    = 0x80,
		/// <summary>
		/// OR of the eight bits 0x01 through 0x80, which equals 0xFF.
		/// </summary>
		All                = ArrayFormula | AutoFilter | MergedCells | PivotTable | ProtectedCells | RangeBounds | Table | RangeDataSource
	}
	#endregion
}
