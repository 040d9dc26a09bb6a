/*
 * A WPF cell control for a table of rows and columns that handles selection, in-place editing,
 * keyboard navigation and visual states. It takes its content and presentation values from a
 * column definition and sends row-level concerns to its parent row and table. A cell built with a
 * row and a definition runs UpdateDefinition, which subscribes to the definition's changes, binds
 * the cell's properties to it, binds the content and reads the initial selection from the table.
 * Mouse, text and key input then either start an edit, change the selection or move focus to
 * another cell. BeginEdit creates an editor whose EditEnded callback restores focus, raises the
 * commit and end events and clears the editing state. The _IsEditing flag is mirrored onto the
 * parent row, and the _UpdatingDefinition flag holds back selection events while the definition is
 * being refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevComponents.WPF.Controls;


namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Routed event arguments that carry a dragged payload, the element under it and a point. All
    /// three values are fixed by the constructor, because the setters are private, so handlers can
    /// only read them.
    /// </summary>
    public class DragDropRoutedEventArgs : RoutedEventArgs
    {
        public DragDropRoutedEventArgs(RoutedEvent routedEvent, object data, UIElement target, Point position)
            : base(routedEvent)
        {
            Data = data;
            Target = target;
            Position = position;
        }

        public object Data { get; private set; }
        public UIElement Target { get; private set; }
        public Point Position { get; private set; }
    }

    /// <summary>
    /// Defines cell base control
    /// </summary>
    public abstract class AdvCellControl : ContentControl
    {
        /// <summary>
        /// Looked up by the name "ContentPresenter" in OnApplyTemplate. It stays null until a
        /// template is applied, or if the template has no such part, and BeginEdit returns early
        /// while it is null.
        /// </summary>
        private ContentPresenter _ContentPresenter;
        /// <summary>
        /// Non-null only while an edit is running. BeginEdit sets it and the editor's EditEnded
        /// callback clears it, so EndEdit does nothing when no edit is open.
        /// </summary>
        private IContentEditor _ContentEditor;

        #region Public Routed Events

        /// <summary>Identifies the <see cref="AdvCellControl.Selected"/> routed event.</summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
            "Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.Unselected"/> routed event.</summary>
        public static readonly RoutedEvent UnselectedEvent = EventManager.RegisterRoutedEvent(
            "Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.BeforeSelected"/> routed event.</summary>
        public static readonly RoutedEvent BeforeSelectedEvent = EventManager.RegisterRoutedEvent(
            "BeforeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.EditBeginning"/> routed event.</summary>
        public static readonly RoutedEvent EditBeginningEvent = EventManager.RegisterRoutedEvent(
            "EditBeginning", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.EditCommitted"/> routed event.</summary>
        public static readonly RoutedEvent EditCommittedEvent = EventManager.RegisterRoutedEvent(
            "EditCommitted", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.EditEnded"/> routed event.</summary>
        public static readonly RoutedEvent EditEndedEvent = EventManager.RegisterRoutedEvent(
            "EditEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        #endregion // Public Routed Events

        #region Private Dependency Properties

        /// <summary>
        /// This is a plain field, not a registered dependency property, so it cannot be bound or
        /// styled and raises no change notification. The IsEditing setter is the only path that
        /// keeps it in step with the parent row.
        /// </summary>
        private bool _IsEditing;

        #endregion // Private Dependency Properties

        #region Public Dependency Properties

        /// <summary>Identifies the <see cref="AdvCellControl.BeginEditTriggerMode"/> dependency property.</summary> 
        public static readonly DependencyProperty BeginEditTriggerModeProperty = DependencyProperty.Register(
            "BeginEditTriggerMode", typeof(BeginEditTriggerMode), typeof(AdvCellControl), new UIPropertyMetadata(BeginEditTriggerMode.ClickSelected));

        /// <summary>Identifies the <see cref="AdvCellControl.EditTemplate"/> dependency property.</summary>
        public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register(
            "EditTemplate", typeof(ControlTemplate), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.IsEditable"/> dependency property.</summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof(bool), typeof(AdvCellControl));

        /// <summary>Identifies the <see cref="AdvCellControl.IsSelected"/> dependency property.</summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(AdvCellControl), new UIPropertyMetadata(false,
                (s, e) => ((AdvCellControl)s).HandleIsSelectedChanged(),
                (s, v) =>
                {
                    // Coerce callback: setting true first raises BeforeSelected, and if any
                    // handler marks it Handled the value is coerced to false, which vetoes the
                    // selection. Setting false never raises it. For example, if a handler sets
                    // Handled on an unselected cell, IsSelected = true leaves it false and the
                    // changed callback does not run.
                    if ((bool)v)
                    {
                        var c = (AdvCellControl)s;
                        if (c.FireBeforeSelected())
                            return false;
                    }
                    // When not vetoed, the requested value passes through unchanged and
                    // HandleIsSelectedChanged runs if it differs from the current value.
                    return v;
                }));

        /// <summary>Identifies the <see cref="AdvCellControl.IsSelectable"/> dependency property.</summary>
        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register(
            "IsSelectable", typeof(bool), typeof(AdvCellControl), new PropertyMetadata(true));

        #endregion // Public Dependency Properties

        /// <summary>
        /// Makes the theme style keyed by AdvCellControl the default style, so derived cells use it
        /// unless they override the key themselves.
        /// </summary>
        static AdvCellControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvCellControl), new FrameworkPropertyMetadata(typeof(AdvCellControl)));
        }

        ///// <summary>
        ///// Initializes a new instance of the <see cref="AdvCellControl"/> class.
        ///// </summary>
        public AdvCellControl()
        {
        }

        ///// <summary>
        ///// Initializes a new instance of the <see cref="AdvCellControl"/> class.
        ///// </summary>
        ///// <param name="parent">Parent row.</param>
        ///// <param name="definition">Column definition.</param>
        public AdvCellControl(AdvRowControl parent, ColumnDefinition definition)
            : this()
        {
            // ParentRow must be set before UpdateDefinition, because that method reads
            // ParentRow.ParentTable and ParentRow.DataContext. Cells built with the parameterless
            // constructor keep a null row, and most input handlers dereference it.
            ParentRow = parent;
            UpdateDefinition(definition);
        }

        #region Public Routed Event Handlers

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }

        public event RoutedEventHandler BeforeSelected
        {
            add { AddHandler(BeforeSelectedEvent, value); }
            remove { RemoveHandler(BeforeSelectedEvent, value); }
        }

        public event RoutedEventHandler EditBeginning
        {
            add { AddHandler(EditBeginningEvent, value); }
            remove { RemoveHandler(EditBeginningEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> EditCommitted
        {
            add { AddHandler(EditCommittedEvent, value); }
            remove { RemoveHandler(EditCommittedEvent, value); }
        }

        public event RoutedEventHandler EditEnded
        {
            add { AddHandler(EditEndedEvent, value); }
            remove { RemoveHandler(EditEndedEvent, value); }
        }

        #endregion Public Routed Event Handlers

        #region Public Properties

        /// <summary>
        /// Gets parent row.
        /// </summary>
        public AdvRowControl ParentRow { get; private set; }

        /// <summary>
        /// Gets column definition.
        /// </summary>
        public ColumnDefinition ColumnDefinition { get; private set; }

        /// <summary>
        /// True when cell is editing.
        /// </summary>
        public bool IsEditing
        {
            get { return _IsEditing; }
            set
            {
                // Copying the flag onto the parent row lets the row see that one of its cells is
                // editing. A cell without a row only updates its own flag.
                _IsEditing = value;
                if (ParentRow != null)
                    ParentRow.IsEditing = value;
            }
        }

        /// <summary>
        /// Gets index in row.
        /// </summary>
        public int IndexInRow
        {
            // This is the definition's position in its parent collection, not a visual position.
            // It throws if ColumnDefinition is null.
            get { return ColumnDefinition.ParentCollection.IndexOf(ColumnDefinition); }
        }

        /// <summary>Gets or sets the <see cref="BeginEditTriggerMode"/> of this cell.</summary>
        public BeginEditTriggerMode BeginEditTriggerMode
        {
            get { return (BeginEditTriggerMode)GetValue(BeginEditTriggerModeProperty); }
            set { SetValue(BeginEditTriggerModeProperty, value); }
        }

        /// <summary>
        /// <para>Gets or sets a control template applied to the cell for editing.</para>
        /// <para>Has to contain a <see cref="IContentEditor"/> with name <c>PART_Content</c>.</para>
        /// </summary>
        public ControlTemplate EditTemplate
        {
            get { return (ControlTemplate)GetValue(EditTemplateProperty); }
            set { SetValue(EditTemplateProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether cell is editable.</summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether cell is selected.</summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether cell can be selected and showed highlighted.
        /// </summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        #endregion // Public Properties

        #region Public Events Methods

        /// <summary>
        /// initialValue carries the typed text when an edit is started from OnPreviewTextInput, and
        /// is null for mouse, F2 or Space starts. An EditBeginning handler that sets Handled
        /// cancels the edit before any editor is created.
        /// </summary>
        public void BeginEdit(string initialValue = null)
        {
            if (_ContentPresenter == null)
                return;

            var e = new RoutedEventArgs(EditBeginningEvent, this);
            OnEditBeginning(e);
            if (e.Handled)
                return;

            _ContentEditor = CreateContentEditor();
            // The handler is attached before the editor's BeginEdit is called, so an end raised by
            // the editor always reaches this cleanup.
            _ContentEditor.EditEnded +=
                delegate
                {
                    try
                    {
                        // Focus goes back to the cell if it is selected, or else to the row if the
                        // row is selected, so keyboard navigation continues from a sensible place
                        // after the editor closes.
                        if (IsSelected)
                            Focus();
                        else if (ParentRow.IsSelected)
                            ParentRow.Focus();
                        // EditCommitted reports the editor's OriginalValue as the old value and
                        // the cell's current Content as the new one. A cancelled edit raises only
                        // EditEnded.
                        if (_ContentEditor.Committed)
                            OnEditCommitted(_ContentEditor.OriginalValue, Content);
                    }
                    finally
                    {
                        // The finally block resets the state even when focus or commit handlers
                        // throw. The editor reference is cleared before IsEditing goes false, so
                        // EndEdit calls made from those handlers are no-ops.
                        _ContentEditor = null;
                        IsEditing = false;
                        GoToEditingState();
                        OnEditEnded();
                    }
                };
            _ContentEditor.BeginEdit(initialValue);
            // The flag and the Editing visual state are set only after the editor has started, so
            // a throw in CreateContentEditor or in the editor's BeginEdit leaves the cell not
            // editing.
            IsEditing = true;
            GoToEditingState();
        }

        /// <summary>
        /// Passes the commit flag on to the open editor. The focus, event and state cleanup happen
        /// in the EditEnded callback attached in BeginEdit, not here.
        /// </summary>
        public void EndEdit(bool commit)
        {
            if (_ContentEditor != null)
                _ContentEditor.EndEdit(commit);
        }

        #endregion // Public Events Methods

        #region Protected Members

        /// <summary>Builds the visual tree for the cell when a new template is applied.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Editing depends on this part: if the template lacks it, BeginEdit silently does
            // nothing.
            _ContentPresenter = GetTemplateChild("ContentPresenter") as ContentPresenter;

            // Switches between the Normal and Disabled visual states whenever IsEnabled changes.
            IsEnabledChanged +=
                delegate
                {
                    VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
                };

            // Selection can be set before a template exists (for example by UpdateDefinition in
            // the constructor), so the Selected or Unselected state is applied once the template
            // is available.
            GoToSelectedState();
        }

        /// <summary>Called before the <see cref="E:System.Windows.UIElement.KeyDown"/> event occurs.</summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The editing flag decides which key set applies: Return and Escape while editing,
            // navigation and edit-start keys otherwise.
            if (IsEditing)
                OnKeyDownEditing(e);
            else
                OnKeyDownNotEditing(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            if (IsEditing == false)
            {
                // Typing a printable, non-whitespace character on an editable cell starts an edit
                // seeded with that text. Whitespace is excluded here, so Space takes the KeyDown
                // path instead. Handled is set only when the edit actually starts.
                e.Handled = IsEditable && !string.IsNullOrWhiteSpace(e.Text) &&
                    ContentEditor.CanBeginEdit(e, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected);
                if (e.Handled)
                    BeginEdit(e.Text);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (IsEditing)
                return;

            // The edit check comes first. When a click starts an edit, the selection is not
            // changed and focus is not forced here.
            e.Handled = IsEditable && ContentEditor.CanBeginEdit(e, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected);

            if (e.Handled)
            {
                BeginEdit();
                return;
            }

            // Cells or rows that are not selectable ignore the click once editing has been ruled
            // out.
            if (!IsSelectableInternal)
                return;

            var tabular = ParentRow.ParentTable;
            // Selection rules: in Single mode a click on an unselected cell selects it. In
            // Multiple mode every click toggles. In other modes Ctrl or Shift toggles and a plain
            // click selects. In Single mode a Ctrl or Shift click on an already selected cell
            // falls through to the modifier checks and deselects it.
            if (tabular.SelectionMode == SelectionMode.Single && IsSelected == false)
                IsSelected = true;
            else if (tabular.SelectionMode == SelectionMode.Multiple)
                IsSelected = !IsSelected;
            else if (Keyboard.Modifiers == ModifierKeys.Control)
                IsSelected = !IsSelected;
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
                IsSelected = !IsSelected;
            else
                IsSelected = true;
            // After a selection click the cell takes keyboard focus and marks the event Handled,
            // so handlers that do not ask for handled events do not see it.
            Keyboard.Focus(this);
            e.Handled = true;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // A double-click during an edit is swallowed, so it cannot start a second edit.
            if (IsEditing)
            {
                e.Handled = true;
                return;
            }
            e.Handled = IsEditable && ContentEditor.CanBeginEdit(e, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected);
            if (e.Handled)
                BeginEdit();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // MouseOver and Normal are always applied. The Highlighted states are added only when
            // the cell can be selected and the table has HotTrack on.
            VisualStateManager.GoToState(this, "MouseOver", true);
            if (CanHighlight)
                VisualStateManager.GoToState(this, "Highlighted", true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "Normal", true);
            if (CanHighlight)
                VisualStateManager.GoToState(this, "NotHighlighted", true);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);

            // A finite width constraint is reported as the desired width, so the cell fills its
            // column. For example, a 120-wide constraint with 40-wide content measures as 120.
            // Infinite, NaN or double.MaxValue widths keep the content's own width, and the height
            // is never changed.
            if (constraint.Width != double.MaxValue &&
                !double.IsNaN(constraint.Width) && !double.IsInfinity(constraint.Width))
                size.Width = constraint.Width;

            return size;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // When the row does not allow cell selection, focus is handed to the row and base
            // handling is skipped, so the cell never enters the Focused state.
            if (ParentRow.AreCellsSelectable == false)
            {
                ParentRow.Focus();
                return;
            }

            // Records this column as the row's current column, so later navigation starts from
            // here.
            if (ParentRow.CellDefinitions != null)
                ParentRow.CellDefinitions.CurrentColumn = ColumnDefinition;

            // In Single mode, focus moving here (for example by arrow keys) also selects the cell.
            // That still passes through the BeforeSelected veto.
            if (IsSelectableInternal && ParentRow.ParentTable.SelectionMode == SelectionMode.Single)
                IsSelected = true;

            base.OnGotFocus(e);
            VisualStateManager.GoToState(this, "Focused", true);
            // Marking the event Handled stops GotFocus from bubbling to ancestors' handlers.
            e.Handled = true;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            VisualStateManager.GoToState(this, "Unfocused", true);
        }

        #region Overridables

        /// <summary>
        /// Override this to supply a different editor. The default editor works on ContentProperty
        /// through the content presenter using EditTemplate, and BeginEdit requires the presenter
        /// to be non-null before calling this.
        /// </summary>
        protected virtual IContentEditor CreateContentEditor()
        {
            return new ContentEditor(
                ContentProperty,
                this,
                _ContentPresenter,
                EditTemplate);
        }

        protected virtual bool IsSelectableInternal
        {
            // A cell counts as selectable only when both its own IsSelectable and its row's
            // AreCellsSelectable are true. Clicks, Return toggling, focus selection and
            // highlighting all check this.
            get { return IsSelectable && ParentRow.AreCellsSelectable; }
        }

        protected virtual void OnSelected()
        {
            var e = new RoutedEventArgs(SelectedEvent, this);
            RaiseEvent(e);
        }

        protected virtual void OnUnselected()
        {
            var e = new RoutedEventArgs(UnselectedEvent, this);
            RaiseEvent(e);
        }

        protected void OnBeforeSelected(RoutedEventArgs e)
        {
            // This method is not virtual and only raises the given arguments. FireBeforeSelected
            // reads Handled afterwards to decide whether to veto the selection.
            RaiseEvent(e);
        }

        protected virtual void OnEditBeginning(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnEditEnded()
        {
            var e = new RoutedEventArgs(EditEndedEvent, this);
            RaiseEvent(e);
        }

        protected virtual void OnEditCommitted(object oldValue, object newValue)
        {
            // The old and new values are boxed objects. Source is set to this cell so handlers
            // higher in the tree can tell which cell committed.
            RoutedPropertyChangedEventArgs<object> e = new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, EditCommittedEvent);
            e.Source = this;
            RaiseEvent(e);
        }

        #endregion //Overridables


        #endregion // Protected Members

        #region Private Members

        private void OnKeyDownNotEditing(KeyEventArgs e)
        {
            // In Multiple mode, Return toggles the selection. The key chain below does not match
            // Return, so Handled stays true.
            if (e.Key == Key.Return &&
                ParentRow.ParentTable.SelectionMode == SelectionMode.Multiple && IsSelectableInternal)
            {
                IsSelected = !IsSelected;
                e.Handled = true;
            }

            // Handled takes each navigation call's result, so a move the row reports as failed
            // leaves the key unhandled for ancestors. Tab moves right, and Shift+Tab moves left.
            if (e.Key == Key.Down)
                e.Handled = ParentRow.NavigateDown(false);
            else if (e.Key == Key.Up)
                e.Handled = ParentRow.NavigateUp(false);
            else if (e.Key == Key.Right)
                e.Handled = ParentRow.NavigateRight(false);
            else if (e.Key == Key.Left)
                e.Handled = ParentRow.NavigateLeft(false);
            else if (e.Key == Key.Tab)
                e.Handled = Keyboard.Modifiers == ModifierKeys.Shift ?
                    ParentRow.NavigateLeft(false) :
                    ParentRow.NavigateRight(false);
            else if (e.Key == Key.F2 || e.Key == Key.Space)
            {
                // F2 and Space are the keyboard paths that start an edit, subject to the same
                // editable and trigger-mode checks as mouse starts.
                e.Handled = IsEditable && ContentEditor.CanBeginEdit(e, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected);
                if (e.Handled)
                    BeginEdit();
            }
        }

        private void OnKeyDownEditing(KeyEventArgs e)
        {
            // While editing, Return commits and Escape cancels. All other keys fall through
            // unhandled to the editor or to ancestors.
            if (e.Key == Key.Return)
            {
                EndEdit(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                EndEdit(false);
                e.Handled = true;
            }
        }

        private bool FireBeforeSelected()
        {
            // Returns true when a BeforeSelected handler marked the event Handled, which the
            // IsSelected coerce callback treats as a veto.
            var e = new RoutedEventArgs(BeforeSelectedEvent, this);
            OnBeforeSelected(e);
            return e.Handled;
        }

        /// <summary>
        /// True only while UpdateDefinition runs. HandleIsSelectedChanged checks it to hold back
        /// the Selected and Unselected events and the edit commit while selection is restored from
        /// the table.
        /// </summary>
        bool _UpdatingDefinition;
        internal void UpdateDefinition(ColumnDefinition newDefinition)
        {
            _UpdatingDefinition = true;
            try
            {
                // Subscriptions and property bindings are rewired only when the definition
                // actually changes. The old definition is unsubscribed first so its changes stop
                // reaching this cell. Passing the same definition again still refreshes the
                // content binding and selection.
                if (newDefinition != ColumnDefinition)
                {
                    if (ColumnDefinition != null)
                        ColumnDefinition.PropertyChanged -= HandleColumnDefinitionPropertyChanged;
                    ColumnDefinition = newDefinition;
                    if (ColumnDefinition != null)
                    {
                        ColumnDefinition.PropertyChanged += HandleColumnDefinitionPropertyChanged;
                        SetPropertiesFromDefinition();
                    }
                }

                SetContentBinding();
                // The selection comes from the table. Setting true still runs the coerce callback,
                // so BeforeSelected is raised even during an update.
                IsSelected = ParentRow.ParentTable.ShouldCellBeSelected(this);
            }
            finally
            {
                _UpdatingDefinition = false;
            }
        }

        bool CanHighlight
        {
            // Highlighting needs the cell to be selectable and the table's HotTrack to be on.
            get { return IsSelectableInternal && ParentRow.ParentTable.HotTrack; }
        }

        void HandleIsSelectedChanged()
        {
            // The visual state is updated on every change. Outside an update, selecting raises
            // Selected and takes focus, while deselecting commits any open edit before raising
            // Unselected.
            GoToSelectedState();
            if (_UpdatingDefinition == false)
            {
                if (IsSelected)
                {
                    OnSelected();
                    Focus();
                }
                else
                {
                    if (IsEditing)
                        EndEdit(true);
                    OnUnselected();
                }
            }
            else
            {
                // During a definition update only focus follows selection, and no events are
                // raised.
                if (IsSelected)
                    Focus();
            }
        }

        void GoToSelectedState()
        {
            VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Unselected", true);
        }

        void GoToEditingState()
        {
            VisualStateManager.GoToState(this, IsEditing ? "Editing" : "NotEditing", true);
        }

        void SetContentBinding()
        {
            // An explicit Binding on the definition wins. Otherwise a path binding to
            // BindingMemberPath is built with the row's current DataContext as a fixed Source.
            // Because Source is explicit, later DataContext changes on the row do not reach this
            // binding until UpdateDefinition runs again.
            var binding = ColumnDefinition.Binding;
            if (binding == null)
                binding = new System.Windows.Data.Binding
                {
                    Path = new PropertyPath(ColumnDefinition.BindingMemberPath),
                    Source = ParentRow.DataContext
                };

            SetBinding(ContentProperty, binding);
        }

        private void HandleColumnDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors the mapping in SetPropertiesFromDefinition one property at a time. A
            // property whose check failed when the definition was assigned can therefore still be
            // bound when it later changes on the definition.
            if (e.Property == ColumnDefinition.StringFormatProperty)
                SetPropertyBinding(ColumnDefinition.StringFormatProperty, ContentStringFormatProperty);
            else if (e.Property == ColumnDefinition.VisibilityProperty)
                SetPropertyBinding(e.Property, VisibilityProperty);
            else if (e.Property == ColumnDefinition.CellStyleProperty)
                SetPropertyBinding(ColumnDefinition.CellStyleProperty, StyleProperty);
            else if (e.Property == ColumnDefinition.CellContentTemplateProperty)
                SetPropertyBinding(ColumnDefinition.CellContentTemplateProperty, ContentTemplateProperty);
            else if (e.Property == ColumnDefinition.CellEditTemplateProperty)
                SetPropertyBinding(ColumnDefinition.CellEditTemplateProperty, EditTemplateProperty);
            else if (e.Property == ColumnDefinition.BeginEditTriggerModeProperty)
                SetPropertyBinding(ColumnDefinition.BeginEditTriggerModeProperty, BeginEditTriggerModeProperty);
            else if (e.Property == ColumnDefinition.CellIsEditableProperty)
                SetPropertyBinding(ColumnDefinition.CellIsEditableProperty, IsEditableProperty);
            else if (e.Property == ColumnDefinition.CellIsSelectableProperty)
                SetPropertyBinding(ColumnDefinition.CellIsSelectableProperty, IsSelectableProperty);
            else if (e.Property == ColumnDefinition.CellHorizontalAlignmentProperty)
                SetPropertyBinding(ColumnDefinition.CellHorizontalAlignmentProperty, HorizontalAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellHorizontalContentAlignmentProperty)
                SetPropertyBinding(ColumnDefinition.CellHorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellVerticalAlignmentProperty)
                SetPropertyBinding(ColumnDefinition.CellVerticalAlignmentProperty, VerticalAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellVerticalContentAlignmentProperty)
                SetPropertyBinding(ColumnDefinition.CellVerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
        }

        /// <summary>
        /// Called only when a new definition is assigned. It maps each definition property onto the
        /// matching cell property, with StringFormat going to ContentStringFormat and the Cell*
        /// values going to their cell counterparts.
        /// </summary>
        private void SetPropertiesFromDefinition()
        {
            SetPropertyBinding(ColumnDefinition.StringFormatProperty, ContentStringFormatProperty);
            SetPropertyBinding(ColumnDefinition.VisibilityProperty, VisibilityProperty);
            SetPropertyBinding(ColumnDefinition.CellStyleProperty, StyleProperty);
            SetPropertyBinding(ColumnDefinition.CellContentTemplateProperty, ContentTemplateProperty);
            SetPropertyBinding(ColumnDefinition.CellEditTemplateProperty, EditTemplateProperty);
            SetPropertyBinding(ColumnDefinition.BeginEditTriggerModeProperty, BeginEditTriggerModeProperty);
            SetPropertyBinding(ColumnDefinition.CellIsEditableProperty, IsEditableProperty);
            SetPropertyBinding(ColumnDefinition.CellIsSelectableProperty, IsSelectableProperty);
            SetPropertyBinding(ColumnDefinition.CellHorizontalAlignmentProperty, HorizontalAlignmentProperty);
            SetPropertyBinding(ColumnDefinition.CellHorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            SetPropertyBinding(ColumnDefinition.CellVerticalAlignmentProperty, VerticalAlignmentProperty);
            SetPropertyBinding(ColumnDefinition.CellVerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
        }

        private void SetPropertyBinding(DependencyProperty sourceProperty, DependencyProperty targetProperty)
        {
            // A binding is made only when IsUnsetValue reports false for the definition's property
            // and true for the cell's property. Both the initial setup and the change handler go
            // through this single check.
            if (sourceProperty.IsUnsetValue(ColumnDefinition) == false &&
                targetProperty.IsUnsetValue(this))
                this.Bind(targetProperty, ColumnDefinition, sourceProperty);
        }

        #endregion
    }
}
