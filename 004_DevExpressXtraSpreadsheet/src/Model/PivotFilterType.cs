/*
 * Pivot filter kinds with fixed numeric codes. Declared order differs from numeric order, so code
 * relying on the numbers must use these values, not member positions. Unknown is zero, and Count,
 * Percent and Sum are 1 to 3.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotFilterType
	public enum PivotFilterType {
		/// <summary>
		/// Caption filters fill 0x04 to 0x11 with no gaps.
		/// </summary>
		CaptionEqual = 0x0004,
		CaptionNotEqual = 0x0005,
		CaptionBeginsWith = 0x0006,
		CaptionNotBeginsWith = 0x0007,
		CaptionEndsWith = 0x0008,
		CaptionNotEndsWith = 0x0009,
		CaptionContains = 0x000a,
		CaptionNotContains = 0x000b,
		CaptionGreaterThan = 0x000c,
		CaptionGreaterThanOrEqual = 0x000d,
		CaptionLessThan = 0x000e,
		CaptionLessThanOrEqual = 0x000f,
		CaptionBetween = 0x0010,
		CaptionNotBetween = 0x0011,
		/// <summary>
		/// The first four date tests take 0x1a to 0x1d. Their complements DateNotEqual,
		/// DateOlderThanOrEqual, DateNewerThanOrEqual and DateNotBetween take 0x3e to 0x41, which
		/// is after the months.
		/// </summary>
		DateEqual = 0x001a,
		DateNotEqual = 0x003e,
		DateOlderThan = 0x001b,
		DateOlderThanOrEqual = 0x003f,
		DateNewerThan = 0x001c,
		DateNewerThanOrEqual = 0x0040,
		DateBetween = 0x001d,
		DateNotBetween = 0x0041,
		/// <summary>
		/// Relative periods run Next, This, Last for each unit: for example NextWeek is 0x21,
		/// ThisWeek 0x22 and LastWeek 0x23.
		/// </summary>
		LastWeek = 0x0023,
		LastMonth = 0x0026,
		LastQuarter = 0x0029,
		LastYear = 0x002c,
		/// <summary>
		/// Months run consecutively from 0x32 to 0x3d. The fixed quarters take 0x2e to 0x31.
		/// </summary>
		January = 0x0032,
		February = 0x0033,
		March = 0x0034,
		April = 0x0035,
		May = 0x0036,
		June = 0x0037,
		July = 0x0038,
		August = 0x0039,
		September = 0x003a,
		October = 0x003b,
		November = 0x003c,
		December = 0x003d,
		NextWeek = 0x0021,
		NextMonth = 0x0024,
		NextQuarter = 0x0027,
		NextYear = 0x002a,
		FirstQuarter = 0x002e,
		SecondQuarter = 0x002f,
		ThirdQuarter = 0x0030,
		FourthQuarter = 0x0031,
		Tomorrow = 0x001E,
		Today = 0x001F,
		ThisWeek = 0x0022,
		ThisMonth = 0x0025,
		ThisQuarter = 0x0028,
		ThisYear = 0x002b,
		Unknown = 0x0000,
		Yesterday = 0x0020,
		YearToDate = 0x002d,
		Count = 0x0001,
		Percent = 0x0002,
		Sum = 0x0003,
		/// <summary>
		/// Value filters fill 0x12 to 0x19, between the caption and date ranges.
		/// </summary>
		ValueEqual = 0x0012,
		ValueNotEqual = 0x0013,
		ValueGreaterThan = 0x0014,
		ValueGreaterThanOrEqual = 0x0015,
		ValueLessThan = 0x0016,
		ValueLessThanOrEqual = 0x0017,
		ValueBetween = 0x0018,
		ValueNotBetween = 0x0019
	}
	#endregion
}
