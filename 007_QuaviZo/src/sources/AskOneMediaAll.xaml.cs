using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for any media of the medias tree.
    /// </summary>
    public partial class AskOneMediaAll : Window
    {
        /// <summary>The id of the media chosen (0 when cancelled) and resType its kind (MediaItems.type).</summary>
        public int res = 0;
        public int resType = 0;
        private App myApp;
        private PickerList picker;

        public AskOneMediaAll()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            this.myApp = myApp;
            string title = "Media";
            Title = title;
            TitleBox.Text = title;
            picker = new PickerList(PickerList.medias(myApp.mil), 0, Liste);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            PickerEntry sel = picker.selected;
            if (sel == null) return;
            res = sel.id;
            resType = myApp.mil[sel.id].type;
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
