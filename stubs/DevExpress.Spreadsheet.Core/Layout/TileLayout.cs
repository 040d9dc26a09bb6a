// Stand-in for DevExpress.Spreadsheet.Core (the tile layout engine: grids, tiles, layout cells and their formats),
// written from the callers in 004. A plain stand-in: it holds the layout it is given and does the index sums its
// callers need; the grid is laid out by GridCalculator (LayoutParts.cs). A tile is 32 columns by 128 rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Export.Xl;
using DevExpress.Office.Drawing;
using DevExpress.Office.Layout;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Model;
using Worksheet = DevExpress.XtraSpreadsheet.Model.Worksheet;

namespace DevExpress.XtraSpreadsheet.TileLayout {
	/// <summary>A grid index: the tile and the item inside it.</summary>
	public struct LayoutCoordinate {
		public LayoutCoordinate(int tile, int inTile) : this() {
			Tile = tile;
			InTile = inTile;
		}
		public int Tile { get; private set; }
		public int InTile { get; private set; }
		int Flat { get { return Tile * 1024 + InTile; } }
		public static bool operator <(LayoutCoordinate a, LayoutCoordinate b) { return a.Flat < b.Flat; }
		public static bool operator >(LayoutCoordinate a, LayoutCoordinate b) { return a.Flat > b.Flat; }
	}

	public struct LayoutPosition {
		public static readonly LayoutPosition Empty = new LayoutPosition(new LayoutCoordinate(-1, -1), new LayoutCoordinate(-1, -1));
		public LayoutPosition(LayoutCoordinate positionY, LayoutCoordinate positionX) : this() {
			PositionY = positionY;
			PositionX = positionX;
		}
		public LayoutPosition(int tileY, int tileX, int tileCellY, int tileCellX)
			: this(new LayoutCoordinate(tileY, tileCellY), new LayoutCoordinate(tileX, tileCellX)) {
		}
		public LayoutCoordinate PositionX { get; private set; }
		public LayoutCoordinate PositionY { get; private set; }
		public int TileX { get { return PositionX.Tile; } }
		public int TileY { get { return PositionY.Tile; } }
		public int TileCellX { get { return PositionX.InTile; } }
		public int TileCellY { get { return PositionY.InTile; } }
		public bool IsEmpty { get { return this == Empty; } }
		public static bool operator ==(LayoutPosition a, LayoutPosition b) {
			return a.PositionX.Tile == b.PositionX.Tile && a.PositionX.InTile == b.PositionX.InTile && a.PositionY.Tile == b.PositionY.Tile && a.PositionY.InTile == b.PositionY.InTile;
		}
		public static bool operator !=(LayoutPosition a, LayoutPosition b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is LayoutPosition && this == (LayoutPosition)obj; }
		public override int GetHashCode() { return (TileX * 31 + TileY) * 1024 + TileCellX * 131 + TileCellY; }
	}

	public enum LayoutTileState { None, CalculatingPartially, Partially, CalculatingFully, Fully }

	public class GridItem {
		public GridItem(int modelIndex, int extent) {
			ModelIndex = modelIndex;
			Extent = extent;
		}
		public int ModelIndex { get; private set; }
		public int Extent { get; private set; }
	}

	/// <summary>The visible rows or columns of one tile.</summary>
	public class TileGridItems {
		readonly List<GridItem> items = new List<GridItem>();
		public void Add(GridItem item) {
			items.Add(item);
		}
		public int Count { get { return items.Count; } }
		public GridItem this[int index] { get { return items[index]; } }
		public int FirstModelIndex { get { return items[0].ModelIndex; } }
		public int LastModelIndex { get { return items[items.Count - 1].ModelIndex; } }
		public int Extent { get { return GetExtent(0, items.Count - 1); } }
		public int GetExtent(int first, int last) {
			int result = 0;
			for (int i = Math.Max(0, first); i <= last && i < items.Count; i++)
				result += items[i].Extent;
			return result;
		}
		public int GetItemIndex(int modelIndex) {
			return items.FindIndex(i => i.ModelIndex == modelIndex);
		}
		/// <summary>The first item at or after the model index.</summary>
		public int GetFarItemIndex(int modelIndex) {
			int index = items.FindIndex(i => i.ModelIndex >= modelIndex);
			return index < 0 ? items.Count : index;
		}
		/// <summary>The last item at or before the model index.</summary>
		public int GetNearItemIndex(int modelIndex) {
			return items.FindLastIndex(i => i.ModelIndex <= modelIndex);
		}
	}

	/// <summary>Rows or columns, tile by tile.</summary>
	public class GridItems {
		readonly Dictionary<int, TileGridItems> tiles = new Dictionary<int, TileGridItems>();
		public TileGridItems this[int tile] {
			get { TileGridItems result; return tiles.TryGetValue(tile, out result) ? result : null; }
			set { tiles[tile] = value; }
		}
		public GridItem this[LayoutCoordinate position] { get { return this[position.Tile][position.InTile]; } }
		/// <summary>Positions from first to last (both included), stepping across tiles.</summary>
		public IEnumerable<LayoutCoordinate> Positions(LayoutCoordinate first, LayoutCoordinate last) {
			LayoutCoordinate current = first;
			while (!(current > last)) {
				TileGridItems tile = this[current.Tile];
				if (tile != null && current.InTile >= 0 && current.InTile < tile.Count)
					yield return current;
				current = tile == null || current.InTile + 1 >= tile.Count ? new LayoutCoordinate(current.Tile + 1, 0) : new LayoutCoordinate(current.Tile, current.InTile + 1);
				if (this[current.Tile] == null && current.Tile > last.Tile)
					yield break;
			}
		}
		public IEnumerable<GridItem> Items(LayoutCoordinate first, LayoutCoordinate last) {
			foreach (LayoutCoordinate position in Positions(first, last))
				yield return this[position];
		}
		public IEnumerable<LayoutCoordinate> Positions(int firstModelIndex, int lastModelIndex) {
			foreach (LayoutCoordinate position in Positions(GetFarGridPosition(firstModelIndex), GetNearGridPosition(lastModelIndex)))
				yield return position;
		}
		public int GetCount(LayoutCoordinate first, LayoutCoordinate last, int tileSize) {
			return (last.Tile * tileSize + last.InTile) - (first.Tile * tileSize + first.InTile) + 1;
		}
		public int GetExtent(LayoutCoordinate first, LayoutCoordinate last) {
			int result = 0;
			foreach (GridItem item in Items(first, last))
				result += item.Extent;
			return result;
		}
		/// <summary>Distance from the start of the first item to the start of the last.</summary>
		public int GetOffset(LayoutCoordinate first, LayoutCoordinate last) {
			return GetExtent(first, last) - (first > last ? 0 : this[last].Extent);
		}
		public LayoutCoordinate GetFarGridPosition(int modelIndex) {
			foreach (KeyValuePair<int, TileGridItems> tile in tiles) {
				int index = tile.Value.GetFarItemIndex(modelIndex);
				if (index < tile.Value.Count)
					return new LayoutCoordinate(tile.Key, index);
			}
			return new LayoutCoordinate(-1, -1);
		}
		public LayoutCoordinate GetNearGridPosition(int modelIndex) {
			LayoutCoordinate result = new LayoutCoordinate(-1, -1);
			foreach (KeyValuePair<int, TileGridItems> tile in tiles) {
				int index = tile.Value.GetNearItemIndex(modelIndex);
				if (index >= 0)
					result = new LayoutCoordinate(tile.Key, index);
			}
			return result;
		}
	}

	public class GridColumns : GridItems { }
	public class GridRows : GridItems { }

	public interface IGridInterval : IEnumerable {
		int Extent { get; }
	}

	/// <summary>A run of grid items, both ends included.</summary>
	public class GridInterval : IGridInterval {
		public GridInterval(LayoutCoordinate first, LayoutCoordinate last, int extent) {
			First = first;
			Last = last;
			Extent = extent;
		}
		public LayoutCoordinate First { get; private set; }
		public LayoutCoordinate Last { get; private set; }
		public int Extent { get; private set; }
		public IEnumerator GetEnumerator() {
			yield return this;
		}
	}

	/// <summary>A cell's alignment; a new one is the default alignment (General, no wrap, no shrink, no rotation).</summary>
	public class LayoutCellAlignment : IActualCellAlignmentInfo {
		public XlHorizontalAlignment Horizontal { get; set; }
		public XlVerticalAlignment Vertical { get; set; }
		public XlHorizontalAlignment InitialHorizontal { get; set; }
		public XlVerticalAlignment InitialVertical { get; set; }
		public byte Indent { get; set; }
		public bool WrapText { get; set; }
		public bool ShrinkToFit { get; set; }
		public int TextRotation { get; set; }
		public void SetHorizontal(XlHorizontalAlignment value) {
			Horizontal = value;
		}
		public LayoutCellAlignment Clone() {
			return (LayoutCellAlignment)MemberwiseClone();
		}
	}

	public class RunFontInfo {
		public ScriptType Script { get; set; }
		public Color Color { get; set; }
		/// <summary>A number format's colour wins over the font's.</summary>
		public Color GetTextColor(DocumentModel documentModel, Color numberFormatColor) {
			return numberFormatColor.IsEmpty ? Color : numberFormatColor;
		}
	}

	/// <summary>One side of a cell's border.</summary>
	public class LayoutCellBorder {
		/// <summary>A side taken off because the cell joins its neighbour there (merged range, text across cells): the
		/// edge prints neither a border nor a grid line.</summary>
		public static readonly LayoutCellBorder Removed = new LayoutCellBorder(XlBorderLineStyle.None, Color.Empty);
		public LayoutCellBorder(XlBorderLineStyle lineStyle, Color color) {
			LineStyle = lineStyle;
			Color = color;
		}
		public XlBorderLineStyle LineStyle { get; private set; }
		public Color Color { get; private set; }
	}

	public class PrecalculatedFormatting {
		public PrecalculatedFormatting() {
			Alignment = new LayoutCellAlignment();
			Font = new RunFontInfo();
		}
		public FontInfo FontInfo { get; set; }
		public LayoutCellAlignment Alignment { get; set; }
		/// <summary>The sides of the cell's border; null where a side has none.</summary>
		public LayoutCellBorder LeftBorder { get; set; }
		public LayoutCellBorder TopBorder { get; set; }
		public LayoutCellBorder RightBorder { get; set; }
		public LayoutCellBorder BottomBorder { get; set; }
		public RunFontInfo Font { get; set; }
		public int NumberFormatIndex { get; set; }
		public PrecalculatedFormatting Clone() {
			return (PrecalculatedFormatting)MemberwiseClone();
		}
	}

	public class PrecalculatedFormattingKey {
		public PrecalculatedFormattingKey(int formatIndex) {
			FormatIndex = formatIndex;
		}
		public int FormatIndex { get; private set; }
	}

	public class LayoutCellConditionalFormattingsInfo {
		public bool HasIconSetIndent { get; set; }
		public ConditionalFormatting DataBar { get; set; }
		public ConditionalFormatting IconSet { get; set; }
		public ConditionalFormatting GetDataBar(Worksheet sheet) { return DataBar; }
		public ConditionalFormatting GetIconSet(Worksheet sheet) { return IconSet; }
	}

	public class LayoutTileCell {
		public LayoutTileCell() {
			ShowValues = true;
		}
		public VariantValue Value { get; set; }
		public PrecalculatedFormatting DisplayFormat { get; set; }
		/// <summary>A LayoutCellTextFormat (declared by the layer above this one).</summary>
		public dynamic TextFormat { get; set; }
		public LayoutCellConditionalFormattingsInfo PaintedCFInfo { get; set; }
		public PivotLayoutCellInfo PivotLayoutCellInfo { get; set; }
		public bool IsPivotButtonCollapsed { get; set; }
		public bool IsMergedCell { get; set; }
		public bool HasFormula { get; set; }
		public bool HasBindingField { get; set; }
		public bool HasBindingPicture { get; set; }
		public bool HasCommentIndicator { get; set; }
		public bool HasSparkline { get; set; }
		public bool LongTextHost { get; set; }
		public bool CoveredByLongText { get; set; }
		public bool ShowValues { get; set; }
	}

	public class LayoutTileRange : LayoutTileCell {
		public LayoutTileRange(LayoutPosition hostCell, LayoutPosition topLeft, LayoutPosition bottomRight) {
			HostCell = hostCell;
			TopLeft = topLeft;
			BottomRight = bottomRight;
		}
		public LayoutPosition HostCell { get; private set; }
		public LayoutPosition TopLeft { get; set; }
		public LayoutPosition BottomRight { get; set; }
		public Rectangle Bounds { get; set; }
		public int TextCenterX { get; set; }
		public void CopyFrom(LayoutTileCell cell) {
			Value = cell.Value;
			DisplayFormat = cell.DisplayFormat;
			TextFormat = cell.TextFormat;
			PaintedCFInfo = cell.PaintedCFInfo;
			PivotLayoutCellInfo = cell.PivotLayoutCellInfo;
			IsPivotButtonCollapsed = cell.IsPivotButtonCollapsed;
			HasFormula = cell.HasFormula;
			ShowValues = cell.ShowValues;
		}
	}

	public class LayoutTile {
		readonly LayoutTileCell[,] cells = new LayoutTileCell[128, 32];
		PrecalculatedFormattingKey[,] formatKeys = new PrecalculatedFormattingKey[128, 32];
		public LayoutTile() {
			Ranges = new List<LayoutTileRange>();
			DrawingBoxes = new List<DrawingBoxReference>();
			CommentBoxes = new List<CommentBoxReference>();
		}
		public LayoutTileState State { get; set; }
		public List<LayoutTileRange> Ranges { get; private set; }
		public List<DrawingBoxReference> DrawingBoxes { get; private set; }
		public List<CommentBoxReference> CommentBoxes { get; private set; }
		public LayoutTileCell this[int row, int column] { get { return cells[row, column]; } }
		public LayoutTileCell GetCellOrCreate(int row, int column) {
			if (cells[row, column] == null)
				cells[row, column] = new LayoutTileCell();
			return cells[row, column];
		}
		public void SetFormatKey(int row, int column, PrecalculatedFormattingKey key) {
			formatKeys[row, column] = key;
		}
		public PrecalculatedFormattingKey GetFormatKey(int row, int column) {
			return formatKeys == null ? null : formatKeys[row, column];
		}
		public void ClearFormatKeyTable() {
			formatKeys = null;
		}
	}

	public class LayoutTiles {
		readonly Dictionary<Tuple<int, int>, LayoutTile> tiles = new Dictionary<Tuple<int, int>, LayoutTile>();
		public LayoutTile this[int tileY, int tileX] {
			get { LayoutTile tile; return tiles.TryGetValue(Tuple.Create(tileY, tileX), out tile) ? tile : null; }
			set { tiles[Tuple.Create(tileY, tileX)] = value; }
		}
		public int Generation { get; private set; }
		public void CreateGeneration(LayoutRange range) {
			Generation++;
		}
		public void RenewGeneration(LayoutRange range) {
		}
	}

	public class LineThicknessTable {
		readonly Dictionary<XlBorderLineStyle, int> values = new Dictionary<XlBorderLineStyle, int>();
		/// <summary>A line style not set is one unit thick.</summary>
		public int this[XlBorderLineStyle style] {
			get { int value; return values.TryGetValue(style, out value) ? value : 1; }
			set { values[style] = value; }
		}
	}

	public class TileLayout {
		public TileLayout(Worksheet worksheet) {
			Worksheet = worksheet;
			Tiles = new LayoutTiles();
			GridColumns = new GridColumns();
			GridRows = new GridRows();
			LineThicknessTable = new LineThicknessTable();
		}
		public Worksheet Worksheet { get; private set; }
		public LayoutTiles Tiles { get; private set; }
		public GridColumns GridColumns { get; private set; }
		public GridRows GridRows { get; private set; }
		public LineThicknessTable LineThicknessTable { get; private set; }
		dynamic textBoundsCalculator;
		/// <summary>A TextBoundsCalculator: declared by the layer built on this one, so it is found by name, on first use.</summary>
		public dynamic TextBoundsCalculator {
			get {
				if (textBoundsCalculator == null)
					textBoundsCalculator = UpperLayer.Create("DevExpress.XtraSpreadsheet.TileLayout.TextBoundsCalculator", Worksheet.Workbook);
				return textBoundsCalculator;
			}
		}
		public LayoutTileCell EmptyCell { get; set; }
		public LayoutTile GetTile(int tileY, int tileX) {
			return Tiles[tileY, tileX];
		}
		public LayoutTile GetTile(LayoutPosition position) {
			return Tiles[position.TileY, position.TileX];
		}
		public void SetTile(LayoutTile tile, int tileY, int tileX) {
			Tiles[tileY, tileX] = tile;
		}
		public CellRange GetTileCellRange(Worksheet sheet, int tileY, int tileX) {
			return new CellRange(sheet, tileX * 32, tileY * 128, tileX * 32 + 31, tileY * 128 + 127);
		}
		public LayoutPosition GetLayoutPosition(CellPosition position) {
			LayoutCoordinate y = GridRows.GetFarGridPosition(position.Row);
			LayoutCoordinate x = GridColumns.GetFarGridPosition(position.Column);
			if (y.Tile < 0 || x.Tile < 0 || GridRows[y].ModelIndex != position.Row || GridColumns[x].ModelIndex != position.Column)
				return LayoutPosition.Empty;
			return new LayoutPosition(y, x);
		}
		public LayoutPosition GetFarLayoutPosition(CellPosition position) {
			return GetFarLayoutPosition(position.Row, position.Column);
		}
		public LayoutPosition GetFarLayoutPosition(int row, int column) {
			return new LayoutPosition(GridRows.GetFarGridPosition(row), GridColumns.GetFarGridPosition(column));
		}
		public LayoutPosition GetNearLayoutPosition(CellPosition position) {
			return GetNearLayoutPosition(position.Row, position.Column);
		}
		public LayoutPosition GetNearLayoutPosition(int row, int column) {
			return new LayoutPosition(GridRows.GetNearGridPosition(row), GridColumns.GetNearGridPosition(column));
		}
		/// <summary>Bounds relative to the origin of the top-left position's tile.</summary>
		public Rectangle GetCellRangeBounds(LayoutPosition topLeft, LayoutPosition bottomRight) {
			int x = GridColumns[topLeft.TileX].GetExtent(0, topLeft.TileCellX - 1);
			int y = GridRows[topLeft.TileY].GetExtent(0, topLeft.TileCellY - 1);
			return new Rectangle(x, y, GridColumns.GetExtent(topLeft.PositionX, bottomRight.PositionX), GridRows.GetExtent(topLeft.PositionY, bottomRight.PositionY));
		}
		/// <summary>Bounds of the grid span inside the pane, relative to the pane.</summary>
		public Rectangle GetAbsoluteBoundsCore(LayoutCoordinate columnStart, LayoutCoordinate rowStart, LayoutCoordinate columnEnd, LayoutCoordinate rowEnd, ViewPane pane) {
			int x = pane.Bounds.X + GridColumns.GetOffset(pane.TopLeft.PositionX, columnStart);
			int y = pane.Bounds.Y + GridRows.GetOffset(pane.TopLeft.PositionY, rowStart);
			return new Rectangle(x, y, GridColumns.GetExtent(columnStart, columnEnd), GridRows.GetExtent(rowStart, rowEnd));
		}
	}
}

namespace DevExpress.XtraSpreadsheet {
	/// <summary>Makes a type that the layer built on this stand-in (004) declares, found by name: a stand-in cannot
	/// reference the assembly built on it.</summary>
	static class UpperLayer {
		public static object Create(string typeName, params object[] args) {
			return Activator.CreateInstance(Type.GetType(typeName + ", DevExpress.XtraSpreadsheet", true), args);
		}
	}
}
