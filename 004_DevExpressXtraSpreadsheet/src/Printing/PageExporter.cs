/*
 * Places one printed sheet page into a printing system document. Initialization switches the graph
 * to the page area and gives the active band a simple content algorithm. It then computes an
 * offset from the heading size plus optional centering and draws a clipping container for the
 * page. Callers then add clip panels and other bricks into that container. ApplyPageOffset moves
 * their bounds by the same offset the container received.
 */
using System.Drawing;
using DevExpress.Office.Printing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraSpreadsheet.Model;
using DevExpress.XtraSpreadsheet.PrintLayoutEngine;
using DevExpress.XtraSpreadsheet.TileLayout;
using System;

namespace DevExpress.XtraSpreadsheet.Printing {
	public class PageExporter {
		readonly PrintingSystemBase printingSystem;
		/// <summary>
		/// Created once in Initialize. Bricks passed to AddBrickToCurrentPage, including those from
		/// both AddClipBrick methods, are nested inside it.
		/// </summary>
		TransformationBrick currentContainer;
		/// <summary>
		/// Heading size plus the centering shift. It moves the container bounds and anything passed
		/// through ApplyPageOffset.
		/// </summary>
		Point offset;
		#region Properties
		public PrintSheetLayout Layout { get; private set; }
		public PrintPage Page { get; private set; }
		public float ScaleFactor { get; private set; }
		public Rectangle ClientBounds { get; private set; }
		public int HeadingWidth { get; private set; }
		public int HeadingHeight { get; private set; }
		public Size PageSize { get; private set; }
		public int RepeatedAreaWidth { get; private set; }
		public int RepeatedAreaHeight { get; private set; }
		public TransformationBrick PageContainer { get { return currentContainer; } }
		#endregion
		public PageExporter(PrintingSystemBase printingSystem, PrintSheetLayout layout, PrintPage page, PrintSetupBase printSetup, float scaleFactor, Size pageSize, Rectangle clientBounds, Size headingSize, RepeatedArea repeatedArea) {
			this.printingSystem = printingSystem;
			this.Layout = layout;
			this.Page = page;
			this.ScaleFactor = scaleFactor;
			this.PageSize = pageSize;
			this.ClientBounds = clientBounds;
			Size headers = headingSize;
			this.HeadingHeight = headers.Height;
			this.HeadingWidth = headers.Width;
			Initialize(printSetup, repeatedArea);
		}
		#region Initialization
		/// <summary>
		/// The offset must be computed before the container bounds, because
		/// CalculatePageContainerBrickBounds reads the offset field.
		/// </summary>
		void Initialize(PrintSetupBase printSetup, RepeatedArea repeatedArea) {
			CreateNewDetail(printingSystem);
			SetPageContentAlgorithm(printingSystem);
			this.offset = CalculateOffset(printSetup, Page.Size, repeatedArea);
			Rectangle bounds = CalculatePageContainerBrickBounds(printSetup as PrintSetup, Page, repeatedArea);
			currentContainer = DrawContainer(bounds);
		}
		void CreateNewDetail(PrintingSystemBase printingSystem) {
			printingSystem.Graph.Modifier = BrickModifier.None;
			printingSystem.Graph.Modifier = BrickModifier.PageArea;
		}
		/// <summary>
		/// If either the service or the active band is missing, the algorithm is left unchanged.
		/// </summary>
		void SetPageContentAlgorithm(PrintingSystemBase printingSystem) {
			DocumentBand bandActivePageFooter = ((PSDocument)printingSystem.Document).ActiveBand;
			IPageContentService pageContentService = printingSystem.GetService(typeof(IPageContentService)) as IPageContentService;
			if (pageContentService != null && bandActivePageFooter != null)
				pageContentService.SetAlgorithm(bandActivePageFooter, new SimplePageContentAlgorithm());
		}
		Point CalculateOffset(PrintSetupBase printSetup, Size pageSize, RepeatedArea repeatedArea) {
			Point offset = new Point(HeadingWidth, HeadingHeight);
			Point centeredOffset = CreateCenteredOffset(printSetup, repeatedArea, pageSize);
			offset.Offset(centeredOffset);
			return offset;
		}
		/// <summary>
		/// Example: heading width 20, page width 400, repeated width 30 and client width 600,
		/// centered horizontally. The grid is 450 wide, so the shift is (600-450)/2 = 75 and
		/// CalculateOffset gives X = 20+75 = 95.
		/// </summary>
		Point CreateCenteredOffset(PrintSetupBase printSetup, RepeatedArea area, Size pageSize) {
			int width = HeadingWidth + pageSize.Width;
			int height = HeadingHeight + pageSize.Height;
			if (area != null) {
				width += area.Width;
				height += area.Height;
			}
			int horizontalOffset = 0;
			int verticalOffset = 0;
			if (printSetup.CenterHorizontally)
				horizontalOffset = GetCenteredOffset(width, ClientBounds.Width);
			if (printSetup.CenterVertically)
				verticalOffset = GetCenteredOffset(height, ClientBounds.Height);
			return new Point(horizontalOffset, verticalOffset);
		}
		/// <summary>
		/// The result is negative when the grid is larger than the client area, and integer
		/// division drops odd remainders.
		/// </summary>
		int GetCenteredOffset(int pageGridSize, int pageClientSize) {
			return (pageClientSize - pageGridSize) / 2;
		}
		/// <summary>
		/// Headings widen the page only when a PrintSetup has PrintHeadings set. Example: page at
		/// (100,200) sized 300x400, headings 20x15 and offset (20,15) give location (100,200) and
		/// size 320x415 before clamping.
		/// </summary>
		Rectangle CalculatePageContainerBrickBounds(PrintSetup printSetup, PrintPage page, RepeatedArea repeatedArea) {
			Size size = page.Size;
			Point location = page.Location;
			if (printSetup != null && printSetup.PrintHeadings) {
				location.Offset(-HeadingWidth, -HeadingHeight);
				size.Width += HeadingWidth;
				size.Height += HeadingHeight;
			}
			if (repeatedArea != null) {
				int width = repeatedArea.Width;
				int height = repeatedArea.Height;
				location.Offset(-width, -height);
				size.Width += width;
				size.Height += height;
			}
			location.Offset(offset);
			// The size is capped at the client bounds, but the location is not moved.
			size.Width = Math.Min(ClientBounds.Width, size.Width);
			size.Height = Math.Min(ClientBounds.Height, size.Height);
			return new Rectangle(location, size);
		}
		/// <summary>
		/// Rectangle is a value type, so the caller's rectangle stays unchanged and only the
		/// returned copy is shifted.
		/// </summary>
		public Rectangle ApplyPageOffset(Rectangle bounds) {
			bounds.Offset(offset);
			return bounds;
		}
		/// <summary>
		/// NoClip is false, so content outside the rectangle is clipped. Hit testing is turned off
		/// for the container.
		/// </summary>
		TransformationBrick DrawContainer(RectangleF bounds) {
			TransformationBrick pageContainer = new TransformationBrick();
			pageContainer.NoClip = false;
			pageContainer.Rect = bounds;
			pageContainer.IsHitTestAllowed = false;
			printingSystem.Graph.DrawBrick(pageContainer);
			return pageContainer;
		}
		/// <summary>
		/// The panel cannot be split horizontally or vertically. It is transparent and borderless,
		/// so it only clips.
		/// </summary>
		public PanelBrick CreateClipBrick(RectangleF bounds, bool noClip) {
			PanelBrick clip = new PanelBrick();
			clip.SeparableHorz = false;
			clip.SeparableVert = false;
			clip.NoClip = noClip;
			clip.BackColor = DXColor.Transparent;
			clip.BorderWidth = 0;
			VisualBrickHelper.InitializeBrick(clip, printingSystem, bounds);
			return clip;
		}
		public PanelBrick AddClipBrickToPage(Rectangle clipBounds, bool noClip) {
			Rectangle bounds = ApplyPageOffset(clipBounds);
			PanelBrick result = CreateClipBrick(bounds, noClip);
			AddBrickToCurrentPage(result);
			return result;
		}
		/// <summary>
		/// Use this for bounds that are already in output coordinates.
		/// </summary>
		public PanelBrick AddClipBrickToPageWithoutOffset(Rectangle clipBounds, bool noClip) {
			PanelBrick result = CreateClipBrick(clipBounds, noClip);
			AddBrickToCurrentPage(result);
			return result;
		}
		public void AddBrickToCurrentPage(Brick brick) {
			currentContainer.Bricks.Add(brick);
		}
		/// <summary>
		/// Intersects the box with the page rectangle. Example: page at (0,0) sized 100x50 and box
		/// (80,10,40,60) give (80,10,20,40). Without overlap, the width or height is zero or
		/// negative.
		/// </summary>
		public Rectangle CreateClipBoundsToFitPage(Rectangle boxBounds) {
			Point pageLocation = Page.Location;
			int left = Math.Max(pageLocation.X, boxBounds.X);
			int right = Math.Min(this.Page.Width + pageLocation.X, boxBounds.Right);
			int top = Math.Max(pageLocation.Y, boxBounds.Y);
			int bottom = Math.Min(this.Page.Height + pageLocation.Y, boxBounds.Bottom);
			return new Rectangle(left, top, right - left, bottom - top);
		}
		#endregion
	}
}
