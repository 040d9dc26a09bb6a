// Stand-in for DevExpress WPF bars (Xpf.Bars, Xpf.Office.UI): a bar manager and its command items, each a
// WPF button, check box or combo box that runs its Command.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Bars
{
    public enum BarContainerType { None, Top, Bottom, Left, Right, Floating }

    public class BarDockInfo : DependencyObject
    {
        public BarContainerType ContainerType { get; set; }
    }

    public class BarItem : Button
    {
        /// <summary>Whether the item shows (collapsed when not).</summary>
        public new bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : ToggleButton { }

    public class BarSubItem : MenuItem { }

    public class BarEditItem : BarItem
    {
        public double EditWidth { get; set; }
        public BaseEditSettings EditSettings { get; set; }
    }

    [ContentProperty("Items")]
    public class Bar : DependencyObject
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        public BarDockInfo DockInfo { get; set; }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }

    public class BarManager : ContentControl
    {
        public bool CreateStandardLayout { get; set; }
        public ObservableCollection<Bar> Bars { get; } = new ObservableCollection<Bar>();
    }

    public class BarContainerControl : ContentControl { }

    public class ToolBarControl : ToolBar { }
}

namespace DevExpress.Xpf.Office.UI
{
    public class BarSplitButtonColorEditItem : DevExpress.Xpf.Bars.BarItem { }
}

namespace DevExpress.Xpf.Bars
{
    /// <summary>A bar item showing its Content as text.</summary>
    public class BarStaticItem : Label { }
}
