/*
 * Swaps its Content between a read-only TextBlock and a TextBox, rebuilding it each time
 * IsInEditMode changes. The TextBlock is shown whenever IsEditable is false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace QuaviZo.sources
{
    /// <summary>
    /// A text shown as a TextBlock that turns into a TextBox while IsInEditMode (F2 or a command of its list):
    /// Return or leaving the box ends the edit and keeps the text, Escape puts the old text back.
    /// </summary>
    public class EditableTextBlock : ContentControl
    {
        /// <summary>
        /// Text binds two-way by default, so an outside binding receives every edit made in the
        /// box.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(true));
        /// <summary>
        /// Only IsInEditMode has a change callback, so changing IsEditable alone does not rebuild
        /// the content until the edit mode changes again.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(false, (d, e) => ((EditableTextBlock)d).show()));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public bool IsEditable { get { return (bool)GetValue(IsEditableProperty); } set { SetValue(IsEditableProperty, value); } }
        public bool IsInEditMode { get { return (bool)GetValue(IsInEditModeProperty); } set { SetValue(IsInEditModeProperty, value); } }

        private string oldText;

        public EditableTextBlock()
        {
            show();
        }

        private void show()
        {
            if (IsInEditMode && IsEditable)
            {
                // Kept so Escape can restore it, since the PropertyChanged binding below writes
                // each keystroke into Text at once.
                oldText = Text;
                TextBox box = new TextBox();
                box.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                box.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.Return) IsInEditMode = false;
                    else if (e.Key == Key.Escape) { Text = oldText; IsInEditMode = false; }
                };
                // Setting IsInEditMode to false rebuilds the content as a TextBlock, so Return,
                // Escape and losing focus all end the edit the same way.
                box.LostFocus += (s, e) => IsInEditMode = false;
                Content = box;
                // Focus waits for Loaded because the box is not yet in the visual tree when
                // Content is set.
                box.Loaded += (s, e) => { box.Focus(); box.SelectAll(); };
            }
            else
            {
                TextBlock block = new TextBlock();
                block.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
                Content = block;
            }
        }
    }
}
