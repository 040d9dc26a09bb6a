/*
 * Delegate for handlers taking a sender and MergedCellsCollectionClearedEventArgs, in the usual
 * event pattern.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region MergedCellsCollectionClearedEventHandler
	public delegate void MergedCellsCollectionClearedEventHandler(object sender, MergedCellsCollectionClearedEventArgs e);
	#endregion
}
