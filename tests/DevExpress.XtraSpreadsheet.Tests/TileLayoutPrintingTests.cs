/*
 * Lays worksheet cells out into tiles and exports a print page as bricks of a printing system,
 * checking the grid sizes, a cell's text format, and the lines drawn for grid lines, red borders,
 * a merged range and landscape pages. Behaviour leaves every unit and text as given. Calculator
 * computes the grid, then the tiles. Print places one page over two rows and two columns and keeps
 * the plain VisualBrick lines found inside transformation bricks. Off Windows the GDI+ string
 * formats throw TypeInitializationException, which is caught so that the grid and line checks
 * still run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Export.Xl;
using DevExpress.XtraPrinting;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Layout.Engine;
using DevExpress.XtraSpreadsheet.Model;
using DevExpress.XtraSpreadsheet.PrintLayoutEngine;
using DevExpress.XtraSpreadsheet.Printing;
using DevExpress.XtraSpreadsheet.TileLayout;
using Xunit;

namespace DevExpress.XtraSpreadsheet.Tests {
	public class TileLayoutPrintingTests {
		/// <summary>
		/// Every conversion returns its input unchanged and each error name is its own text, so
		/// layout values stay in the units the grid gives.
		/// </summary>
		class Behaviour : ILayoutCalculatorBehaviour {
			public int ConvertUnit(int value) { return value; }
			public float ConvertUnit(float value) { return value; }
			public DisplayTextIndentType PrepareDisplayTextIndent(DisplayTextIndentType type) { return type; }
			public string GetErrorText(string errorName) { return errorName; }
		}

		// Lays out the grid of the range, then the tiles, as a calculator built on 004's does.
		class Calculator : TileLayoutCalculator<DevExpress.XtraSpreadsheet.TileLayout.TileLayout> {
			/// <summary>
			/// The base calculator gets the layout and the unit-preserving behaviour.
			/// </summary>
			public Calculator(DevExpress.XtraSpreadsheet.TileLayout.TileLayout layout) : base(layout, new Behaviour()) { }
			/// <summary>
			/// No drawing box is built: a drawing in the range gets null.
			/// </summary>
			protected override IDrawingBox CreateDrawingBox(IDrawingObject drawing, RectangleF bounds) { return null; }
			/// <summary>
			/// The static GridCalculator first fills the layout's columns and rows between the
			/// range's corners, and the base Calculate then lays out the tiles.
			/// </summary>
			public void Run(CellRange range) {
				GridCalculator.Calculate(Layout, range.LeftColumnIndex, range.TopRowIndex, range.RightColumnIndex, range.BottomRowIndex);
				Calculate(range);
			}
		}

		[Fact]
		public void TileLayoutOfTwoCellsRunsUpToTheStringFormats() {
			Worksheet sheet = new Worksheet(new DocumentModel());
			// Column B is 1440 twips, one inch: 1440 / 1440 × 300 = 300. The default 960 gives
			// 200, and the 300-twip row gives 62.5, kept as 62.
			sheet.Columns.Add(new Column(1, 1) { Width = 1440 });
			sheet.Rows.GetRow(0).Cells.Add(new Cell(0, 12.5));
			sheet.Rows.GetRow(0).Cells.Add(new Cell(1, "text"));
			var layout = new DevExpress.XtraSpreadsheet.TileLayout.TileLayout(sheet);
			try {
				// The range is A1:B1, the two cells just written.
				new Calculator(layout).Run(new CellRange(sheet, 0, 0, 1, 0));
			} catch (TypeInitializationException) when (!OperatingSystem.IsWindows()) {
				// The string formats are GDI+ objects: Windows only.
			}
			// Twips to 1/300 inch: the default 960 wide column, the 1440 wide one and the default 300 high row.
			Assert.Equal(new[] { 200, 300 }, new[] { layout.GridColumns[0][0].Extent, layout.GridColumns[0][1].Extent });
			Assert.Equal(62, layout.GridRows[0][0].Extent);
			LayoutTile tile = layout.GetTile(0, 0);
			Assert.Equal("text", tile[0, 1].Value.ToString());
			LayoutCellTextFormat first = tile[0, 0].TextFormat;
			Assert.Equal("12.5", first.Text);
			// The text of 12.5 starts 3 units inside A1 and is 197 wide, the 200 of the column
			// less those 3, and takes the full 62 of the row.
			Assert.Equal(new Rectangle(3, 0, 197, 62), first.TextBounds);
		}

		static List<VisualBrick> Print(Worksheet sheet, PrintSheetLayout layout, out PrintingSystemBase printingSystem) {
			PrintPages pages = new PrintPages();
			// The extents 124 and 400 are two rows of 62 and two columns of 200. The page is 2550
			// × 3300, 8.5 × 11 inches at 300 per inch; the client area is 7 × 9 inches, set 0.75
			// and 1 inch in.
			pages.Add(new PrintPage(new GridInterval(new LayoutCoordinate(0, 0), new LayoutCoordinate(0, 1), 124), new GridInterval(new LayoutCoordinate(0, 0), new LayoutCoordinate(0, 1), 400)));
			layout.Pages = pages;
			layout.PageInfo = new PageInfo { Size = new Size(2550, 3300), ClientBounds = new Rectangle(225, 300, 2100, 2700) };
			printingSystem = new PrintingSystemBase();
			new PrintingTileDocumentExporter(sheet.Workbook, printingSystem).Export(new PrintDocumentLayout(new[] { layout }));
			// Only bricks whose type is exactly VisualBrick are kept, so their subclasses are left
			// out; their rectangles are relative to the page's grid, starting at 0, 0.
			return printingSystem.Graph.Bricks.OfType<TransformationBrick>().SelectMany(c => c.Bricks).Where(b => b.GetType() == typeof(VisualBrick)).Cast<VisualBrick>().ToList();
		}

		// Two cells side by side, the first with a red right and bottom border, the second with a red left border.
		static PrintSheetLayout BorderedCells(Worksheet sheet) {
			// The exporter receives sheet.Workbook, and this adds the sheet to that workbook's
			// sheet order.
			sheet.Workbook.SheetOrderCollection.Add(sheet);
			PrintSheetLayout layout = new PrintSheetLayout(sheet);
			// Only the grid of A1:B2 is computed; the tile and its cells are set by hand below.
			new GridCalculator(sheet, 1, new Behaviour()).Calculate(layout, 0, 0, 1, 1);
			LayoutTile tile = new LayoutTile();
			layout.SetTile(tile, 0, 0);
			LayoutCellBorder red = new LayoutCellBorder(XlBorderLineStyle.Thin, Color.Red);
			tile.GetCellOrCreate(0, 0).DisplayFormat = new PrecalculatedFormatting { RightBorder = red, BottomBorder = red };
			tile.GetCellOrCreate(0, 1).DisplayFormat = new PrecalculatedFormatting { LeftBorder = red };
			return layout;
		}

		[Fact]
		public void PrintingAPageOfUnsetOrientationExportsItsBordersAndGridLines() {
			Worksheet sheet = new Worksheet(new DocumentModel());
			// Both PrintGridLines and PrintGridLinesSet are set; the landscape test sets only the
			// first one.
			sheet.PrintSetup.PrintGridLines = sheet.PrintSetup.PrintGridLinesSet = true;
			PrintingSystemBase printingSystem;
			List<VisualBrick> lines = Print(sheet, BorderedCells(sheet), out printingSystem);
			// No orientation is set, and the page comes out portrait.
			Assert.False(printingSystem.PageSettings.Landscape);
			// Grid lines at x 0, 200, 400 and y 0, 62, 124 over the page's two columns and two rows.
			Assert.Equal(new[] { new Rectangle(0, 0, 1, 124), new Rectangle(200, 0, 1, 124), new Rectangle(400, 0, 1, 124), new Rectangle(0, 0, 400, 1), new Rectangle(0, 62, 400, 1), new Rectangle(0, 124, 400, 1) },
				lines.Where(b => b.BackColor.IsEmpty).Select(b => Rectangle.Round(b.Rect)));
			// The edge both cells border is one line.
			Assert.Equal(new[] { new Rectangle(200, 0, 1, 62), new Rectangle(0, 62, 200, 1) }, lines.Where(b => b.BackColor == Color.Red).Select(b => Rectangle.Round(b.Rect)));
		}

		[Fact]
		public void PrintingAMergedRangeLeavesNoBorderOrGridLineInsideIt() {
			DocumentModel model = new DocumentModel();
			LayoutCellBorder red = new LayoutCellBorder(XlBorderLineStyle.Thin, Color.Red);
			// Cache entry 1 has a red line on all four sides; each of the four cells uses it
			// through FormatIndex 1.
			model.Cache.CellFormats[1] = new PrecalculatedFormatting { LeftBorder = red, TopBorder = red, RightBorder = red, BottomBorder = red };
			Worksheet sheet = new Worksheet(model);
			model.SheetOrderCollection.Add(sheet);
			sheet.PrintSetup.PrintGridLines = sheet.PrintSetup.PrintGridLinesSet = true;
			// A1, B1, A2 and B2 boxed in red (no values), A1:B1 merged, laid out by 004's calculator.
			for (int row = 0; row < 2; row++)
				for (int column = 0; column < 2; column++)
					sheet.Rows.GetRow(row).Cells.Add(new Cell(column, new VariantValue()) { FormatIndex = 1 });
			sheet.MergedCells.Add(new CellRange(sheet, 0, 0, 1, 0));
			PrintSheetLayout layout = new PrintSheetLayout(sheet);
			try {
				new Calculator(layout).Run(new CellRange(sheet, 0, 0, 1, 1));
			} catch (TypeInitializationException) when (!OperatingSystem.IsWindows()) {
				// The empty cell's string format, after the tiles are laid out: GDI+ is Windows only.
			}
			// The merged layout from Calculator goes through the same page and export as the
			// hand-built one.
			List<VisualBrick> lines = Print(sheet, layout, out _);
			// The line at x 200 is left out where it would cross A1:B1 (y 0 to 62), grid line and border alike.
			Assert.Equal(new[] { new Rectangle(0, 0, 1, 124), new Rectangle(200, 62, 1, 62), new Rectangle(400, 0, 1, 124), new Rectangle(0, 0, 400, 1), new Rectangle(0, 62, 400, 1), new Rectangle(0, 124, 400, 1) },
				lines.Where(b => b.BackColor.IsEmpty).Select(b => Rectangle.Round(b.Rect)));
			// The red lines at x 0 and 400 are split at y 62, and every horizontal red line is
			// split at x 200, even across the merged A1:B1; only the vertical line inside the
			// merge is missing.
			Assert.Equal(new[] { new Rectangle(0, 0, 1, 62), new Rectangle(400, 0, 1, 62), new Rectangle(0, 62, 1, 62), new Rectangle(200, 62, 1, 62), new Rectangle(400, 62, 1, 62),
				new Rectangle(0, 0, 200, 1), new Rectangle(0, 62, 200, 1), new Rectangle(200, 0, 200, 1), new Rectangle(200, 62, 200, 1), new Rectangle(0, 124, 200, 1), new Rectangle(200, 124, 200, 1) },
				lines.Where(b => b.BackColor == Color.Red).Select(b => Rectangle.Round(b.Rect)));
		}

		[Fact]
		public void GridLinesNeedTheirOptionSetAndLandscapeTurnsThePage() {
			Worksheet sheet = new Worksheet(new DocumentModel());
			sheet.PrintSetup.PrintGridLines = true;
			sheet.PrintSetup.Orientation = ModelPageOrientation.Landscape;
			PrintingSystemBase printingSystem;
			List<VisualBrick> lines = Print(sheet, BorderedCells(sheet), out printingSystem);
			Assert.True(printingSystem.PageSettings.Landscape);
			// Without PrintGridLinesSet no grid line is drawn, so the two lines are the red
			// borders alone.
			Assert.Equal(2, lines.Count);
		}
	}
}
