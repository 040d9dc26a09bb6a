/*
 * Lets the user set the image or media of a template field shown in a list item, and keeps the
 * enclosing editor's preview in step. The field is the TVTTemplateDefField found as Content of the
 * nearest ListBoxItem, or a passed tdef. metImage and metGroupe write source, size, type and id
 * into it, then updatePreview refreshes whichever of PageEdit, BDDWindow, DashBDDWindow or
 * DasheDesignWindow encloses the control. Input comes from Explorer file drops, in-app drags
 * through OnDrop1, and clicks that pick media, open properties or reset the field. The first
 * ISource seen is kept so clear can restore it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using QuaviZo.sources;

namespace QuaviZo
{
    public partial class PageImage : UserControl
    {
        private App myApp;
        public PageImage()
        {
            InitializeComponent();

            myApp = System.Windows.Application.Current as App;
            // Without AllowDrop, drops would not reach the OnDrop override below.
            this.AllowDrop = true;
            premiereFois = false;
            firstISource = "";
        }
        /// <summary>
        /// Static, so every PageImage shares one command object; Menu_Enabled always reports it as
        /// executable.
        /// </summary>
        public static RoutedCommand Menu1 = new RoutedCommand();

        void Menu_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Menu1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.TVTMessageBox("coucou");
        }
        /// <summary>
        /// premiereFois and firstISource hold the field's ISource from before the first change made
        /// here; clear restores it.
        /// </summary>
        private bool premiereFois = false;
        private string firstISource = "";

        private void myLoaded(object sender, RoutedEventArgs e)
        {

            mySender = sender as UIElement;
            try
            {
                Grid g = this.Content as Grid;
                if (g != null)
                {
                    ListBoxItem li = FindParent<ListBoxItem>(g);
                    if (li != null)
                    {
                        TVTTemplateDefField t = li.Content as TVTTemplateDefField;
                        if (t != null)
                        {
                            // Bit value 2 of var3 hides the control. A var3 of 6 gives 6 & 2 = 2
                            // and collapses it, while a var3 of 5 gives 0 and leaves it shown.
                            if ((t.var3 & 2) == 2)
                            {
                                this.Visibility = System.Windows.Visibility.Collapsed;
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myApp.TVTMessageBox(ex.Message + " 16");
            }
            finally
            {
            }
        }

        
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;

            if (parent != null)
            {

                if (parent is T)
                    return parent as T;

                return FindParent<T>(parent);
            }

            return null;
        }
        private UIElement mySender = null;
        /// <summary>
        /// Writes a media into the field. The field comes from the enclosing ListBoxItem first and
        /// from tdef only when none is found; with neither, nothing happens. A type of -1 asks
        /// trouveType to derive the type from the name. The size from getMediaInfoSize goes to
        /// IVar4/IVar5, the type to IVar2 and the id to IVar9. A preview refresh follows only when
        /// update is true.
        /// </summary>
        public void metImage(string name, int type, bool update, int id, TVTTemplateDefField tdef)
        {

            try
            {
                Grid g = this.Content as Grid;
                if (g != null)
                {
                    TVTTemplateDefField t = null;
                    ListBoxItem li = FindParent<ListBoxItem>(g);
                    if (li != null)
                    {
                        t = li.Content as TVTTemplateDefField;
                    }
                    if (t == null)
                        t = tdef;
                    if (t != null)
                    {
                        // Captured only once per control, before any field value is overwritten,
                        // so later calls cannot replace the value clear returns to.
                        if (premiereFois == false)
                        {
                            firstISource = t.ISource;
                            premiereFois = true;
                        }
                        if (type == -1)
                            type = myApp.trouveType(name, "");
                        int w = 0;
                        int h = 0;
                        myApp.getMediaInfoSize(name, out w, out h, id);
                        t.IVar4 = w;
                        t.IVar5 = h;
                        t.IVar2 = type;
                        t.IVar9 = id;
                        // ISource passes through null before the new name, so the last assignment
                        // changes the value even when name equals the old source.
                        t.ISource = null;
                        t.ISource = name;
                        if (update == true)
                        {
                            updatePreview(g, t, w, h);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myApp.TVTMessageBox(ex.Message + " 16");
            }
            finally
            {
            }
        }
        /// <summary>
        /// Writes a group into the field. Unlike metImage there is no tdef fallback, so it only
        /// acts inside a ListBoxItem.
        /// </summary>
        public void metGroupe(string name, int type, bool update, int id)
        {

            try
            {
                Grid g = this.Content as Grid;
                if (g != null)
                {
                    ListBoxItem li = FindParent<ListBoxItem>(g);
                    if (li != null)
                    {
                        TVTTemplateDefField t = li.Content as TVTTemplateDefField;
                        if (t != null)
                        {
                            if (premiereFois == false)
                            {
                                firstISource = t.ISource;
                                premiereFois = true;
                            }
                            // Groups get a 0 by 0 size, so updatePreview never takes the insertion
                            // path for them and does a full update instead.
                            int w = 0;
                            int h = 0;
                            t.IVar4 = w;
                            t.IVar5 = h;
                            t.IVar2 = type;
                            // The id is stored negated, so group 12 becomes -12; the click handler
                            // tells groups from media by this sign.
                            t.IVar9 = -id;
                            t.ISource = null;
                            // The source becomes a path in a fixed groups folder, ending in the
                            // group's full name from getFullGroupName plus .xml.
                            t.ISource = "c:\\braralin\\groups\\" + myApp.getFullGroupName(id, 1) + ".xml";
                            if (update == true)
                            {
                                updatePreview(g, t, w, h);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myApp.TVTMessageBox(ex.Message + " 16");
            }
            finally
            {
            }
        }
        /// <summary>
        /// Looks up each editor type separately up the visual tree and refreshes every one it
        /// finds.
        /// </summary>
        public void updatePreview(Grid g, TVTTemplateDefField t, int w, int h)
        {
            try
            {
                PageEdit p = FindParent<PageEdit>(g);
                if (p != null)
                {
                    // PageEdit inserts the field only when a field is given, bit 0 of bufVX[11] is
                    // set and both sizes are non-zero; otherwise the whole page is updated.
                    // Example: w 640 and h 0 give update(true).
                    Boolean bo = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[11], 0);
                    if (t != null && bo == true && w!=0 && h!=0)
                    {
                        p.gereInsertion(t, w, h);
                    }
                    else
                    {
                        p.update(true);
                    }
                }
                BDDWindow p1 = FindParent<BDDWindow>(g);
                if (p1 != null)
                {
                    p1.updatePreview();
                }
                DashBDDWindow p2 = FindParent<DashBDDWindow>(g);
                if (p2 != null)
                {
                    p2.updatePreview1(null);
                }
                // DasheDesignWindow uses the same insertion test as PageEdit; the other two
                // windows always get a plain preview refresh.
                DasheDesignWindow p3 = FindParent<DasheDesignWindow>(g);
                if (p3 != null)
                {
                    Boolean bo = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[11], 0);
                    if (t != null && bo == true && w != 0 && h != 0)
                    {
                        p3.gereInsertion(t, w, h);
                    }
                    else
                    {
                        p3.update(true);
                    }
                }
            }
            catch (Exception ex)
            {
                myApp.TVTMessageBox(ex.Message + " 16");
            }
            finally
            {
            }

        }
        /// <summary>
        /// A drop with no FileDrop array goes to the in-app drag path in the else branch.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

         // Handle files that are dragged from Windows Explorer:
            string[] dropped = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (dropped != null)
            {
                try
                {
                    List<string> dl = dropped.ToList();
                    if (dl != null && dl.Count > 0)
                    {
                        // Only the first dropped path is used. verifieMedia can rewrite nom
                        // through ref and returns the media id; a result of 0 rejects the file
                        // with message 1382.
                        string nom = dl[0];
                        int n = myApp.verifieMedia(ref nom);
                        if (n == 0)
                        {
                            myApp.TVTMessageBox(myApp.TVT.getMessage(1382));
                            return;
                        }
                        // A type of -1 makes metImage derive the type from the file name. tdef is
                        // null, so the field comes from the enclosing ListBoxItem.
                        metImage(nom, -1, true, n, null);
                    }
                }
                catch (Exception ex)
                {
                    myApp.TVTMessageBox(ex.Message + " 17");
                }
                finally
                {
                }
            }
            else
            {
                myDragAndDropClass p = null;
                // A serialized string is tried first, then the typed object; a null result is
                // passed on and OnDrop1 ignores it.
                if (e.Data.GetDataPresent(DataFormats.Serializable))
                {
                    string s = e.Data.GetData(DataFormats.Serializable) as string;
                    if (s != null)
                    {
                        p = new myDragAndDropClass();
                        p = (myDragAndDropClass)myApp.TVT.DeserializeObjectStringOrNull(s, p);
                    }
                }
                if (p==null)
                    p = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
                OnDrop1(p, null);
            }
        }

        /// <summary>
        /// Acts only on media whose mil type is 1; other types leave the field untouched. Outside
        /// server mode 1 the media's full name is used directly. In server mode the local copy
        /// under the user's videos folder is used when present; otherwise files are queued for
        /// transfer and the field is not changed here.
        /// </summary>
        public void changeImage(int id, TVTTemplateDefField tdef)
        {
            if (myApp.mil[id].type == 1)
            {
                if (myApp.TVT.modeServer == 1)
                {
                    string nom = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(id, true, false);
                    Boolean isExist = myApp.TVT.isFileExist(nom);
                    if (isExist)
                    {
                        metImage(nom, -1, true, id, tdef);
                    }
                    else
                    {
                        // With the file itself missing, an existing thumbnail is enough except for
                        // .png files, whose own path is checked again. The extension test is
                        // case-sensitive, so .PNG does not match.
                        string n2 = myApp.getVideoThumbnailName(nom);
                        isExist = myApp.TVT.isFileExist(n2);
                        if (isExist)
                        {
                            if (System.IO.Path.GetExtension(nom) == ".png")
                            {
                                isExist = myApp.TVT.isFileExist(nom);
                            }
                        }
                        if (isExist)
                        {
                            metImage(nom, -1, true, id, tdef);
                        }
                        else
                        {
                            List<transferClass> tccl = new List<transferClass>();
                            transferClass tc;
                            // When specialEDesign exists, the pending local name and its source
                            // name are recorded in it.
                            if (myApp.specialEDesign != null)
                            {
                                TVTSInfoFile sf = new TVTSInfoFile();
                                sf.name = nom;
                                sf.s1 = myApp.getFullName(id, true, false);
                                myApp.specialEDesign.Add(sf);
                            }
                            // Image files get a transfer of the file itself with _afaire 0, and
                            // every media then gets a thumbnail transfer with _afaire 16. Each
                            // transfer carries this control, the local name and the id in obj,
                            // vars1 and var1.
                            if (System.IO.Path.GetExtension(nom) == ".png" || System.IO.Path.GetExtension(nom) == ".jpg")
                            {
                                tc = new transferClass();
                                tc._sourceFilename = myApp.getFullName(id, true, false);
                                tc._destFilename = nom;
                                tc._mode = 0;
                                tc._afaire = 0;
                                tc.obj = this;
                                tc.vars1 = nom;
                                tc.var1 = id;
                                tc._status = 0;
                                tc._typeSource = 1;
                                tccl.Add(tc);
                            }
                            tc = new transferClass();
                            tc._sourceFilename = myApp.getVideoThumbnailName(myApp.getFullName(id, true, false));
                            tc._destFilename = myApp.getVideoThumbnailName(nom);
                            tc._mode = 0;
                            tc._afaire = 16;
                            tc.obj = this;
                            tc.vars1 = nom;
                            tc.var1 = id;
                            tc._status = 0;
                            tc._typeSource = 1;
                            tccl.Add(tc);
                            myApp.openTransferWindow(tccl);
                        }
                    }
                }
                else
                {
                    metImage(myApp.getFullName(id, false, false), -1, true, id, tdef);
                }
            }
        }
        /// <summary>
        /// Handles only SIMPLEMEDIA drags with at least one id, using the first. Media go through
        /// changeImage with tdef, and groups go through metGroupe, which takes no tdef; other kinds
        /// are ignored.
        /// </summary>
        public void OnDrop1(myDragAndDropClass ddc, TVTTemplateDefField tdef)
        {
            if (ddc != null)
            {
                switch (ddc.type)
                {
                    case (int)myDragAndDropClass.DDCType.SIMPLEMEDIA:
                        myFirstDragObject fi = ddc.mf;
                        if (fi != null && fi.type != (int)myFirstDragObject.FDOType.INEXISTANT && fi.id != null && fi.id.Count > 0)
                        {
                            switch (fi.type)
                            {
                                case (int)myFirstDragObject.FDOType.MEDIA:
                                    {
                                        changeImage(fi.id[0], tdef);
                                        break;
                                    }
                                case (int)myFirstDragObject.FDOType.GROUPE:
                                    {
                                        metGroupe("group", -1, true, fi.id[0]);
                                        break;
                                    }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Restores the field's original source with type 0 and id 0. Does nothing while
        /// firstISource is still empty, as it is before any change.
        /// </summary>
        void clear(object sender, RoutedEventArgs e)
        {
            if (firstISource != "")
            {
                metImage(firstISource, 0, true, 0, null);
            }
        }

        private void monImage_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            ListBoxItem li = FindParent<ListBoxItem>(sender as UIElement);
            if (li != null)
            {
                TVTTemplateDefField t = li.Content as TVTTemplateDefField;
                if (t != null)
                {
                    // Exact comparison, so Ctrl combined with Shift or Alt does not count as Ctrl
                    // here.
                    if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        t.IVar9 = 0;
                        t.IVar2 = 2; // texte
                        t.ISource = "";
                        Grid g = this.Content as Grid;
                        if (g != null)
                        {
                            // The preview is refreshed unless PageEdit's gereDelete, called only
                            // when bit 0 of bufVX[11] is set, returns false.
                            Boolean bo = true;
                            PageEdit p = FindParent<PageEdit>(g);
                            if (p != null)
                            {
                                Boolean bo2 = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[11], 0);
                                if (bo2 == true)
                                {
                                    bo=p.gereDelete(t);
                                }
                            }
                            if (bo)
                                updatePreview(g, null, 0, 0);
                        }
                    }
                    else
                    {
                        DashBDDWindow db = FindParent<DashBDDWindow>(sender as UIElement);
                        DasheDesignWindow dd = FindParent<DasheDesignWindow>(sender as UIElement);
                        // Inside either dashboard window, a click opens a media picker instead of
                        // the properties.
                        if (db != null || dd!=null)
                        {
                            int level = 0;
                            // The picker starts at the level remembered from the last pick, or at
                            // getStartingLevel(1) when none is stored yet.
                            if (myApp.dashboardMediaLevelID != 0)
                            {
                                level = myApp.dashboardMediaLevelID;
                            }
                            else
                            {
                                level = myApp.getStartingLevel(1);
                            }

                            AskOneMedia2 am2 = new AskOneMedia2(myApp.TVT.getMessage(1701), (int)AskOneMedia2.AskOMType.MEDIA, level, false, false);
                            am2.Owner = System.Windows.Application.Current.MainWindow;
                            am2.ShowDialog();
                            if (am2.com != 0)
                            {
                                // The remembered level is the chosen item's level when its dirType
                                // is 0; otherwise it is the chosen id itself.
                                if (myApp.mil[am2.res].dirType == 0)
                                    level = myApp.mil[am2.res].level;
                                else
                                    level = am2.res;
                                myApp.dashboardMediaLevelID = level;

                                // tdef is null, so changeImage and metImage find the field through
                                // the enclosing ListBoxItem.
                                changeImage(am2.res, null);
                            }
                        }
                        else
                        {
                            // In other editors a set field opens what IVar9 points to: a negative
                            // value is a group id written by metGroupe, and a positive one is a
                            // media whose properties open. Exceptions here are ignored.
                            if (t.IVar9 != 0)
                            {
                                try
                                {
                                    if (t.IVar9 < 0)
                                    {
                                        myApp.montreGroup(-t.IVar9, true);
                                    }
                                    else
                                    {
                                        MediaItems mi = myApp.mil[t.IVar9];
                                        myApp.openProperties((int)PropertiesWindow.PropertiesType.T_DE_PICTURES, (int)PropertiesWindow.ModeLed.MODE_LED_YES, mi, (int)PropertiesWindow.SubOfPropType.SUBOFPROP_FROM_EDESIGN);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
        public void deleteImage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("oui:!");
        }

        public void deleteImage_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {

            e.CanExecute = true;
        }
    }
}
