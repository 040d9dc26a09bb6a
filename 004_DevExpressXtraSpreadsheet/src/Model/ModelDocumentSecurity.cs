/*
 * Bit flags for document protection settings. Each non-zero member is a distinct bit, so Password
 * | Locked is 0x09.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelDocumentSecurity
	[Flags]
	public enum ModelDocumentSecurity {
		None = 0x00,
		Password = 0x01,
		ReadonlyRecommended = 0x02,
		ReadonlyEnforced = 0x04,
		Locked = 0x08
	}
	#endregion
}
