// Stand-in for DevExpress WPF ribbon (Xpf.Ribbon): the ribbon as a tab control (a tab per page, a group box per
// page group holding its bar items), the status bar as a WPF StatusBar, the ribbon window as a window.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace DevExpress.Xpf.Ribbon
{
    /// <summary>
    /// This is a plain Window: the ribbon is not merged into the title bar as it is in DevExpress.
    /// </summary>
    public class DXRibbonWindow : Window { }

    [ContentProperty("Items")]
    public class RibbonPageGroup : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(RibbonPageGroup), new PropertyMetadata(true));

        public string Caption { get; set; }
        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }

    [ContentProperty("Groups")]
    public class RibbonPage : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(RibbonPage), new PropertyMetadata(true));
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(RibbonPage), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Caption { get; set; }
        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public ObservableCollection<RibbonPageGroup> Groups { get; } = new ObservableCollection<RibbonPageGroup>();
    }

    [ContentProperty("Pages")]
    public class RibbonPageCategoryBase : FrameworkContentElement
    {
        public ObservableCollection<RibbonPage> Pages { get; } = new ObservableCollection<RibbonPage>();
    }

    public class RibbonDefaultPageCategory : RibbonPageCategoryBase { }

    /// <summary>A tab for each visible page of its categories; the selected tab is the selected page.</summary>
    [ContentProperty("Categories")]
    public class RibbonControl : ContentControl
    {
        private readonly TabControl tabs = new TabControl();

        public RibbonControl() { Content = tabs; }

        public ObservableCollection<RibbonPageCategoryBase> Categories { get; } = new ObservableCollection<RibbonPageCategoryBase>();

        public RibbonPage SelectedPage
        {
            get { return (tabs.SelectedItem as TabItem)?.Tag as RibbonPage; }
            set { if (value != null) value.IsSelected = true; }
        }

        public string SelectedPageName
        {
            get { return SelectedPage?.Name; }
            set { SelectedPage = Categories.SelectMany(c => c.Pages).FirstOrDefault(p => p.Name == value); }
        }

        /// <summary>
        /// The tabs are built only once, here, from the pages and groups present at this point.
        /// Pages, groups or items added later never appear, whereas the DevExpress ribbon follows
        /// its collections.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            foreach (RibbonPage page in Categories.SelectMany(c => c.Pages))
            {
                var groups = new StackPanel { Orientation = Orientation.Horizontal };
                foreach (RibbonPageGroup group in page.Groups)
                {
                    var items = new WrapPanel();
                    foreach (object item in group.Items) items.Children.Add(item as UIElement ?? new ContentControl { Content = item });
                    var box = new GroupBox { Header = group.Caption, Content = items };
                    box.SetBinding(VisibilityProperty, new Binding("IsVisible") { Source = group, Converter = new BooleanToVisibilityConverter() });
                    groups.Children.Add(box);
                }
                var tab = new TabItem { Header = page.Caption, Content = groups, Tag = page };
                tab.SetBinding(VisibilityProperty, new Binding("IsVisible") { Source = page, Converter = new BooleanToVisibilityConverter() });
                tab.SetBinding(TabItem.IsSelectedProperty, new Binding("IsSelected") { Source = page, Mode = BindingMode.TwoWay });
                tabs.Items.Add(tab);
            }
        }
    }

    /// <summary>The status bar: its left items.</summary>
    public class RibbonStatusBarControl : ContentControl
    {
        private readonly StatusBar bar = new StatusBar();

        public RibbonStatusBarControl()
        {
            Content = bar;
            // Only additions are forwarded to the bar. Removing or replacing an item in LeftItems
            // leaves the bar unchanged, unlike in DevExpress, where the status bar follows the
            // collection.
            LeftItems.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (object item in e.NewItems) bar.Items.Add(item);
            };
        }

        public ObservableCollection<object> LeftItems { get; } = new ObservableCollection<object>();
    }
}
