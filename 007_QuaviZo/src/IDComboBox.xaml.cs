/*
 * Code-behind for the IDComboBox user control: it loads its XAML, keeps the current App and offers
 * an upward visual-tree search for an ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviZo
{
    /// <summary>
    /// Interaction logic for IDComboBox.xaml
    /// </summary>
    public partial class IDComboBox : UserControl
    {

        public IDComboBox()
        {
            InitializeComponent();
            myApp = Application.Current as App;
        }

        /// <summary>
        /// Recurses from the visual parent upward and returns the first ancestor that is a T; it
        /// yields null when the chain ends or reaches a parent that is not a UIElement.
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
