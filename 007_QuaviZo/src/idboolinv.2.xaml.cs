using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using QuaviZo.sources;

namespace QuaviZo
{
    public partial class IDBoolInv : UserControl
    {
        /// <summary>
        /// IDBoolInv keeps only the App reference and the ancestor lookup helper.
        /// </summary>
        private App myApp;
        public IDBoolInv()
        {
            InitializeComponent();

            myApp = System.Windows.Application.Current as App;
        }
        /// <summary>
        /// Returns the nearest ancestor of type T, or null; the starting control is not tested.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;

            if (parent != null)
            {

                if (parent is T)
                    return parent as T;

                return FindParent<T>(parent);
            }

            return null;
        }
    }
}
