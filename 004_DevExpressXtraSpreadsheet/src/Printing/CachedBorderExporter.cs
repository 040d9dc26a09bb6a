/*
 * Turns cell border segments into printable border bricks by passing each segment the base painter
 * draws to a shared BorderExporter, together with a helper it was given. The same BorderExporter
 * also serves as the skin color provider, so colors are resolved by the same object that emits the
 * bricks.
 */
namespace DevExpress.XtraSpreadsheet.Printing {
	using System.Drawing;
	using DevExpress.Export.Xl;
	using DevExpress.XtraSpreadsheet.Drawing;
	using DevExpress.XtraSpreadsheet.Model;
	using DevExpress.XtraSpreadsheet.TileLayout;
	public class CachedBorderExporter : CachedBorderPainterBase {
		readonly BorderExporter borderExporter;
		private readonly BorderLineBrickBoundsHelper helper;
		public CachedBorderExporter(DocumentModel documentModel, TileLayout layout, BorderExporter borderExporter, BorderLineBrickBoundsHelper helper)
			: base(documentModel, layout) {
			this.borderExporter = borderExporter;
			this.helper = helper;
		}
		/// <summary>
		/// The BorderExporter instance is returned as the color provider, which requires it to
		/// implement IDocumentModelSkinColorProvider.
		/// </summary>
		protected override IDocumentModelSkinColorProvider SkinColorProvider { get { return borderExporter; } }
		protected override void DrawCore(XlBorderLineStyle lineStyle, Color color, int lineThickness, int linePosition, int start, int end) {
			// Every segment, whatever its style, goes through the one exporter call with the
			// stored helper.
			borderExporter.ExportBorderBrick(lineStyle, color, lineThickness, linePosition, start, end, helper);
		}
	}
}
