/*
 * Pivot item kinds as single bits, with Blank at zero. Data (1) and Grand (0x2000) lie outside
 * both masks.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotFieldItemType
	public enum PivotFieldItemType {
		Blank = 0x00000000,
		Data = 0x00000001,
		DefaultValue = 0x00000002,
		Sum = 0x00000004,
		CountA = 0x00000008,
		Avg = 0x00000010,
		Max = 0x00000020,
		Min = 0x00000040,
		Product = 0x00000080,
		Count = 0x00000100,
		StdDev = 0x00000200,
		StdDevP = 0x00000400,
		Var = 0x00000800,
		VarP = 0x00001000,
		Grand = 0x00002000,
		/// <summary>
		/// OR of bits 0x2 through 0x1000, giving 0x1FFE.
		/// </summary>
		SubtotalMask = DefaultValue | Sum | CountA | Avg | Max | Min | Product | Count | StdDev | StdDevP | Var | VarP,
		/// <summary>
		/// Equals 0x1EC. It leaves out DefaultValue, Avg and the deviation and variance bits.
		/// </summary>
		CalculatedItemsMask = Sum | CountA | Max | Min | Product | Count,
	}
	#endregion
}
