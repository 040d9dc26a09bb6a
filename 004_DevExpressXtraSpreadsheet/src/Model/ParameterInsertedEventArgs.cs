/*
 * Delegate for handlers taking a sender and ParameterInsertedEventArgs, in the usual event
 * pattern.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ParameterInsertedEventHandler
	public delegate void ParameterInsertedEventHandler(object sender, ParameterInsertedEventArgs args);
	#endregion
}
