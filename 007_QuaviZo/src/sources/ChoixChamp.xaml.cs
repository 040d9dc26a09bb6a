using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for one of the fields of the medias' information sheets.
    /// </summary>
    public partial class ChoixChamp : Window
    {
        /// <summary>The field chosen, null when cancelled.</summary>
        public Champs res = null;

        public ChoixChamp()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Champs";
            Liste.ItemsSource = myApp.TELREVEX.telrevex.m_nomsChamps;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            res = Liste.SelectedItem as Champs;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clickOK(sender, e);
        }
    }
}
