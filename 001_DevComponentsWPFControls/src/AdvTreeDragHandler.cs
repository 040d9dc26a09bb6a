/*
 * Supplies the drag payload for an AdvTree node and removes it from its source tree when the drop
 * is a move. Data is computed once, on first read, from the node that contains OriginalDragSource.
 * It is the whole SelectedItems collection when extended selection holds more than one item, and
 * otherwise that node's Item. GetData also sets SourceNode, so SourceNode stays null until Data
 * has been read.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
  public class AdvTreeDragHandler : DragHandler
  {
    private object _Data;

    public override object Data
    {
      get
      {
        if (_Data == null)
          _Data = GetData();
        return _Data;
      }
    }

    public AdvTreeNode SourceNode { get; private set; }

    protected override void RemoveDataFromSource()
    {
      AdvTreeNode originalDragSourceNode = OriginalDragSource.GetVisualParent<AdvTreeNode>();

      ItemsControl ownerItemsControl = originalDragSourceNode.ParentNode;
      if (ownerItemsControl == null)
        ownerItemsControl = originalDragSourceNode.ParentTree;

      var list = ownerItemsControl.ItemsSource as IList;
      if (list == null)
        list = ownerItemsControl.Items;

      // A string is IEnumerable, so it is excluded here and removed as one item. A multi-item
      // payload is copied with ToList before the loop, so removing nodes does not change the
      // sequence being enumerated.
      if (Data is IEnumerable dataCollection && !(Data is string))
      {
        foreach (var d in dataCollection.Cast<object>().ToList())
        {
          AdvTreeNode n = originalDragSourceNode.ParentTree.ContainerFromItem(d);
          if (n != null)
            originalDragSourceNode.ParentTree.Remove(n);
        }
      }
      else
        list.Remove(Data);
    }
    
    private object GetData()
    {
      SourceNode = OriginalDragSource.GetVisualParent<AdvTreeNode>();
      if (SourceNode != null)
      {
        if (SourceNode.ParentTree.SelectionMode == System.Windows.Controls.SelectionMode.Extended && SourceNode.ParentTree.SelectedItems.Count > 1)
          return SourceNode.ParentTree.SelectedItems;
        return SourceNode.Item;
      }
      return null;
    }
  }
}
