// Stand-in for DevExpress.Spreadsheet.Core (the spreadsheet model: cell positions, ranges, values), written from the callers in 004.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraSpreadsheet.Model {
	public enum SheetType { RegularWorksheet, ChartSheet }

	public interface ICellTable {
		SheetType SheetType { get; }
		ICell TryGetCell(int columnIndex, int rowIndex);
	}

	public interface ICellBase {
		VariantValue Value { get; }
	}

	public struct CellPosition {
		public CellPosition(int column, int row) : this() {
			Column = column;
			Row = row;
		}
		public int Column { get; private set; }
		public int Row { get; private set; }
		public bool EqualsPosition(CellPosition other) {
			return Column == other.Column && Row == other.Row;
		}
	}

	/// <summary>A cell value: empty, a number, a text, an error or a range.</summary>
	public struct VariantValue {
		object value;
		public VariantValue(object value) : this() {
			this.value = value;
		}
		public bool IsEmpty { get { return value == null; } }
		public bool IsNumeric { get { return value is double; } }
		public bool IsText { get { return value is string; } }
		public bool IsError { get { return value is ICellError; } }
		public double NumericValue { get { return IsNumeric ? (double)value : 0; } }
		public ICellError ErrorValue { get { return value as ICellError; } }
		public CellRangeBase CellRangeValue { get { return value as CellRangeBase; } }
		public override string ToString() { return value == null ? string.Empty : value.ToString(); }
		public static implicit operator VariantValue(double value) { return new VariantValue(value); }
		public static implicit operator VariantValue(string value) { return new VariantValue(value); }
	}

	public interface ICellError {
		string Name { get; }
	}

	public abstract class CellRangeBase : ISheetPosition {
		protected CellRangeBase(ICellTable worksheet) {
			Worksheet = worksheet;
		}
		public ICellTable Worksheet { get; private set; }
		public abstract IEnumerable<CellRange> GetAreasEnumerable();
	}

	/// <summary>A rectangle of cells, both corners included.</summary>
	public class CellRange : CellRangeBase {
		public CellRange(ICellTable worksheet, CellPosition topLeft, CellPosition bottomRight) : base(worksheet) {
			TopLeft = topLeft;
			BottomRight = bottomRight;
		}
		public CellRange(ICellTable worksheet, int left, int top, int right, int bottom)
			: this(worksheet, new CellPosition(left, top), new CellPosition(right, bottom)) {
		}
		public CellPosition TopLeft { get; set; }
		public CellPosition BottomRight { get; set; }
		public int LeftColumnIndex { get { return TopLeft.Column; } }
		public int TopRowIndex { get { return TopLeft.Row; } }
		public int RightColumnIndex { get { return BottomRight.Column; } }
		public int BottomRowIndex { get { return BottomRight.Row; } }
		public int Width { get { return RightColumnIndex - LeftColumnIndex + 1; } }
		public int Height { get { return BottomRowIndex - TopRowIndex + 1; } }
		public bool ContainsCell(int column, int row) {
			return column >= LeftColumnIndex && column <= RightColumnIndex && row >= TopRowIndex && row <= BottomRowIndex;
		}
		public bool Includes(CellRange other) {
			return ContainsCell(other.LeftColumnIndex, other.TopRowIndex) && ContainsCell(other.RightColumnIndex, other.BottomRowIndex);
		}
		public bool Intersects(CellRange other) {
			return other.LeftColumnIndex <= RightColumnIndex && other.RightColumnIndex >= LeftColumnIndex &&
				other.TopRowIndex <= BottomRowIndex && other.BottomRowIndex >= TopRowIndex;
		}
		public bool EqualsPosition(CellRange other) {
			return other != null && TopLeft.EqualsPosition(other.TopLeft) && BottomRight.EqualsPosition(other.BottomRight);
		}
		public CellRangeBase Clone() {
			return new CellRange(Worksheet, TopLeft, BottomRight);
		}
		public VariantValue IntersectionWith(CellRange other) {
			if (!Intersects(other))
				return new VariantValue();
			return new VariantValue(new CellRange(Worksheet,
				Math.Max(LeftColumnIndex, other.LeftColumnIndex), Math.Max(TopRowIndex, other.TopRowIndex),
				Math.Min(RightColumnIndex, other.RightColumnIndex), Math.Min(BottomRowIndex, other.BottomRowIndex)));
		}
		public override IEnumerable<CellRange> GetAreasEnumerable() {
			yield return this;
		}
	}
}
