using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The media's statistics: whether its playings are counted, over which period (its conditionStats, kept packed in
    /// statsConfig), and the report of its playings over that period (App.getStats).
    /// </summary>
    public partial class StatsProperties : Window
    {
        /// <summary>1 when the media's statistics settings were changed.</summary>
        public int com = 0;
        private MediaItems mei;

        public StatsProperties(MediaItems mei, bool withConfig)
        {
            InitializeComponent();
            this.mei = mei;
            Title = mei.name;
            statsOn.IsChecked = mei.statsConfig != "";
            conditionStats c = new conditionStats { Param = mei.statsConfig };
            c.metArgument();
            typeCombo.ItemsSource = new[] { "Derniers jours", "Jour", "Semaine", "Mois", "Période" };
            typeCombo.SelectionChanged += typeChanged;
            typeCombo.SelectedIndex = Math.Clamp(c.type, 0, 4);
            type1Combo.SelectedIndex = Math.Clamp(c.type1, 0, type1Combo.Items.Count - 1);
            type2Combo.ItemsSource = new[] { "Lundi", "Mardi", "Mercredi", "Jeudi", "Vendredi", "Samedi", "Dimanche" };
            type2Combo.SelectedIndex = Math.Clamp(c.type2, 0, 6);
            nbreJour.Text = c.nbreJour.ToString();
            maDate.SelectedDate = c.maDate == conditionStats.notSet ? (DateTime?)null : c.maDate;
            maDate1.SelectedDate = c.maDate1 == conditionStats.notSet ? (DateTime?)null : c.maDate1;
            configPanel.IsEnabled = withConfig;
        }

        /// <summary>The statsConfig of the choices made: "" when the playings are not counted.</summary>
        private string config()
        {
            if (statsOn.IsChecked != true) return "";
            conditionStats c = new conditionStats { type = typeCombo.SelectedIndex, type1 = type1Combo.SelectedIndex, type2 = type2Combo.SelectedIndex,
                maDate = maDate.SelectedDate ?? conditionStats.notSet, maDate1 = maDate1.SelectedDate ?? conditionStats.notSet };
            int.TryParse(nbreJour.Text, out c.nbreJour);
            c.faitArgument();
            // every value at its default packs to "": the type is then written, so that the statistics stay on
            return c.Param != "" ? c.Param : "1,0";
        }

        /// <summary>The choices of the period's type: a month is the current one or maDate's (App.getStatsText), a day
        /// or a week also the previous one.</summary>
        private void typeChanged(object sender, SelectionChangedEventArgs e)
        {
            type1Combo.ItemsSource = typeCombo.SelectedIndex == 3 ? new[] { "En cours", "Date" } : new[] { "En cours", "Précédent", "Date" };
            type1Combo.SelectedIndex = 0;
        }

        private void clickShow(object sender, RoutedEventArgs e)
        {
            string old = mei.statsConfig;
            mei.statsConfig = config();
            statsText.Text = (Application.Current as App).getStats(mei, false);
            mei.statsConfig = old;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            mei.statsConfig = config();
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
