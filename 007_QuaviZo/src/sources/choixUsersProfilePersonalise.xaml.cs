/*
 * Keeps the custom rights profiles in a list read from and written back to one XML file. Save
 * stores the rights string passed in (current) under the typed name, and Delete removes the
 * selected profile. Each change writes the whole list to the file at once. OK returns the chosen
 * profile's rights string in com; any other way out leaves com null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The custom rights profiles: the rights being edited (current) saved under a name, or a saved one chosen.
    /// </summary>
    public partial class choixUsersProfilePersonalise : Window
    {
        /// <summary>The custom profile chosen (its rights in Profile), null when cancelled.</summary>
        public TVTUserProfilePersonalise com = null;
        private List<TELREVEXUserProfile> profiles;
        private string filename;
        /// <summary>
        /// The rights in their stored form as given by the caller; Save writes this string, and the
        /// window never changes it.
        /// </summary>
        private string current;

        public choixUsersProfilePersonalise(string current)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Profils";
            this.current = current;
            // The custom profiles: prive\QuaviZoUserProfilesCustom.xml, saved from the rights being edited.
            filename = myApp.TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoUserProfilesCustom.xml";
            // A null result from the load starts an empty list, which the first save writes to
            // filename.
            profiles = xmlSerial.load<List<TELREVEXUserProfile>>(filename) ?? new List<TELREVEXUserProfile>();
            Liste.ItemsSource = profiles;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            TELREVEXUserProfile p = Liste.SelectedItem as TELREVEXUserProfile;
            if (p == null) return;
            // Only the rights string is handed back; the profile's name is not.
            com = new TVTUserProfilePersonalise { Profile = p._srights };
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

        private void clickSave(object sender, RoutedEventArgs e)
        {
            if (nameBox.Text.Trim() == "") return;
            // Saving under a name already used replaces that profile. Two saves as "Accueil" leave
            // one entry, holding the latest rights and placed last. Names match exactly, case
            // included.
            profiles.RemoveAll(p => p.Name == nameBox.Text.Trim());
            profiles.Add(new TELREVEXUserProfile { Name = nameBox.Text.Trim(), _srights = current });
            xmlSerial.save(profiles, filename);
            // Setting ItemsSource to null first makes the ListBox read the changed List again,
            // since a plain List sends no change notice.
            Liste.ItemsSource = null;
            Liste.ItemsSource = profiles;
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            TELREVEXUserProfile p = Liste.SelectedItem as TELREVEXUserProfile;
            if (p == null) return;
            profiles.Remove(p);
            // The file is rewritten at once, with no confirmation asked.
            xmlSerial.save(profiles, filename);
            Liste.ItemsSource = null;
            Liste.ItemsSource = profiles;
        }
    }
}
