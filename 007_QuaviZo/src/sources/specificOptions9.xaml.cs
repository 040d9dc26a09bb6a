using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The level's options: change only at the end of a cycle, warn the upper level, export mode.
    /// </summary>
    public partial class specificOptions9 : Window
    {
        /// <summary>1 when the level's options were changed.</summary>
        public int com = 0;
        private ScheduleLevels SL;

        public specificOptions9(ScheduleLevels SL)
        {
            InitializeComponent();
            this.SL = SL;
            Title = "Options";
            endOfCycle.IsChecked = SL.ChangeOnlyAfterEndOfCycle != 0;
            upperWarn.IsChecked = SL.upperLevelWarn != 0;
            modeExport.Text = SL.modeExport.ToString();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int m;
            if (!int.TryParse(modeExport.Text, out m)) return;
            SL.ChangeOnlyAfterEndOfCycle = endOfCycle.IsChecked == true ? 1 : 0;
            SL.upperLevelWarn = upperWarn.IsChecked == true ? 1 : 0;
            SL.modeExport = m;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
