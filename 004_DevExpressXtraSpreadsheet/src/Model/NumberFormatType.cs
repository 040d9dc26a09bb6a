/*
 * Broad category of a number format: date-time, general, numeric or text. DateTime is zero.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region NumberFormatType
	public enum NumberFormatType {
		DateTime = 0,
		General = 1,
		Numeric = 2,
		Text = 3
	}
	#endregion
}
