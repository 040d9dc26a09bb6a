/*
 * Decides whether and where dragged items can land in an AdvTree, draws the insertion adorner and
 * performs the insert or move. CalculateDropData turns a mouse point into a reference node, an
 * insert mode (before, after or into) and an adorner position. GetDropData caches that result, so
 * CanDrop, UpdateAdorner and DoDrop calls with the same point share one calculation.
 * GetDestinationItemsControl maps the result to the node or tree whose list receives the data.
 * Drops whose drag source is this tree move items through MoveDataWithinTree, and drops from any
 * other source insert them.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
  public class AdvTreeDropHandler : ItemsControlDropHandler
  {
    /// <summary>
    /// Hit-test result for one mouse point, with AdornerPosition in tree coordinates.
    /// IsPastLastNode marks a point below the last node while the content is shorter than the
    /// viewport; such a drop appends to the tree's own items.
    /// </summary>
    class DropData
    {
      public Point MousePosition;
      public Point AdornerPosition;
      public InsertionAdornerMode InsertMode;
      public AdvTreeNode ReferenceNode;
      public bool IsPastLastNode;
    }

    /// <summary>
    /// Counts UpdateAdorner calls that reach the mode check in InsertInto mode. After 25 of them
    /// the hovered node expands. An update that reaches the check in another mode resets the count.
    /// </summary>
    private int _HoverCount = 0;
    private DropData _CurrentDropData;
    /// <summary>
    /// Result of the last DoScroll. While it is true, CalculateDropData never picks InsertInto, so
    /// nodes passing under the pointer during auto-scroll are not targeted.
    /// </summary>
    private bool _IsScrolling = false;

    protected AdvTree TreeView
    {
      get { return (AdvTree)DropTarget; }
    }
    /// <summary>
    /// Rejects points above or below the items host panel. Returns false when the destination is
    /// not an AdvTreeNode. Otherwise every dragged item must fit the destination collection's
    /// element type, and for drags from this tree the destination must not be a dragged node or lie
    /// inside one, since that would move a node into its own subtree.
    /// </summary>
    protected internal override bool CanDrop(Point mousePosition)
    {
      if (ItemsControlExtensions.GetItemsHost(TreeView) is Panel panel)
      {
        Point panelMousePosition = TreeView.TranslatePoint(mousePosition, panel);
        if (panelMousePosition.Y < 0 || panelMousePosition.Y > panel.ActualHeight)
          return false;
      }

      DropData dropData = GetDropData(mousePosition);
      AdvTreeNode destinationNode = GetDestinationItemsControl(mousePosition, dropData) as AdvTreeNode;
      if (destinationNode == null)
        return false;

      IEnumerable destinationItemsSource = destinationNode.ItemsSource ?? destinationNode.Items;

      AdvTreeNode sourceNode = null;
      var innerDragHandler = ActiveDragHandler as AdvTreeDragHandler;
      // The descendant check runs only for drags started by an AdvTreeDragHandler in this same
      // tree; drags from elsewhere skip it.
      if (innerDragHandler != null && innerDragHandler.SourceNode.ParentTree == TreeView)
        sourceNode = innerDragHandler.SourceNode;

      if (Data is IEnumerable dataCollection && !(Data is string))
      {
        foreach (var data in dataCollection)
        {
          if (!CanDestinationAcceptData(destinationItemsSource, data))
            return false;

          if (sourceNode != null)
          {
            // Each dragged item is mapped back to its node container so that node's subtree can be
            // tested.
            AdvTreeNode n = sourceNode.ParentTree.ContainerFromItem(data);
            if (IsDestinationDescendentOfSource(destinationNode, n))
              return false;
          }
        }
      }
      else
      {
        if (!CanDestinationAcceptData(destinationItemsSource, Data))
          return false;

        if (IsDestinationDescendentOfSource(destinationNode, sourceNode))
          return false;
      }

      return true;
    }

    protected override void DoDrop(Point mousePosition)
    {
      // When the drop target is the drag source, the items are moved within the tree instead of
      // inserted as copies.
      bool withinTree = DropTarget == ActiveDragHandler.DragSource;

      DropData dropData = GetDropData(mousePosition);
      ItemsControl destinationItems = GetDestinationItemsControl(mousePosition, dropData);
      if (destinationItems == null)
        return;
      int destinationIndex;

      // Example: a reference node at index 3 gives index 3 for InsertBefore and 4 for InsertAfter.
      // InsertInto appends to the node's children, and a past-last drop appends to the tree's root
      // items.
      if (dropData.InsertMode == InsertionAdornerMode.InsertInto)
        destinationIndex = destinationItems.Items.Count;
      else if (!dropData.IsPastLastNode)
      {
        destinationIndex = destinationItems.Items.IndexOf(dropData.ReferenceNode.Item);
        if(dropData.InsertMode==InsertionAdornerMode.InsertAfter)
          destinationIndex++;
      }
      else
        destinationIndex = destinationItems.Items.Count;

      IList destinationList = destinationItems.ItemsSource as IList ?? destinationItems.Items;

      if (withinTree)
      {
        if (Data is IEnumerable dataCollection && !(Data is string))
        {
          foreach (var item in dataCollection.Cast<object>().ToList())
          {
            // Example with [A,B,C,D], where A and B are dropped at index 4. For each of them
            // fromIndex 0 is below 4, so the index is left at 4 and MoveDataWithinTree lowers its
            // own copy to 3. A ends at the end, then B follows it, giving [C,D,A,B]. Items outside
            // this list give -1, and the index then advances so that the next item lands after
            // them.
            int fromIndex = destinationList.IndexOf(item);
            if (fromIndex >= 0 && fromIndex < destinationIndex)
              MoveDataWithinTree(destinationItems, destinationIndex, destinationList, item);
            else
              MoveDataWithinTree(destinationItems, destinationIndex++, destinationList, item);
          }
        }
        else
        {
          MoveDataWithinTree(destinationItems, destinationIndex, destinationList, Data);
        }
      }
      else
      {
        if (Data is IEnumerable dataCollection && !(Data is string))
        {
          // Items from another source are inserted one after another from destinationIndex,
          // keeping their order.
          foreach (var data in dataCollection)
            destinationList.Insert(destinationIndex++, data);
        }
        else
          destinationList.Insert(destinationIndex, Data);
      }
    }

    protected override bool DoScroll(Point mousePosition)
    {
      // Stored so that CalculateDropData can avoid InsertInto while the view is scrolling.
      _IsScrolling = base.DoScroll(mousePosition);
      return _IsScrolling;
    }

    protected override UIElement GetContainerAt(Point position)
    {
      return TreeView.GetNodeAt(position);
    }

    /// <summary>
    /// Finds the item's node and its current parent list, which is the parent node or the tree
    /// itself at root level, and removes the item from there before placing it at the destination.
    /// </summary>
    private void MoveDataWithinTree(ItemsControl destinationItems, int destinationIndex, IList destinationList, object data)
    {
      AdvTreeNode node = TreeView.ContainerFromItem(data);
      ItemsControl fromItemsControl = node.ParentNode;
      if (fromItemsControl == null)
        fromItemsControl = node.ParentTree;
      int fromIndex = fromItemsControl.Items.IndexOf(node.Item);

      // Removing an item ahead of the target in the same list shifts the target down by one.
      // Example: moving B in [A,B,C,D,E] to index 4 (before E) uses 3, which gives [A,C,D,B,E].
      if (fromItemsControl == destinationItems && destinationIndex > fromIndex)
        destinationIndex--;

      bool moved = false;
      // Move is used only when the source and destination are the same bound list. It is found by
      // name through reflection and called with (fromIndex, destinationIndex).
      if (fromItemsControl == destinationItems && fromItemsControl.ItemsSource != null)
      {
        // Use Move as it is more efficient and provides indexes for reordering certain IList implementations
        var moveMethodInfo = destinationList.GetType().GetMethod("Move");
        if (moveMethodInfo != null)
        {
          moveMethodInfo.Invoke(destinationList, new object[] { fromIndex, destinationIndex });
          moved = true;
        }
      }

      if(!moved)
      {
        // Otherwise the item is removed from its own parent's list and inserted into the
        // destination list, which may be a different list.
        IList sourceList = fromItemsControl.ItemsSource as IList ?? fromItemsControl.Items;
        sourceList.RemoveAt(fromIndex);
        destinationList.Insert(destinationIndex, data);
      }
    }

    /// <summary>
    /// Hides the adorner when there is no reference node or its position falls above or below the
    /// tree panel. Otherwise it runs the hover-to-expand count and sizes the adorner.
    /// </summary>
    protected override void UpdateAdorner(Point mousePosition)
    {
      DropData dropData = GetDropData(mousePosition);
      if (dropData.ReferenceNode == null)
      {
        RemoveAdorner();
        return;
      }

      Point adornerPosition = TreeView.TranslatePoint(dropData.AdornerPosition, TreeView.TreePanel);
      if (adornerPosition.Y > TreeView.TreePanel.ActualHeight)
      {
        RemoveAdorner();
        return;
      }
      
      if (adornerPosition.Y < 0)
      {
        RemoveAdorner();
        return;
      }

      if (dropData.InsertMode == InsertionAdornerMode.InsertInto)
      {
        _HoverCount++;
        // After more than 25 consecutive InsertInto updates on the same hover, the node expands,
        // but only if CanUserCollapse is true.
        if (_HoverCount > 25)
        {
          if (dropData.ReferenceNode.CanUserCollapse)
            dropData.ReferenceNode.IsExpanded = true;
        }
      }
      else
        _HoverCount = 0;
      SetAdornerDimensions(dropData, Orientation);
    }

    /// <summary>
    /// A destination counts as inside the source when it is the source node itself or the source
    /// appears among its ParentNode ancestors. A null argument, or nodes in different trees, gives
    /// false.
    /// </summary>
    static bool IsDestinationDescendentOfSource(AdvTreeNode destinationNode, AdvTreeNode sourceNode)
    {
      if (sourceNode == null || destinationNode == null)
        return false;

      if (sourceNode == destinationNode)
        return true;

      if (sourceNode.ParentTree != destinationNode.ParentTree)
        return false;

      for (AdvTreeNode p = destinationNode.ParentNode; p != null; p = p.ParentNode)
      {
        if (p == sourceNode)
          return true;
      }

      return false;
    }

    /// <summary>
    /// When the collection implements IList&lt;T&gt;, the data must be assignable to T; for example
    /// an ObservableCollection&lt;string&gt; rejects an int. A non-generic IList accepts anything,
    /// and any other collection accepts nothing.
    /// </summary>
    static bool CanDestinationAcceptData(IEnumerable destinationCollection, object data)
    {
      bool accepts = true;
      Type dataType = data.GetType();
      Type destCollectionType = destinationCollection.GetType();
      Type genericiListInterface = destCollectionType.GetInterface("IList`1");
      if (genericiListInterface != null)
      {
        Type[] p = genericiListInterface.GetGenericArguments();
        accepts = p[0].IsAssignableFrom(dataType);
      }
      else if (!typeof(IList).IsAssignableFrom(destCollectionType))
        accepts = false;
      return accepts;
    }

    /// <summary>
    /// Holds one cached result, reused only when the point is exactly equal to the cached one.
    /// </summary>
    private DropData GetDropData(Point mousePosition)
    {
      if (_CurrentDropData != null && _CurrentDropData.MousePosition == mousePosition)
        return _CurrentDropData;

      _CurrentDropData = CalculateDropData(mousePosition);
      return _CurrentDropData;
    }

    /// <summary>
    /// InsertInto targets the node itself, and before or after targets the node's parent node.
    /// Root-level nodes (ParentNode null), past-last drops and a missing reference node fall back
    /// to the tree.
    /// </summary>
    private ItemsControl GetDestinationItemsControl(Point mousePosition, DropData dropData)
    {
      AdvTreeNode node = dropData.ReferenceNode;
      ItemsControl destintationItems = null;

      if (dropData.ReferenceNode != null)
      {
        if (dropData.InsertMode == InsertionAdornerMode.InsertInto)
          destintationItems = node;
        else if (!dropData.IsPastLastNode)
          destintationItems = node.ParentNode;
      }
      if (destintationItems == null)
        destintationItems = (DropTarget as AdvTree);

      return destintationItems;
    }

    private DropData CalculateDropData(Point mousePosition)
    {
      AdvTree treeView = DropTarget as AdvTree;
      DropData dropData = new DropData();
      dropData.MousePosition = mousePosition;
      dropData.ReferenceNode = treeView.GetNodeAt(mousePosition);

      // No node is under the point. When the content is shorter than the viewport and the point is
      // below the top, the last node is used and flagged past-last. Otherwise the node at the
      // floored ViewportHeight plus VerticalOffset is used.
      if (dropData.ReferenceNode == null && treeView.Items.Count > 0)
      {
        VirtualizingTreePanel panel = treeView.TreePanel;
        if (panel != null)
        {
          // Check if this is last entry
          if(mousePosition.Y>0 && panel.ExtentHeight>0 && panel.ExtentHeight<panel.ViewportHeight)
          {
            dropData.ReferenceNode = treeView.GetNodeAt((int)System.Math.Floor(panel.ExtentHeight)-1, false);
            dropData.IsPastLastNode = true;
          }
          else
            dropData.ReferenceNode = treeView.GetNodeAt((int)System.Math.Floor(panel.ViewportHeight+panel.VerticalOffset), false);
        }
      }

      if (dropData.ReferenceNode == null)
        return dropData;

      Point referenceNodePoint = dropData.ReferenceNode.TranslatePoint(new Point(), treeView);
      // The X of the first node is taken so that a past-last adorner starts at root indentation
      // instead of the last node's indent.
      if (dropData.IsPastLastNode) // First item so that position diplays properly
      {
        AdvTreeNode firstItem = treeView.GetNodeAt(0, false);
        var firstItemPoint = firstItem.TranslatePoint(new Point(), treeView);
        referenceNodePoint.X = firstItemPoint.X;
      }

      // Example: a header at Y=100 with height 20 gives InsertInto for 106<Y<114 when the node is
      // collapsed and has children. Outside that band, Y<110 gives InsertBefore and any other Y
      // gives InsertAfter.
      const int droppingInEdgeArea = 6;

      if (Orientation == Orientation.Vertical)
      {
        if (!_IsScrolling && dropData.ReferenceNode.HasItems && !dropData.ReferenceNode.IsExpanded &&
            mousePosition.Y > referenceNodePoint.Y + droppingInEdgeArea && mousePosition.Y < referenceNodePoint.Y + dropData.ReferenceNode.HeaderHeight - droppingInEdgeArea)
        {
          dropData.InsertMode = InsertionAdornerMode.InsertInto;
        }
        else if (mousePosition.Y < referenceNodePoint.Y + dropData.ReferenceNode.HeaderHeight / 2)
          dropData.InsertMode = InsertionAdornerMode.InsertBefore;
        else
        {
          dropData.InsertMode = InsertionAdornerMode.InsertAfter;
          // After an expanded node with children, the next node by the tree's index becomes the
          // reference with InsertBefore, so the drop lands at that node's position and parent.
          if (dropData.ReferenceNode.HasItems && dropData.ReferenceNode.IsExpanded)
          {
            // Try and find a usable sibling
            AdvTreeNode n = GetNextNode(dropData.ReferenceNode);
            if (n != null)
            {
              dropData.ReferenceNode = n;
              dropData.InsertMode = InsertionAdornerMode.InsertBefore;
              referenceNodePoint = dropData.ReferenceNode.TranslatePoint(new Point(), treeView);
            }
          }
          // Only a true InsertAfter moves the adorner to the bottom edge of the reference header.
          if(dropData.InsertMode== InsertionAdornerMode.InsertAfter)
            referenceNodePoint.Y = referenceNodePoint.Y + dropData.ReferenceNode.HeaderHeight;
        }
      }
      else
      {
        // In horizontal orientation every drop is InsertAfter.
        dropData.InsertMode = InsertionAdornerMode.InsertAfter;
      }

      dropData.AdornerPosition = referenceNodePoint;
      return dropData;
    }

    private static AdvTreeNode GetNextNode(AdvTreeNode node)
    {
      int index = node.ParentTree.IndexOf(node);
      node = node.ParentTree.GetNodeAt(index + 1, false);
      return node;
    }

    private static AdvTreeNode GetPreviousNode(AdvTreeNode node)
    {
      int index = node.ParentTree.IndexOf(node);
      node = node.ParentTree.GetNodeAt(index - 1, false);
      return node;
    }

    /// <summary>
    /// An adorner that is not an InsertionAdorner is only positioned. Otherwise the mode, height,
    /// line caps and width are set from the drop data.
    /// </summary>
    private void SetAdornerDimensions(DropData dropData, Orientation orientation)
    {
      InsertionAdorner adorner = DropAdorner as InsertionAdorner;
      if (adorner == null)
      {
        if (DropAdorner != null)
          DropAdorner.SetPosition(dropData.AdornerPosition);
        return;
      }

      adorner.Mode = dropData.InsertMode;

      Point p = dropData.AdornerPosition;
      AdvTreeNode referenceNode = dropData.ReferenceNode;

      if (orientation == Orientation.Vertical)
      {
        if (adorner.Mode == InsertionAdornerMode.InsertInto)
          adorner.Height = referenceNode.HeaderHeight;

        if (p.X < 0) // if inserting in before the root node and its off the ItemsControl, don't show the symbol
        {
          p.X = 0;
          adorner.LineCapPosition = InsertionAdornerLineCapPosition.End;
        }
        else
          adorner.LineCapPosition = InsertionAdornerLineCapPosition.Both;

        VirtualizingTreePanel p1 = TreeView.TreePanel;
        if (p1 != null)
        {
          Point p1Position = p1.TranslatePoint(new Point(0, 0), DropTarget);

          // Full selection box: the line runs from the adorner's X to the viewport's right edge.
          // Example: ViewportWidth 300, X 40 and panel offset 2 give 262.
          if (TreeView.SelectionBoxType == AdvTreeSelectionBoxType.Full)
          {
            adorner.Width = p1.ViewportWidth - p.X + p1Position.X;
          }
          else if (dropData.ReferenceNode != null)
          {
            // Calculate proper width for the adorner based on selection mode
            AdvTreeNode propertyReferenceNode = null; // Proper node to use for width calculation
            // The width follows the wider selection box of the reference node and its neighbour on
            // the side of the line. InsertInto has no neighbour.
            if (dropData.InsertMode == InsertionAdornerMode.InsertBefore)
              propertyReferenceNode = GetPreviousNode(dropData.ReferenceNode);
            else if (dropData.InsertMode == InsertionAdornerMode.InsertAfter)
              propertyReferenceNode = GetNextNode(dropData.ReferenceNode);

            FrameworkElement widthReferenceElement = null;
            if (propertyReferenceNode != null && propertyReferenceNode.SelectionBoxContainer != null && dropData.ReferenceNode.SelectionBoxContainer != null)
            {
              Size selectionBoxMaxSize = propertyReferenceNode.SelectionBoxContainer.RenderSize;
              if (selectionBoxMaxSize.Width > dropData.ReferenceNode.SelectionBoxContainer.RenderSize.Width)
                widthReferenceElement = propertyReferenceNode.SelectionBoxContainer;
              else
                widthReferenceElement = dropData.ReferenceNode.SelectionBoxContainer;
            }
            else if (dropData.ReferenceNode.SelectionBoxContainer != null)
            {
              widthReferenceElement = dropData.ReferenceNode.SelectionBoxContainer;
            }
            else
              widthReferenceElement = dropData.ReferenceNode;

            var nodePosition = dropData.ReferenceNode.TranslatePoint(new Point(), widthReferenceElement);
            double width = widthReferenceElement.RenderSize.Width - nodePosition.X;
            // A line that would pass the panel's right edge is clamped to the viewport's edge.
            if (p.X + width > p1.ActualWidth)
              width = p1.ViewportWidth - p.X + p1Position.X;
            
            adorner.Width = width;
          }

          // When content extends past the right edge of the view, the end cap is dropped: Both
          // becomes Start, and End becomes None.
          if (p1.ExtentWidth > p1.ViewportWidth + p1.HorizontalOffset)
            adorner.LineCapPosition = adorner.LineCapPosition == InsertionAdornerLineCapPosition.Both ? InsertionAdornerLineCapPosition.Start : InsertionAdornerLineCapPosition.None;
        }
      }

      adorner.SetPosition(p);
    }
  }
}
