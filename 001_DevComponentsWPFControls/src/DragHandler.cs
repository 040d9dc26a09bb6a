using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Runs one drag from a drag source: it starts the system drag once the mouse has moved far
    /// enough with the button held, carries the data of the item pressed, shows the drag adorner
    /// template when one is attached, and after a drop on another element removes the data from
    /// the source when the source's DropAction is Move. Subclass it to drag other data.
    /// </summary>
    public class DragHandler
    {
        #region Private Variables

        private Point _StartPosition;
        private IDragDropAdorner _DragAdorner;
        private DropHandler _ActiveDropHandler;
        private bool _Dropped;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the drag has ended, by a drop, by a cancel or because it never started.
        /// </summary>
        public event EventHandler DragComplete;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the element that is the source of the drag.
        /// </summary>
        public UIElement DragSource { get; private set; }

        /// <summary>
        /// Gets the element within the drag source that was pressed.
        /// </summary>
        public UIElement OriginalDragSource { get; private set; }

        /// <summary>
        /// Gets the dragged data: by default the item of the drag source's container that was pressed.
        /// </summary>
        public virtual object Data
        {
            get
            {
                ItemsControl itemsControl = DragSource as ItemsControl;
                if (itemsControl == null)
                    return null;
                DependencyObject container = ItemsControl.ContainerFromElement(itemsControl, OriginalDragSource);
                if (container == null)
                    return null;
                object item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                return item == DependencyProperty.UnsetValue ? null : item;
            }
        }

        /// <summary>
        /// Gets or sets the drop handler of the target the mouse is over.
        /// </summary>
        public DropHandler ActiveDropHandler
        {
            get { return _ActiveDropHandler; }
            set
            {
                if (_ActiveDropHandler != null)
                    _ActiveDropHandler.Dropped -= HandleDropped;
                _ActiveDropHandler = value;
                if (_ActiveDropHandler != null)
                    _ActiveDropHandler.Dropped += HandleDropped;
            }
        }

        #endregion

        #region Internal Implementation

        /// <summary>
        /// Returns the handler for a drag from the element: the one attached to it, else the
        /// built-in one for AdvTree, else the default one for any other ItemsControl.
        /// </summary>
        internal static DragHandler GetDragHandlerFor(UIElement dragSource, MouseButtonEventArgs e)
        {
            DragHandler handler = DragDrop.GetDragHandler(dragSource);
            if (handler == null && dragSource is AdvTree)
                handler = new AdvTreeDragHandler();
            if (handler == null && dragSource is ItemsControl)
                handler = new DragHandler();
            if (handler == null)
                return null;

            handler.DragSource = dragSource;
            // A press on text content (a ContentElement) counts as a press on the drag source.
            handler.OriginalDragSource = e.OriginalSource as UIElement ?? dragSource;
            handler._StartPosition = e.GetPosition(dragSource);
            handler._Dropped = false;
            dragSource.PreviewMouseMove += handler.HandlePreviewMouseMove;
            dragSource.PreviewMouseLeftButtonUp += handler.HandlePreviewMouseLeftButtonUp;
            return handler;
        }

        /// <summary>
        /// Removes the dragged data from the source's items after it was dropped elsewhere.
        /// </summary>
        protected virtual void RemoveDataFromSource()
        {
            ItemsControl itemsControl = DragSource as ItemsControl;
            if (itemsControl == null)
                return;
            IList list = itemsControl.ItemsSource as IList ?? itemsControl.Items;
            list.Remove(Data);
        }

        private void HandlePreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                Complete();
                return;
            }
            Vector moved = e.GetPosition(DragSource) - _StartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            object data = Data;
            if (data == null)
            {
                Complete();
                return;
            }
            DragSource.PreviewMouseMove -= HandlePreviewMouseMove;

            DataTemplate template = DragDrop.GetDragAdornerTemplate(DragSource);
            if (template != null)
                _DragAdorner = new TemplatedDragDropAdorner(DragSource, template, data);
            DragSource.QueryContinueDrag += HandleQueryContinueDrag;
            try
            {
                DataObject dataObject = new DataObject(DragDrop.DataFormat.Name, data);
                DragDropEffects allowed = DragDrop.GetDropAction(DragSource) == DropAction.Copy ? DragDropEffects.Copy : DragDropEffects.Move;
                System.Windows.DragDrop.DoDragDrop(DragSource, dataObject, allowed | DragDropEffects.Scroll);
            }
            finally
            {
                DragSource.QueryContinueDrag -= HandleQueryContinueDrag;
                if (ActiveDropHandler != null)
                    ActiveDropHandler.Abort();
                if (_Dropped && DragDrop.GetDropAction(DragSource) == DropAction.Move)
                    RemoveDataFromSource();
                Complete();
            }
        }

        private void HandleQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (_DragAdorner != null)
                _DragAdorner.SetPosition(DragSource.TrueCursorPosition());
        }

        private void HandlePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Complete();
        }

        private void HandleDropped(object sender, EventArgs e)
        {
            // A drop back onto the source moves the data within it; only a drop on another
            // element takes the data away from the source.
            _Dropped = ((DropHandler)sender).DropTarget != DragSource;
        }

        private void Complete()
        {
            DragSource.PreviewMouseMove -= HandlePreviewMouseMove;
            DragSource.PreviewMouseLeftButtonUp -= HandlePreviewMouseLeftButtonUp;
            if (_DragAdorner != null)
            {
                _DragAdorner.Detach();
                _DragAdorner = null;
            }
            EventHandler handler = DragComplete;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
