using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a kind of resource (a projector, a screen ...) among the known ones.
    /// </summary>
    public partial class AskOneRessourcesType : Window
    {
        /// <summary>The kind of resource chosen, null when cancelled.</summary>
        public ressourceType com = null;

        public AskOneRessourcesType(ressourceTypeMaster rtm)
        {
            InitializeComponent();
            Title = "Ressources";
            if (rtm != null) Liste.ItemsSource = PickerList.named(rtm.types, r => r.name);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            com = Liste.SelectedValue as ressourceType;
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
