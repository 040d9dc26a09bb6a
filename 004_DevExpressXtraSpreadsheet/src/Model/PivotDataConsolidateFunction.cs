/*
 * Aggregate functions, each a single bit, listed out of numeric order: Sum is 4, Count 8, up to
 * Varp at 0x1000. No member is zero.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotDataConsolidateFunction
	public enum PivotDataConsolidateFunction {
		Average = 0x10,
		Count = 8,
		CountNums = 0x100,
		Max = 0x20,
		Min = 0x40,
		Product = 0x80,
		StdDev = 0x200,
		StdDevp = 0x400,
		Sum = 4,
		Var = 0x800,
		Varp = 0x1000
	}
	#endregion
}
