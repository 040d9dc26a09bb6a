/*
 * A view pane used for printing. Its border bounds are its bounds grown by the padding on every
 * side, so padding 1 turns (0,0,100,50) into (-1,-1,102,52).
 */
using System.Drawing;
using DevExpress.XtraSpreadsheet.Model;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region PrintPane
	public class PrintPane : ViewPane {
		public PrintPane(Rectangle bounds, CellRange range, LayoutPosition topLeft, LayoutPosition bottomRight, ViewPanePosition position)
			: base(bounds, range, topLeft, bottomRight, position) { }
		public override Rectangle GetBorderBounds(int padding) {
			Rectangle result = Bounds;
			result.Inflate(padding, padding);
			return result;
		}
	}
	#endregion
}
