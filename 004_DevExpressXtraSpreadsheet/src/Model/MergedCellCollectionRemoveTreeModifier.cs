/*
 * Adjusts each merged-cell entry of the worksheet's 2D tree when cells are removed. Ranges that
 * the removal deletes or requires unmerging are unmerged, and the rest are shifted by the visitor,
 * with each range that moves recorded as an old/new pair.
 */
using DevExpress.XtraSpreadsheet.Utils.Trees;
namespace DevExpress.XtraSpreadsheet.Model {
	#region MergedCellCollectionRemoveTreeModifier
	public class MergedCellCollectionRemoveTreeModifier : MergedCellCollectionTreeModifierBase<CellRange>, IRTree2DModifier<CellRange> {
		public MergedCellCollectionRemoveTreeModifier(Worksheet sheet, RemoveRangeNotificationContext notificationContext) : base(sheet, notificationContext) { }
		protected RemoveRangeNotificationContext NotificationContext { get { return (RemoveRangeNotificationContext)base.NotificationContext; } }
		#region IRTree2DModifier<CellRange> Members
		Entry<CellRange> IRTree2DModifier<CellRange>.ModifyNode(Entry<CellRange> node)
		{
			CellRange changingRange = this.NotificationContext.Range;
			CellRange nodeRange = new CellRange(this.Worksheet, new CellPosition(node.ColumnIndex, node.RowIndex), new CellPosition(node.LastColumnIndex, node.LastRowIndex));
			RemoveCellMode removeMode = this.NotificationContext.Mode;
			// A merge lying wholly inside the removed range is unmerged without consulting
			// NeedUnmergedCellOnRangeRemove.
			if (changingRange.Includes(nodeRange) || MergedCellCollection.NeedUnmergedCellOnRangeRemove(changingRange, nodeRange, removeMode)) {
				this.UnMergeSingleRangeWithoutChecks(nodeRange);
				return null;
			}
			else {
				CellRange newNode = (NotificationContext.Visitor.ProcessCellRange(nodeRange.Clone())) as CellRange;
				// Only a moved range gets a pair and a new entry; an unmoved one returns the
				// original node and leaves ChangeFlag alone.
				if (!newNode.EqualsPosition(nodeRange)) {
					ChangedRanges.Add(new CellRangePair(nodeRange, newNode));
					return this.ChangeItemRange(node, newNode);
				}
				else
					return node;
			}
		}
		#endregion
	}
	#endregion
}
