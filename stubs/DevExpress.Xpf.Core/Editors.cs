// Stand-in for DevExpress WPF editors (Xpf.Editors, Xpf.Editors.Settings): each editor on the WPF control
// that does the same job.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors.Settings
{
    public class BaseEditSettings : DependencyObject
    {
        public string DisplayFormat { get; set; }
    }

    public class DateEditSettings : BaseEditSettings { }

    public class ComboBoxEditSettings : BaseEditSettings { }
}

namespace DevExpress.Xpf.Editors
{
    public class TextEdit : TextBox { }

    public class CheckEdit : CheckBox { }

    public class DateEdit : DatePicker
    {
        public DateTime DateTime
        {
            get { return SelectedDate ?? DateTime.MinValue; }
            set { SelectedDate = value; }
        }
    }

    /// <summary>An image box: Source is the picture shown.</summary>
    public class ImageEdit : ContentControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageEdit),
                new PropertyMetadata(null, (d, e) => ((ImageEdit)d).Content = new Image { Source = (ImageSource)e.NewValue }));

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public bool ShowMenu { get; set; } = true;
    }

    /// <summary>A colour picker: Color is the colour chosen.</summary>
    public class ColorEdit : Control
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorEdit));

        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
    }
}
