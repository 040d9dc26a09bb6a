/*
 * Shows the information-sheet fields by name and returns the one picked. OK or a double-click on a
 * row sets res and closes the window, while Cancel closes it with res left null.
 */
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
            Liste.ItemsSource = PickerList.named(myApp.TELREVEX.telrevex.m_nomsChamps, c => c._nomChamp);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // With no row selected, SelectedValue is null, so res stays null and the caller sees
            // the same result as Cancel.
            res = Liste.SelectedValue as Champs;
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
