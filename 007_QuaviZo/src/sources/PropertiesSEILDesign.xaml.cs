using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of a design item (typeSEI 0); its design opens in the designer.
    /// </summary>
    public partial class PropertiesSEILDesign : PropertiesSEILBase
    {
        public PropertiesSEILDesign()
        {
            InitializeComponent();
        }

        private void clickEdit(object sender, RoutedEventArgs e)
        {
            if (mei != null) myApp.handleDoubleClick(mei);
        }
    }
}
