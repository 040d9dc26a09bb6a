/*
 * Shared state and helpers for tree modifiers that rewrite merged cells after an insert or remove.
 * A modifier holds the worksheet and notification context, tests tree nodes against the visitor's
 * changing range, and collects results: DeletedRanges from unmerges, ChangedRanges filled by
 * subclasses, and ChangeFlag.
 */
using System.Collections.Generic;
namespace DevExpress.XtraSpreadsheet.Model {
	#region MergedCellCollectionTreeModifierBase
	public abstract class MergedCellCollectionTreeModifierBase<T> where T : CellRange {
		#region Fields
		List<CellRange> deletedRanges;
		List<CellRangePair> changedRanges;
		bool changeFlag = true;
		readonly Worksheet worksheet;
		readonly InsertRemoveRangeNotificationContextBase notificationContext;
		#endregion
		CellPosition GetLocation(DevExpress.XtraSpreadsheet.Utils.Trees.NodeBase node) {
			return new CellPosition(node.ColumnIndex, node.RowIndex);
		}
		CellRange GetRange(DevExpress.XtraSpreadsheet.Utils.Trees.NodeBase node) {
			return new CellRange(worksheet, GetLocation(node), new CellPosition(node.LastColumnIndex, node.LastRowIndex));
		}
		protected MergedCellCollectionTreeModifierBase(Worksheet sheet, InsertRemoveRangeNotificationContextBase notificationContext) {
			this.worksheet = sheet;
			this.notificationContext = notificationContext;
			this.deletedRanges = new List<CellRange>();
			this.changedRanges = new List<CellRangePair>();
			// ChangeFlag starts false for each modifier. Only ChangeItemRange and
			// UnMergeSingleRangeWithoutChecks raise it, and nothing lowers it again.
			this.changeFlag = false;
		}
		#region Properties
		public List<CellRange> DeletedRanges { get { return deletedRanges; } }
		public List<CellRangePair> ChangedRanges { get { return changedRanges; } }
		public bool ChangeFlag { get { return changeFlag; } }
		protected Worksheet Worksheet { get { return worksheet; } }
		protected InsertRemoveRangeNotificationContextBase NotificationContext { get { return notificationContext; } }
		RemovedDefaultRPNVisitor Visitor { get { return notificationContext.Visitor; } }
		#endregion
		/// <summary>
		/// A node needs full modification when it lies wholly inside the changing range, while
		/// NeedModification asks only for overlap.
		/// </summary>
		public bool NeedFullModification(DevExpress.XtraSpreadsheet.Utils.Trees.NodeBase node) {
			return Visitor.GetChangingRange().Includes(GetRange(node));
		}
		public bool NeedModification(DevExpress.XtraSpreadsheet.Utils.Trees.NodeBase node) {
			return Visitor.GetChangingRange().Intersects(GetRange(node));
		}
		/// <summary>
		/// Turns the changing range into a node from its top-left column and row plus its size; a
		/// range 3 columns wide and 4 rows tall gives width 3 and height 4.
		/// </summary>
		public DevExpress.XtraSpreadsheet.Utils.Trees.NodeBase GetGlobalArea() {
			CellRange range = Visitor.GetChangingRange();
			return new DevExpress.XtraSpreadsheet.Utils.Trees.NodeBase(range.TopLeft.Column, range.TopLeft.Row, range.Width, range.Height);
		}
		/// <summary>
		/// Builds a new entry rather than editing the given one. Its box comes from cellRange's
		/// top-left, width and height, and cellRange becomes its item.
		/// </summary>
		protected DevExpress.XtraSpreadsheet.Utils.Trees.Entry<T> ChangeItemRange(DevExpress.XtraSpreadsheet.Utils.Trees.Entry<T> node, T cellRange) {
			changeFlag = true;
			return new DevExpress.XtraSpreadsheet.Utils.Trees.Entry<T>(cellRange.TopLeft.Column, cellRange.TopLeft.Row, cellRange.Width, cellRange.Height, cellRange);
		}
		/// <summary>
		/// Records the range before telling the workbook the merge is about to be removed.
		/// </summary>
		protected void UnMergeSingleRangeWithoutChecks(CellRange item) {
			changeFlag = true;
			deletedRanges.Add(item);
			worksheet.Workbook.InternalAPI.OnBeforeMergedCellsRemoved(worksheet, item);
		}
	}
	#endregion
	#region CellRangePair
	/// <summary>
	/// Old and new position of a merged range, both fixed at construction.
	/// </summary>
	public class CellRangePair {
		public CellRangePair(CellRange oldValue, CellRange newValue) {
			OldValue = oldValue;
			NewValue = newValue;
		}
		public CellRange OldValue { get; private set; }
		public CellRange NewValue { get; private set; }
	}
	#endregion
}
