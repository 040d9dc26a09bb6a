using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a playlist group in the groups tree, starting in the folder level.
    /// </summary>
    public partial class AskOneGroup : Window
    {
        /// <summary>1 when confirmed; res is the id of the playlist group chosen.</summary>
        public int com = 0;
        public int res = 0;
        private PickerList picker;

        public AskOneGroup(string title, int level, bool multi)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = title;
            TitleBox.Text = title;
            picker = new PickerList(PickerList.groups(myApp.sgl), level, Liste);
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
