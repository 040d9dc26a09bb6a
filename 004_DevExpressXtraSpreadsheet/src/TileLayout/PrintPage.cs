/*
 * Describes a printed page as a set of row and column grid intervals, and PrintPages keeps pages
 * in the order they were added. The page size comes from the extents the intervals report, and the
 * page is always placed at the origin. Panes lazily cuts the page into one print pane for each
 * pair of row interval and column interval. It maps each interval's first and last grid items to
 * model cell indices through the layout's grid rows and columns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using DevExpress.XtraSpreadsheet.Model;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region PrintPage
	public class PrintPage {
		readonly IGridInterval rows;
		readonly IGridInterval columns;
		public PrintPage(IGridInterval rows, IGridInterval columns) {
			this.rows = rows;
			this.columns = columns;
		}
		public int Height { get { return rows.Extent; } }
		public int Width { get { return columns.Extent; } }
		public Size Size { get { return new Size(Width, Height); } }
		public Point Location { get { return new Point(); } }
		/// <summary>
		/// Yields the items of the passed collection that fall inside each row interval, in
		/// interval order; the column intervals are not consulted.
		/// </summary>
		public IEnumerable<GridItem> GridItems(GridItems items) {
			foreach (GridInterval interval in rows)
				foreach (GridItem item in items.Items(interval.First, interval.Last))
					yield return item;
		}
		/// <summary>
		/// Lays panes out left to right within a row, then top to bottom: x restarts at 0 for each
		/// row interval and y grows by each row's extent. With column extents 300 and 200 and one
		/// row of 400, the panes are (0,0,300,400) and (300,0,200,400). Layout positions keep grid
		/// indices, while the cell range uses model indices.
		/// </summary>
		public IEnumerable<PrintPane> Panes(PrintSheetLayout layout) {
			GridItems gridRows = layout.GridRows;
			GridItems gridColumns = layout.GridColumns;
			int y = 0;
			foreach (GridInterval rowInterval in rows) {
				int x = 0;
				foreach (GridInterval columnInterval in columns) {
					yield return new PrintPane(new Rectangle(x, y, columnInterval.Extent, rowInterval.Extent),
						new CellRange(
							layout.Worksheet,
							gridColumns[columnInterval.First].ModelIndex,
							gridRows[rowInterval.First].ModelIndex,
							gridColumns[columnInterval.Last].ModelIndex,
							gridRows[rowInterval.Last].ModelIndex),
						new LayoutPosition(rowInterval.First, columnInterval.First),
						new LayoutPosition(rowInterval.Last, columnInterval.Last),
						ViewPanePosition.All);
					x += columnInterval.Extent;
				}
				y += rowInterval.Extent;
			}
		}
	}
	#endregion
	#region PrintPages
	public class PrintPages : IEnumerable<PrintPage> {
		readonly List<PrintPage> pages;
		public PrintPages() {
			this.pages = new List<PrintPage>();
		}
		public int Count { get { return pages.Count; } }
		public void Add(PrintPage page) {
			this.pages.Add(page);
		}
		public IEnumerator<PrintPage> GetEnumerator() {
			return this.pages.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
	#endregion
}
