/*
 * Bit values choosing which parts of copied cells to paste. Named combinations are built with OR
 * and AND-NOT.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region ModelPasteSpecialFlags
	public enum ModelPasteSpecialFlags {
		Formulas = 0x0001,
		Values = 0x0002,
		NumberFormats = 0x0004,
		Borders = 0x0008,
		OtherFormats = 0x0010,
		Style = 0x0020,
		FormatAndStyle = NumberFormats | Borders | OtherFormats | Style,
		Comments = 0x0040,
		ColumnWidths = 0x0080,
		RowHeight = 0x0100,
		Tables = 0x0200,
		/// <summary>
		/// 0xff7f sets every bit of the low 16 except 0x0080. So All leaves out ColumnWidths and
		/// every flag from 0x10000 up.
		/// </summary>
		All = 0xff7f,
		AllExceptBorders = All & ~Borders,
		FormulasAndNumberFormats = Formulas | NumberFormats,
		ValuesAndNumberFormats = Values | NumberFormats,
		OverwriteProtectionOnLockedSheet = 0x10000,
		Fill = 0x20000,
		Font = 0x40000,
		Alignment = 0x80000,
		Protection = 0x100000,
		AllFormats = Fill | Font | Alignment | NumberFormats | Borders | Protection,
		SetVisible = 0x200000, 
	}
	#endregion
}
