/*
 * Object kinds with explicit, non-contiguous values. The values 2, 7, 9, 10 and 13 have no member.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ObjectType
	public enum ObjectType {
		Button = 0,
		Checkbox = 1,
		Drop = 3,
		Edit = 4,
		GBox = 5,
		Label = 6,
		List = 8,
		Pict = 11,
		Radio = 12,
		Scroll = 14,
		Spin = 15
	}
	#endregion
}
