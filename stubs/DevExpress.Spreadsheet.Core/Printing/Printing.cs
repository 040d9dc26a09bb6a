// Stand-in for DevExpress.Spreadsheet.Core (the print layout of a sheet and the exporters that turn it into bricks),
// written from the callers in 004. A plain stand-in: it keeps the layout it is given; border, fill and drawing
// exporters add no bricks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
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
	public class BorderLineBrickBoundsHelper { }

	public abstract class CachedBorderPainterBase {
		protected CachedBorderPainterBase(DocumentModel documentModel, DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout) {
			DocumentModel = documentModel;
			Layout = layout;
		}
		protected DocumentModel DocumentModel { get; private set; }
		protected DevExpress.XtraSpreadsheet.TileLayout.TileLayout Layout { get; private set; }
		protected abstract DevExpress.XtraSpreadsheet.Printing.IDocumentModelSkinColorProvider SkinColorProvider { get; }
		protected abstract void DrawCore(XlBorderLineStyle lineStyle, Color color, int lineThickness, int linePosition, int start, int end);
	}

	public abstract class CachedGridLinePainterBase {
		protected abstract void DrawCore(int linePosition, int start, int end);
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

	public class BorderExporter : IDocumentModelSkinColorProvider {
		readonly IDocumentModelSkinColorProvider skinColorProvider;
		public BorderExporter(TransformationBrick container, object pageExporter, IDocumentModelSkinColorProvider skinColorProvider) {
			Container = container;
			this.skinColorProvider = skinColorProvider;
		}
		public TransformationBrick Container { get; private set; }
		public Color SkinGridlineColor { get { return skinColorProvider.SkinGridlineColor; } }
		public Color SkinForeColor { get { return skinColorProvider.SkinForeColor; } }
		public Color SkinBackColor { get { return skinColorProvider.SkinBackColor; } }
		public void ExportBorderBrick(XlBorderLineStyle lineStyle, Color color, int lineThickness, int linePosition, int start, int end, BorderLineBrickBoundsHelper helper) { }
		public void DrawDiagonalBorders(PanelBrick clipBrick, LayoutTileCell cell, Rectangle bounds) { }
		public void ExportGridLines(ViewPane pane) { }
		public void ExportLayoutPageBorder(ViewPane pane) { }
		public void ExportBorders(ViewPane pane) { }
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
