using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a media for another program (the designer, the player); filename is the one it has now.
    /// </summary>
    public partial class AskOneMedia1 : Window
    {
        /// <summary>1 when confirmed; res is the id of the media chosen, resFilename its full name.</summary>
        public int com = 0;
        public int res = 0;
        public string resFilename = "";
        private App myApp;
        private PickerList picker;

        public AskOneMedia1(string title, int type, string filename, bool multi, bool directoriesOnly, int param, bool withFilename)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            this.myApp = myApp;
            Title = title;
            TitleBox.Text = title;
            picker = new PickerList(PickerList.medias(myApp.mil), 0, Liste);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            PickerEntry sel = picker.selected;
            if (sel == null) return;
            res = sel.id;
            resFilename = myApp.getFullName(sel.id);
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
