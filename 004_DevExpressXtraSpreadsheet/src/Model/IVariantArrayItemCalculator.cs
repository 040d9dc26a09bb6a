/*
 * Maps one VariantValue to another, for use one array item at a time.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region IVariantArrayItemCalculator
	public interface IVariantArrayItemCalculator {
		VariantValue Calculate(VariantValue value);
	}
	#endregion
}
