/*
 * Adjusts each merged-cell entry of the worksheet's 2D tree when cells are inserted. A merge that
 * the insertion requires unmerging is removed and dropped, and every other merge is moved by the
 * context's visitor.
 */
using DevExpress.XtraSpreadsheet.Utils.Trees;
namespace DevExpress.XtraSpreadsheet.Model {
	#region MergedCellCollectionInsertTreeModifier
	public class MergedCellCollectionInsertTreeModifier : MergedCellCollectionTreeModifierBase<CellRange>, IRTree2DModifier<CellRange> {
		public MergedCellCollectionInsertTreeModifier(Worksheet sheet, InsertRangeNotificationContext notificationContext) : base(sheet, notificationContext) { }
		protected InsertRangeNotificationContext NotificationContext { get { return (InsertRangeNotificationContext)base.NotificationContext; } }
		#region IRTree2DModifier<CellRange> Members
		Entry<CellRange> IRTree2DModifier<CellRange>.ModifyNode(Entry<CellRange> node)
		{
			CellRange nodeRange = new CellRange(this.Worksheet, new CellPosition(node.ColumnIndex, node.RowIndex), new CellPosition(node.LastColumnIndex, node.LastRowIndex));
			InsertCellMode insertMode = NotificationContext.Mode;
			// Returns null in place of an entry for an unmerged range. Otherwise a new entry is
			// always built, so ChangeFlag is raised even when the visitor leaves the range where
			// it was.
			if (MergedCellCollection.NeedUnmergedCellOnRangeInsert(NotificationContext.Range, nodeRange, insertMode)) {
				UnMergeSingleRangeWithoutChecks(nodeRange);
				return null;
			}
			else
				return ChangeItemRange(node, NotificationContext.Visitor.ProcessCellRange(nodeRange.Clone()) as CellRange);
		}
		#endregion
	}
	#endregion
}
