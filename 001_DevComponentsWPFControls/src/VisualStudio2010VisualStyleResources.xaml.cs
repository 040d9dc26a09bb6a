/*
 * Code-behind for a XAML resource dictionary; the constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Interaction logic for VisualStudio2010VisualStyleResources.xaml
    /// </summary>
    public partial class VisualStudio2010VisualStyleResources
    {
        public VisualStudio2010VisualStyleResources()
        {
            InitializeComponent();
        }
    }
}
