/*
 * Attached properties that make elements drag sources or drop targets, plus slots for custom
 * handlers and adorner templates. One static _DragHandler holds the drag in progress. A left
 * mouse-down on a source creates it through DragHandler.GetDragHandlerFor, unless a drag already
 * exists or another element holds mouse capture, and its DragComplete event clears it.
 * PreviewDragEnter on a target selects, keeps or replaces the DropHandler that is active for that
 * drag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
  public static class DragDrop
  {
    // This data format tags the object as having originated from an object tree.
    internal static DataFormat DataFormat = DataFormats.GetDataFormat("DevComponentsDragDropDataFormat12252010");

    /// <summary>
    /// Shared by every element, so only one drag can be in progress at a time.
    /// </summary>
    private static DragHandler _DragHandler;

    public static readonly RoutedEvent DroppingEvent = EventManager.RegisterRoutedEvent("Dropping", RoutingStrategy.Bubble, typeof(DragDropEventHandler), typeof(DragDrop));
    public static readonly RoutedEvent DroppedEvent = EventManager.RegisterRoutedEvent("Dropped", RoutingStrategy.Bubble, typeof(DragDropEventHandler), typeof(DragDrop));
    
    public static DropAction GetDropAction(DependencyObject obj)
    {
      return (DropAction)obj.GetValue(DropActionProperty);
    }

    public static void SetDropAction(DependencyObject obj, DropAction value)
    {
      obj.SetValue(DropActionProperty, value);
    }
    /// <summary>
    /// Defaults to Move when an element sets no value.
    /// </summary>
    public static readonly DependencyProperty DropActionProperty =
      DependencyProperty.RegisterAttached("DropAction", typeof(DropAction), typeof(DragDrop), new PropertyMetadata(DropAction.Move));

    public static bool GetIsDragSource(UIElement obj)
    {
      return (bool)obj.GetValue(IsDragSourceProperty);
    }
    public static void SetIsDragSource(UIElement obj, bool value)
    {
      obj.SetValue(IsDragSourceProperty, value);
    }
    /// <summary>
    /// The handler is added with handledEventsToo set to true, so mouse-downs already handled by
    /// child controls still start a drag. Setting false removes it by an equal delegate for the
    /// same static method.
    /// </summary>
    public static readonly DependencyProperty IsDragSourceProperty =
      DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
      new PropertyMetadata(false, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
      {
        UIElement owner = (UIElement)s;
        bool value = (bool)e.NewValue;
        if (value)
          owner.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(DragSource_MouseLeftButtonDown), true);
        else
          owner.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(DragSource_MouseLeftButtonDown));
      }));

    public static bool GetIsDropTarget(UIElement obj)
    {
      return (bool)obj.GetValue(IsDropTargetProperty);
    }

    public static void SetIsDropTarget(UIElement obj, bool value)
    {
      obj.SetValue(IsDropTargetProperty, value);
    }

    /// <summary>
    /// Setting true also sets AllowDrop. Setting false removes the PreviewDragEnter handler but
    /// leaves AllowDrop as it is.
    /// </summary>
    public static readonly DependencyProperty IsDropTargetProperty =
      DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
      new UIPropertyMetadata(false, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
      {
        UIElement owner = (UIElement)s;
        bool value = (bool)e.NewValue;
        if (value)
        {
          owner.AllowDrop = true;
          owner.PreviewDragEnter += new DragEventHandler(DropTarget_DragEnter);
        }
        else
        {
          owner.PreviewDragEnter -= new DragEventHandler(DropTarget_DragEnter);
        }
      }));

    public static readonly DependencyProperty DragAdornerTemplateProperty =
      DependencyProperty.RegisterAttached("DragAdornerTemplate", typeof(DataTemplate), typeof(DragDrop));

    public static readonly DependencyProperty DropAdornerTemplateProperty =
      DependencyProperty.RegisterAttached("DropAdornerTemplate", typeof(DataTemplate), typeof(DragDrop));

    public static readonly DependencyProperty DragHandlerProperty =
      DependencyProperty.RegisterAttached("DragHandler", typeof(DragHandler), typeof(DragDrop));
    
    public static readonly DependencyProperty DropHandlerProperty =
      DependencyProperty.RegisterAttached("DropHandler", typeof(DropHandler), typeof(DragDrop));

    public static DataTemplate GetDragAdornerTemplate(DependencyObject obj)
    {
      return (DataTemplate)obj.GetValue(DragAdornerTemplateProperty);
    }

    public static void SetDragAdornerTemplate(DependencyObject obj, DataTemplate value)
    {
      obj.SetValue(DragAdornerTemplateProperty, value);
    }

    public static DataTemplate GetDropAdornerTemplate(DependencyObject obj)
    {
      return (DataTemplate)obj.GetValue(DropAdornerTemplateProperty);
    }

    public static void SetDropAdornerTemplate(DependencyObject obj, DataTemplate value)
    {
      obj.SetValue(DropAdornerTemplateProperty, value);
    }

    public static DragHandler GetDragHandler(DependencyObject obj)
    {
      return (DragHandler)obj.GetValue(DragHandlerProperty);
    }

    public static void SetDragHandler(DependencyObject obj, DragHandler value)
    {
      obj.SetValue(DragHandlerProperty, value);
    }

    public static DropHandler GetDropHandler(DependencyObject obj)
    {
      return (DropHandler)obj.GetValue(DropHandlerProperty);
    }

    public static void SetDropHandler(DependencyObject obj, DropHandler value)
    {
      obj.SetValue(DropHandlerProperty, value);
    }

    /// <summary>
    /// Does nothing when no drag is active, or when the event source is an ancestor of the drag
    /// source other than the source itself. Otherwise it marks the event handled.
    /// </summary>
    private static void DropTarget_DragEnter(object sender, System.Windows.DragEventArgs e)
    {
      if (_DragHandler == null)
        return;
      if (_DragHandler.DragSource != e.Source && _DragHandler.DragSource.IsDescendantOf(e.Source as DependencyObject))
        return;

      e.Handled = true;

      if (_DragHandler.ActiveDropHandler != null)
      {
        // Entering the current target again keeps its handler.
        if (_DragHandler.ActiveDropHandler.DropTarget == e.Source)
        {
          return;
        }

        // A handler for a new target replaces the active one only if it can drop at the current
        // cursor position; the old one is aborted first.
        DropHandler dropHandler = DropHandler.GetDropHandlerFor(sender as UIElement, _DragHandler);

        if (dropHandler != null && dropHandler.CanDrop(dropHandler.DropTarget.TrueCursorPosition()))
        {
          _DragHandler.ActiveDropHandler.Abort();
          _DragHandler.ActiveDropHandler = dropHandler;
        }
      }
      else
      {
        // First target of this drag: when no handler is found, the drag effects become None.
        _DragHandler.ActiveDropHandler = DropHandler.GetDropHandlerFor(sender as UIElement, _DragHandler);

        if (_DragHandler.ActiveDropHandler == null)
          e.Effects = DragDropEffects.None;
      }
    }

    /// <summary>
    /// Starts a drag only when none is active and the mouse is uncaptured or captured by this same
    /// element.
    /// </summary>
    private static void DragSource_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (_DragHandler == null)
      {
        if (Mouse.Captured == null || Mouse.Captured == sender)
        {
          _DragHandler = DragHandler.GetDragHandlerFor(sender as UIElement, e);

          if (_DragHandler != null)
          {
            // Clearing the shared handler on completion lets the next mouse-down start a new drag.
            _DragHandler.DragComplete += delegate
            {
              _DragHandler = null;
            };
          }
        }
      }
    }
  }
}
