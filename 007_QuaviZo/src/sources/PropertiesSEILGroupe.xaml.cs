using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of a playlist-group item; the group opens in its panel.
    /// </summary>
    public partial class PropertiesSEILGroupe : PropertiesSEILBase
    {
        public PropertiesSEILGroupe()
        {
            InitializeComponent();
        }

        private void clickOpen(object sender, RoutedEventArgs e)
        {
            if (sei != null) myApp.openScheduleGroupParameters(sei.MediaItemID, true);
        }
    }
}
