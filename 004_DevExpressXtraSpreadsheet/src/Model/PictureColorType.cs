/*
 * Picture color modes, numbered in sequence from Automatic at zero to Watermark at 4.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PictureColorType
	public enum PictureColorType {
		Automatic = 0,
		BlackAndWhite = 1,
		Grayscale = 2,
		Mixed = 3,
		Watermark = 4
	}
	#endregion
}
