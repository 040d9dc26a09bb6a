using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using QuaviZo.sources;

namespace QuaviZo
{
    public partial class IDTexte : UserControl
    {
        private App myApp;

        public IDTexte()
        {
            InitializeComponent();

            myApp = System.Windows.Application.Current as App;
        }
        /// <summary>
        /// Above 400 px of width the title box fills the width minus a 204 px margin; e.g. 600
        /// gives 396.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // ActualWidth is read on Loaded; narrower controls keep the XAML width.
                if (this.ActualWidth > 400)
                {
                    m_Title.Width = this.ActualWidth - 200 - 4;
                }
            }
            catch
            {
            }
        }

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
