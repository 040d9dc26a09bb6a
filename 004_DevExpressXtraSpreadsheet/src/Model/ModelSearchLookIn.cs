/*
 * What a search examines: formulas, values and formulas, values, or comments.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelSearchLookIn
	public enum ModelSearchLookIn {
		Formulas = 0,
		ValuesAndFormulas = 1,
		Values = 2,
		Comments = 3
	}
	#endregion
}
