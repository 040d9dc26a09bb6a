/*
 * Edits a player level's download rules, which are stored as XML in its player settings under
 * "downloadRules". OK checks every field, writes the rules back and sets com.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// When the players of a level download: between two hours, every so many minutes, how many days ahead.
    /// </summary>
    public partial class downloadRules : Window
    {
        /// <summary>1 when the level's download rules were changed (kept in its player settings as "downloadRules").</summary>
        public int com = 0;
        private ScheduleLevels SL;
        private evWLevelParameter p;

        public downloadRules(int level, string name)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            SL = myApp.sll[level];
            Title = "Download rules";
            nameText.Text = name;
            // A missing or unreadable entry starts from default rules.
            p = xmlSerial.loadFromString<evWLevelParameter>(SL.prendParamPlayerPC("downloadRules")) ?? new evWLevelParameter();
            fromBox.Text = p.uploadEveryFrom.ToString();
            toBox.Text = p.uploadEveryTo.ToString();
            // Only the low 12 bits, the minutes, are shown; the bits above stay in p.
            everyBox.Text = (p.uploadEvery & 0xFFF).ToString();
            daysBox.Text = p.daysNumber.ToString();
            fromMedias.IsChecked = p.downloadFromMedias != 0;
            notBreak.IsChecked = p.doNotBreakCycle != 0;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int f, t, ev, d;
            // Any unparsable or out-of-range value keeps the window open with nothing saved. Hours
            // must be 0 to 24, minutes 0 to 4095, days not negative.
            if (!int.TryParse(fromBox.Text, out f) || !int.TryParse(toBox.Text, out t) || !int.TryParse(everyBox.Text, out ev) || !int.TryParse(daysBox.Text, out d)
                || f < 0 || f > 24 || t < 0 || t > 24 || ev < 0 || ev > 0xFFF || d < 0) return;
            p.uploadEveryFrom = f;
            p.uploadEveryTo = t;
            // This keeps the upper bits, e.g. 0x3005 with 30 minutes becomes 0x3000 | 0x1E =
            // 0x301E.
            p.uploadEvery = (p.uploadEvery & ~0xFFF) | ev;
            p.daysNumber = d;
            p.downloadFromMedias = fromMedias.IsChecked == true ? 1 : 0;
            p.doNotBreakCycle = notBreak.IsChecked == true ? 1 : 0;
            SL.metParamPlayerPC("downloadRules", xmlSerial.saveToString(p));
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
