/*
 * Bit flags naming the kinds of cell error checks to ignore. Each named check has its own bit, so
 * several combine with bitwise OR.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region IgnoredErrorType
	[Flags]
	public enum IgnoredErrorType {
		/// <summary>
		/// Zero is the empty set of flags.
		/// </summary>
		None = 0,
		InconsistentColumnFormula = 0x0001,
		InconsistentFormula = 0x0002,
		FormulaRange = 0x0004,
		TextDate = 0x0008,
		EmptyCellReferences = 0x0010,
		ListDataValidation = 0x0020,
		EvaluateToError = 0x0040,
		NumberAsText = 0x0080,
		UnlockedFormula = 0x0100
	}
	#endregion
}
