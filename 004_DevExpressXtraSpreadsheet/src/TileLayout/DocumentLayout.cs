/*
 * Extends the tile layout with a worksheet view's header and group pages, scroll state and view
 * panes, and turns cell ranges into screen rectangles. The four properties only hold values that
 * are set from outside. GetHeaders and GetGroups hit-test a point against the stored pages. Every
 * GetAbsoluteBounds overload ends in the pane-specific one, and the overloads without a pane merge
 * the per-pane rectangles across Panes, so Panes must be assigned before any of them is called.
 */
using System;
using DevExpress.XtraSpreadsheet.Model;
using System.Drawing;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Layout.Engine;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	public class DocumentLayout : TileLayout {
		GroupItemsPage groups;
		HeaderPage headers;
		IScrollInfo scrollInfo;
		ViewPanes panes;
		public DocumentLayout(Worksheet worksheet)
			: base(worksheet) {
		}
		public GroupItemsPage Groups {
			get { return groups; }
			set { groups = value; }
		}
		public HeaderPage Headers {
			get { return headers; }
			set { headers = value; }
		}
		public IScrollInfo ScrollInfo {
			get { return scrollInfo; }
			set { scrollInfo = value; }
		}
		public ViewPanes Panes {
			get { return panes; }
			set { panes = value; }
		}
		/// <summary>
		/// Returns the headers page only when one is set and it contains the point, otherwise null;
		/// GetGroups below follows the same rule for the group page.
		/// </summary>
		public HeaderPage GetHeaders(System.Drawing.Point point) {
			if (Headers == null || !Headers.ContainsPoint(point))
				return null;
			return Headers;
		}
		public GroupItemsPage GetGroups(System.Drawing.Point point) {
			if (Groups == null || !Groups.ContainsPoint(point))
				return null;
			return Groups;
		}
		public Rectangle GetAbsoluteBounds(int left, int top, int right, int bottom) {
			return GetAbsoluteBounds(new CellPosition(left, top), new CellPosition(right, bottom));
		}
		public Rectangle GetAbsoluteBounds(CellRange range) {
			return GetAbsoluteBounds(range.TopLeft, range.BottomRight);
		}
		/// <summary>
		/// Merges the range's rectangle over every pane it touches. The first pane with a non-empty
		/// part fixes the left and top, so pane order matters, and later panes only move the right
		/// and bottom. An edge is clipped to the pane's bounds unless the pane's position flags
		/// place it on that side of the view. For example, merged edges of 10, 20, 110 and 70 give
		/// 100 by 50, which the final step grows to 101 by 51. A range that meets no pane returns
		/// Rectangle.Empty.
		/// </summary>
		public Rectangle GetAbsoluteBounds(CellPosition topLeft, CellPosition bottomRight) {
			Rectangle result = Rectangle.Empty;
			foreach (ViewPane pane in Panes) {
				Rectangle paneResult = GetAbsoluteBounds(topLeft, bottomRight, pane);
				if (paneResult.Width > 0 && paneResult.Height > 0) {
					// Right and bottom are recomputed for each contributing pane, so the last
					// non-empty pane in enumeration order decides them.
					int right = pane.Bounds.Right < paneResult.Right && (pane.Position & ViewPanePosition.Right) == 0 ? pane.Bounds.Right : paneResult.Right;
					int bottom = pane.Bounds.Bottom < paneResult.Bottom && (pane.Position & ViewPanePosition.Bottom) == 0 ? pane.Bounds.Bottom : paneResult.Bottom;
					if (result.IsEmpty) {
						int left = pane.Bounds.X > paneResult.X && (pane.Position & ViewPanePosition.Left) == 0 ? pane.Bounds.X : paneResult.X;
						int top = pane.Bounds.Y > paneResult.Y && (pane.Position & ViewPanePosition.Top) == 0 ? pane.Bounds.Y : paneResult.Y;
						result = Rectangle.FromLTRB(left, top, right, bottom);
					}
					else {
						result = new Rectangle(result.X, result.Y, right - result.X, bottom - result.Y);
					}
				}
			}
			// The one-unit growth is skipped for an empty result, so callers can still test
			// IsEmpty instead of getting a 1 by 1 rectangle.
			if (!result.IsEmpty) {
				result.Width += 1;
				result.Height += 1;
			}
			return result;
		}
		public Rectangle GetAbsoluteBounds(int left, int top, int right, int bottom, ViewPane pane) {
			return GetAbsoluteBounds(new CellPosition(left, top), new CellPosition(right, bottom), pane);
		}
		public Rectangle GetAbsoluteBounds(CellRange range, ViewPane pane) {
			return GetAbsoluteBounds(range.TopLeft, range.BottomRight, pane);
		}
		/// <summary>
		/// Returns Empty at once for a pane the range misses. Otherwise the cell indices are
		/// clamped to Panes.Range, the range of the whole pane set rather than this pane's own,
		/// before becoming grid coordinates: the start row and column use the far grid position and
		/// the end ones the near position.
		/// </summary>
		public Rectangle GetAbsoluteBounds(CellPosition topLeft, CellPosition bottomRight, ViewPane pane) {
			if (!pane.Intersects(topLeft, bottomRight))
				return Rectangle.Empty;
			LayoutCoordinate rowStartLayoutPos = GridRows.GetFarGridPosition(Math.Max(topLeft.Row, Panes.Range.TopRowIndex));
			LayoutCoordinate rowEndLayoutPos = GridRows.GetNearGridPosition(Math.Min(bottomRight.Row, Panes.Range.BottomRowIndex));
			LayoutCoordinate colStartLayoutPos = GridColumns.GetFarGridPosition(Math.Max(topLeft.Column, Panes.Range.LeftColumnIndex));
			LayoutCoordinate colEndLayoutPos = GridColumns.GetNearGridPosition(Math.Min(bottomRight.Column, Panes.Range.RightColumnIndex));
			return GetAbsoluteBoundsCore(colStartLayoutPos, rowStartLayoutPos, colEndLayoutPos, rowEndLayoutPos, pane);
		}
	}
}
