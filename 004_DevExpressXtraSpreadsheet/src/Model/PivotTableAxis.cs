/*
 * Axis flags declared out of numeric order: Row 1, Column 2, Page 4 and Value 8. None is zero.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotTableAxis
	[Flags]
	public enum PivotTableAxis {
		None = 0x00,
		Value = 0x08,
		Row = 0x01,
		Column = 0x02,
		Page = 0x04
	}
	#endregion
}
