/*
 * Delegate for handlers taking a sender and MergedCellsCollectionChangedEventArgs, in the usual
 * event pattern.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region MergedCellsCollectionChangedEventHandler
	public delegate void MergedCellsCollectionChangedEventHandler(object sender, MergedCellsCollectionChangedEventArgs e);
	#endregion
}
