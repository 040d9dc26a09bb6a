using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// A level's licences: how many screens it may hold (read only: the sum of its registered keys, as
    /// DashLicencesWindow.compteLicences counts them), and the adding of a screen under it.
    /// </summary>
    public partial class specificLicences : Window
    {
        /// <summary>modif: the level's stored count no longer matched its keys and was set again; mustAddLevel: a screen is to be added under the level.</summary>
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
            int lic = myApp.getTVTLicencesItemList(level).Sum(l => l.nbreDiffs);
            if (SL.nbreLicences != lic)
            {
                SL.nbreLicences = lic;
                modif = true;
            }
            nbreLicences.Text = lic.ToString();
            int used = 0;
            foreach (ScheduleLevels l in myApp.sll.Values) if (l.level == level) used++;
            usedText.Text = used + " / " + SL.nbreLicences;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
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
