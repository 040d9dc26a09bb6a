using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of an e-design page's fields, each in its editor.
    /// </summary>
    public partial class DasheDesignWindow : UserControl
    {
        /// <summary>The window of the page player, when one runs.</summary>
        public IntPtr hwndPlayer = IntPtr.Zero;

        public DasheDesignWindow()
        {
            InitializeComponent();
            Loaded += pageLoaded;
        }

        /// <summary>Shows the e-design of the tile (App.dashBoardValue, the media id).</summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myListe.load(myApp.getFullName(myApp.dashBoardValue), false);
        }

        /// <summary>The page changed: it is saved (the head dashboard has no Save), and refresh shows it again.</summary>
        public void update(bool refresh)
        {
            myListe.save();
            if (refresh) myListe.update();
        }

        public void selectLine(TELREVEXTemplateDefField f)
        {
            myListe.selectLine(f);
        }

        public void gereInsertion(TVTTemplateDefField f, int w, int h)
        {
            myListe.gereInsertion(f, w, h);
            update(true);
        }

        public bool gereDelete(TVTTemplateDefField f)
        {
            return myListe.gereDelete(f);
        }

        /// <summary>A field's editor changed: the page is saved.</summary>
        public void updatePreview1(object editor)
        {
            update(editor == null);
        }
    }
}
