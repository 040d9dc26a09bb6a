using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of a database page's fields, each in its editor.
    /// </summary>
    public partial class DashBDDWindow : UserControl
    {
        /// <summary>The window of the page player, when one runs.</summary>
        public IntPtr hwndPlayer = IntPtr.Zero;

        public DashBDDWindow()
        {
            InitializeComponent();
            Loaded += pageLoaded;
        }

        /// <summary>Shows the database of the tile (App.dashBoardValue, the media id; a database's folder stands for its masterDb.xml).</summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            int id = myApp.dashBoardValue;
            if (myApp.mil.ContainsKey(id) && myApp.mil[id].dirType != 0) id = myApp.chercheMediaItemIDFromName("masterDb.xml", id);
            myListe.load(myApp.getFullName(id), true);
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
