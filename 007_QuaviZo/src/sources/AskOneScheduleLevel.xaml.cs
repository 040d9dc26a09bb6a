using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a level (site, screen) in the levels tree, starting beside the level given.
    /// </summary>
    public partial class AskOneScheduleLevel : Window
    {
        /// <summary>1 when confirmed; res is the id of the level chosen.</summary>
        public int com = 0;
        public int res = 0;
        private PickerList picker;

        public AskOneScheduleLevel(string title, int level)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = title;
            TitleBox.Text = title;
            picker = new PickerList(PickerList.levels(myApp.sll), myApp.sll.ContainsKey(level) ? myApp.sll[level].level : 0, Liste);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            PickerEntry sel = picker.selected;
            if (sel == null) return;
            res = sel.id;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickUp(object sender, RoutedEventArgs e)
        {
            picker.up();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (picker.open() != null) clickOK(sender, e);
        }
    }
}
