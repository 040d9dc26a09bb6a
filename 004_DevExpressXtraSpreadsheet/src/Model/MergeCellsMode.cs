/*
 * Merge options: Default is zero, and the ByRows and ByColumns bits can be combined.
 */
#region Using Directives

using System;

#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region MergeCellsMode
	[Flags]
	public enum MergeCellsMode {
		Default = 0x00,
		ByRows = 0x01,
		ByColumns = 0x02
	}
	#endregion
}
