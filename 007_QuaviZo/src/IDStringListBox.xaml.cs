/*
 * Code-behind for the IDString user control: it loads its XAML, keeps the current App and can
 * search the visual tree for an ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviZo
{
    /// <summary>
    /// Interaction logic for IDString.xaml
    /// </summary>
    public partial class IDString : UserControl
    {

        public IDString()
        {
            InitializeComponent();
            myApp = Application.Current as App;
        }
        /// <summary>
        /// Begins at the visual parent and recurses upward, returning the first ancestor of type T
        /// or null when no further UIElement parent exists.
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
