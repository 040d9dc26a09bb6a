using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Visual Tree Helper extensions
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Gets the root of the visual tree, starting with the descendent
        /// </summary>
        /// <param name="descendent">Child element</param>
        /// <returns>The topmost ancestor of the specified element</returns>
        public static DependencyObject GetVisualRoot(this DependencyObject descendent)
        {
            // With no parent, the element itself is returned as its own root.
            DependencyObject testObject = descendent;
            DependencyObject result = descendent;
            while ((testObject = VisualTreeHelper.GetParent(testObject)) != null) result = testObject;
            return result;
        }

        /// <summary>
        /// Returns true if the element has the visual parent within its visual tree.
        /// </summary>
        /// <param name="element">Child element</param>
        /// <param name="visualParent">Visual parent</param>
        /// <returns></returns>
        public static bool IsVisualDescendentOf(this UIElement element, UIElement visualParent)
        {
            if (element == null) return false;

            // Starts at the parent, so an element is never counted as its own descendant.
            DependencyObject reference = VisualTreeHelper.GetParent(element);
            while (reference != null)
            {
                if (reference == visualParent) return true;
                reference = VisualTreeHelper.GetParent(reference);
            }
            return false;
        }

        /// <summary>
        /// Gets the next visual parent of the specified type.
        /// </summary>
        /// <typeparam name="T">Requested type.</typeparam>
        /// <param name="descendent">Child element.</param>
        /// <param name="condition">Function which allows selection of the ancestor using the ancestor instance as a parameter. Default value selects the first visual ancestor of the specified type.</param>
        /// <param name="includeLogicals">Indicates if the search should include Logical parent elements</param>
        /// <returns>The first visual, or logical parent if suppressed, of the requested type.</returns>
        public static T GetVisualParent<T>(this DependencyObject descendent, Func<T, bool> condition = null, bool includeLogicals = true) where T : class
        {
            // A null start returns null instead of letting VisualTreeHelper throw.
            if (descendent == null) return default(T);
            DependencyObject parent = VisualTreeHelper.GetParent(descendent);
            while (parent != null)
            {
                T elementAsT = parent as T;
                if (elementAsT != null)
                {
                    if (condition == null || condition(elementAsT)) return elementAsT;
                }

                // The visual parent is preferred. The logical parent is used only when the visual
                // chain ends, which lets the search cross into popups and other separate visual
                // trees.
                DependencyObject next = VisualTreeHelper.GetParent(parent);
                if (next == null)
                {
                    if (includeLogicals)
                    {
                        next = LogicalTreeHelper.GetParent(parent);
                    }
                }
                parent = next;
            }
            return default(T);
        }

        /// <summary>
        /// Gets the first child of the specified type of the passed dependency object in the visual tree.
        /// </summary>
        /// <typeparam name="T">Type of the dependency object.</typeparam>
        /// <param name="root">Root dependency object to get children of.</param>
        /// <returns>The first matching object.</returns>
        public static T GetFirstDescendent<T>(this DependencyObject root)
            where T : DependencyObject
        {
            return root.GetVisuals<T>().FirstOrDefault();
        }

        /// <summary>
        /// Gets all descendent elements of the specified type of a dependency object in the visual tree.
        /// </summary>
        /// <typeparam name="T">Type of the desired dependency object.</typeparam>
        /// <param name="root">Root visual to retrieve elements from.</param>
        /// <returns>Enumeration of the requested visual.</returns>
        public static IEnumerable<T> GetVisuals<T>(this DependencyObject root)
            where T : DependencyObject
        {
            // Walks breadth first, one generation per pass, so nearer descendants are yielded
            // before deeper ones. The loop ends when a generation has no children. Each pass
            // re-enumerates the lazy chain, so the cost grows with depth.
            IEnumerable<DependencyObject> children = root.GetVisualChildren();
            while (children.Count() > 0)
            {
                foreach (DependencyObject child in children)
                {
                    if (child is T)
                        yield return child as T;
                }

                // Replaces the current generation with the concatenated children of every element
                // in it. The element at the root itself is never yielded.
                children = children.GetVisualChildren();
            }
        }

        static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                yield return VisualTreeHelper.GetChild(parent, i);
            }
        }

        /// <summary>
        /// Joins the children of every parent lazily. Nothing is read from the tree until the
        /// result is enumerated, so changes to the tree in between are seen.
        /// </summary>
        static IEnumerable<DependencyObject> GetVisualChildren(this IEnumerable<DependencyObject> parents)
        {
            IEnumerable<DependencyObject> next = Enumerable.Empty<DependencyObject>();
            foreach (DependencyObject parent in parents)
            {
                IEnumerable<DependencyObject> children = parent.GetVisualChildren();
                if (children != null)
                    next = next.Concat(children);
            }
            return next;
        }
    }

    #region Dependency Property Extensions

    /// <summary>
    /// Provides extension methods for DependencyObject and DependencyProperty.
    /// </summary>
    public static class DependencyExtensions
    {
        /// <summary>
        /// Gets a value indicating whether the dependency property is still set to default value.
        /// </summary>
        /// <param name="dp">Dependency property.</param>
        /// <param name="targetObject">Target dependency object.</param>
        /// <returns>True if the property is default; otherwise false.</returns>
        public static bool IsDefaultValue(this DependencyProperty dp, DependencyObject targetObject)
        {
            var valueSource = DependencyPropertyHelper.GetValueSource(targetObject, dp);
            return valueSource.BaseValueSource == BaseValueSource.Default;
        }

        /// <summary>
        /// Gets value indicating if the local value of the dependency property is unset.
        /// </summary>
        /// <param name="dp">Dependency property.</param>
        /// <param name="target">Target dependency object.</param>
        /// <param name="isUnsetOnlyIfIsDefault">When true, UnsetValue is only recognized if local value is also set to default state. By default this value is true.</param>
        /// <returns>True if value is unset; otherwise false.</returns>
        public static bool IsUnsetValue(this DependencyProperty dp, DependencyObject target, bool isUnsetOnlyIfIsDefault = true)
        {
            // ReadLocalValue returns UnsetValue when no local value exists. A value from a style,
            // trigger or inheritance still counts as unset at this stage.
            bool valueIsUnset = (target.ReadLocalValue(dp) == DependencyProperty.UnsetValue);
            if (isUnsetOnlyIfIsDefault && valueIsUnset)
            {
                // With the stricter check, unset holds only if the effective value also comes from
                // the property metadata default. A styled or inherited value therefore returns
                // false.
                valueIsUnset = dp.IsDefaultValue(target);
            }
            return valueIsUnset;
        }
    }

    #endregion
    #region Binding extensions

    /// <summary>
    /// Provides extensions methods for binding.
    /// </summary>
    /// <remarks>
    /// Use Bind and Unbind extension methods to perform specific bindings than path based binding allows for.
    /// </remarks>
    public static class BindingExtension
    {
        /// <summary>
        /// Establishes a binding from the properties of the source object to the properties of the target dependency object.
        /// </summary>
        /// <param name="target">Target dependency object.</param>
        /// <param name="targetProperty">Target dependency property.</param>
        /// <param name="source">Source object.</param>
        /// <param name="sourcePath">Path to source property.</param>
        /// <param name="mode">Binding mode.</param>
        /// <param name="converter">Value converter.</param>
        /// <param name="converterParameter">Converter parameter.</param>
        /// <param name="updateSourceTrigger">Binding target update trigger.</param>
        /// <param name="validatesOnDataErrors">Indicates if change notifications should include data errors.</param>
        /// <param name="validatesOnExceptions">Indicates if change notifications should include exceptions.</param>
        /// <param name="notifyOnValidationError">Indicates if change notification should include validation errors.</param>
        /// <param name="validationRules">Validation rules.</param>
        /// <returns>Binding expression.</returns>
        public static BindingExpressionBase Bind(this DependencyObject target, System.Windows.DependencyProperty targetProperty, object source, string sourcePath,
                                                 BindingMode mode = BindingMode.OneWay,
                                                 IValueConverter converter = null, object converterParameter = null,
                                                 UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default,
                                                 bool validatesOnDataErrors = false, bool validatesOnExceptions = false, bool notifyOnValidationError = false,
                                                 IEnumerable<ValidationRule> validationRules = null)
        {
            object initialValue = null;
            // Under OneWayToSource the target's current value is captured before binding, so it
            // can be written back after SetBinding has replaced it.
            if (mode == BindingMode.OneWayToSource)
            {
                initialValue = target.GetValue(targetProperty);
            }

            Binding binding = new Binding() {
                                                Path = new PropertyPath(sourcePath),
                                                Source = source, Mode = mode,
                                                Converter = converter, ConverterParameter = converterParameter,
                                                UpdateSourceTrigger = updateSourceTrigger,
                                                ValidatesOnDataErrors = validatesOnDataErrors, ValidatesOnExceptions = validatesOnExceptions, NotifyOnValidationError = notifyOnValidationError
                                            };
            if (validationRules != null)
            {
                foreach(var rule in validationRules) binding.ValidationRules.Add(rule);
            }

            BindingExpressionBase be = BindingOperations.SetBinding(target, targetProperty, binding);
            // A captured value of null is never restored. A null target therefore stays whatever
            // the binding leaves behind.
            if (initialValue != null)
            {
                // SetCurrentValue keeps the binding in place while pushing the captured value,
                // which then flows to the source.
                target.SetCurrentValue(targetProperty, initialValue);
            }
            return be;
        }

        /// <summary>
        /// Establishes a binding from the properties of the source dependency object to the properties of the target dependency object.
        /// </summary>
        /// <param name="target">Target dependency object.</param>
        /// <param name="targetProperty">Target dependency property.</param>
        /// <param name="source">Source dependency object.</param>
        /// <param name="sourceProperty">Source dependency property.</param>
        /// <param name="mode">Binding mode.</param>
        /// <param name="converter">Value converter.</param>
        /// <param name="converterParameter">Converter parameter.</param>
        /// <param name="updateSourceTrigger">Binding target update trigger.</param>
        /// <param name="validatesOnDataErrors">Indicates if change notifications should include data errors.</param>
        /// <param name="validatesOnExceptions">Indicates if change notifications should include exceptions.</param>
        /// <param name="notifyOnValidationError">Indicates if change notification should include validation errors.</param>
        /// <param name="validationRules">Validation rules.</param>
        /// <returns>Binding expression.</returns>
        public static BindingExpressionBase Bind(this DependencyObject target, System.Windows.DependencyProperty targetProperty, DependencyObject source, System.Windows.DependencyProperty sourceProperty,
                                                 BindingMode mode = BindingMode.OneWay,
                                                 IValueConverter converter = null, object converterParameter = null,
                                                 UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default,
                                                 bool validatesOnDataErrors = false, bool validatesOnExceptions = false, bool notifyOnValidationError = false,
                                                 IEnumerable<ValidationRule> validationRules = null)
        {
            // The source property's Name becomes the path. This only resolves when the property is
            // reachable by that name on the source object, not through an attached property path.
            return target.Bind(targetProperty, source, sourceProperty.Name, mode, converter, converterParameter, updateSourceTrigger, validatesOnDataErrors, validatesOnExceptions, notifyOnValidationError, validationRules);
        }

        /// <summary>
        /// Removes a binding to a dependency property.
        /// </summary>
        /// <param name="target">Framework element.</param>
        /// <param name="targetProperty">Binding target property.</param>
        public static void Unbind(this FrameworkElement target, DependencyProperty targetProperty)
        {
            BindingOperations.ClearBinding(target, targetProperty);
        }

        /// <summary>
        /// Gets the binding path for a dependency property on a framework element.
        /// </summary>
        /// <param name="target">Framework element to get binding from.</param>
        /// <param name="property">Dependency property to get.</param>
        /// <returns>Property path.</returns>
        public static PropertyPath GetBindingPath(this FrameworkElement target, DependencyProperty property)
        {
            BindingExpression expression = target.GetBindingExpression(property);
            if (expression != null)
            {
                // Only a single Binding yields a path. Multi or priority bindings return null
                // because GetBindingExpression gives nothing for them.
                return expression.ParentBinding.Path;
            }
            return null;
        }
    }

    #endregion

    #region DropHandler

    /// <summary>
    /// When subclassed, implements a framework for controlling drag/drop visual behavior.
    /// </summary>
    public abstract class DropHandler
    {
        #region Public Properties

        internal event EventHandler Dropped;

        /// <summary>
        /// In this implementation, Gets the UIElement that is the target for the drop operation.
        /// </summary>
        protected internal virtual UIElement DropTarget { get; private set; }

        /// <summary>
        /// Gets the drag handler that is responsible for performing the drag operation.
        /// </summary>
        protected internal DragHandler ActiveDragHandler { get; internal set; }

        /// <summary>
        /// Gets the drag and drop data.
        /// </summary>
        protected object Data
        {
            get { return (ActiveDragHandler != null) ? ActiveDragHandler.Data : null; }
        }

        /// <summary>
        /// Gets the drop adorner.
        /// </summary>
        protected IDragDropAdorner DropAdorner { get; private set; }

        /// <summary>
        /// When SubClassed, gets a value indicating if the data can be dropped at the specified position.
        /// </summary>
        /// <param name="mousePosition">The current mouse position in the coordinate space of the DropContainer.</param>
        /// <returns>True if data can be dropped; otherwise false.</returns>
        protected internal abstract bool CanDrop(Point mousePosition);
        #endregion

        #region Public Methods

        /// <summary>
        /// Aborts the current DragDrop operation and performs cleanup.
        /// </summary>
        public void Abort()
        {
            OnDragComplete();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// An explicitly attached handler wins. Otherwise the built-in handlers are tried from the
        /// most specific type to the least: AdvTree, then ColumnsPresenter, then any ItemsControl.
        /// The order matters because the more specific controls are also ItemsControls.
        /// </summary>
        internal static DropHandler GetDropHandlerFor(UIElement dropTarget, DragHandler dragHandler)
        {
            DropHandler handler = DragDrop.GetDropHandler(dropTarget);
            
            if (handler == null && dropTarget is AdvTree)
            {
                handler = new AdvTreeDropHandler();
            }
            if (handler == null && dropTarget is ColumnsPresenter)
            {
                handler = new ColumnsPresenterDropHandler();
            }
            if (handler == null && dropTarget is ItemsControl)
            {
                handler = new ItemsControlDropHandler();
            }

            // Any other target type with no attached handler leaves handler null, and this line
            // then throws.
            handler.DropTarget = dropTarget;
            handler.ActiveDragHandler = dragHandler;
            // Handlers are attached only after DropTarget is set, because SetupEventHandlers
            // subscribes through DropTarget.
            handler.SetupEventHandlers();

            return handler;
        }
        #endregion

        #region Methods to Override

        /// <summary>
        /// Called when a drop operation is performed.
        /// </summary>
        /// <param name="mousePosition">The current mouse position in the coordinate space of the DropContainer.</param>
        protected abstract void DoDrop(Point mousePosition);

        #endregion

        #region Methods Overridden in Subclasses

        /// <summary>
        /// Updates the visual when over the DropContainer
        /// </summary>
        /// <param name="mousePosition">The current mouse position in the coordinate space of the DropContainer</param>
        /// <returns>DragEffect to indicate to DragObject result of drag.</returns>
        protected virtual DragDropEffects UpdateVisualCue(Point mousePosition)
        {
            // Scrolling runs first so that the adorner and the effect reflect the position after
            // any auto-scroll has started.
            DoScroll(mousePosition);

            bool canDrop = CanDrop(mousePosition);

            if (canDrop)
            {
                ShowAdorner(mousePosition);
            }
            else
            {
                RemoveAdorner();
            }

            if (!canDrop)
                return DragDropEffects.None;

            return DragDropEffects.All;
        }

        /// <summary>
        /// When subclassed, creates or gets an instance of an adorner.
        /// </summary>
        /// <returns>IDragDropAdorner instance.</returns>
        protected virtual IDragDropAdorner CreateAdorner()
        {
            var template = DragDrop.GetDropAdornerTemplate(DropTarget);
            if (template != null)
            {
                return new TemplatedDragDropAdorner(DropTarget, template, Data);
            }

            return null;
        }

        /// <summary>
        /// Creates the adorner for visual drop cue.
        /// </summary>
        /// <param name="position">Mouse position.</param>
        protected void ShowAdorner(Point position)
        {
            // The adorner is created lazily and reused across drag-over events until RemoveAdorner
            // clears it.
            if (DropAdorner == null)
            {
                DropAdorner = CreateAdorner();
            }
            // Will not be created if it was not created before and has no template.
            if (DropAdorner != null)
            {
                UpdateAdorner(position);
            }
        }

        /// <summary>
        /// When subclassed, updates the adorner's position based on the mousePosition on the drop container.
        /// </summary>
        /// <param name="mousePosition">Mouse position.</param>
        protected abstract void UpdateAdorner(Point mousePosition);

        /// <summary>
        /// Removes the adorner for visual drop cue.
        /// </summary>
        protected internal void RemoveAdorner()
        {
            if (DropAdorner != null)
            {
                DropAdorner.Detach();
                DropAdorner = null;
            }
        }

        /// <summary>
        /// When subclassed, called from UpdateVisualCue to perform scrolling if necessary.
        /// </summary>
        /// <param name="mousePosition">Mouse position.</param>
        /// <returns>True if scrolling was performed, otherwise false.</returns>
        protected virtual bool DoScroll(Point mousePosition)
        {
            return false;
        }

        /// <summary>
        /// Called to indicate that the drag operation has completed or has been aborted.
        /// Used to clean up any internal state.
        /// </summary>
        protected virtual void OnDragComplete()
        {
            // A null DropTarget means cleanup already ran, so repeated Abort or completion calls
            // do nothing.
            if (DropTarget == null)
                return;

            RemoveAdorner();
            // Detaching must happen before DropTarget is cleared, because CleanUpEventHandlers
            // reads it.
            CleanUpEventHandlers();
            DropTarget = null;
            // This breaks the link from the drag handler back to this handler, so the next drag
            // target gets a fresh handler.
            ActiveDragHandler.ActiveDropHandler = null;
        }

        /// <summary>
        /// Called immediately before Drop operation starts. Raise the Dropping event for the drop target.
        /// </summary>
        /// <param name="args">DropEventArgs containing the Data and Position of the drop operation.</param>
        protected virtual void OnDropping(DragDropRoutedEventArgs args)
        {
            DropTarget.RaiseEvent(args);
        }

        /// <summary>
        /// Called after the Drop operation has completed. Raised the Dropped event for the drop target.
        /// </summary>
        /// <param name="args">DropEventArgs containing the Data and Position of the drop operation.</param>
        protected virtual void OnDropped(DragDropRoutedEventArgs args)
        {
            DropTarget.RaiseEvent(args);
        }

        #endregion

        #region Private Methods

        void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            // Marking the event handled stops other drop handling, whether or not DoDrop runs
            // below.
            e.Handled = true;
            Point mousePosition = e.GetPosition(DropTarget);

            //  Drop Event Data variable
            DragDropRoutedEventArgs args = new DragDropRoutedEventArgs(DragDrop.DroppingEvent, Data, DropTarget, mousePosition);

            OnDropping(args);
            // A Dropping handler that sets Handled cancels the drop. In that case cleanup is not
            // run here.
            if (args.Handled)
                return;

            DoDrop(mousePosition);

            // The delegate is copied first so a subscriber removed on another thread cannot make
            // the call null.
            EventHandler drop = Dropped;
            if (drop != null)
                drop(this, new EventArgs());

            OnDropped(new DragDropRoutedEventArgs(DragDrop.DroppedEvent, Data, DropTarget, mousePosition));

            OnDragComplete();
        }

        void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            // The real cursor position is read because DragEventArgs positions can be stale during
            // a drag.
            Point mousePosition = MousePositionExtension.TrueCursorPosition(DropTarget);
            e.Effects = UpdateVisualCue(mousePosition);
            e.Handled = true; // must handle in order for drop to fire
        }

        void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
            Point mousePosition = MousePositionExtension.TrueCursorPosition(DropTarget);
            // DragLeave also fires when the cursor moves onto a child element. The drag is aborted
            // only when the cursor is truly outside the target's bounds.
            if (mousePosition.X < 0 || mousePosition.Y < 0 ||
                mousePosition.X > DropTarget.RenderSize.Width || mousePosition.Y > DropTarget.RenderSize.Height)
            {
                Abort();
            }
        }

        void DropTarget_Drag(object sender, DragEventArgs e)
        {
            e.Handled = true;
            // Bubbling DragEnter and DragOver force a Move effect. The preview handler has already
            // set the real effect, so this only applies when the preview event was not handled.
            e.Effects = DragDropEffects.Move;
        }

        void CleanUpEventHandlers()
        {
            DropTarget.DragOver -= DropTarget_Drag;
            DropTarget.DragEnter -= DropTarget_Drag;
            DropTarget.PreviewDragOver -= DropTarget_PreviewDragOver;
            DropTarget.PreviewDrop -= DropTarget_PreviewDrop;
            DropTarget.PreviewDragLeave -= DropTarget_PreviewDragLeave;
        }

        void SetupEventHandlers()
        {
            DropTarget.DragOver += DropTarget_Drag;
            DropTarget.DragEnter += DropTarget_Drag;
            DropTarget.PreviewDragOver += DropTarget_PreviewDragOver;
            DropTarget.PreviewDrop += DropTarget_PreviewDrop;
            DropTarget.PreviewDragLeave += DropTarget_PreviewDragLeave;
        }

        #endregion

    }

    /// <summary>
    /// Provides drag drop support for ItemsControl
    /// </summary>
    public class ItemsControlDropHandler : DropHandler
    {
        #region Private Properties

        // Cached items host panel
        private Panel _ItemsHostPanel;

        // Cached scrollviewer
        private ScrollViewer _ScrollViewer;
        private DispatcherTimer _ScrollTimer;
        private int _ScrollTimerInterval = 100;
        /// <summary>
        /// This starts as true so the first lookup searches. A failed search clears it and stops
        /// all later searches for this handler.
        /// </summary>
        private bool _HasScrollViewer = true;
        /// <summary>
        /// This is recomputed in DoScroll as half the item size, with a minimum of 16. For example,
        /// a 40-pixel row gives a 20-pixel edge zone.
        /// </summary>
        protected int _ScrollBuffer = 50;
        // Orientation of the ItemsControl
        private Orientation _Orientation = (Orientation)(-1);

        // Element to perform bounds testing on to activate the adorner.
        // Typically this it the ScrollContentPresenter
        private UIElement _BoundsTestableElement;

        #endregion

        #region Private Methods

        ItemsControl ItemsControl
        {
            get { return (ItemsControl)DropTarget; }
        }

        protected override void OnDragComplete()
        {
            StopScrollTimer();
            base.OnDragComplete();
        }

        /// <summary>
        /// Gets the orientation of the ItemsControl.
        /// </summary>
        protected Orientation Orientation
        {
            get
            {
                if (_Orientation == (Orientation)(-1))
                {
                    _Orientation = GetOrientation();
                }
                return _Orientation;
            }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// The insertion index is taken from the cursor position against the target's items. A drag
        /// within the same control moves items, while a drag from elsewhere inserts them.
        /// </summary>
        protected override void DoDrop(Point mousePosition)
        {
            bool sameSource = false;
            if (ActiveDragHandler.DragSource == DropTarget)
            {
                sameSource = true;
            }
            ItemsControl targetItems = (ItemsControl)DropTarget;
            // The bound source is changed when it is an IList. Otherwise the Items collection is
            // changed directly, which throws when ItemsSource is set to a non-list.
            IList targetList = targetItems.ItemsSource as IList;
            if (targetList == null)
            {
                targetList = targetItems.Items;
            }

            UIElement reference;
            Point insertionPoint;

            int insertIndex = GetInsertionIndex(mousePosition, out insertionPoint, out reference);
            bool isEnumerable = this.Data is IEnumerable;

            // if the DragDrop is occurring within the same data grid...we want to move an item
            if (sameSource)
            {
                if (this.Data is IEnumerable)
                {
                    // Each moved item takes the next slot, so several dragged items keep their
                    // order around the drop point.
                    foreach (object item in this.Data as IEnumerable)
                    {
                        if (targetList.IndexOf(item) < insertIndex)
                            MoveItemWithin(targetList, insertIndex, item);
                        else
                            MoveItemWithin(targetList, insertIndex++, item);
                    }
                }
                else
                {
                    MoveItemWithin(targetList, insertIndex, this.Data);
                }
            }

            else if (!isEnumerable)
            {
                targetList.Insert(insertIndex, this.Data);
                // The container may not exist yet, for example under virtualization. In that case
                // the view does not scroll.
                FrameworkElement newContainerElement = targetItems.ItemContainerGenerator.ContainerFromItem(this.Data as object) as FrameworkElement;
                if (newContainerElement != null)
                    newContainerElement.BringIntoView();
            }
            else
            {
                object last = null;
                foreach (object item in this.Data as IEnumerable)
                {
                    targetList.Insert(insertIndex++, item);
                    last = item;
                }
                if (last != null)
                {
                    FrameworkElement newContainerElement = targetItems.ItemContainerGenerator.ContainerFromItem(last) as FrameworkElement;
                    if (newContainerElement != null)
                        newContainerElement.BringIntoView();
                }
            }
        }

        /// <summary>
        /// When SubClassed, creates or gets an instance of an adorner.
        /// </summary>
        /// <returns>IDragDropAdorner instance.</returns>
        protected override IDragDropAdorner CreateAdorner()
        {
            var adorner = base.CreateAdorner();
            if (adorner == null)
            {
                // Falls back to a plain insertion line when no drop adorner template is attached
                // to the target.
                adorner = new InsertionAdorner(DropTarget, Orientation);
            }
            return adorner;
        }

        /// <summary>
        /// When subclassed, updates the adorner's position based on the mousePosition on the drop container.
        /// </summary>
        /// <param name="mousePosition">Mouse position.</param>
        protected override void UpdateAdorner(Point mousePosition)
        {
            UIElement reference;
            Point insertionPosition;
            int index = GetInsertionIndex(mousePosition, out insertionPosition, out reference);

            if (index >= 0)
            {
                UIElement boundsElement = GetBoundsTestableElement();
                // The insertion point is tested against the visible content area. A point scrolled
                // out of view hides the adorner instead of drawing it off-screen.
                Point bPoint = ItemsControl.TranslatePoint(insertionPosition, boundsElement);

                if (Orientation == Orientation.Vertical)
                {
                    if (bPoint.Y >= 0 && bPoint.Y <= boundsElement.RenderSize.Height)
                    {
                        // The line spans the reference item, or the whole target when the list is
                        // empty.
                        DropAdorner.Width = (reference != null) ? reference.RenderSize.Width : DropTarget.RenderSize.Width;
                    }
                    else
                    {
                        index = -1;
                    }
                }
                else
                {
                    if (bPoint.X >= 0 && bPoint.X <= boundsElement.RenderSize.Width)
                    {
                        DropAdorner.Height = (reference != null) ? reference.RenderSize.Height : DropTarget.RenderSize.Height;
                    }
                    else
                    {
                        index = -1;
                    }
                }
            }

            if (index >= 0)
            {
                DropAdorner.SetPosition(insertionPosition);
            }
            else
            {
                RemoveAdorner();
            }
        }

        protected internal override bool CanDrop(Point mousePosition)
        {
            // Type checks follow: for a generic IList<T> source, the dragged object must be
            // assignable to T. Non-generic IList sources accept anything, and sources that are not
            // lists refuse the drop. When the data is a collection, its own type is checked rather
            // than the type of its elements.
            if (Data == null) return false;

            var itemsControl = this.ItemsControl;

            bool canDrop = true;
            var itemsSource = itemsControl.ItemsSource;

            // if ItemsSource exists
            if (itemsSource != null)
            {
                Type dataType = Data.GetType();
                Type listType = itemsSource.GetType();
                var interfaceType = listType.GetInterface("IList`1");
                if (interfaceType != null)
                {
                    Type[] genericArguments = interfaceType.GetGenericArguments();
                    canDrop = genericArguments[0].IsAssignableFrom(dataType);
                }
                else if (!typeof(IList).IsAssignableFrom(listType))
                {
                    // if it doesn't support IList, then we can't really drop a thing :)
                    canDrop = false;
                }
            }

            if (canDrop)
            {
                UIElement bElement = GetBoundsTestableElement();
                Point bPoint = itemsControl.TranslatePoint(mousePosition, bElement);
                if (Orientation == Orientation.Vertical)
                {
                    canDrop = bPoint.Y >= 0 && bPoint.Y <= bElement.RenderSize.Height;
                }
                else
                {
                    canDrop = bPoint.X >= 0 && bPoint.X <= bElement.RenderSize.Width;
                }
            }

            return canDrop;
        }

        protected virtual int GetScrollTimerInterval(double distanceFromEdge, double maxDistance)
        {
            // The interval falls linearly from 300 ms at the edge zone's inner boundary toward 0
            // at the edge, clamped at 25 ms. For example, with a 20-pixel buffer, a cursor 5
            // pixels from the edge gives 300*(5/20)=75 ms.
            double rate = 300 * (1 -
                (maxDistance - distanceFromEdge) / maxDistance);

            return (int)Math.Max(rate, 25);
        }
        protected override bool DoScroll(Point mousePosition)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer == null)
                return false;

            var panel = GetPanel();

            double distanceFromEdge = 0;
            int scroll = 0;

            UIElement element = GetBoundsTestableElement();
            Point testPoint = ItemsControl.TranslatePoint(mousePosition, element);
            var referenceContainer = GetContainerAt(mousePosition);

            if (Orientation == Orientation.Vertical)
            {
                if (referenceContainer != null)
                {
                    _ScrollBuffer = Math.Max(16, (int) referenceContainer.RenderSize.Height / 2);
                }
                // Scrolling back is tried only while the offset is above zero, and scrolling
                // forward only while room remains. This keeps the timer from running at either
                // end.
                if (testPoint.Y <= _ScrollBuffer  // top of list
                    && scrollViewer.VerticalOffset > 0)
                {
                    distanceFromEdge = testPoint.Y;
                    scroll = -1;
                }
                else if (testPoint.Y > element.RenderSize.Height - _ScrollBuffer
                    && testPoint.Y < element.RenderSize.Height // bottom of list
                    && scrollViewer.VerticalOffset < (scrollViewer.ExtentHeight - scrollViewer.ViewportHeight))
                {
                    distanceFromEdge = element.RenderSize.Height - testPoint.Y;
                    scroll = 1;
                }
            }
            else
            {
                if (referenceContainer != null)
                {
                    _ScrollBuffer = Math.Max(16, (int) referenceContainer.RenderSize.Width / 2);
                }
                if (testPoint.X < _ScrollBuffer  // top of list
                    && scrollViewer.HorizontalOffset > 0)
                {
                    distanceFromEdge = testPoint.X;
                    scroll = -1;
                }
                else if (testPoint.X > element.RenderSize.Width - _ScrollBuffer
                    && testPoint.X < element.RenderSize.Width // bottom of list
                    && scrollViewer.HorizontalOffset < (scrollViewer.ExtentWidth - scrollViewer.ViewportWidth))
                {
                    distanceFromEdge = element.RenderSize.Width - testPoint.X;
                    scroll = 1;
                }
            }
            if (scroll != 0)
            {
                // Only the interval is refreshed while the timer runs. The direction captured when
                // the timer was started stays until the timer stops.
                _ScrollTimerInterval =  GetScrollTimerInterval(distanceFromEdge, _ScrollBuffer);

                StartScrollTimer(scroll);
            }
            else
            {
                StopScrollTimer();
            }
            return (scroll != 0);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// The panel that is actually responsible for guessing how far we want to scroll from the edge.
        /// </summary>
        /// <returns></returns>
        UIElement GetBoundsTestableElement()
        {
            if (_BoundsTestableElement != null)
                return _BoundsTestableElement;

            ScrollViewer sv = GetScrollViewer();

            if (sv != null)
            {
                // Prefers the ScrollContentPresenter, since its bounds are the visible viewport.
                // It falls back to the panel and then to the control itself, so the result is not
                // null.
                _BoundsTestableElement = sv.GetFirstDescendent<ScrollContentPresenter>();
            }

            if (_BoundsTestableElement == null)
            {
                _BoundsTestableElement = GetPanel();
            }
            if (_BoundsTestableElement == null)
            {
                _BoundsTestableElement = ItemsControl;
            }
            return _BoundsTestableElement;
        }

        ScrollViewer GetScrollViewer()
        {
            if (!_HasScrollViewer)
                return null;

            if (_ScrollViewer != null)
                return _ScrollViewer;

            var itemsControl = ItemsControl;
            var panel = GetPanel();
            if (panel != null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(panel);
                // The search stops at the ItemsControl, so a ScrollViewer outside the control is
                // never used.
                while (parent != itemsControl)
                {
                    if (parent is ScrollViewer)
                    {
                        _ScrollViewer = (ScrollViewer)parent;
                        break;
                    }
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }

            _HasScrollViewer = (_ScrollViewer != null);
            return _ScrollViewer;
        }

        Panel GetPanel()
        {
            if (_ItemsHostPanel == null)
            {
                _ItemsHostPanel = ItemsControl.GetItemsHost();
            }

            return _ItemsHostPanel;
        }

        /// <summary>
        /// Gets the orientation of the ItemsControl.
        /// </summary>
        /// <returns>Orientation value.</returns>
        /// <remarks>Orientation value is based on internals how the ItemsControl calculates indices and where an item is placed.
        /// Orientation is Vertical unless WrapPanel Orientation is Horizontal or a StackPanel Orientation property is Horizontal.</remarks>
        protected virtual Orientation GetOrientation()
        {
            var itemsHost = GetPanel();
            if (itemsHost != null)
            {
                if (itemsHost is HierarchicalVirtualizingStackPanel)
                {
                    return ((HierarchicalVirtualizingStackPanel) itemsHost).Orientation;
                }
                if (itemsHost is ColumnsPresenterPanel)
                {
                    return Orientation.Horizontal;
                }
                else if (itemsHost is StackPanel)
                {
                    return ((StackPanel)itemsHost).Orientation;
                }
                else if (itemsHost is WrapPanel)
                {
                    return ((WrapPanel)itemsHost).Orientation;
                }
            }
            return Orientation.Vertical;
        }

        /// <summary>
        /// Determines the insertion index.
        /// </summary>
        /// <param name="position">Mouse position.</param>
        /// <param name="insertionPosition">The position of the insertion indicator.</param>
        /// <param name="referenceContainer">Reference container.</param>
        /// <returns>Index where the item will be inserted.</returns>
        protected int GetInsertionIndex(Point position, out Point insertionPosition, out UIElement referenceContainer)
        {
            ItemsControl itemsControl = ItemsControl;
            int index = 0;
            // An empty list always inserts at zero, with the marker placed 3 pixels in along the
            // stacking axis.
            if (itemsControl.Items.Count == 0)
            {
                referenceContainer = null;
                insertionPosition = new Point(0d, 0d);
                if (Orientation == Orientation.Vertical)
                {
                    insertionPosition.Y = 3;
                }
                else insertionPosition.X = 3;
                
                return 0; //insertion index
            }

            UIElement referenceElement = GetContainerAt(position);
            if (referenceElement != null)
            {
                object item = itemsControl.ItemContainerGenerator.ItemFromContainer(referenceElement);
                if (item != null)
                {
                    index = itemsControl.Items.IndexOf(item);
                }
            }
            else
            {
                // otherwise just return the end of the list
                index = itemsControl.Items.Count - 1;
                referenceElement = itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
            }

            Point referencePoint = DropTarget.TranslatePoint(position, referenceElement);
            double widthOffset = 0;
            double heightOffset = 0;
            if (Orientation == Orientation.Vertical)
            {
                // Past the midpoint of the reference item, the drop goes after it. The marker then
                // moves to that item's far edge.
                if (referencePoint.Y >  referenceElement.RenderSize.Height / 2)
                {
                    heightOffset = referenceElement.RenderSize.Height;
                    index++;
                }
            }
            else
            {
                if (referencePoint.X > referenceElement.RenderSize.Width / 2)
                {
                    widthOffset = referenceElement.RenderSize.Width;
                    index++;
                }
            }

            referenceContainer = referenceElement;
            insertionPosition = referenceElement.TranslatePoint(new Point(widthOffset, heightOffset), itemsControl);

            return index;
        }

        /// <summary>
        /// Gets the element at the given position.
        /// </summary>
        /// <param name="position">Position to get item at.</param>
        /// <returns>The container element.</returns>
        protected virtual UIElement GetContainerAt(Point position)
        {
            Point hitTestPosition = position;
            int offset = 0;
            UIElement referenceElement = null;
            // Probes outward in alternating steps to find an item across gaps between containers.
            // For example, the offsets run 1, -1, 2, -2 and so on, added cumulatively, for up to
            // about 20 steps.
            while (referenceElement == null && Math.Abs(offset) < 20)
            {
                HitTestResult result = VisualTreeHelper.HitTest(this.DropTarget, hitTestPosition);
                // A miss on the target itself ends the probing early.
                if (result == null)
                    break;

                if (result.VisualHit != null)
                {
                    referenceElement = ItemsControl.ContainerFromElement(result.VisualHit) as UIElement;
                }

                if (referenceElement == null)
                {
                    // if we didn't find one, calculate new point
                    offset = -offset;
                    if (offset >= 0)
                        offset++;
                    if (Orientation == Orientation.Vertical)
                    {
                        hitTestPosition.Y += offset;
                    }
                    else hitTestPosition.X += offset;
                }
            }

            return referenceElement;
        }

        void MoveItemWithin(IList targetList, int insertIndex, object data)
        {
            int lastIndex = targetList.IndexOf(data);
            if (lastIndex != insertIndex)
            {
                // we are starting at the index of the item being replaced for the next incremental insert
                if (lastIndex < insertIndex)
                    insertIndex--;
                // A Move method found by reflection, such as the one on ObservableCollection,
                // raises a single move notification instead of a remove followed by an add.
                var mi = targetList.GetType().GetMethod("Move");
                if (mi != null)
                    mi.Invoke(targetList, new object[] { lastIndex, insertIndex });
                else
                {
                    targetList.RemoveAt(lastIndex);
                    targetList.Insert(insertIndex, data);
                }
            }
        }

        void StartScrollTimer(int scroll)
        {
            // A running timer is kept as it is, so repeated drag-over calls do not stack up
            // timers.
            if (_ScrollTimer == null)
            {

                _ScrollTimer = new DispatcherTimer();
                _ScrollTimer.Interval = TimeSpan.FromMilliseconds(_ScrollTimerInterval);
                _ScrollTimer.Tick += (s,e) => {
                                              bool scrolled;
                if (Orientation == Orientation.Vertical)
                {
                    scrolled = ScrollVertically(scroll);
                }
                else
                {
                    scrolled = ScrollHorizontally(scroll);
                }
                                               // The timer stops by itself once the end is reached.
                                               // Afterward it picks up any interval that DoScroll
                                               // has changed.
                                               if (!scrolled)
                                                   StopScrollTimer();
                                               if (_ScrollTimer != null)
                                                   _ScrollTimer.Interval = TimeSpan.FromMilliseconds(_ScrollTimerInterval);
                                           };

                _ScrollTimer.Start();
            }
        }

        void StopScrollTimer()
        {
            if (_ScrollTimer != null)
            {
                _ScrollTimer.Stop();
                // The timer is cleared so the next StartScrollTimer creates a new one.
                _ScrollTimer = null;
            }
        }

        bool ScrollVertically(int scroll)
        {
            ScrollViewer sv = GetScrollViewer();

            if (scroll < 0)
            { // scroll up
                sv.LineUp();
                return sv.VerticalOffset > 0;
            }
            else
            { // scroll down
                sv.LineDown();
                return (sv.VerticalOffset < (sv.ExtentHeight - sv.ViewportHeight));
            }
        }

        bool ScrollHorizontally(int scroll)
        {
            ScrollViewer sv = GetScrollViewer();

            if (scroll < 0)
            { // scroll left (up)
                sv.LineLeft();
                return sv.HorizontalOffset > 0;
            }
            else
            { // scroll right (down)
                sv.LineRight();
                return (sv.HorizontalOffset < (sv.ExtentWidth - sv.ViewportWidth));
            }
        }
        #endregion
    }
    #endregion
}
