/*
 * Delegate for handlers taking a sender and ParametersCollectionChangedEventArgs, in the usual
 * event pattern.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ParametersCollectionChangedEventHandler
	public delegate void ParametersCollectionChangedEventHandler(object sender, ParametersCollectionChangedEventArgs args);
	#endregion
}
