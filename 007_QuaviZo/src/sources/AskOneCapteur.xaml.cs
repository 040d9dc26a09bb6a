using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the kind of a new IPX800 sensor of a building (capteurAddIPXClick): 21 an input, 22 an output.
    /// </summary>
    public partial class AskOneCapteur : Window
    {
        /// <summary>1 when confirmed; res is the kind of sensor chosen (capteur.ctype).</summary>
        public int com = 0;
        public int res = 0;

        public AskOneCapteur(string title)
        {
            InitializeComponent();
            Title = title;
            TitleBox.Text = title;
            typeCombo.ItemsSource = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(21, "Entrée IPX800"),
                new KeyValuePair<int, string>(22, "Sortie IPX800"),
            };
            typeCombo.SelectedIndex = 0;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (typeCombo.SelectedValue == null) return;
            res = (int)typeCombo.SelectedValue;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
