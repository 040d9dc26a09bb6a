/*
 * Grouping flags with one bit for each time unit from seconds to years. NumericRanges is zero, so
 * it is the value when no unit bit is set.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotCacheGroupValuesBy
	[Flags]
	public enum PivotCacheGroupValuesBy {
		NumericRanges = 0x0,
		Seconds = 0x1,
		Minutes = 0x2,
		Hours = 0x4,
		Days = 0x8,
		Months = 0x10,
		Quarters = 0x20,
		Years = 0x40
	} 
	#endregion
}
