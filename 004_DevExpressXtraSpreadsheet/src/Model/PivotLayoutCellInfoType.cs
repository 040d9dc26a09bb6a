/*
 * Single-bit markers from 0x01 to 0x20 for what a pivot layout cell holds, such as an indent or
 * buttons. No member is zero.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotLayoutCellInfoType
	public enum PivotLayoutCellInfoType : int {
		Indent = 0x0001,
		CollapseButton = 0x0002,
		LabelFilterButton = 0x0004,
		PageFilterButton = 0x0008,
		RowFieldsFilter = 0x0010,
		FirstCollapseButton = 0x0020,
	}
	#endregion
}
