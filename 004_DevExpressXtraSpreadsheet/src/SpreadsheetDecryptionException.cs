/*
 * Exception carrying a SpreadsheetDecryptionError alongside its message, so handlers can branch on
 * the error kind without parsing text.
 */
namespace DevExpress.XtraSpreadsheet {
	#region SpreadsheetDecryptionException
	public class SpreadsheetDecryptionException : System.Exception {
		SpreadsheetDecryptionError error;
		public SpreadsheetDecryptionException(SpreadsheetDecryptionError error, string message) : base(message) {
			this.error = error;
		}
		public SpreadsheetDecryptionError Error { get { return error; } }
	}
	#endregion
}
