using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Who may change a field of the information sheets: the users allowed, kept in the field's parameters.
    /// </summary>
    public partial class SecuriteChamps : Window
    {
        public SecuriteChamps(Champs champ)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            this.champ = champ;
            Title = champ._nomChamp;
            nameText.Text = champ._nomChamp;
            // The users who may change the field are listed in its parameters (3, comma separated ids).
            List<KeyValuePair<string, TVTUser>> users = PickerList.named(myApp.TELREVEX.telrevex.TELREVEXUserL, u => u.Name);
            Liste.ItemsSource = users;
            string allowed = "," + packedArguments.get(champ.paramSEI, 3) + ",";
            foreach (KeyValuePair<string, TVTUser> u in users)
                if (allowed.Contains("," + u.Value.Compteur + ",")) Liste.SelectedItems.Add(u);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            List<string> ids = new List<string>();
            foreach (KeyValuePair<string, TVTUser> o in Liste.SelectedItems) ids.Add(o.Value.Compteur.ToString());
            champ.faitArgument();
            champ.paramSEI = packedArguments.add(champ.paramSEI, 3, string.Join(",", ids));
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private Champs champ;
    }
}
