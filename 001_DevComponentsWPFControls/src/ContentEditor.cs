using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Edits a property of its owner in place: the editor lies over the presenter that shows the
    /// value and writes the value back to the owner's property only when the edit is committed.
    /// The editor is a TextBox, or a ContentControl with the given edit template whose Content is
    /// the value.
    /// </summary>
    public class ContentEditor : IContentEditor
    {
        #region Private Variables

        private readonly DependencyProperty _Property;
        private readonly FrameworkElement _Owner;
        private readonly ContentPresenter _Presenter;
        private readonly ControlTemplate _EditTemplate;
        private EditorAdorner _Adorner;
        private Control _Editor;
        private DependencyProperty _EditorProperty;
        private bool _Ended;

        #endregion

        #region Constructor

        /// <param name="property">The owner's property that is edited.</param>
        /// <param name="owner">The element whose value is edited.</param>
        /// <param name="presenter">The presenter that shows the value and that the editor covers.</param>
        /// <param name="editTemplate">Optional template of the editor.</param>
        public ContentEditor(DependencyProperty property, FrameworkElement owner, ContentPresenter presenter, ControlTemplate editTemplate)
        {
            _Property = property;
            _Owner = owner;
            _Presenter = presenter;
            _EditTemplate = editTemplate;
        }

        #endregion

        #region IContentEditor Members

        public event EventHandler EditEnded;

        public bool Committed { get; private set; }

        public object OriginalValue { get; private set; }

        public void BeginEdit(object initialValue = null)
        {
            OriginalValue = _Owner.GetValue(_Property);
            if (_EditTemplate != null)
            {
                _Editor = new ContentControl { Template = _EditTemplate, Focusable = false };
                _EditorProperty = ContentControl.ContentProperty;
            }
            else
            {
                _Editor = new TextBox();
                _EditorProperty = TextBox.TextProperty;
            }
            _Editor.SetBinding(_EditorProperty, new Binding { Source = _Owner, Path = new PropertyPath(_Property), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
            if (initialValue != null)
                _Editor.SetCurrentValue(_EditorProperty, initialValue);

            _Adorner = new EditorAdorner(_Presenter, _Editor);
            _Editor.LostKeyboardFocus += HandleEditorLostKeyboardFocus;
            _Editor.PreviewKeyDown += HandleEditorPreviewKeyDown;
            _Editor.Loaded += delegate
            {
                TextBox textBox = _Editor as TextBox ?? _Editor.GetFirstDescendent<TextBox>();
                if (textBox != null)
                {
                    textBox.Focus();
                    textBox.CaretIndex = textBox.Text.Length;
                }
                else
                    _Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            };
        }

        public void EndEdit(bool commit)
        {
            if (_Ended)
                return;
            _Ended = true;
            _Editor.LostKeyboardFocus -= HandleEditorLostKeyboardFocus;
            if (commit)
            {
                BindingExpression expression = _Editor.GetBindingExpression(_EditorProperty);
                if (expression != null)
                    expression.UpdateSource();
            }
            Committed = commit;
            _Adorner.Detach();

            EventHandler handler = EditEnded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Tells whether the input begins an edit under the trigger mode: a single click for the
        /// Click modes, a double click for the DoubleClick modes, and a key or typed text for the
        /// OrKeyDown modes; the Selected modes also need the item to be selected.
        /// </summary>
        public static bool CanBeginEdit(InputEventArgs e, BeginEditTriggerMode mode, bool isSelected)
        {
            if (mode == BeginEditTriggerMode.Manual)
                return false;
            bool needsSelection = mode == BeginEditTriggerMode.ClickSelected || mode == BeginEditTriggerMode.ClickOrKeyDownSelected ||
                mode == BeginEditTriggerMode.DoubleClickSelected || mode == BeginEditTriggerMode.DoubleClickOrKeyDownSelected;
            if (needsSelection && !isSelected)
                return false;

            MouseButtonEventArgs mouse = e as MouseButtonEventArgs;
            if (mouse != null)
            {
                bool click = mode == BeginEditTriggerMode.Click || mode == BeginEditTriggerMode.ClickSelected ||
                    mode == BeginEditTriggerMode.ClickOrKeyDown || mode == BeginEditTriggerMode.ClickOrKeyDownSelected;
                return click ? mouse.ClickCount == 1 : mouse.ClickCount == 2;
            }
            if (e is KeyEventArgs || e is TextCompositionEventArgs)
            {
                return mode == BeginEditTriggerMode.ClickOrKeyDown || mode == BeginEditTriggerMode.ClickOrKeyDownSelected ||
                    mode == BeginEditTriggerMode.DoubleClickOrKeyDown || mode == BeginEditTriggerMode.DoubleClickOrKeyDownSelected;
            }
            return false;
        }

        #endregion

        #region Private Implementation

        private void HandleEditorPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The editor lies in the adorner layer, outside the owner, so the keys that end the
            // edit are handled here: Enter commits and Escape cancels.
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                EndEdit(e.Key == Key.Return);
                e.Handled = true;
            }
        }

        private void HandleEditorLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving to an element inside the editor, such as a template's own text box,
            // does not end the edit.
            DependencyObject newFocus = e.NewFocus as DependencyObject;
            if (newFocus != null && newFocus is Visual && ((Visual)newFocus).IsDescendantOf(_Editor))
                return;
            EndEdit(true);
        }

        /// <summary>
        /// Holds the editor over the presenter, at the presenter's size.
        /// </summary>
        private class EditorAdorner : Adorner
        {
            private readonly Control _Editor;
            private readonly AdornerLayer _AdornerLayer;

            public EditorAdorner(UIElement adornedElement, Control editor)
                : base(adornedElement)
            {
                _Editor = editor;
                AddVisualChild(editor);
                _AdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
                _AdornerLayer.Add(this);
            }

            public void Detach()
            {
                _AdornerLayer.Remove(this);
                RemoveVisualChild(_Editor);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return _Editor;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _Editor.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _Editor.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }

        #endregion
    }
}
