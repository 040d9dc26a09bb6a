/*
 * Code-behind for the IDBool user control: it loads its XAML and keeps the current App, and
 * FindParent searches the visual tree for an ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviZo
{
    /// <summary>
    /// Interaction logic for IDBool.xaml
    /// </summary>
    public partial class IDBool : UserControl
    {

        public IDBool()
        {
            InitializeComponent();
            myApp = Application.Current as App;
        }
        /// <summary>
        /// Starts at the control's visual parent, not the control itself, and recurses upward; it
        /// returns the first ancestor of type T, or null once a parent is missing or is not a
        /// UIElement.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            if (VisualTreeHelper.GetParent(control) is not UIElement parent) return default;
            if (parent is T tParent) return tParent;
            return FindParent<T>(parent);
        }

        private App myApp;

    }
}
