/*
 * Pairs a page header/footer layout with the rectangle it occupies. The constructor sets both
 * values, and the read-only properties return them as given.
 */
using DevExpress.XtraSpreadsheet.PrintLayoutEngine;
using System.Drawing;
using DevExpress.Office.Utils;

namespace DevExpress.XtraSpreadsheet.Printing {
	public class HeaderFooterInfo {
		PageHeaderFooterLayout headerFooterLayout;
		Rectangle headerFooterBounds;
		public PageHeaderFooterLayout HeaderFooterLayout { get { return headerFooterLayout; } }
		public Rectangle HeaderFooterBounds { get { return headerFooterBounds; } }
		public HeaderFooterInfo(PageHeaderFooterLayout headerFooterLayout, Rectangle headerFooterBounds) {
			this.headerFooterLayout = headerFooterLayout;
			this.headerFooterBounds = headerFooterBounds;
		}
	}
}
