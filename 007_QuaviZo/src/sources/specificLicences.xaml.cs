using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// A level's licences: how many screens it may hold, and the adding of a screen under it.
    /// </summary>
    public partial class specificLicences : Window
    {
        /// <summary>modif: the level's licences were changed; mustAddLevel: a screen is to be added under the level.</summary>
        public bool modif = false;
        public bool mustAddLevel = false;
        private ScheduleLevels SL;

        public specificLicences(int level)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            SL = myApp.sll[level];
            Title = "Licences";
            nameText.Text = SL.name;
            nbreLicences.Text = SL.nbreLicences.ToString();
            int used = 0;
            foreach (ScheduleLevels l in myApp.sll.Values) if (l.level == level) used++;
            usedText.Text = used + " / " + SL.nbreLicences;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int n;
            if (!int.TryParse(nbreLicences.Text, out n) || n < 0) return;
            if (n != SL.nbreLicences)
            {
                SL.nbreLicences = n;
                modif = true;
            }
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickAddLevel(object sender, RoutedEventArgs e)
        {
            mustAddLevel = true;
            Close();
        }
    }
}
