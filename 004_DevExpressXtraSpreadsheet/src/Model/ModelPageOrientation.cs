/*
 * Page orientation, with an explicit Default at zero alongside Portrait and Landscape.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelPageOrientation
	public enum ModelPageOrientation {
		Default = 0,
		Portrait = 1,
		Landscape = 2
	}
	#endregion
}
