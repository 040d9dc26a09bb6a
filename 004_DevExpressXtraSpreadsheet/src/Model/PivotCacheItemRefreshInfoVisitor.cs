/*
 * Visitor over four pivot cache refresh-info kinds, with one Visit overload for each. C# picks the
 * overload at compile time from the argument's static type, so a caller must pass the concrete
 * info type.
 */
#region Using Directives


#endregion

namespace DevExpress.XtraSpreadsheet.Model {
	#region PivotCacheItemRefreshInfoVisitor
	public interface PivotCacheItemRefreshInfoVisitor {
		void Visit(PivotCacheExistingItemRefreshInfo info);
		void Visit(PivotCacheRemovedItemRefreshInfo info);
		void Visit(PivotCacheUngroupItemRefreshInfo info);
		void Visit(PivotCacheGroupItemRefreshInfo info);
	} 
	#endregion
}
