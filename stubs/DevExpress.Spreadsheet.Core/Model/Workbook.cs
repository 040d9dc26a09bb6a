// Stand-in for DevExpress.Spreadsheet.Core (the spreadsheet model: workbook, sheets, rows, columns, cells and what
// lies on them), written from the callers in 004. The engine is not rebuilt: the model holds what is put in it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using DevExpress.Export.Xl;
using DevExpress.Office;
using DevExpress.Office.Drawing;
using DevExpress.Office.Layout;
using DevExpress.Office.Model;

namespace DevExpress.XtraSpreadsheet {
	public enum DocumentFormat { Undefined, OpenXml }
}

namespace DevExpress.XtraSpreadsheet.Model {
	public class DocumentModel : DocumentModelBase<DocumentFormat> {
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		public DocumentModel() {
			ScreenDpi = 96;
			LayoutUnitConverter = DocumentLayoutUnitConverter.Create(DocumentLayoutUnit.Document, ScreenDpi);
			ToDocumentLayoutUnitConverter = new DocumentModelUnitToLayoutUnitConverter();
			UnitConverter = new DocumentModelUnitConverter();
			FontCache = new FontCache();
			Cache = new DocumentCache();
			Properties = new DocumentProperties();
			InternalAPI = new InternalAPI();
			LayoutCellFormatCache = new LayoutCellFormatCache();
			SheetOrderCollection = new SheetOrderCollection();
			DefaultFontInfo = new FontInfo("Calibri", 11, false, false, false, false, 0);
		}
		public float ScreenDpi { get; private set; }
		public DocumentLayoutUnitConverter LayoutUnitConverter { get; private set; }
		public DocumentModelUnitToLayoutUnitConverter ToDocumentLayoutUnitConverter { get; private set; }
		public DocumentModelUnitConverter UnitConverter { get; private set; }
		public FontCache FontCache { get; private set; }
		public FontInfo DefaultFontInfo { get; set; }
		public DocumentCache Cache { get; private set; }
		public DocumentProperties Properties { get; private set; }
		public InternalAPI InternalAPI { get; private set; }
		public LayoutCellFormatCache LayoutCellFormatCache { get; private set; }
		public SheetOrderCollection SheetOrderCollection { get; private set; }
		public object DataContext { get; set; }
		public bool ShowMailMergeRanges { get; set; }
		public int UpdateLevel { get; private set; }
		public FontInfo GetDefaultFontInfo() {
			return DefaultFontInfo;
		}
		public void BeginUpdate() {
			UpdateLevel++;
		}
		public void EndUpdate() {
			UpdateLevel--;
		}
		public void EnsureOperationIsNotCancelled() {
		}
		public void AddService<T>(T service) {
			services[typeof(T)] = service;
		}
		public T GetService<T>() where T : class {
			object service;
			return services.TryGetValue(typeof(T), out service) ? (T)service : null;
		}
	}

	public static class CellReferenceParser {
		/// <summary>0 is "A", 25 is "Z", 26 is "AA".</summary>
		public static string ColumnIndexToString(int index) {
			string result = string.Empty;
			for (int i = index + 1; i > 0; i = (i - 1) / 26)
				result = (char)('A' + (i - 1) % 26) + result;
			return result;
		}
	}

	public class DocumentProperties {
		public bool UseR1C1ReferenceStyle { get; set; }
	}

	public class DocumentCache {
		public DocumentCache() {
			NumberFormatCache = new List<NumberFormat> { NumberFormat.Generic };
			CellFormats = new Dictionary<int, TileLayout.PrecalculatedFormatting>();
		}
		public List<NumberFormat> NumberFormatCache { get; private set; }
		/// <summary>The display format (alignment, font, borders) of each format index; an index not here has the default format.</summary>
		public Dictionary<int, TileLayout.PrecalculatedFormatting> CellFormats { get; private set; }
	}

	public class InternalAPI {
		public event EventHandler<MergedCellsRemovingEventArgs> MergedCellsRemoving;
		public void OnBeforeMergedCellsRemoved(Worksheet sheet, CellRange range) {
			var handler = MergedCellsRemoving;
			if (handler != null)
				handler(this, new MergedCellsRemovingEventArgs(sheet, range));
		}
	}

	public class MergedCellsRemovingEventArgs : EventArgs {
		public MergedCellsRemovingEventArgs(Worksheet sheet, CellRange range) {
			Sheet = sheet;
			Range = range;
		}
		public Worksheet Sheet { get; private set; }
		public CellRange Range { get; private set; }
	}

	public class LayoutCellFormatCache {
		public void CleanWhenOverflow() {
		}
	}

	public class SheetOrderCollection : List<InternalSheetBase> {
		public InternalSheetBase First { get { return Count > 0 ? this[0] : null; } }
	}

	public class Margins {
		public int Left { get; set; }
		public int Right { get; set; }
		public int Top { get; set; }
		public int Bottom { get; set; }
	}

	public class PrintSetupBase {
		public PrintSetupBase() {
			PaperKind = PaperKind.Letter;
		}
		public PaperKind PaperKind { get; set; }
		dynamic orientation;
		/// <summary>A ModelPageOrientation: declared by the layer above this one, so its default is found by name, on first use.</summary>
		public dynamic Orientation {
			get {
				if (orientation == null)
					orientation = UpperLayer.Create("DevExpress.XtraSpreadsheet.Model.ModelPageOrientation");
				return orientation;
			}
			set { orientation = value; }
		}
		public bool CenterHorizontally { get; set; }
		public bool CenterVertically { get; set; }
		public bool UseFirstPageNumber { get; set; }
		public int FirstPageNumber { get; set; }
	}

	public class PrintSetup : PrintSetupBase {
		public bool PrintHeadings { get; set; }
		public bool PrintGridLines { get; set; }
		public bool PrintGridLinesSet { get; set; }
	}

	public class SheetPropertiesBase {
		public SheetPropertiesBase() {
			PrintSetup = new PrintSetup();
			Margins = new Margins();
		}
		public PrintSetupBase PrintSetup { get; set; }
		public Margins Margins { get; private set; }
	}

	public abstract class InternalSheetBase {
		protected InternalSheetBase(DocumentModel workbook) {
			Workbook = workbook;
			Properties = new SheetPropertiesBase();
		}
		public DocumentModel Workbook { get; private set; }
		public SheetPropertiesBase Properties { get; private set; }
		public abstract SheetType SheetType { get; }
	}

	public class Chartsheet : InternalSheetBase {
		public Chartsheet(DocumentModel workbook) : base(workbook) {
		}
		public override SheetType SheetType { get { return SheetType.ChartSheet; } }
	}

	public class WorksheetView {
		public WorksheetView() {
			ShowZeroValues = true;
		}
		public bool ShowFormulas { get; set; }
		public bool ShowZeroValues { get; set; }
	}

	public class Worksheet : InternalSheetBase, ICellTable {
		public Worksheet(DocumentModel workbook) : base(workbook) {
			ActiveView = new WorksheetView();
			Rows = new RowCollection();
			Columns = new ColumnCollection();
			MergedCells = new MergedCellCollection();
			Comments = new List<Comment>();
			DrawingObjectsByZOrderCollections = new List<IDrawingObject>();
			Hyperlinks = new ModelHyperlinkCollection();
			ConditionalFormattings = new ConditionalFormattingCollection();
			Tables = new TableCollection<Table>();
			PivotTables = new TableCollection<PivotTable>();
			SparklineGroups = new List<SparklineGroup>();
		}
		public override SheetType SheetType { get { return SheetType.RegularWorksheet; } }
		public PrintSetup PrintSetup { get { return (PrintSetup)Properties.PrintSetup; } }
		public WorksheetView ActiveView { get; private set; }
		public RowCollection Rows { get; private set; }
		public ColumnCollection Columns { get; private set; }
		public MergedCellCollection MergedCells { get; private set; }
		public List<Comment> Comments { get; private set; }
		public List<IDrawingObject> DrawingObjectsByZOrderCollections { get; private set; }
		public ModelHyperlinkCollection Hyperlinks { get; private set; }
		public ConditionalFormattingCollection ConditionalFormattings { get; private set; }
		public TableCollection<Table> Tables { get; private set; }
		public TableCollection<PivotTable> PivotTables { get; private set; }
		public List<SparklineGroup> SparklineGroups { get; private set; }
		public bool IsProtected { get; set; }
		/// <summary>In model units (twips): 64 pixels of a 96 DPI screen.</summary>
		public int DefaultColumnWidth { get { return 960; } }
		/// <summary>In model units (twips): 15 points.</summary>
		public int DefaultRowHeight { get { return 300; } }
		public object DataContext { get { return Workbook.DataContext; } }
		public ICell TryGetCell(int columnIndex, int rowIndex) {
			Row row = Rows.TryGetRow(rowIndex);
			return row == null ? null : row.Cells.TryGetCell(columnIndex);
		}
	}

	public interface IIndexRange {
		int StartIndex { get; }
		int EndIndex { get; }
	}

	public class IndexRange : IIndexRange {
		public IndexRange(int startIndex, int endIndex) {
			StartIndex = startIndex;
			EndIndex = endIndex;
		}
		public int StartIndex { get; private set; }
		public int EndIndex { get; private set; }
	}

	public static class IndicesChecker {
		public const int MaxColumnIndex = 16383;
	}

	public class Row {
		public Row(int index) {
			Index = index;
			Cells = new CellCollection();
		}
		public int Index { get; private set; }
		/// <summary>In model units (twips); 0 is the sheet's default height.</summary>
		public int Height { get; set; }
		public bool ApplyStyle { get; set; }
		public int FormatIndex { get; set; }
		public CellCollection Cells { get; private set; }
	}

	/// <summary>A run of columns sharing one format.</summary>
	public class Column : IIndexRange {
		public Column(int startIndex, int endIndex) {
			StartIndex = startIndex;
			EndIndex = endIndex;
		}
		public int StartIndex { get; private set; }
		public int EndIndex { get; private set; }
		/// <summary>In model units (twips); 0 is the sheet's default width.</summary>
		public int Width { get; set; }
		public bool ApplyStyle { get; set; }
		public int FormatIndex { get; set; }
	}

	/// <summary>The stand-in's sheets have no hidden rows or columns.</summary>
	public class RowsVisibility {
		public IEnumerable<IIndexRange> GetRowsIndexesRangeEnumerable(int firstIndex, int lastIndex, bool visibleOnly) {
			yield return new IndexRange(firstIndex, lastIndex);
		}
	}

	public class RowCollection {
		readonly SortedDictionary<int, Row> rows = new SortedDictionary<int, Row>();
		public RowCollection() {
			RowsVisibility = new RowsVisibility();
		}
		public RowsVisibility RowsVisibility { get; private set; }
		public Row GetRow(int index) {
			Row row;
			if (!rows.TryGetValue(index, out row)) {
				row = new Row(index);
				rows.Add(index, row);
			}
			return row;
		}
		public Row TryGetRow(int index) {
			Row row;
			return rows.TryGetValue(index, out row) ? row : null;
		}
		public IEnumerable<Row> GetExistingRows(int firstIndex, int lastIndex, bool reverseOrder) {
			List<Row> result = new List<Row>();
			foreach (Row row in rows.Values)
				if (row.Index >= firstIndex && row.Index <= lastIndex)
					result.Add(row);
			if (reverseOrder)
				result.Reverse();
			return result;
		}
		public IEnumerable<Row> GetExistingVisibleRows(int firstIndex, int lastIndex, bool reverseOrder) {
			return GetExistingRows(firstIndex, lastIndex, reverseOrder);
		}
	}

	public class ColumnCollection {
		readonly List<Column> columns = new List<Column>();
		public void Add(Column column) {
			columns.Add(column);
		}
		public Column TryGetColumn(int index) {
			return columns.Find(c => c.StartIndex <= index && index <= c.EndIndex);
		}
		/// <summary>The formatted column runs inside the span, with plain runs filling the gaps between them.</summary>
		public IEnumerable<Column> GetVisibleColumnRanges(int firstIndex, int lastIndex) {
			List<Column> sorted = columns.FindAll(c => c.EndIndex >= firstIndex && c.StartIndex <= lastIndex);
			sorted.Sort((a, b) => a.StartIndex.CompareTo(b.StartIndex));
			int next = firstIndex;
			foreach (Column column in sorted) {
				if (column.StartIndex > next)
					yield return new Column(next, column.StartIndex - 1);
				Column part = new Column(Math.Max(next, column.StartIndex), Math.Min(lastIndex, column.EndIndex)) { ApplyStyle = column.ApplyStyle, FormatIndex = column.FormatIndex };
				yield return part;
				next = part.EndIndex + 1;
			}
			if (next <= lastIndex)
				yield return new Column(next, lastIndex);
		}
	}

	public class CellCollection {
		readonly SortedDictionary<int, ICell> cells = new SortedDictionary<int, ICell>();
		public void Add(ICell cell) {
			cells[cell.ColumnIndex] = cell;
		}
		public ICell TryGetCell(int columnIndex) {
			ICell cell;
			return cells.TryGetValue(columnIndex, out cell) ? cell : null;
		}
		public IEnumerable<ICell> GetExistingCells(int firstIndex, int lastIndex, bool reverseOrder) {
			List<ICell> result = new List<ICell>();
			foreach (ICell cell in cells.Values)
				if (cell.ColumnIndex >= Math.Min(firstIndex, lastIndex) && cell.ColumnIndex <= Math.Max(firstIndex, lastIndex))
					result.Add(cell);
			if (reverseOrder)
				result.Reverse();
			return result;
		}
		public IEnumerable<ICell> GetExistingNonEmptyVisibleCells(int firstIndex, int lastIndex, bool reverseOrder) {
			foreach (ICell cell in GetExistingCells(firstIndex, lastIndex, reverseOrder))
				if (!cell.Value.IsEmpty)
					yield return cell;
		}
	}

	public interface IActualCellAlignmentInfo {
		XlHorizontalAlignment Horizontal { get; }
		bool WrapText { get; }
		bool ShrinkToFit { get; }
		int TextRotation { get; }
	}

	public interface IActualCellProtectionInfo {
		bool Hidden { get; }
	}

	public abstract class FormulaBase {
		public abstract object Expression { get; }
		public abstract bool ContainsInternalFunction();
	}

	public class FunctionFieldFinderVisitor {
		public bool HaveFunctionField { get; private set; }
		public bool HaveFunctionFieldPicture { get; private set; }
		/// <summary>The expression is a list of function names.</summary>
		public void Process(object expression) {
			IEnumerable<string> names = expression as IEnumerable<string>;
			if (names == null)
				return;
			foreach (string name in names) {
				HaveFunctionField |= name == "FIELD";
				HaveFunctionFieldPicture |= name == "FIELDPICTURE";
			}
		}
	}

	public class MergedCellCollection : List<CellRange> {
		public List<CellRange> GetMergedCellRangesIntersectsRange(CellRange range) {
			return FindAll(r => r.Intersects(range));
		}
		public static bool NeedUnmergedCellOnRangeInsert(CellRange insertedRange, CellRange mergedRange, Enum insertMode) {
			return insertedRange.Intersects(mergedRange) && !insertedRange.Includes(mergedRange);
		}
		public static bool NeedUnmergedCellOnRangeRemove(CellRange removedRange, CellRange mergedRange, RemoveCellMode removeMode) {
			return removedRange.Intersects(mergedRange) && !removedRange.Includes(mergedRange);
		}
	}

	public enum RemoveCellMode { ShiftCellsLeft, ShiftCellsUp, EntireRow, EntireColumn }

	public abstract class RemovedDefaultRPNVisitor {
		public abstract CellRange GetChangingRange();
		public abstract CellRangeBase ProcessCellRange(CellRangeBase range);
	}

	public abstract class InsertRemoveRangeNotificationContextBase {
		protected InsertRemoveRangeNotificationContextBase(CellRange range, RemovedDefaultRPNVisitor visitor) {
			Range = range;
			Visitor = visitor;
		}
		public CellRange Range { get; private set; }
		public RemovedDefaultRPNVisitor Visitor { get; private set; }
	}

	public class InsertRangeNotificationContext : InsertRemoveRangeNotificationContextBase {
		public InsertRangeNotificationContext(CellRange range, RemovedDefaultRPNVisitor visitor, object mode) : base(range, visitor) {
			Mode = mode;
		}
		/// <summary>An InsertCellMode (declared by the layer above this one).</summary>
		public dynamic Mode { get; private set; }
	}

	public class RemoveRangeNotificationContext : InsertRemoveRangeNotificationContextBase {
		public RemoveRangeNotificationContext(CellRange range, RemovedDefaultRPNVisitor visitor, RemoveCellMode mode) : base(range, visitor) {
			Mode = mode;
		}
		public RemoveCellMode Mode { get; private set; }
	}
}
