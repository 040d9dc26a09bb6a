/*
 * Exports grid lines as border bricks through a BorderExporter, with one line style, color and
 * thickness fixed at construction for all lines.
 */
namespace DevExpress.XtraSpreadsheet.Printing {
	using System.Drawing;
	using DevExpress.Export.Xl;
	using DevExpress.XtraSpreadsheet.Drawing;
	public class CachedGridLineExporter : CachedGridLinePainterBase {
		readonly BorderExporter borderExporter;
		readonly BorderLineBrickBoundsHelper helper;
		Color color;
		int lineThickness;
		XlBorderLineStyle lineStyle;
		public CachedGridLineExporter(BorderExporter borderExporter, BorderLineBrickBoundsHelper helper, XlBorderLineStyle lineStyle, Color color, int lineThickness) {
			this.borderExporter = borderExporter;
			this.helper = helper;
			this.color = color;
			this.lineThickness = lineThickness;
			this.lineStyle = lineStyle;
		}
		/// <summary>
		/// The fixed style, color and thickness are combined with the per-line position and span
		/// from the base painter.
		/// </summary>
		protected override void DrawCore(int linePosition, int start, int end) {
			borderExporter.ExportBorderBrick(lineStyle, color, lineThickness, linePosition, start, end, helper);
		}
	}
}
