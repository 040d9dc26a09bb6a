using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The database panel: a database (a data page of misc\Databases) in the page editor, new, copied, imported, deleted.
    /// </summary>
    public partial class BDDWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        /// <summary>The media id of the database shown.</summary>
        public int ID = 0;
        private PageEdit page;

        public BDDWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Database";
        }

        public IntPtr hwndPlayer { get { return page == null ? IntPtr.Zero : page.hwndPlayer; } set { if (page != null) page.hwndPlayer = value; } }
        public System.Windows.Threading.DispatcherTimer progressTimer { get { return page == null ? null : page.progressTimer; } set { if (page != null) page.progressTimer = value; } }

        /// <summary>Opens the database of the media id in the page editor.</summary>
        public void loadXMLFormID(int id)
        {
            ID = id;
            page = new PageEdit("", true, id);
            frame.Navigate(page);
        }

        /// <summary>A new database (a copy of the one shown when copy is set), named as asked, in the folder selected in the databases tree (as its command to add one does).</summary>
        public void nouvelleBase(bool copy)
        {
            App myApp = Application.Current as App;
            myApp.W1.myLoadOnDemand4.ajouteMasterDb(copy ? ID : 0);
        }

        /// <summary>Copies the database of the media id into the one shown.</summary>
        public void importeDatabase(int id)
        {
            App myApp = Application.Current as App;
            if (ID == 0 || id == 0) return;
            System.IO.File.Copy(myApp.getFullName(id), myApp.getFullName(ID), true);
            loadXMLFormID(ID);
        }

        /// <summary>0 edits the database, 1 only shows it.</summary>
        public void modeVue(int mode)
        {
            if (page != null) page.IsEnabled = mode == 0;
        }

        public void saveXML() { if (page != null) page.save(); }
        public void myUndo() { if (page != null) page.undo(); }
        public void myRedo() { if (page != null) page.redo(); }
        public void Parametres() { if (page != null) page.parameters(); }
        public void updatePreview() { if (page != null) page.preview(); }
        public void updatePreview1(object editor) { if (page != null) page.updatePreview1(editor); }
        public void selectLine(TELREVEXTemplateDefField f) { if (page != null) page.selectLine(f); }

        /// <summary>
        /// Deletes the database shown as the databases tree does: its folder is selected there and the tree's Delete
        /// folder takes it away with its masterDb.xml (rights, use and the question are the tree's); then the panel is emptied.
        /// </summary>
        public void deleteBase()
        {
            App myApp = Application.Current as App;
            if (ID == 0 || !myApp.mil.ContainsKey(ID) || !myApp.mil.ContainsKey(myApp.mil[ID].level)) return;
            LoadOnDemandDemoControl tree = myApp.W1.myLoadOnDemand4;
            tree.myselectItem(myApp.mil[myApp.mil[ID].level]);
            LoadOnDemandDemoControl.LoadOnDemandDemo_DeleteLevel.Execute(null, tree);
            if (!myApp.mil.ContainsKey(ID)) clearAll();
        }

        public void clearAll()
        {
            if (page != null) page.closePlayer();
            page = null;
            ID = 0;
            frame.Content = null;
        }
    }
}
