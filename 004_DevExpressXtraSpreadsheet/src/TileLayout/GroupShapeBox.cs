/*
 * Drawing box for a group shape, built from bounds and an image. GroupShape is null when the
 * wrapped drawing is not a GroupShape, and Visit calls the visitor's overload for this type.
 */
using DevExpress.XtraSpreadsheet.Layout.Engine;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Office.Utils;
using DevExpress.XtraSpreadsheet.Model;
using DevExpress.Office.Model;
using DevExpress.Office.Layout;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region GroupShapeBox
	public class GroupShapeBox : DrawingBox {
		public GroupShapeBox(GroupShape groupShape, Rectangle bounds, Image image)
			: base(groupShape, bounds, image) { }
		public GroupShape GroupShape { get { return Drawing as GroupShape; } }
		public override void Visit(IDrawingBoxVisitor visitor) {
			visitor.Visit(this);
		}
	}
	#endregion
}
