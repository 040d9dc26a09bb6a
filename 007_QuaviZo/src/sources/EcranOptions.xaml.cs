using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The options while not connected: the server to connect to, the local options.
    /// </summary>
    public partial class EcranOptions : Window
    {
        public EcranOptions()
        {
            InitializeComponent();
            Title = "Options";
        }

        private void clickServer(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.changerServeur("");
        }

        private void clickLocal(object sender, RoutedEventArgs e)
        {
            localOptions w = new localOptions();
            w.Owner = this;
            w.ShowDialog();
        }
    }
}
