/*
 * Holds the text, bounds, colour, string format and hyperlink used to paint one cell's text.
 */
using System.Drawing;
using DevExpress.XtraSpreadsheet.Model;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region LayoutCellTextFormat
	public class LayoutCellTextFormat {
		public Rectangle TextBounds { get; set; }
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public StringFormat StringFormat { get; set; }
		public ModelHyperlink Hyperlink { get; set; }
		/// <summary>
		/// Shallow copy: the clone shares the same StringFormat object, so a change to its flags
		/// shows in both copies.
		/// </summary>
		public LayoutCellTextFormat Clone() {
			LayoutCellTextFormat result = new LayoutCellTextFormat();
			result.TextBounds = this.TextBounds;
			result.Text = this.Text;
			result.TextColor = this.TextColor;
			result.StringFormat = this.StringFormat;
			result.Hyperlink = Hyperlink;
			return result;
		}
	}
	#endregion
}
