// Stand-in for DevExpress.Spreadsheet.Core (cells, comments, drawings, hyperlinks, tables, number formats), written
// from the callers in 004.
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraSpreadsheet.Layout.Engine;

namespace DevExpress.XtraSpreadsheet.Model {
	public interface ICell : ICellBase {
		int ColumnIndex { get; }
		int FormatIndex { get; }
		bool HasFormula { get; }
		FormulaBase Formula { get; }
		string FormulaBody { get; }
		bool PivotButton { get; }
		IActualCellAlignmentInfo ActualAlignment { get; }
		IActualCellProtectionInfo ActualProtection { get; }
	}

	public class AnchorPoint {
		public AnchorPoint(int col, int row, float colOffset, float rowOffset) {
			Col = col;
			Row = row;
			ColOffset = colOffset;
			RowOffset = rowOffset;
		}
		public int Col { get; private set; }
		public int Row { get; private set; }
		public float ColOffset { get; private set; }
		public float RowOffset { get; private set; }
	}

	public class AnchorData {
		public AnchorData(AnchorPoint from, AnchorPoint to) {
			From = from;
			To = to;
		}
		public AnchorPoint From { get; private set; }
		public AnchorPoint To { get; private set; }
	}

	public class VmlAnchorData : AnchorData {
		public VmlAnchorData(AnchorPoint from, AnchorPoint to) : base(from, to) {
		}
	}

	public class DrawingObjectProperties {
		public bool Hidden { get; set; }
	}

	public class DrawingObject {
		public DrawingObject(AnchorData anchorData) {
			AnchorData = anchorData;
			Properties = new DrawingObjectProperties();
		}
		AnchorData AnchorData { get; set; }
		public DrawingObjectProperties Properties { get; private set; }
		public AnchorData GetAnchorData() {
			return AnchorData;
		}
	}

	public interface IDrawingObject {
		AnchorPoint From { get; }
		AnchorPoint To { get; }
		DrawingObject DrawingObject { get; }
	}

	public class GroupShape : IDrawingObject {
		public GroupShape(DrawingObject drawingObject) {
			DrawingObject = drawingObject;
		}
		public DrawingObject DrawingObject { get; private set; }
		public AnchorPoint From { get { return DrawingObject.GetAnchorData().From; } }
		public AnchorPoint To { get { return DrawingObject.GetAnchorData().To; } }
	}

	public class VmlClientData {
		public VmlAnchorData Anchor { get; set; }
	}

	public class VmlShape {
		public VmlShape() {
			ClientData = new VmlClientData();
		}
		public VmlClientData ClientData { get; private set; }
	}

	public class Comment {
		public Comment(CellPosition reference) {
			Reference = reference;
			Shape = new VmlShape();
		}
		public CellPosition Reference { get; private set; }
		public VmlShape Shape { get; private set; }
		public bool Visible { get; set; }
	}

	/// <summary>Places a hidden comment's box at the default offset: one column right of the cell, a row up.</summary>
	public class CommentAnchorCalculator {
		readonly VmlAnchorData anchor;
		public CommentAnchorCalculator(VmlAnchorData anchor) {
			this.anchor = anchor;
		}
		public bool UseDefaultOffsets { get; set; }
		public AnchorPoint From { get; private set; }
		public void CalculateAnchorPoints(CellPosition reference) {
			From = UseDefaultOffsets ? new AnchorPoint(reference.Column + 1, Math.Max(0, reference.Row - 1), 0, 0) : anchor.From;
		}
	}

	public class ModelHyperlink {
		public ModelHyperlink(CellPosition position, string targetUri, bool isExternal) {
			Position = position;
			TargetUri = targetUri;
			IsExternal = isExternal;
		}
		public CellPosition Position { get; private set; }
		public string TargetUri { get; private set; }
		public bool IsExternal { get; private set; }
		public string TooltipText { get; set; }
	}

	public class ModelHyperlinkCollection : List<ModelHyperlink> {
		public ModelHyperlink TryGetHyperlink(CellPosition position) {
			return Find(h => h.Position.EqualsPosition(position));
		}
	}

	public class ConditionalFormatting {
		public ConditionalFormatting(CellRange range) {
			Range = range;
		}
		public CellRange Range { get; private set; }
	}

	public class ConditionalFormattingCollection : List<ConditionalFormatting> {
		public List<ConditionalFormatting> GetConditionalFormattings(CellPosition topLeft, CellPosition bottomRight) {
			CellRange range = new CellRange(null, topLeft, bottomRight);
			return FindAll(f => f.Range.Intersects(range));
		}
		public IList<ConditionalFormatting> GetConditionalFormattings(int column, int row) {
			return FindAll(f => f.Range.ContainsCell(column, row));
		}
	}

	public interface ITableBase {
		CellRange WholeRange { get; }
	}

	public class Table : ITableBase {
		public Table(CellRange range) {
			WholeRange = range;
		}
		public CellRange WholeRange { get; private set; }
	}

	public class PivotLayoutCellInfo {
		public bool CollapseButton { get; set; }
		public bool FirstCollapseButton { get; set; }
		public bool FilterButton { get; set; }
		public bool Indent { get; set; }
		public int FieldIndex { get; set; }
		public int ItemIndex { get; set; }
	}

	public class PivotLayoutCellCache : Dictionary<CellPosition, PivotLayoutCellInfo> {
		public bool TryGetButtonInfo(CellPosition position, out PivotLayoutCellInfo info) {
			return TryGetValue(position, out info);
		}
	}

	public class PivotTable : ITableBase {
		readonly HashSet<Tuple<int, int>> collapsedItems = new HashSet<Tuple<int, int>>();
		public PivotTable(CellRange range) {
			WholeRange = range;
			LayoutCellCache = new PivotLayoutCellCache();
		}
		public CellRange WholeRange { get; private set; }
		public PivotLayoutCellCache LayoutCellCache { get; private set; }
		public void CollapseItem(int fieldIndex, int itemIndex) {
			collapsedItems.Add(Tuple.Create(fieldIndex, itemIndex));
		}
		public bool ItemIsCollapsed(int fieldIndex, int itemIndex) {
			return collapsedItems.Contains(Tuple.Create(fieldIndex, itemIndex));
		}
	}

	public class TableCollection<T> : List<T> where T : ITableBase {
		public List<T> GetItems(CellPosition topLeft, CellPosition bottomRight, bool intersecting) {
			CellRange range = new CellRange(null, topLeft, bottomRight);
			return FindAll(t => intersecting ? t.WholeRange.Intersects(range) : range.Includes(t.WholeRange));
		}
	}

	public class NumberFormatParameters {
		public NumberFormatParameters(FontInfoStringMeasurer measurer, int availableWidth) {
			Measurer = measurer;
			AvailableWidth = availableWidth;
		}
		public FontInfoStringMeasurer Measurer { get; private set; }
		public int AvailableWidth { get; private set; }
	}

	public class NumberFormatResult {
		public NumberFormatResult(string text, Color color) {
			Text = text;
			Color = color;
		}
		public string Text { get; private set; }
		public Color Color { get; private set; }
	}

	/// <summary>A .NET format string; Generic writes numbers as they are.</summary>
	public class NumberFormat {
		public static readonly NumberFormat Generic = new NumberFormat("G");
		readonly string format;
		public NumberFormat(string format) {
			this.format = format;
		}
		/// <summary>
		/// This stub ignores dataContext, parameters and showFormulas and never sets a colour,
		/// while spreadsheet format codes with a colour section such as [Red] give one in the
		/// library.
		/// </summary>
		public NumberFormatResult Format(VariantValue value, object dataContext, NumberFormatParameters parameters, bool showZeroValues, bool showFormulas) {
			string text;
			if (value.IsNumeric)
				text = value.NumericValue == 0 && !showZeroValues ? string.Empty : value.NumericValue.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
			else
				text = value.IsText ? value.ToString() : string.Empty;
			return new NumberFormatResult(text, Color.Empty);
		}
	}

	public static class CellErrorFactory {
		public static string GetErrorName(ICellError error, object dataContext) {
			return error == null ? string.Empty : error.Name;
		}
	}

	public class Function { }
	public interface IDifferentialFormatPropertyChanger { }
	public interface ISheetPosition { }
	public interface ISpreadsheetPasteSource { }
	public class ModelPasteSpecialOptions { }
	public class MergedCellsCollectionChangedEventArgs : EventArgs { }
	public class MergedCellsCollectionClearedEventArgs : EventArgs { }
	public class ParameterInsertedEventArgs : EventArgs { }
	public class ParametersCollectionChangedEventArgs : EventArgs { }
	public class PivotCacheExistingItemRefreshInfo { }
	public class PivotCacheRemovedItemRefreshInfo { }
	public class PivotCacheUngroupItemRefreshInfo { }
	public class PivotCacheGroupItemRefreshInfo { }
}

namespace DevExpress.XtraSpreadsheet.Model.Parsing {
	public class FormulaParser { }
}

namespace DevExpress.XtraSpreadsheet.Model {
	/// <summary>A cell of a row: its value and format, no formula; its alignment is the default one until set.</summary>
	public class Cell : ICell {
		public Cell(int columnIndex, VariantValue value) {
			ColumnIndex = columnIndex;
			Value = value;
			ActualAlignment = new TileLayout.LayoutCellAlignment();
		}
		public int ColumnIndex { get; private set; }
		public VariantValue Value { get; set; }
		public int FormatIndex { get; set; }
		public bool HasFormula { get { return Formula != null; } }
		public FormulaBase Formula { get; set; }
		public string FormulaBody { get; set; }
		public bool PivotButton { get; set; }
		public IActualCellAlignmentInfo ActualAlignment { get; set; }
		public IActualCellProtectionInfo ActualProtection { get; set; }
	}
}
