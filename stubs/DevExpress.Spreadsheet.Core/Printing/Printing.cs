// Stand-in for DevExpress.Spreadsheet.Core (the print layout of a sheet and the exporters that turn it into bricks),
// written from the callers in 004. A plain stand-in: it keeps the layout it is given; cell borders and grid lines are
// handed to 004's exporters, which add a brick for each line, but for no edge a cell's side was taken off from (inside
// a merged range, under text across cells); fills, drawings, conditional formats, diagonal borders, the page border
// and merged ranges add no bricks of their own.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using DevExpress.Export.Xl;
using DevExpress.Office.Layout;
using DevExpress.Office.Printing;
using DevExpress.XtraPrinting;
using DevExpress.XtraSpreadsheet.Model;
using DevExpress.XtraSpreadsheet.TileLayout;

namespace DevExpress.XtraSpreadsheet.Model {
	public enum HeaderFooterSection { Left, Center, Right }

	public class HFImage {
		public HFImage(Image nativeImage) {
			NativeImage = nativeImage;
		}
		public Image NativeImage { get; private set; }
	}

	/// <summary>A header or footer picture; sizes and crops are in model units (twips).</summary>
	public class HFPicture {
		public HFImage Image { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public float WidthScaleFactor { get; set; }
		public float HeightScaleFactor { get; set; }
		public float CropLeft { get; set; }
		public float CropRight { get; set; }
		public float CropTop { get; set; }
		public float CropBottom { get; set; }
		public bool LockAspectRatio { get; set; }
	}

	public class HFPictureCollection : Dictionary<int, HFPicture> {
		public new HFPicture this[int type] { get { HFPicture picture; return TryGetValue(type, out picture) ? picture : null; } }
	}

	public class HeaderFooterOptions {
		public HeaderFooterOptions() {
			Pictures = new HFPictureCollection();
		}
		public HFPictureCollection Pictures { get; private set; }
	}
}

namespace DevExpress.XtraSpreadsheet.PrintLayoutEngine {
	public class PageInfo {
		public Size Size { get; set; }
		public Rectangle ClientBounds { get; set; }
		public Size HeadingSize { get; set; }
	}

	public class RepeatedArea {
		public int Width { get; set; }
		public int Height { get; set; }
	}

	public class HeaderFooterLayoutItemInfo {
		public string Text { get; set; }
		public bool IsPicture { get; set; }
		public int Type { get; set; }
		public TextAlignment Alignment { get; set; }
	}

	/// <summary>One header or footer: a text per section, with "&amp;P" and "&amp;N" put in when asked for.</summary>
	public class HeaderFooterLayoutItem {
		readonly Dictionary<HeaderFooterSection, string> texts = new Dictionary<HeaderFooterSection, string>();
		public int TotalPages { get; set; }
		public void SetText(HeaderFooterSection section, string text) {
			texts[section] = text;
		}
		public HeaderFooterLayoutItemInfo GetInfo(int pageNumber, HeaderFooterSection section, bool isHeader) {
			string text;
			texts.TryGetValue(section, out text);
			if (text != null)
				text = text.Replace("&P", pageNumber.ToString()).Replace("&N", TotalPages.ToString());
			TextAlignment alignment = section == HeaderFooterSection.Left ? (isHeader ? TextAlignment.TopLeft : TextAlignment.BottomLeft) :
				section == HeaderFooterSection.Right ? (isHeader ? TextAlignment.TopRight : TextAlignment.BottomRight) : TextAlignment.TopCenter;
			return new HeaderFooterLayoutItemInfo { Text = text, Alignment = alignment };
		}
	}

	public class PageHeaderFooterLayout {
		public PageHeaderFooterLayout() {
			HeaderFooter = new HeaderFooterOptions();
		}
		public HeaderFooterOptions HeaderFooter { get; private set; }
		public Rectangle TotalBounds { get; set; }
		public HeaderFooterLayoutItem Header { get; set; }
		public HeaderFooterLayoutItem Footer { get; set; }
		public HeaderFooterLayoutItem GetActualHeader(int pageIndex) { return Header; }
		public HeaderFooterLayoutItem GetActualFooter(int pageIndex) { return Footer; }
		public void UpdateTotalPageTag(int pagesCount) {
			if (Header != null) Header.TotalPages = pagesCount;
			if (Footer != null) Footer.TotalPages = pagesCount;
		}
	}

	public class PrintDocumentLayout {
		public PrintDocumentLayout(PrintSheetLayout[] sheetLayouts) {
			SheetLayouts = sheetLayouts;
		}
		public PrintSheetLayout[] SheetLayouts { get; private set; }
		public int GetTotalPagesCount() {
			int result = 0;
			foreach (PrintSheetLayout layout in SheetLayouts)
				if (layout != null && layout.Pages != null)
					result += (int)layout.Pages.Count;
			return result;
		}
	}

	public static class HFTagConverter {
		/// <summary>Drops the picture tags ("&amp;G"); null when the text has none.</summary>
		public static string RemoveOriginalPictureTags(string text, bool keepTags) {
			return text.Contains("&G") ? text.Replace("&G", string.Empty) : null;
		}
		public static string ReplaceDoubleAmpersand(string text) {
			return text.Replace("&&", "&");
		}
	}

	public static class PaperSizeCalculator {
		/// <summary>Paper size in twips; sizes the stand-in does not know are given as Letter.</summary>
		public static Size CalculatePaperSize(PaperKind paperKind) {
			switch (paperKind) {
				case PaperKind.A4: return new Size(11906, 16838);
				case PaperKind.Legal: return new Size(12240, 20160);
				default: return new Size(12240, 15840);
			}
		}
	}

	public class PaperKindInfo {
		public PaperKindInfo(PaperKind paperKind, bool landscape) {
			PaperKind = paperKind;
			Landscape = landscape;
		}
		public PaperKind PaperKind { get; private set; }
		public bool Landscape { get; private set; }
	}
}

namespace DevExpress.XtraSpreadsheet.TileLayout {
	using DevExpress.XtraSpreadsheet.PrintLayoutEngine;

	public class PrintSheetLayout : TileLayout {
		public PrintSheetLayout(Worksheet worksheet) : base(worksheet) {
			ScaleFactor = 1;
		}
		/// <summary>PrintPages (declared by the layer above this one).</summary>
		public dynamic Pages { get; set; }
		public PageInfo PageInfo { get; set; }
		public PageHeaderFooterLayout HeaderFooter { get; set; }
		public float ScaleFactor { get; set; }
	}
}

namespace DevExpress.XtraSpreadsheet.Services {
	public interface ISparklineImageService {
		Image GetImage(SparklineGroup group, ModelSparkline sparkline, Rectangle bounds, DocumentLayoutUnitConverter unitConverter);
	}
}

namespace DevExpress.XtraSpreadsheet.Drawing {
	/// <summary>The bounds of a line's brick: a helper is for vertical lines or for horizontal ones. The line lies at
	/// linePosition across, from start to end along, as thick as given, centred on its position.</summary>
	public class BorderLineBrickBoundsHelper {
		public BorderLineBrickBoundsHelper(bool vertical) {
			Vertical = vertical;
		}
		public bool Vertical { get; private set; }
		public Rectangle GetBounds(int lineThickness, int linePosition, int start, int end) {
			int across = linePosition - lineThickness / 2;
			return Vertical ? new Rectangle(across, start, lineThickness, end - start) : new Rectangle(start, across, end - start, lineThickness);
		}
	}

	/// <summary>Paints the borders of the cells under a pane, each line once (two cells that share a bordered edge give
	/// one line); an edge where either cell's side was taken off (LayoutCellBorder.Removed) gives none.</summary>
	public abstract class CachedBorderPainterBase {
		protected CachedBorderPainterBase(DocumentModel documentModel, DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout) {
			DocumentModel = documentModel;
			Layout = layout;
		}
		protected DocumentModel DocumentModel { get; private set; }
		protected DevExpress.XtraSpreadsheet.TileLayout.TileLayout Layout { get; private set; }
		protected abstract DevExpress.XtraSpreadsheet.Printing.IDocumentModelSkinColorProvider SkinColorProvider { get; }
		protected abstract void DrawCore(XlBorderLineStyle lineStyle, Color color, int lineThickness, int linePosition, int start, int end);
		/// <summary>The left and right borders (vertical) or the top and bottom ones, in page coordinates.</summary>
		public void Draw(ViewPane pane, bool vertical) {
			HashSet<Tuple<int, int, int>> drawn = GetRemovedEdges(Layout, pane, vertical);
			ForEachEdge(Layout, pane, vertical, (border, linePosition, start, end) => {
				if (border != null && border.LineStyle != XlBorderLineStyle.None && drawn.Add(Tuple.Create(linePosition, start, end)))
					DrawCore(border.LineStyle, border.Color, Layout.LineThicknessTable[border.LineStyle], linePosition, start, end);
			});
		}
		/// <summary>The edges (line position, start, end) where a cell's side was taken off.</summary>
		internal static HashSet<Tuple<int, int, int>> GetRemovedEdges(DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout, ViewPane pane, bool vertical) {
			HashSet<Tuple<int, int, int>> result = new HashSet<Tuple<int, int, int>>();
			ForEachEdge(layout, pane, vertical, (border, linePosition, start, end) => {
				if (border == LayoutCellBorder.Removed)
					result.Add(Tuple.Create(linePosition, start, end));
			});
			return result;
		}
		/// <summary>Each cell's left and right sides (vertical) or top and bottom ones, with their edges in page coordinates.</summary>
		static void ForEachEdge(DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout, ViewPane pane, bool vertical, Action<LayoutCellBorder, int, int, int> action) {
			new DevExpress.XtraSpreadsheet.Printing.LayoutTileCellPainterEnumerator(pane.Bounds, layout, pane.TopLeft, pane.BottomRight).ForEachTileCell((cell, position, bounds, tile, layoutPosition) => {
				PrecalculatedFormatting format = cell.DisplayFormat;
				if (format == null)
					return;
				bounds.Offset(pane.Bounds.Location);
				if (vertical) {
					action(format.LeftBorder, bounds.Left, bounds.Top, bounds.Bottom);
					action(format.RightBorder, bounds.Right, bounds.Top, bounds.Bottom);
				} else {
					action(format.TopBorder, bounds.Top, bounds.Left, bounds.Right);
					action(format.BottomBorder, bounds.Bottom, bounds.Left, bounds.Right);
				}
			}, false);
		}
	}

	/// <summary>Paints a grid line at each edge of the items from first to last, the outer edges included, but for the
	/// removed edges (line position, start, end) along it.</summary>
	public abstract class CachedGridLinePainterBase {
		protected abstract void DrawCore(int linePosition, int start, int end);
		public void Draw(GridItems items, LayoutCoordinate first, LayoutCoordinate last, int origin, int start, int end, ICollection<Tuple<int, int, int>> removedEdges) {
			int linePosition = origin;
			DrawLine(linePosition, start, end, removedEdges);
			foreach (GridItem item in items.Items(first, last)) {
				linePosition += item.Extent;
				DrawLine(linePosition, start, end, removedEdges);
			}
		}
		void DrawLine(int linePosition, int start, int end, ICollection<Tuple<int, int, int>> removedEdges) {
			foreach (Tuple<int, int, int> edge in removedEdges.Where(e => e.Item1 == linePosition).OrderBy(e => e.Item2)) {
				if (edge.Item2 > start)
					DrawCore(linePosition, start, edge.Item2);
				start = Math.Max(start, edge.Item3);
			}
			if (start < end)
				DrawCore(linePosition, start, end);
		}
	}
}

namespace DevExpress.XtraSpreadsheet.Printing {
	using DevExpress.XtraSpreadsheet.Drawing;
	using DevExpress.XtraSpreadsheet.PrintLayoutEngine;

	public interface IDocumentModelSkinColorProvider {
		Color SkinGridlineColor { get; }
		Color SkinForeColor { get; }
		Color SkinBackColor { get; }
	}

	public interface IPrintingExporter { }

	public static class PageBoundsBrickBorder {
		public static Color Color { get { return Color.Black; } }
		public static BrickBorderStyle BrickBorderStyle { get { return BrickBorderStyle.Center; } }
		public static float BorderWidth { get { return 1; } }
		public static BorderDashStyle LineStyle { get { return BorderDashStyle.Solid; } }
	}

	public class SpreadsheetTextBrick : OfficeTextBrick {
		public SpreadsheetTextBrick(DocumentLayoutUnitConverter unitConverter) : base(unitConverter) { }
	}

	public class SpreadsheetLabelBrick : SpreadsheetTextBrick {
		public SpreadsheetLabelBrick(DocumentLayoutUnitConverter unitConverter) : base(unitConverter) { }
		public float Angle { get; set; }
	}

	/// <summary>Hands the cell borders and grid lines of a pane to 004's CachedBorderExporter and CachedGridLineExporter
	/// (found by name), one for the vertical lines and one for the horizontal ones, and adds the brick of each line they
	/// give back: a brick of the line's colour, moved as the page exporter moves the page's content.</summary>
	public class BorderExporter : IDocumentModelSkinColorProvider {
		readonly IDocumentModelSkinColorProvider skinColorProvider;
		/// <summary>004's PageExporter of the page.</summary>
		readonly dynamic pageExporter;
		public BorderExporter(TransformationBrick container, object pageExporter, IDocumentModelSkinColorProvider skinColorProvider) {
			Container = container;
			this.pageExporter = pageExporter;
			this.skinColorProvider = skinColorProvider;
		}
		public TransformationBrick Container { get; private set; }
		public Color SkinGridlineColor { get { return skinColorProvider.SkinGridlineColor; } }
		public Color SkinForeColor { get { return skinColorProvider.SkinForeColor; } }
		public Color SkinBackColor { get { return skinColorProvider.SkinBackColor; } }
		PrintSheetLayout Layout { get { return pageExporter.Layout; } }
		public void ExportBorderBrick(XlBorderLineStyle lineStyle, Color color, int lineThickness, int linePosition, int start, int end, BorderLineBrickBoundsHelper helper) {
			Rectangle bounds = pageExporter.ApplyPageOffset(helper.GetBounds(lineThickness, linePosition, start, end));
			Container.Bricks.Add(new VisualBrick { Rect = bounds, BackColor = color });
		}
		public void DrawDiagonalBorders(PanelBrick clipBrick, LayoutTileCell cell, Rectangle bounds) { }
		public void ExportGridLines(ViewPane pane) {
			foreach (bool vertical in new[] { true, false }) {
				CachedGridLinePainterBase painter = (CachedGridLinePainterBase)UpperLayer.Create("DevExpress.XtraSpreadsheet.Printing.CachedGridLineExporter",
					this, new BorderLineBrickBoundsHelper(vertical), XlBorderLineStyle.Thin, SkinGridlineColor, Layout.LineThicknessTable[XlBorderLineStyle.Thin]);
				Rectangle bounds = pane.Bounds;
				HashSet<Tuple<int, int, int>> removedEdges = CachedBorderPainterBase.GetRemovedEdges(Layout, pane, vertical);
				if (vertical)
					painter.Draw(Layout.GridColumns, pane.TopLeft.PositionX, pane.BottomRight.PositionX, bounds.Left, bounds.Top, bounds.Bottom, removedEdges);
				else
					painter.Draw(Layout.GridRows, pane.TopLeft.PositionY, pane.BottomRight.PositionY, bounds.Top, bounds.Left, bounds.Right, removedEdges);
			}
		}
		public void ExportLayoutPageBorder(ViewPane pane) { }
		public void ExportBorders(ViewPane pane) {
			foreach (bool vertical in new[] { true, false }) {
				CachedBorderPainterBase painter = (CachedBorderPainterBase)UpperLayer.Create("DevExpress.XtraSpreadsheet.Printing.CachedBorderExporter",
					Layout.Worksheet.Workbook, Layout, this, new BorderLineBrickBoundsHelper(vertical));
				painter.Draw(pane, vertical);
			}
		}
	}

	public class FillExporter {
		public FillExporter(object pageExporter, IDocumentModelSkinColorProvider skinColorProvider, ViewPane pane) { }
		public void DrawItemBackground(LayoutTileCell cell, Rectangle bounds, LayoutTile tile, LayoutPosition position) { }
	}

	public class DrawingExporter {
		public DrawingExporter(object pageExporter, TransformationBrick container, float scaleFactor, Func<RectangleF, bool, PanelBrick> createClipBrick,
			Func<RectangleF, OfficeImageBrick> createImageBrick, Func<RectangleF, SpreadsheetTextBrick> createTextBrick) { }
		public void ExportDrawingBoxes(PrintSheetLayout layout, ViewPane pane) { }
	}

	public class ConditionalFormattingPrinter {
		public ConditionalFormattingPrinter(Worksheet sheet, float scaleFactor, DocumentLayoutUnitConverter unitConverter) { }
		public PanelBrick ClipBrick { get; set; }
		public CellPosition CellPosition { get; set; }
		public VariantValue CellValue { get; set; }
		public XlHorizontalAlignment HorizontalAlignment { get; set; }
		public XlVerticalAlignment VerticalAlignment { get; set; }
		public bool HasRotatedText { get; set; }
		public Rectangle Bounds { get; set; }
		public void Visit(ConditionalFormatting formatting) { }
	}

	/// <summary>Walks the layout cells and merged ranges of the tiles under a pane.</summary>
	public class LayoutTileCellPainterEnumerator {
		readonly DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout;
		readonly LayoutPosition topLeft;
		readonly LayoutPosition bottomRight;
		public LayoutTileCellPainterEnumerator(Rectangle bounds, DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout, LayoutPosition topLeft, LayoutPosition bottomRight) {
			this.layout = layout;
			this.topLeft = topLeft;
			this.bottomRight = bottomRight;
		}
		public void ForEachTileCell(Action<LayoutTileCell, CellPosition, Rectangle, LayoutTile, LayoutPosition> action, bool includeEmptyCells) {
			int y = 0;
			foreach (LayoutCoordinate row in layout.GridRows.Positions(topLeft.PositionY, bottomRight.PositionY)) {
				int x = 0;
				GridItem rowItem = layout.GridRows[row];
				foreach (LayoutCoordinate column in layout.GridColumns.Positions(topLeft.PositionX, bottomRight.PositionX)) {
					GridItem columnItem = layout.GridColumns[column];
					LayoutTile tile = layout.GetTile(row.Tile, column.Tile);
					LayoutTileCell cell = tile == null ? null : tile[row.InTile, column.InTile];
					if (cell == null && includeEmptyCells)
						cell = layout.EmptyCell;
					if (cell != null)
						action(cell, new CellPosition(columnItem.ModelIndex, rowItem.ModelIndex), new Rectangle(x, y, columnItem.Extent, rowItem.Extent), tile, new LayoutPosition(row, column));
					x += columnItem.Extent;
				}
				y += rowItem.Extent;
			}
		}
		public void ForEachTileRange(Action<LayoutTileRange, CellRange, CellPosition, Rectangle> action) {
		}
	}
}
