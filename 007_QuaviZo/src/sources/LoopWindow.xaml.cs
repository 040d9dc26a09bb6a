using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The floating panel of the loops (playlist groups): a double click opens one.
    /// </summary>
    public partial class LoopWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public LoopWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Loops";
            Liste.ItemsSource = new List<ScheduleGroups>(myApp.sgl.Values).FindAll(g => g.dirType == 0);
        }

        /// <summary>Opens the loop (playlist group) double-clicked.</summary>
        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ScheduleGroups g = Liste.SelectedItem as ScheduleGroups;
            if (g != null) (Application.Current as App).openScheduleGroupParameters(g.compteur, false);
        }
    }
}
