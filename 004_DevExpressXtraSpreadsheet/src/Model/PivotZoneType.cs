/*
 * Pivot table zones as single bits from 0x01 to 0x20, plus one combined value.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotZoneType
	public enum PivotZoneType {
		TableHeader      = 0x0001,
		ColumnHeader     = 0x0002,
		RowHeader        = 0x0004,
		Data             = 0x0008,
		GrandTotalColumn = 0x0010,
		GrandTotalRow    = 0x0020,
		/// <summary>
		/// 0x30 is GrandTotalColumn OR GrandTotalRow, not a bit of its own.
		/// </summary>
		TableGrandTotal  = 0x0030,
	}
	#endregion
}
