/*
 * Interface that adds reading and writing of a stripe size, keyed by element index, to the
 * differential format property changer.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ITableStylePropertyChanger
	public interface ITableStylePropertyChanger : IDifferentialFormatPropertyChanger {
		int GetStripeSize(int elementIndex);
		void SetStripeSize(int elementIndex, int value);
	}
	#endregion
}
