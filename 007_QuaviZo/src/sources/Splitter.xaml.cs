/*
 * Code-behind for a WPF user control whose constructor loads its XAML markup.
 */
using System.Windows.Controls;

namespace QuaviZo.sources
{
    public partial class Splitter : UserControl
    {
        public Splitter()
        {
            // Builds the XAML-declared content, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
