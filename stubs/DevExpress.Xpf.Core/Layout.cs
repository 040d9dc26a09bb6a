// Stand-in for DevExpress WPF layout (Xpf.LayoutControl, Xpf.Docking, Xpf.WindowsUI, Xpf.Ribbon, Xpf.Core):
// tiles laid out by WPF's wrap panel, dock panels as content controls, the ribbon window as a window.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.LayoutControl
{
    public enum TileSize { ExtraSmall, Small, Large, ExtraLarge }

    /// <summary>A clickable tile with a header.</summary>
    public class Tile : Button
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(Tile));
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(TileSize), typeof(Tile), new PropertyMetadata(TileSize.Large));

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public TileSize Size { get { return (TileSize)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
    }

    public class FlowLayoutControl : WrapPanel
    {
        public static readonly DependencyProperty IsFlowBreakProperty =
            DependencyProperty.RegisterAttached("IsFlowBreak", typeof(bool), typeof(FlowLayoutControl));
    }

    public class TileLayoutControl : FlowLayoutControl
    {
        public static readonly DependencyProperty GroupHeaderProperty =
            DependencyProperty.RegisterAttached("GroupHeader", typeof(object), typeof(TileLayoutControl));
    }
}

namespace DevExpress.Xpf.Docking
{
    public class BaseLayoutItem : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(object), typeof(BaseLayoutItem));
        public object Caption { get { return GetValue(CaptionProperty); } set { SetValue(CaptionProperty, value); } }

        /// <summary>The width this item takes in a horizontal group (star when not set).</summary>
        public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);
        public GridLength ItemHeight { get; set; } = new GridLength(1, GridUnitType.Star);

        /// <summary>The group that shows this item.</summary>
        internal LayoutGroup Group { get; set; }
    }

    /// <summary>A dockable panel: its content and caption.</summary>
    public class LayoutPanel : BaseLayoutItem { }

    /// <summary>Items side by side (Orientation), each with its ItemWidth or ItemHeight.</summary>
    [System.Windows.Markup.ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        public LayoutGroup() { Items.CollectionChanged += (s, e) => Arrange(); }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();

        /// <summary>Shows the item in this group (and selects it where the group shows one item at a time).</summary>
        public void Add(BaseLayoutItem item)
        {
            Items.Add(item);
            Select(item);
        }

        internal virtual void Select(BaseLayoutItem item) { }

        protected virtual void Arrange()
        {
            var grid = new System.Windows.Controls.Grid();
            foreach (BaseLayoutItem item in Items)
            {
                item.Group = this;
                Detach(item);
                if (Orientation == Orientation.Horizontal)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = item.ItemWidth });
                    System.Windows.Controls.Grid.SetColumn(item, grid.ColumnDefinitions.Count - 1);
                }
                else
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = item.ItemHeight });
                    System.Windows.Controls.Grid.SetRow(item, grid.RowDefinitions.Count - 1);
                }
                grid.Children.Add(item);
            }
            Content = grid;
        }

        /// <summary>Takes the item out of the element that showed it before.</summary>
        protected static void Detach(BaseLayoutItem item)
        {
            switch (item.Parent)
            {
                case Panel panel: panel.Children.Remove(item); break;
                case ContentControl owner: owner.Content = null; break;
            }
        }
    }

    /// <summary>Items as tabs, one shown at a time.</summary>
    public class TabbedGroup : LayoutGroup
    {
        private readonly TabControl tabs = new TabControl();

        internal override void Select(BaseLayoutItem item)
        {
            tabs.SelectedItem = tabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == item);
        }

        protected override void Arrange()
        {
            tabs.Items.Clear();
            foreach (BaseLayoutItem item in Items)
            {
                item.Group = this;
                Detach(item);
                var tab = new TabItem { Content = item };
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new System.Windows.Data.Binding("Caption") { Source = item });
                tabs.Items.Add(tab);
            }
            Content = tabs;
        }
    }

    public class DocumentGroup : TabbedGroup { }

    public class FloatGroup : BaseLayoutItem
    {
        public Size FloatSize { get; set; }
        public Point FloatLocation { get; set; }
        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();
    }

    /// <summary>Activates, closes and restores the panels of a dock manager.</summary>
    public class DockController
    {
        private readonly DockLayoutManager manager;

        internal DockController(DockLayoutManager manager) { this.manager = manager; }

        /// <summary>Brings the panel forward: its tab, or its floating window.</summary>
        public void Activate(BaseLayoutItem item)
        {
            if (manager.ClosedPanels.Contains(item)) Restore(item);
            if (item.Group != null && item.Group.Items.Contains(item)) item.Group.Select(item);
            Window.GetWindow(item)?.Activate();
            item.Focus();
        }

        /// <summary>Takes the panel out of its group or floating window into ClosedPanels.</summary>
        public bool Close(BaseLayoutItem item)
        {
            if (item.Group != null && item.Group.Items.Contains(item)) item.Group.Items.Remove(item);
            else if (item.Parent is Window window)
            {
                window.Content = null;
                window.Close();
            }
            if (!manager.ClosedPanels.Contains(item)) manager.ClosedPanels.Add(item);
            return true;
        }

        /// <summary>Puts a closed panel back into the group it was closed from, or in a floating window.</summary>
        public bool Restore(BaseLayoutItem item)
        {
            if (!manager.ClosedPanels.Remove(item)) return false;
            if (item.Group != null) item.Group.Add(item);
            else manager.FloatPanel(item, new Point(100, 100), new Size(400, 300));
            return true;
        }
    }

    /// <summary>Hosts the layout; floating groups each get a window of their own.</summary>
    public class DockLayoutManager : ContentControl
    {
        public DockLayoutManager()
        {
            DockController = new DockController(this);
            FloatGroups.CollectionChanged += (s, e) =>
            {
                if (e.NewItems == null) return;
                foreach (FloatGroup g in e.NewItems)
                    foreach (BaseLayoutItem item in g.Items) FloatPanel(item, g.FloatLocation, g.FloatSize);
            };
        }

        public DockController DockController { get; }
        public ObservableCollection<BaseLayoutItem> ClosedPanels { get; } = new ObservableCollection<BaseLayoutItem>();
        public ObservableCollection<FloatGroup> FloatGroups { get; } = new ObservableCollection<FloatGroup>();

        internal void FloatPanel(BaseLayoutItem item, Point location, Size size)
        {
            item.Group = null;
            var window = new Window
            {
                Title = Convert.ToString(item.Caption), Content = item, Owner = Window.GetWindow(this),
                Left = location.X, Top = location.Y, Width = size.Width, Height = size.Height,
            };
            window.Closing += (s, e) => { if (window.Content == item) { window.Content = null; ClosedPanels.Add(item); } };
            window.Show();
        }

        /// <summary>Writes the panels, each with its caption and whether it is closed.</summary>
        public void SaveLayoutToXml(string path)
        {
            var root = new System.Xml.Linq.XElement("Layout");
            foreach (BaseLayoutItem item in LogicalItems(this).Concat(ClosedPanels).Distinct())
                root.Add(new System.Xml.Linq.XElement("Panel",
                    new System.Xml.Linq.XAttribute("Name", item.Name ?? ""),
                    new System.Xml.Linq.XAttribute("Caption", Convert.ToString(item.Caption) ?? ""),
                    new System.Xml.Linq.XAttribute("Closed", ClosedPanels.Contains(item))));
            root.Save(path);
        }

        private static System.Collections.Generic.IEnumerable<BaseLayoutItem> LogicalItems(DependencyObject d)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(d))
            {
                if (child is BaseLayoutItem item) yield return item;
                if (child is DependencyObject o) foreach (BaseLayoutItem inner in LogicalItems(o)) yield return inner;
            }
        }
    }
}

namespace DevExpress.Xpf.WindowsUI
{
    public class PageAdornerControl : HeaderedContentControl { }

    /// <summary>Shows one page at a time; the journal goes back to the pages shown before.</summary>
    public class NavigationFrame : ContentControl
    {
        private bool goingBack;

        public NavigationFrame() { Journal = new Journal(this); }

        public Journal Journal { get; }

        /// <summary>Shows the page, unless the page shown refuses to be left.</summary>
        public bool Navigate(object source)
        {
            if (!CanLeave()) return false;
            Content = source;
            return true;
        }

        /// <summary>The page shown is told it is being left (going forward or back); false when it refuses.</summary>
        internal bool CanLeave()
        {
            if (!(Content is Navigation.INavigationAware current)) return true;
            var leaving = new Navigation.NavigatingEventArgs();
            current.NavigatingFrom(leaving);
            return !leaving.Cancel;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (!goingBack && oldContent != null) Journal.BackStack.Push(oldContent);
            (oldContent as Navigation.INavigationAware)?.NavigatedFrom(new Navigation.NavigationEventArgs());
            (newContent as Navigation.INavigationAware)?.NavigatedTo(new Navigation.NavigationEventArgs());
        }

        internal void ShowPrevious(object content)
        {
            goingBack = true;
            Content = content;
            goingBack = false;
        }
    }

    public class Journal
    {
        private readonly NavigationFrame frame;

        internal Journal(NavigationFrame frame) { this.frame = frame; }

        internal System.Collections.Generic.Stack<object> BackStack { get; } = new System.Collections.Generic.Stack<object>();

        public bool CanGoBack => BackStack.Count > 0;

        public void GoBack()
        {
            if (CanGoBack && frame.CanLeave()) frame.ShowPrevious(BackStack.Pop());
        }

        /// <summary>Goes back; the parameter is for the page gone back to, which takes none here.</summary>
        public void GoBack(object navigationParameter) { GoBack(); }
    }
}

namespace DevExpress.Xpf.WindowsUI.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigatingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public interface INavigationAware
    {
        void NavigatedFrom(NavigationEventArgs e);
        void NavigatedTo(NavigationEventArgs e);
        void NavigatingFrom(NavigatingEventArgs e);
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>The nearest parent of the given type, by logical then visual tree.</summary>
        public static T FindLayoutOrVisualParentObject<T>(DependencyObject child, bool useLogicalTree) where T : class
        {
            for (DependencyObject d = child; d != null; )
            {
                if (d != child && d is T) return d as T;
                DependencyObject parent = LogicalTreeHelper.GetParent(d);
                if (parent == null && (d is Visual || d is System.Windows.Media.Media3D.Visual3D)) parent = VisualTreeHelper.GetParent(d);
                d = parent;
            }
            return null;
        }
    }
}


namespace DevExpress.Xpf.Core
{
    /// <summary>The theme of the application's windows, by name.</summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty =
            DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager));
        public static string GetThemeName(DependencyObject d) { return (string)d.GetValue(ThemeNameProperty); }
        public static void SetThemeName(DependencyObject d, string value) { d.SetValue(ThemeNameProperty, value); }
    }
}
