/*
 * Five split kinds, from Auto at zero up to Value at 4.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region OfPieSplitType
	public enum OfPieSplitType {
		Auto = 0,
		Custom = 1,
		Percent = 2,
		Position = 3,
		Value = 4
	}
	#endregion
}
