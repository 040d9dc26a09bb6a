/*
 * Code-behind for a WPF resource dictionary that loads its resources when constructed.
 */
namespace DevComponents.WpfDock.themes
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Automation;

    public partial class Office2010BlackSkin : ResourceDictionary
    {
        public Office2010BlackSkin()
        {
            // Loads the entries declared in the paired XAML; without this call the dictionary
            // stays empty.
            this.InitializeComponent();
        }
    }
}
