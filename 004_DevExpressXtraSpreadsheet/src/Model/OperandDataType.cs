/*
 * Operand data type flags. Reference, Value, Array and Default are separate bits, and None is
 * zero.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region OperandDataType
	[Flags]
	public enum OperandDataType {
		None = 0x00,
		Reference = 0x01,
		Value = 0x02,
		Array = 0x04,
		Default = 0x08
	}
	#endregion
}
