/*
 * Three directions: horizontal, vertical or z vector. HorizontalVector is zero.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ObservationsDirection
	public enum ObservationsDirection {
		HorizontalVector = 0,
		VerticalVector = 1,
		ZVector = 2
	}
	#endregion
}
