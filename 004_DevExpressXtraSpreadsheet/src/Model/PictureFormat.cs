/*
 * Three picture formats. Stretch is zero and the default.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PictureFormat
	public enum PictureFormat {
		Stretch = 0,
		Stack = 1,
		StackScale = 2
	}
	#endregion
}
