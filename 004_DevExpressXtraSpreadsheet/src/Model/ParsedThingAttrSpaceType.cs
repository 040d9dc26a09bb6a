/*
 * Seven whitespace kinds. Even values are spaces and odd values carriage returns, paired for
 * before-base-expression, open and close parentheses. SpaceBeforeExpression at 6 has no pair.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ParsedThingAttrSpaceType
	public enum ParsedThingAttrSpaceType {
		SpaceBeforeBaseExpression = 0,
		CarriageReturnBeforeBaseExpression = 1,
		SpaceBeforeOpenParentheses = 2,
		CarriageReturnBeforeOpenParentheses = 3,
		SpaceBeforeCloseParentheses = 4,
		CarriageReturnBeforeCloseParentheses = 5,
		SpaceBeforeExpression = 6
	}
	#endregion
}
