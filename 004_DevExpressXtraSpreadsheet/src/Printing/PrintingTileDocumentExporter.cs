/*
 * Turns a laid-out spreadsheet print document into bricks of a DevExpress printing system, one
 * printed page per laid-out page. Export first applies default page settings taken from the first
 * sheet. It then walks each sheet layout's pages. For each page it inserts a page break with that
 * page's margins and paper, builds a PageExporter, and draws the header, the page content and the
 * footer in that order. Content is drawn pane by pane through border, fill and drawing exporters
 * that share the current PageExporter, which is replaced on every page.
 */
namespace DevExpress.XtraSpreadsheet.Printing {
	#region PrintingTileDocumentExporter
	using System;
	using System.Drawing;
	using System.Drawing.Printing;
	using DevExpress.Office.Drawing;
	using DevExpress.Office.Layout;
	using DevExpress.Office.Printing;
	using DevExpress.Office.Utils;
	using DevExpress.XtraPrinting;
	using DevExpress.Utils;
	using DevExpress.XtraPrinting.Native;
	using DevExpress.XtraSpreadsheet.Model;
	using DevExpress.XtraSpreadsheet.PrintLayoutEngine;
	using DevExpress.XtraSpreadsheet.Services;
	using DevExpress.XtraSpreadsheet.TileLayout;
	using BorderSide = DevExpress.XtraPrinting.BorderSide;
	using HorizontalAlignment = DevExpress.Office.Drawing.HorizontalAlignment;
	using PrintPage = DevExpress.XtraSpreadsheet.TileLayout.PrintPage;
	using VerticalAlignment = DevExpress.Office.Drawing.VerticalAlignment;
	using TextAlignment = DevExpress.XtraPrinting.TextAlignment;
	/// <summary>
	/// Besides exporting, the class serves as the skin color provider: it passes itself to the
	/// border and fill exporters, and cell text with no color of its own falls back to
	/// SkinForeColor.
	/// </summary>
	public class PrintingTileDocumentExporter : IDocumentModelSkinColorProvider, IPrintingExporter {
		readonly DocumentModel documentModel;
		readonly PrintingSystemBase printingSystem;
		/// <summary>
		/// Replaced in ExportPage for every page; it holds the current page's layout, scale factor,
		/// bounds and heading sizes.
		/// </summary>
		PageExporter pageExporter;
		FontInfo defaultFontInfo;
		/// <summary>
		/// Built from the Document layout unit and the model's screen DPI. Headings, sparklines,
		/// conditional formatting and cell text use it, while header/footer pictures and font
		/// sizing use the model's own LayoutUnitConverter.
		/// </summary>
		readonly DevExpress.Office.Layout.DocumentLayoutUnitConverter layoutUnitDocumentConverter;
		#region IDocumentModelSkinColorProvider Members
		/// <summary>
		/// Fixed print colors rather than screen skin colors: no gridline color, black text and a
		/// transparent background.
		/// </summary>
		public Color SkinGridlineColor { get { return DXColor.Empty; } }
		public Color SkinForeColor { get { return DXColor.Black; } }
		public Color SkinBackColor { get { return DXColor.Transparent; } }
		#endregion
		#region Properties
		public DocumentModel DocumentModel { get { return documentModel; } }
		public PrintingSystemBase PrintingSystem { get { return printingSystem; } }
		public DevExpress.Office.Layout.DocumentLayoutUnitConverter LayoutUnitConverter { get { return documentModel.LayoutUnitConverter; } }
		public DevExpress.Office.Layout.DocumentLayoutUnitConverter LayoutUnitDocumentConverter { get { return layoutUnitDocumentConverter; } }
		/// <summary>
		/// Loaded lazily from the document model on first use, then reused for every header, footer
		/// and heading brick.
		/// </summary>
		FontInfo DefaultFontInfo {
			get {
				if (defaultFontInfo == null)
					defaultFontInfo = DocumentModel.GetDefaultFontInfo();
				return defaultFontInfo;
			}
		}
		#endregion
		/// <summary>
		/// documentModel is checked and a null value throws; printingSystem is stored without a
		/// check and is used directly by Export.
		/// </summary>
		public PrintingTileDocumentExporter(DocumentModel documentModel, PrintingSystemBase printingSystem) {
			Guard.ArgumentNotNull(documentModel, "documentModel");
			this.documentModel = documentModel;
			this.printingSystem = printingSystem;
			this.layoutUnitDocumentConverter = DevExpress.Office.Layout.DocumentLayoutUnitConverter.Create(DevExpress.Office.DocumentLayoutUnit.Document, documentModel.ScreenDpi);
		}
		#region Export
		/// <summary>
		/// The order matters: the default brick border width is cleared and the default page
		/// settings are assigned before any page is added.
		/// </summary>
		public void Export(PrintDocumentLayout documentLayout) {
			PrintingSystem.Graph.DefaultBrickStyle.BorderWidth = 0;
			SetupDefaultPageSettings();
			ExportCore(documentLayout);
		}
		/// <summary>
		/// pageIndex counts every exported page across all sheets from 0; it selects header
		/// variants and drives the cancellation check. printablePageIndex is the number shown in
		/// headers and footers. It starts at 1 and carries on from the previous sheet unless a
		/// sheet sets its own first page number. Example: sheet A with 3 pages prints 1 to 3; sheet
		/// B with FirstPageNumber 10 then prints 10, 11 and so on.
		/// </summary>
		void ExportCore(PrintDocumentLayout documentLayout) {
			int pageIndex = 0;
			int printablePageIndex = 1;
			// The total is handed to each header/footer layout so that total-pages tags can be
			// filled in.
			int pagesCount = documentLayout.GetTotalPagesCount();
			for (int i = 0; i < documentLayout.SheetLayouts.Length; i++) {
				PrintSheetLayout sheetLayout = documentLayout.SheetLayouts[i];
				// Missing sheet layouts, and sheets without pages, are skipped without advancing
				// either counter.
				if (sheetLayout == null)
					continue;
				PrintPages pages = sheetLayout.Pages;
				if (pages == null)
					continue;
				PageInfo printInfo = sheetLayout.PageInfo;
				InternalSheetBase sheet = sheetLayout.Worksheet;
				// Built once per sheet and shared by all of that sheet's pages.
				HeaderFooterInfo headerFooterInfo = CreateHeaderFooterInfo(sheetLayout.HeaderFooter, printInfo.ClientBounds, pagesCount);
				printablePageIndex = UpdatePrintablePageIndex(sheet, printablePageIndex);
				foreach (PrintPage page in pages) {
					ExportPage(sheet, sheetLayout, page, headerFooterInfo, printInfo, pageIndex, printablePageIndex);
					printablePageIndex++;
					pageIndex++;
				}
			}
		}
		/// <summary>
		/// Returns null when the sheet has no header/footer layout, and DrawHeader and DrawFooter
		/// then draw nothing. Otherwise the layout's total-page tag is updated with the count
		/// before its bounds are computed.
		/// </summary>
		HeaderFooterInfo CreateHeaderFooterInfo(PageHeaderFooterLayout headerFooterLayout, Rectangle clientBounds, int pagesCount) {
			if (headerFooterLayout != null) {
				headerFooterLayout.UpdateTotalPageTag(pagesCount);
				Rectangle bounds = CalculateBounds(headerFooterLayout, clientBounds);
				return new HeaderFooterInfo(headerFooterLayout, bounds);
			}
			return null;
		}
		/// <summary>
		/// Keeps the running number unless the sheet's print setup asks for a fixed first page
		/// number, in which case numbering restarts there.
		/// </summary>
		int UpdatePrintablePageIndex(InternalSheetBase sheet, int printablePageIndex) {
			PrintSetupBase printSetup = sheet.Properties.PrintSetup;
			return !printSetup.UseFirstPageNumber ? printablePageIndex : printSetup.FirstPageNumber;
		}
		/// <summary>
		/// Moves the header/footer bounds from page coordinates to coordinates relative to the
		/// client area by subtracting the client origin. Example: bounds at (50, 20) with client
		/// bounds at (40, 60) become (10, -40). Rectangle is a struct, so offsetting the local copy
		/// leaves the layout's own bounds unchanged.
		/// </summary>
		Rectangle CalculateBounds(PageHeaderFooterLayout headerFooterLayout, Rectangle clientBounds) {
			Rectangle bounds = headerFooterLayout.TotalBounds;
			bounds.Offset(-clientBounds.X, -clientBounds.Y);
			return bounds;
		}
		/// <summary>
		/// pageIndex picks which header variant applies to this page, and printablePageIndex is the
		/// number rendered into it.
		/// </summary>
		void DrawHeader(HeaderFooterInfo headerFooterInfo, int pageIndex, int printablePageIndex, float scaleFactor) {
			if (headerFooterInfo != null)
				DrawHeaderFooter(headerFooterInfo.HeaderFooterLayout.GetActualHeader(pageIndex), headerFooterInfo, printablePageIndex, scaleFactor, true);
		}
		void DrawFooter(HeaderFooterInfo headerFooterInfo, int pageIndex, int printablePageIndex, float scaleFactor) {
			if (headerFooterInfo != null)
				DrawHeaderFooter(headerFooterInfo.HeaderFooterLayout.GetActualFooter(pageIndex), headerFooterInfo, printablePageIndex, scaleFactor, false);
		}
		/// <summary>
		/// Builds one transparent panel over the header/footer bounds and adds up to three bricks
		/// for the left, center and right sections. It then draws the panel onto the current page.
		/// A null item skips the whole header or footer.
		/// </summary>
		void DrawHeaderFooter(HeaderFooterLayoutItem item, HeaderFooterInfo headerFooterInfo, int printablePageIndex, float scaleFactor, bool isHeader) {
			if (item == null)
				return;
			Rectangle headerFooterBounds = headerFooterInfo.HeaderFooterBounds;
			HFPictureCollection pictures = headerFooterInfo.HeaderFooterLayout.HeaderFooter.Pictures;
			PanelBrick headerFooterPanel = CreateHeaderFooterPanel(headerFooterBounds);
			AddHeaderFooterBrick(headerFooterPanel, item.GetInfo(printablePageIndex, HeaderFooterSection.Left, isHeader), pictures, headerFooterBounds, scaleFactor);
			AddHeaderFooterBrick(headerFooterPanel, item.GetInfo(printablePageIndex, HeaderFooterSection.Center, isHeader), pictures, headerFooterBounds, scaleFactor);
			AddHeaderFooterBrick(headerFooterPanel, item.GetInfo(printablePageIndex, HeaderFooterSection.Right, isHeader), pictures, headerFooterBounds, scaleFactor);
			PrintingSystem.Graph.DrawBrick(headerFooterPanel);
		}
		/// <summary>
		/// NoClip is false, so the panel's children are clipped to its bounds.
		/// </summary>
		PanelBrick CreateHeaderFooterPanel(RectangleF bounds) {
			PanelBrick panel = new PanelBrick();
			panel.NoClip = false;
			panel.BackColor = DXColor.Transparent;
			panel.BorderWidth = 0.0f;
			VisualBrickHelper.InitializeBrick(panel, PrintingSystem, bounds);
			return panel;
		}
		/// <summary>
		/// Sections with null or empty text add nothing. A picture section looks up its picture by
		/// info.Type. A text section has its picture tags removed, falling back to the raw text
		/// when removal returns null, and doubled ampersands collapsed before a text brick is
		/// built.
		/// </summary>
		void AddHeaderFooterBrick(PanelBrick headerFooterPanel, HeaderFooterLayoutItemInfo info, HFPictureCollection pictures, Rectangle headerFooterBounds, float scaleFactor) {
			string text = info.Text;
			if (string.IsNullOrEmpty(text))
				return;
			Brick brick;
			if (info.IsPicture)
				brick = CreateHeaderFooterImagePanel(pictures[info.Type], info.Alignment, headerFooterBounds, scaleFactor);
			else {
				string textWithoutPictureTags = HFTagConverter.RemoveOriginalPictureTags(text, false);
				string resultText = (textWithoutPictureTags != null) ? textWithoutPictureTags : text;
				brick = CreateHeaderFooterTextBrick(HFTagConverter.ReplaceDoubleAmpersand(resultText), headerFooterBounds, info.Alignment, scaleFactor);
			}
			// The brick is null when the collection holds no picture for the section; in that case
			// the section is left empty.
			if (brick != null)
				headerFooterPanel.Bricks.Add(brick);
		}
		/// <summary>
		/// The picture size is multiplied by the sheet scale factor and then converted from model
		/// units to layout units. The outer panel is placed inside the header/footer area by
		/// alignment. The image brick inside it is shifted and enlarged by the crop values, so the
		/// panel clips away the cropped edges.
		/// </summary>
		PanelBrick CreateHeaderFooterImagePanel(HFPicture picture, TextAlignment alignment, Rectangle headerFooterBounds, float scaleFactor) {
			if (picture == null)
				return null;
			SizeF size = new SizeF(picture.Width * scaleFactor, picture.Height * scaleFactor);
			SizeF brickSize = DocumentModel.ToDocumentLayoutUnitConverter.ToLayoutUnits(size);
			RectangleF clipBounds = CalculateClipBounds(brickSize, headerFooterBounds, alignment);
			PanelBrick panelBrick = CreateHeaderFooterPanel(clipBounds);
			OfficeImageBrick imageBrick = new OfficeImageBrick(DocumentModel.LayoutUnitConverter);
			imageBrick.Image = picture.Image.NativeImage;
			imageBrick.BackColor = DXColor.Transparent;
			// With a locked aspect ratio the image is zoomed to fit its bounds; otherwise it is
			// stretched to fill them.
			imageBrick.SizeMode = picture.LockAspectRatio ? ImageSizeMode.ZoomImage : ImageSizeMode.StretchImage;
			RectangleF brickBounds = CalculateImageBounds(picture, brickSize);
			VisualBrickHelper.InitializeBrick(imageBrick, PrintingSystem, brickBounds);
			panelBrick.Bricks.Add(imageBrick);
			return panelBrick;
		}
		/// <summary>
		/// The brick covers the whole header/footer area from its origin, and the string format's
		/// alignment places the text within it. The font is the default document font, scaled and
		/// possibly substituted by GetBrickFont.
		/// </summary>
		TextBrick CreateHeaderFooterTextBrick(string plainText, Rectangle headerFooterBounds, TextAlignment alignment, float scaleFactor) {
			TextBrick brick = new TextBrick();
			brick.NoClip = false;
			brick.BackColor = Color.Transparent;
			brick.Text = plainText;
			brick.Font = GetBrickFont(DefaultFontInfo, plainText, scaleFactor);
			brick.StringFormat = BrickStringFormat.Create(alignment, true);
			brick.Rect = new Rectangle(0, 0, headerFooterBounds.Width, headerFooterBounds.Height);
			return brick;
		}
		/// <summary>
		/// The bounds start at the origin with the scaled brick size, and ApplyCrop then grows
		/// them.
		/// </summary>
		RectangleF CalculateImageBounds(HFPicture picture, SizeF imageSize) {
			RectangleF bounds = new RectangleF();
			bounds.Width = imageSize.Width;
			bounds.Height = imageSize.Height;
			return ApplyCrop(picture, bounds);
		}
		/// <summary>
		/// Each nonzero crop is converted to layout units and multiplied by that axis's picture
		/// scale factor. Left and top crops move the origin back and enlarge the size; right and
		/// bottom crops only enlarge the size. Example: a 100x50 image with a left crop converting
		/// to 10 and a width scale of 1 gets X -10 and width 110, so the clip panel hides the first
		/// 10 units.
		/// </summary>
		RectangleF ApplyCrop(HFPicture picture, RectangleF imageBounds) {
			DevExpress.Office.DocumentModelUnitToLayoutUnitConverter converter = DocumentModel.ToDocumentLayoutUnitConverter;
			float widthScaleFactor = picture.WidthScaleFactor;
			float heightScaleFactor = picture.HeightScaleFactor;
			if (picture.CropLeft != 0) {
				float crop = converter.ToLayoutUnits(picture.CropLeft) * widthScaleFactor;
				imageBounds.X -= crop;
				imageBounds.Width += crop;
			}
			if (picture.CropRight != 0)
				imageBounds.Width += converter.ToLayoutUnits(picture.CropRight) * widthScaleFactor;
			if (picture.CropTop != 0) {
				float crop = converter.ToLayoutUnits(picture.CropTop) * heightScaleFactor;
				imageBounds.Y -= crop;
				imageBounds.Height += crop;
			}
			if (picture.CropBottom != 0)
				imageBounds.Height += converter.ToLayoutUnits(picture.CropBottom) * heightScaleFactor;
			return imageBounds;
		}
		/// <summary>
		/// The clip panel keeps the image size; only its position depends on the alignment.
		/// </summary>
		RectangleF CalculateClipBounds(SizeF imageSize, Rectangle headerFooterBounds, TextAlignment alignment) {
			return new RectangleF() {
				X = CalculateImageXOffset(imageSize.Width, headerFooterBounds.Width, alignment),
				Y = CalculateImageYOffset(imageSize.Height, headerFooterBounds.Height, alignment),
				Width = imageSize.Width,
				Height = imageSize.Height
			};
		}
		/// <summary>
		/// Left alignments put the image at 0 and right alignments at the right edge; every other
		/// alignment centers it. Example: a 40-wide image in a 200-wide area gives 0, 160 or 80. An
		/// image wider than the area gets a negative offset.
		/// </summary>
		float CalculateImageXOffset(float imageWidth, int headerFooterWidth, TextAlignment alignment) {
			if (alignment == TextAlignment.TopLeft || alignment == TextAlignment.BottomLeft)
				return 0;
			if (alignment == TextAlignment.TopRight || alignment == TextAlignment.BottomRight)
				return headerFooterWidth - imageWidth;
			return (headerFooterWidth - imageWidth) / 2;
		}
		/// <summary>
		/// Top alignments put the image at 0; every other alignment, middle included, puts it
		/// against the bottom. Example: a 30-high image in a 50-high area gives 20.
		/// </summary>
		float CalculateImageYOffset(float imageHeight, int headerFooterHeight, TextAlignment alignment) {
			if (alignment == TextAlignment.TopLeft || alignment == TextAlignment.TopCenter || alignment == TextAlignment.TopRight)
				return 0;
			return headerFooterHeight - imageHeight;
		}
		#region ExportPage
		/// <summary>
		/// Default settings come from the first sheet in sheet order. The top and bottom margins
		/// are taken as absolute values, so a negative stored margin still gives a positive one.
		/// The paper size for the paper kind is in twips and is converted to hundredths of an inch.
		/// The second margins argument is all zeros.
		/// </summary>
		void SetupDefaultPageSettings() {
			DevExpress.Office.DocumentModelUnitConverter converter = this.DocumentModel.UnitConverter;
			InternalSheetBase firstSheet = this.DocumentModel.SheetOrderCollection.First;
			SheetPropertiesBase properties = firstSheet.Properties;
			DevExpress.XtraSpreadsheet.Model.Margins marginsInDeviceUnits = properties.Margins;
			System.Drawing.Printing.Margins margins = new System.Drawing.Printing.Margins(
				converter.ModelUnitsToHundredthsOfInch(marginsInDeviceUnits.Left),
				converter.ModelUnitsToHundredthsOfInch(marginsInDeviceUnits.Right),
				converter.ModelUnitsToHundredthsOfInch(System.Math.Abs(marginsInDeviceUnits.Top)),
				converter.ModelUnitsToHundredthsOfInch(System.Math.Abs(marginsInDeviceUnits.Bottom)));
			PrintSetupBase printSetup = properties.PrintSetup;
			System.Drawing.Printing.PaperKind paperKind = printSetup.PaperKind;
			Size paperSize = PaperSizeCalculator.CalculatePaperSize(paperKind);
			paperSize = Units.TwipsToHundredthsOfInch(paperSize);
			this.PrintingSystem.PageSettings.Assign(margins, new System.Drawing.Printing.Margins(0, 0, 0, 0), paperKind, paperSize, printSetup.Orientation == ModelPageOrientation.Landscape);
		}
		void ExportPage(InternalSheetBase sheet, PrintSheetLayout sheetLayout, PrintPage page, HeaderFooterInfo headerFooterInfo, PageInfo printInfo, int pageIndex, int printablePageIndex) {
			// Checks for cancellation only on pages 0, 64, 128 and so on, not on every page.
			if (pageIndex % 64 == 0)
				sheet.Workbook.EnsureOperationIsNotCancelled();
			PrintSetupBase printSetup = sheet.Properties.PrintSetup;
			Size pageSize = printInfo.Size;
			Rectangle clientBounds = printInfo.ClientBounds;
			PaperKindInfo paperKindInfo = CalculateActualPaperKind(printSetup.PaperKind, printSetup.Orientation);
			bool landscape = paperKindInfo.Landscape;
			System.Drawing.Printing.Margins margins = CalculateMargins(pageSize, clientBounds);
			// For landscape the layout page's width and height are swapped before the size is
			// converted to hundredths of an inch.
			Size actualSize = CalculateActualPageSize(pageSize, landscape);
			Size actualSizeInHundredthsOfInch = Units.DocumentsToHundredthsOfInch(actualSize);
			// Starts a new printing-system page; every brick drawn after this call lands on it.
			printingSystem.InsertPageBreak(0, margins, new System.Drawing.Printing.PaperKind?(paperKindInfo.PaperKind), actualSizeInHundredthsOfInch, new Nullable<bool>(landscape));
			// Replaces the previous page's exporter; the header, content and footer steps below
			// all read from this one.
			this.pageExporter = new PageExporter(printingSystem, sheetLayout, page, printSetup, sheetLayout.ScaleFactor, pageSize, clientBounds, printInfo.HeadingSize, null);
			DrawHeader(headerFooterInfo, pageIndex, printablePageIndex, sheetLayout.ScaleFactor);
			ReadonlyPageData pageData = CreatePageData(margins, paperKindInfo, actualSizeInHundredthsOfInch);
			// The usable page area, placed at the origin, bounds both containers.
			RectangleF contentBounds = new RectangleF(PointF.Empty, pageData.UsefulPageRectF.Size); ;
			// The borders container is drawn first with clipping off, and the drawing container
			// second with clipping on. Both are drawn before any content is added to them.
			TransformationBrick bordersContainer = DrawContainer(true, contentBounds);
			BorderExporter borderExporter = new BorderExporter(bordersContainer, pageExporter, this);
			TransformationBrick drawingContainer = DrawContainer(false, contentBounds);
			// The brick factory methods are passed in as delegates, so drawing bricks use this
			// exporter's converter and printing system.
			DrawingExporter drawingExporter = new DrawingExporter(pageExporter, drawingContainer, sheetLayout.ScaleFactor, CreateClipBrick, CreateOfficeImageBrick, CreateTextBrick);
			// Chart sheets go to the chart-sheet overload. All other sheets are cast to Worksheet,
			// and that overload returns early when the cast gives null.
			if (sheet.SheetType == SheetType.ChartSheet)
				ExportPageContent(sheet as Chartsheet, page, drawingExporter);
			else
				ExportPageContent(sheet as Worksheet, pageExporter, borderExporter, drawingExporter);
			DrawFooter(headerFooterInfo, pageIndex, printablePageIndex, sheetLayout.ScaleFactor);
		}
		/// <summary>
		/// Each margin is the gap between the client bounds and a page edge, in document units
		/// converted to hundredths of an inch. Example: a page 3000 wide with client bounds from
		/// 300 to 2700 gives left and right margins of 300 document units before conversion.
		/// </summary>
		System.Drawing.Printing.Margins CalculateMargins(Size pageSize, Rectangle clientBounds) {
			DocumentLayoutUnitConverter converter = LayoutUnitConverter;
			System.Drawing.Printing.Margins margins = new System.Drawing.Printing.Margins(Units.DocumentsToHundredthsOfInch(clientBounds.Left), Units.DocumentsToHundredthsOfInch(pageSize.Width - clientBounds.Right), Units.DocumentsToHundredthsOfInch(clientBounds.Top), Units.DocumentsToHundredthsOfInch(pageSize.Height - clientBounds.Bottom));
			return margins;
		}
		/// <summary>
		/// A custom paper kind is never flagged as landscape, whatever the sheet's orientation.
		/// </summary>
		PaperKindInfo CalculateActualPaperKind(PaperKind paperKind, ModelPageOrientation orientation) {
			bool landscape = orientation == ModelPageOrientation.Landscape;
			if (paperKind == PaperKind.Custom)
				landscape = false;
			return new PaperKindInfo(paperKind, landscape);
		}
		/// <summary>
		/// Example: a 2550x3300 page in landscape becomes 3300x2550.
		/// </summary>
		Size CalculateActualPageSize(Size pageSize, bool landscape) {
			if (landscape)
				return new Size(pageSize.Height, pageSize.Width);
			return pageSize;
		}
		/// <summary>
		/// PageSizeInfo receives both the paper kind and the computed size to resolve the actual
		/// paper size. The second margins argument is all zeros.
		/// </summary>
		ReadonlyPageData CreatePageData(System.Drawing.Printing.Margins margins, PaperKindInfo paperKindInfo, Size pageSize) {
			PaperKind actualPaperKind = paperKindInfo.PaperKind;
			Size actualPaperSize = PageSizeInfo.GetPageSize(actualPaperKind, pageSize);
			System.Drawing.Printing.Margins zeroMargins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
			return new ReadonlyPageData(margins, zeroMargins, actualPaperKind, actualPaperSize, paperKindInfo.Landscape);
		}
		void ExportPageContent(Chartsheet chartsheet, PrintPage page, DrawingExporter drawingExporter) {
		}
		void ExportPageContent(Worksheet sheet, PageExporter pageExporter, BorderExporter borderExporter, DrawingExporter drawingExporter) {
			if (sheet == null)
				return;
			// Each pane of the current page is exported on its own, with its headings first.
			foreach (PrintPane pane in pageExporter.Page.Panes(pageExporter.Layout))
				ExportPageContentWithoutRepeatedArea(sheet, pageExporter, borderExporter, drawingExporter, pane);
		}
		/// <summary>
		/// Headings are drawn only when the page exporter reports a nonzero heading size, with
		/// columns before rows and then the cell content.
		/// </summary>
		void ExportPageContentWithoutRepeatedArea(Worksheet sheet, PageExporter pageExporter, BorderExporter borderExporter, DrawingExporter drawingExporter, PrintPane pane) {
			if (pageExporter.HeadingHeight > 0)
				ExportColumnHeadingsContent(pageExporter, pane);
			if (pageExporter.HeadingWidth > 0)
				ExportRowHeadingsContent(pageExporter, pane);
			ExportPageContent(sheet, pageExporter, borderExporter, drawingExporter, pane);
		}
		void ExportPageContent(Worksheet sheet, PageExporter pageExporter, BorderExporter borderExporter, DrawingExporter drawingExporter, PrintPane pane) {
			PrintSetup printSetup = sheet.PrintSetup;
			// Gridlines need both PrintGridLines and PrintGridLinesSet. The page border is drawn
			// when gridlines or headings print. The steps run in a fixed order: gridlines, page
			// border, fills and text, cell borders, then drawing objects, so each later layer
			// paints over the earlier ones.
			bool needToPrintGridLines = printSetup.PrintGridLines && printSetup.PrintGridLinesSet;
			bool needToPrintHeadings = needToPrintGridLines || printSetup.PrintHeadings;
			if (needToPrintGridLines)
				borderExporter.ExportGridLines(pane);
			if (needToPrintHeadings)
				borderExporter.ExportLayoutPageBorder(pane);
			ExportContent(pageExporter, borderExporter, pane);
			borderExporter.ExportBorders(pane);
			ExportDrawingBoxes(drawingExporter, pageExporter.Layout, pane);
		}
		void ExportContent(PageExporter pageExporter, BorderExporter borderExporter, PrintPane pane) {
			// A single fill exporter is shared by the single cells and the merged ranges of this
			// pane. Cells are painted first, then ranges.
			FillExporter fillExporter = new FillExporter(pageExporter, this, pane);
			LayoutTileCellPainterEnumerator painter = new LayoutTileCellPainterEnumerator(pane.Bounds, pageExporter.Layout, pane.TopLeft, pane.BottomRight);
			painter.ForEachTileCell((cell, cellPosition, bounds, tile, layoutPosition) => {
				ExportCell(pageExporter, borderExporter, fillExporter, cell, cellPosition, bounds, tile, layoutPosition);
			}, true);
			painter.ForEachTileRange((range, cellRange, cellPosition, bounds)=> {
				ExportRange(pageExporter, borderExporter, fillExporter, range, cellRange, cellPosition, bounds);
			});
		}
		void ExportCell(PageExporter pageExporter, BorderExporter borderExporter, FillExporter fillExporter, LayoutTileCell layoutCell, CellPosition cellPosition, Rectangle cellBounds, LayoutTile tile, LayoutPosition layoutPosition) {
			// Merged cells are skipped here because their range is painted once by ExportRange.
			// Half the cell width is passed as the text center.
			if (!layoutCell.IsMergedCell) {
				fillExporter.DrawItemBackground(layoutCell, cellBounds, tile, layoutPosition);
				ExportItemContent(pageExporter, borderExporter, layoutCell, cellPosition, cellBounds, cellBounds.Width / 2);
			}
		}
		void ExportRange(PageExporter pageExporter, BorderExporter borderExporter, FillExporter fillExporter, LayoutTileRange layoutTileRange, CellRange cellRange, CellPosition cellPosition, Rectangle cellBounds) {
			// A range has no tile or layout position, so the fill exporter gets null and Empty;
			// the text center comes from the range itself.
			fillExporter.DrawItemBackground(layoutTileRange, cellBounds, null, LayoutPosition.Empty);
			ExportItemContent(pageExporter, borderExporter, layoutTileRange, cellPosition, cellBounds, layoutTileRange.TextCenterX);
		}
		/// <summary>
		/// The clip panel starts after the row-heading width and spans the pane width. Each column
		/// starts where the previous one ended. Example: extents 64 and 80 give bricks at 0 (width
		/// 64) and 64 (width 80). The first column whose right edge passes the page client right is
		/// clamped to at most the client width and is the last one drawn.
		/// </summary>
		void ExportColumnHeadingsContent(PageExporter pageExporter, PrintPane pane) {
			bool useR1C1ReferenceStyle = documentModel.Properties.UseR1C1ReferenceStyle;
			int headingHeight = pageExporter.HeadingHeight;
			int pageClientBoundsRight = pageExporter.ClientBounds.Right;
			int pageClientBoundsWidth = pageExporter.ClientBounds.Width;
			float scaleFactor = pageExporter.ScaleFactor;
			BorderSide borderSide = BorderSide.Left | BorderSide.Bottom;
			Rectangle headingBounds = new Rectangle(pageExporter.HeadingWidth, 0, pane.Bounds.Width, headingHeight);
			PanelBrick clipBrick = pageExporter.AddClipBrickToPageWithoutOffset(headingBounds, true);
			int headingsAreaOffset = 0;
			int currentHeadingSize = 0;
			foreach (GridItem gridColumn in pageExporter.Layout.GridColumns.Items(pane.TopLeft.PositionX, pane.BottomRight.PositionX)) {
				headingsAreaOffset += currentHeadingSize;
				currentHeadingSize = gridColumn.Extent;
				Rectangle bounds = new Rectangle(headingsAreaOffset, 0, currentHeadingSize, headingHeight);
				string brickText = GetColumnText(useR1C1ReferenceStyle, gridColumn.ModelIndex);
				if (bounds.Right > pageClientBoundsRight) {
					bounds.Width = Math.Min(bounds.Width, pageClientBoundsWidth);
					ExportHeadingBrickCore(clipBrick, brickText, bounds, borderSide, scaleFactor);
					break;
				}
				else
					ExportHeadingBrickCore(clipBrick, brickText, bounds, borderSide, scaleFactor);
			}
		}
		/// <summary>
		/// Row headings stack downward with the same running offset as column headings but never
		/// stop early. Each label is the one-based model row number.
		/// </summary>
		void ExportRowHeadingsContent(PageExporter pageExporter, PrintPane pane) {
			int headingWidth = pageExporter.HeadingWidth;
			float scaleFactor = pageExporter.ScaleFactor;
			PrintPage page = pageExporter.Page;
			BorderSide borderSide = BorderSide.Top | BorderSide.Right;
			Rectangle bounds = new Rectangle(0, pageExporter.HeadingHeight, headingWidth, pane.Bounds.Height);
			PanelBrick clipBrick = pageExporter.AddClipBrickToPageWithoutOffset(bounds, true);
			int headingsAreaOffset = 0;
			int currentHeadingSize = 0;
			foreach (GridItem gridRow in pageExporter.Layout.GridRows.Items(pane.TopLeft.PositionY, pane.BottomRight.PositionY)) {
				headingsAreaOffset += currentHeadingSize;
				currentHeadingSize = gridRow.Extent;
				Rectangle actualBounds = new Rectangle(0, headingsAreaOffset, headingWidth, currentHeadingSize);
				ExportHeadingBrickCore(clipBrick, GetRowText(gridRow.ModelIndex), actualBounds, borderSide, scaleFactor);
			}
		}
		/// <summary>
		/// Heading cells use the page-bounds border settings but draw only the given sides: left
		/// and bottom for columns, top and right for rows. The text is centered in the heading and
		/// uses the default font scaled by the page scale factor.
		/// </summary>
		void ExportHeadingBrickCore(PanelBrick panel, string brickText, Rectangle bounds, BorderSide borderSide, float scaleFactor) {
			OfficeTextBrick borderedTextBrick = new OfficeTextBrick(this.LayoutUnitDocumentConverter);
			VisualBrickHelper.InitializeBrick(borderedTextBrick, PrintingSystem, bounds);
			borderedTextBrick.BorderColor = PageBoundsBrickBorder.Color;
			borderedTextBrick.BorderStyle = PageBoundsBrickBorder.BrickBorderStyle;
			borderedTextBrick.BorderWidth = PageBoundsBrickBorder.BorderWidth;
			borderedTextBrick.BorderDashStyle = PageBoundsBrickBorder.LineStyle;
			borderedTextBrick.Sides = borderSide;
			borderedTextBrick.BackColor = DXColor.Transparent;
			borderedTextBrick.StringFormat = BrickStringFormat.Create(TextAlignment.MiddleCenter, false);
			borderedTextBrick.Font = GetBrickFont(DefaultFontInfo, brickText, scaleFactor);
			borderedTextBrick.Text = brickText;
			borderedTextBrick.NoClip = true;
			panel.Bricks.Add(borderedTextBrick);
		}
		/// <summary>
		/// modelIndex is zero-based, so in R1C1 style column 0 prints as "1"; in A1 style the
		/// parser converts the index to letters.
		/// </summary>
		string GetColumnText(bool useR1C1ReferenceStyle, int modelIndex) {
			if (useR1C1ReferenceStyle)
				return (modelIndex + 1).ToString();
			return CellReferenceParser.ColumnIndexToString(modelIndex);
		}
		string GetRowText(int modelIndex) {
			return (modelIndex + 1).ToString();
		}
		/// <summary>
		/// Without a text format the text bounds equal the cell bounds and the format stays null,
		/// so the conditional formatting and text steps later do nothing. All of the item's content
		/// goes into one clip panel added to the page at the cell bounds.
		/// </summary>
		void ExportItemContent(PageExporter pageExporter, BorderExporter borderExporter, LayoutTileCell layoutCell, CellPosition cellPosition, Rectangle cellBounds, int textCenterX) {
			Rectangle textBounds;
			LayoutCellTextFormat textFormat = null;
			if (layoutCell.TextFormat == null)
				textBounds = cellBounds;
			else {
				textBounds = PrepareTextBounds(layoutCell, layoutCell.TextFormat.TextBounds, textCenterX);
				textFormat = layoutCell.TextFormat;
			}
			PanelBrick clipBrick = pageExporter.AddClipBrickToPage(cellBounds, false);
			ExportLayoutItemCore(pageExporter, borderExporter, clipBrick, layoutCell, textFormat, cellPosition, cellBounds, textBounds);
		}
		/// <summary>
		/// Data bars and icon sets come first, then sparklines, text and diagonal borders, each
		/// painting over the previous ones.
		/// </summary>
		void ExportLayoutItemCore(PageExporter pageExporter, BorderExporter borderExporter, PanelBrick clipBrick, LayoutTileCell layoutTileCell, LayoutCellTextFormat format, CellPosition position, Rectangle cellBounds, Rectangle textBounds) {
			DrawIconSetAndDataBarCFs(clipBrick, layoutTileCell, format, position, textBounds, cellBounds, pageExporter.Layout, pageExporter.ScaleFactor);
			ExportSparklines(clipBrick, pageExporter.Layout.Worksheet, layoutTileCell, position, cellBounds);
			ExportText(clipBrick, layoutTileCell, format, textBounds, pageExporter.ScaleFactor);
			borderExporter.DrawDiagonalBorders(clipBrick, layoutTileCell, cellBounds);
		}
		/// <summary>
		/// Centered text bounds are widened to be symmetric around textCenterX, using the larger of
		/// the two distances to the center. Example: X 10, width 40, center 20 give a right
		/// distance of 30 and a left distance of 10. The bounds become X -10, width 60, centered on
		/// 20. Other alignments keep their bounds unchanged.
		/// </summary>
		Rectangle PrepareTextBounds(LayoutTileCell layoutTileCell, Rectangle textBounds, int textCenterX) {
			StringFormat stringFormat = layoutTileCell.TextFormat.StringFormat;
			if (stringFormat != null && stringFormat.Alignment == StringAlignment.Center) {
				int width = textBounds.Width + textBounds.X - textCenterX;
				int width2 = -textBounds.X + textCenterX;
				int width3 = Math.Max(width, width2);
				textBounds.X = textCenterX - width3;
				textBounds.Width = width3 * 2;
			}
			return textBounds;
		}
		/// <summary>
		/// Nothing is drawn without a text format, a display format or painted
		/// conditional-formatting info. The data bar is visited before the icon set.
		/// </summary>
		void DrawIconSetAndDataBarCFs(PanelBrick clipBrick, LayoutTileCell layoutCell, LayoutCellTextFormat format, CellPosition position, Rectangle textBounds, Rectangle cellBounds, PrintSheetLayout layout, float scaleFactor) {
			if (format == null)
				return;
			PrecalculatedFormatting displayFormat = layoutCell.DisplayFormat;
			if (displayFormat == null)
				return;
			LayoutCellConditionalFormattingsInfo paintedCFInfo = layoutCell.PaintedCFInfo;
			if (paintedCFInfo == null)
				return;
			Worksheet sheet = layout.Worksheet;
			LayoutCellAlignment horizontalVerticalAlignment = displayFormat.Alignment;
			ConditionalFormattingPrinter printer = new ConditionalFormattingPrinter(sheet, scaleFactor, LayoutUnitDocumentConverter) {
				ClipBrick = clipBrick,
				CellPosition = position,
				CellValue = layoutCell.Value,
				HorizontalAlignment = horizontalVerticalAlignment.InitialHorizontal,
				VerticalAlignment = horizontalVerticalAlignment.InitialVertical,
				HasRotatedText = RotatedTextUtils.IsRotated(horizontalVerticalAlignment.TextRotation),
				Bounds = GetCFBrickBounds(cellBounds, clipBrick.Rect, textBounds, layout.TextBoundsCalculator.CalcColumnGap(displayFormat))
			};
			printer.Visit(paintedCFInfo.GetDataBar(sheet));
			printer.Visit(paintedCFInfo.GetIconSet(sheet)); 
		}
		/// <summary>
		/// Horizontally the cell is inset by the column gap on both sides, with the width floored
		/// at 0. Vertically the bounds follow the text bounds. The result is shifted by the rounded
		/// clip X to become relative to the clip panel. Example: cell X 100, width 60, gap 3, clip
		/// X 100 give X 3, width 54.
		/// </summary>
		Rectangle GetCFBrickBounds(Rectangle cellBounds, RectangleF clipBounds, Rectangle textBounds, int gapSize) {
			Rectangle result = new Rectangle(
				cellBounds.X + gapSize,
				textBounds.Y,
				Math.Max(0, cellBounds.Width - (gapSize * 2)),
				textBounds.Height);
			result.Offset(-(int)Math.Round(clipBounds.X), 0);
			return result;
		}
		/// <summary>
		/// Without a sparkline service nothing is drawn. Every group is scanned, and each sparkline
		/// positioned at this cell adds its own brick.
		/// </summary>
		void ExportSparklines(PanelBrick clipBrick, Worksheet sheet, LayoutTileCell layoutTileCell, CellPosition position, Rectangle cellBounds) {
			if (!layoutTileCell.HasSparkline)
				return;
			ISparklineImageService service = DocumentModel.GetService<ISparklineImageService>();
			if (service == null)
				return;
			foreach (SparklineGroup group in sheet.SparklineGroups)
				foreach (ModelSparkline sparkline in group.Sparklines) {
					if (!sparkline.Position.EqualsPosition(position))
						continue;
					ExportSparklineBrick(clipBrick, group, sparkline, cellBounds, service);
				}
		}
		/// <summary>
		/// The image is requested at the cell size and placed at the clip panel's origin.
		/// DisposeImage hands ownership of the image to the brick. A null image adds nothing.
		/// </summary>
		void ExportSparklineBrick(PanelBrick clipBrick, SparklineGroup group, ModelSparkline sparkline, Rectangle cellBounds, ISparklineImageService service) {
			Rectangle imageBounds = cellBounds;
			Image image = service.GetImage(group, sparkline, imageBounds, LayoutUnitDocumentConverter);
			if (image == null)
				return;
			OfficeImageBrick brick = new OfficeImageBrick(this.LayoutUnitDocumentConverter);
			RectangleF brickBounds = new RectangleF(new Point(0, 0), imageBounds.Size);
			VisualBrickHelper.InitializeBrick(brick, PrintingSystem, brickBounds);
			brick.Image = image;
			brick.DisposeImage = true;			
			brick.BackColor = DXColor.Transparent;
			brick.SizeMode = ImageSizeMode.StretchImage;
			clipBrick.Bricks.Add(brick);
		}
		void ExportText(PanelBrick clipBrick, LayoutTileCell layoutCell, LayoutCellTextFormat format, Rectangle textBounds, float scaleFactor) {
			// Text is skipped for a missing format or empty bounds, for cells that hide values or
			// are covered by a neighbor's long text, and for empty text.
			if (format == null || textBounds.Width <= 0 || textBounds.Height <= 0)
				return;
			if (layoutCell != null && (!layoutCell.ShowValues || layoutCell.CoveredByLongText))
				return;
			if (string.IsNullOrEmpty(format.Text))
				return;
			ExportString(clipBrick, format, layoutCell.DisplayFormat.FontInfo, textBounds, scaleFactor);
		}
		/// <summary>
		/// A transparent or empty text color falls back to the provider's fore color, which is
		/// black for this exporter.
		/// </summary>
		Color GetTextColor(LayoutCellTextFormat format, IDocumentModelSkinColorProvider skinColorProvider) {
			if (DXColor.IsTransparentOrEmpty(format.TextColor) && skinColorProvider != null)
				return skinColorProvider.SkinForeColor;
			return format.TextColor;
		}
		/// <summary>
		/// Rotated text gets a label brick with an angle. External hyperlinks add a URL and a
		/// tooltip hint to the brick.
		/// </summary>
		void ExportString(PanelBrick clipBrick, LayoutCellTextFormat format, FontInfo fontInfo, RectangleF brickBounds, float scaleFactor) {
			bool textRotated = RotatedTextUtils.IsRotated(fontInfo.TextRotation);
			TextBrick textBrick = InitializeTextBrick(LayoutUnitDocumentConverter, textRotated, fontInfo.TextRotation);
			VisualBrickHelper.InitializeBrick(textBrick, PrintingSystem, brickBounds);
			textBrick.BackColor = DXColor.Transparent;
			textBrick.StringFormat = new BrickStringFormat(format.StringFormat);
			textBrick.Text = format.Text;
			textBrick.ForeColor = GetTextColor(format, this);
			textBrick.Font = GetBrickFont(fontInfo, format.Text, scaleFactor);
			ModelHyperlink hyperlink = format.Hyperlink;
			if (hyperlink != null && hyperlink.IsExternal) {
				textBrick.Url = hyperlink.TargetUri;
				textBrick.Hint = hyperlink.TooltipText;
			}
			textBrick.NoClip = true;
			clipBrick.Bricks.Add(textBrick);
		}
		/// <summary>
		/// The rotation value is passed through to Angle unchanged; unrotated text gets a plain
		/// spreadsheet text brick.
		/// </summary>
		TextBrick InitializeTextBrick(DevExpress.Office.Layout.DocumentLayoutUnitConverter converter, bool textRotated, int rotation) {
			if (textRotated) {
				SpreadsheetLabelBrick brick = new SpreadsheetLabelBrick(converter);
				brick.Angle = rotation;
				return brick;
			}
			else
				return new SpreadsheetTextBrick(converter);
		}
		void ExportDrawingBoxes(DrawingExporter drawingExporter, PrintSheetLayout layout, PrintPane pane) {
			drawingExporter.ExportDrawingBoxes(layout, pane);
		}
		/// <summary>
		/// Passed to DrawingExporter as the image-brick factory, so drawing images share this
		/// exporter's converter and printing system.
		/// </summary>
		OfficeImageBrick CreateOfficeImageBrick(RectangleF brickBounds) {
			OfficeImageBrick brick = new OfficeImageBrick(LayoutUnitDocumentConverter);
			VisualBrickHelper.InitializeBrick(brick, PrintingSystem, brickBounds);
			return brick;
		}
		/// <summary>
		/// The text-brick factory for DrawingExporter, built the same way as the image brick.
		/// </summary>
		SpreadsheetTextBrick CreateTextBrick(RectangleF brickBounds) {
			SpreadsheetTextBrick brick = new SpreadsheetTextBrick(LayoutUnitDocumentConverter);
			VisualBrickHelper.InitializeBrick(brick, PrintingSystem, brickBounds);
			return brick;
		}
		/// <summary>
		/// The container is drawn straight away and then returned, so exporters can add their
		/// bricks into it. Hit testing is turned off for it.
		/// </summary>
		TransformationBrick DrawContainer(bool noClip, RectangleF bounds) {
			TransformationBrick container = new TransformationBrick();
			container.NoClip = noClip;
			container.Rect = bounds;
			container.IsHitTestAllowed = false;
			this.printingSystem.Graph.DrawBrick(container);
			return container;
		}
		/// <summary>
		/// Also handed to DrawingExporter as its clip-brick factory. Horizontal and vertical
		/// separation are both turned off, and the panel is transparent with no border.
		/// </summary>
		public PanelBrick CreateClipBrick(RectangleF bounds, bool noClip) {
			PanelBrick empty = new PanelBrick();
			empty.SeparableHorz = false;
			empty.SeparableVert = false;
			empty.NoClip = noClip;
			empty.BackColor = DXColor.Transparent;
			empty.BorderWidth = 0.0f;
			VisualBrickHelper.InitializeBrick(empty, printingSystem, bounds);
			return empty;
		}
		/// <summary>
		/// Starts from the font info's own font. For nonempty text each character is checked
		/// against that font's character set, and every unsupported one asks the cache for a
		/// substitute, so the last such character decides the name. A new font is looked up only
		/// when the scale is not 1 or a substitute was found. Its size is the scaled point size
		/// converted to font units and then doubled. An index of -1 keeps the original font.
		/// Example: scale 1 with every character supported returns the original font.
		/// </summary>
		Font GetBrickFont(FontInfo fontInfo, string text, float scaleFactor) {
			Font result = fontInfo.Font;
			if (!string.IsNullOrEmpty(text)) {
				FontCache fontCache = DocumentModel.FontCache;
				string fontName = result.Name;
				string substituteFontName = fontName;
				FontCharacterSet characterSet = fontCache.GetFontCharacterSet(fontName);
				foreach (char ch in text) {
					if (!characterSet.ContainsChar(ch))
						substituteFontName = fontCache.FindSubstituteFont(fontName, ch);
				}
				if (scaleFactor != 1 || fontName != substituteFontName) {
					float fontSize = LayoutUnitConverter.PointsToFontUnitsF(result.SizeInPoints * scaleFactor) * 2;
					int textRotationDegree = documentModel.UnitConverter.ModelUnitsToDegree(fontInfo.TextRotation);
					int fontIndex = fontCache.CalcNormalFontIndex(substituteFontName, (int)fontSize, fontInfo.Bold, fontInfo.Italic, fontInfo.Strikeout, fontInfo.Underline, textRotationDegree);
					if (fontIndex != -1)
						result = fontCache[fontIndex].Font;
				}
			}
			return result;
		}
		#endregion
		#endregion
	}
	#endregion
}
