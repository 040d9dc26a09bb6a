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
    }

    /// <summary>A dockable panel: its content and caption.</summary>
    public class LayoutPanel : BaseLayoutItem { }

    /// <summary>Panels shown together, as tabs.</summary>
    public class LayoutGroup : TabControl
    {
        /// <summary>Shows the panel as a tab of this group, and selects it.</summary>
        public void Add(BaseLayoutItem item)
        {
            var tab = new TabItem { Header = item.Caption, Content = item };
            Items.Add(tab);
            SelectedItem = tab;
        }

        internal TabItem TabOf(BaseLayoutItem item) { return Items.OfType<TabItem>().FirstOrDefault(t => t.Content == item); }
    }

    public class DocumentGroup : LayoutGroup { }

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
        private readonly System.Collections.Generic.Dictionary<BaseLayoutItem, LayoutGroup> closedFrom =
            new System.Collections.Generic.Dictionary<BaseLayoutItem, LayoutGroup>();

        internal DockController(DockLayoutManager manager) { this.manager = manager; }

        /// <summary>Brings the panel forward: selects its tab, or its floating window.</summary>
        public void Activate(BaseLayoutItem item)
        {
            if (manager.ClosedPanels.Contains(item)) Restore(item);
            if (item.Parent is TabItem tab && tab.Parent is LayoutGroup group) group.SelectedItem = tab;
            Window.GetWindow(item)?.Activate();
            item.Focus();
        }

        /// <summary>Takes the panel out of its group into ClosedPanels.</summary>
        public bool Close(BaseLayoutItem item)
        {
            if (item.Parent is TabItem tab && tab.Parent is LayoutGroup group)
            {
                tab.Content = null;
                group.Items.Remove(tab);
                closedFrom[item] = group;
            }
            else if (Window.GetWindow(item) is Window window && window.Content == item)
            {
                window.Content = null;
                window.Close();
            }
            if (!manager.ClosedPanels.Contains(item)) manager.ClosedPanels.Add(item);
            return true;
        }

        /// <summary>Puts a closed panel back into the group it was closed from.</summary>
        public bool Restore(BaseLayoutItem item)
        {
            if (!manager.ClosedPanels.Remove(item)) return false;
            if (closedFrom.TryGetValue(item, out LayoutGroup group)) { group.Add(item); closedFrom.Remove(item); }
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

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (!goingBack && oldContent != null) Journal.BackStack.Push(oldContent);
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
            if (CanGoBack) frame.ShowPrevious(BackStack.Pop());
        }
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

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : Window { }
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
