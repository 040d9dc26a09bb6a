/*
 * Adapts two scroll dimensions to IScrollInfo: x supplies every column value and y every row
 * value. The first and last model indices, current scroll index, maximum index and large change
 * are read through on each access, so the values follow the dimensions rather than a snapshot.
 */
using DevExpress.XtraSpreadsheet.Layout.Engine;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region ScrollInfo
	public class ScrollInfo : IScrollInfo {
		readonly ScrollDimension x;
		readonly ScrollDimension y;
		public ScrollInfo(ScrollDimension x, ScrollDimension y) {
			this.x = x;
			this.y = y;
		}
		#region IScrollInfo Members
		public int ScrollBottomRowModelIndex { get { return y.ScrollLastModelIndex; } }
		public int ScrollRightColumnModelIndex { get { return x.ScrollLastModelIndex; } }
		public int ScrollTopRowModelIndex { get { return y.ScrollFirstModelIndex; } }
		public int ScrollLeftColumnModelIndex { get { return x.ScrollFirstModelIndex; } }
		public int ScrollRowIndex { get { return y.ScrollIndex; } }
		public int ScrollColumnIndex { get { return x.ScrollIndex; } }
		public int MaximumRow { get { return y.MaxScrollIndex; } }
		public int MaximumColumn { get { return x.MaxScrollIndex; } }
		public int LargeChangeRow { get { return y.LargeChange; } }
		public int LargeChangeColumn { get { return x.LargeChange; } }
		#endregion
	}
	#endregion
}
