// Stand-in for DevComponents.WpfEditors (DevComponents.WpfEditors.dll): a date and time input box.
// The calendar this assembly carries (Microsoft.Windows.Controls.Calendar) is the WPF Toolkit one.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

[assembly: TypeForwardedTo(typeof(Microsoft.Windows.Controls.Calendar))]

namespace DevComponents.WpfEditors
{
    /// <summary>A text box holding a date and time: Value follows the text typed, and the text the Value set.</summary>
    public class DateTimeInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimeInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private bool updating;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (DateTimeInput)d;
            if (input.updating) return;
            input.updating = true;
            input.Text = e.NewValue == null ? "" : ((DateTime)e.NewValue).ToString(CultureInfo.CurrentCulture);
            input.updating = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (updating) return;
            updating = true;
            DateTime parsed;
            if (Text.Length == 0) Value = null;
            else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)) Value = parsed;
            updating = false;
        }
    }
}

namespace DevComponents.WpfEditors.Input
{
    /// <summary>QuaviZo imports this namespace and calls nothing in it.</summary>
    internal static class NamespaceDeclaration { }
}
