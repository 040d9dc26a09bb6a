using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The page editor (in PageEditWindow's frame): a template's fields, each in its editor, its options, undo and redo, and its preview in the player.
    /// </summary>
    public partial class PageEdit : Page
    {
        /// <summary>The page player's process and window, and the timer that waits for it.</summary>
        public System.Diagnostics.Process myProcess = null;
        public IntPtr hwndPlayer = IntPtr.Zero;
        public System.Windows.Threading.DispatcherTimer progressTimer = null;
        private bool changed = false;

        /// <summary>Opens the page of media id (a database, type 5, shows its records), or template name of TVTSTemplate when id is 0.</summary>
        public PageEdit(string name, bool modeEdit, int id)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            myListe.load(id == 0 ? myApp.TVT.BraraLinDir + "\\TVTSTemplate\\" + name + ".xml" : myApp.getFullName(id), id != 0 && myApp.mil.ContainsKey(id) && myApp.mil[id].type == 5);
            myListe.IsEnabled = modeEdit;
            progressTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            progressTimer.Tick += (s, e) => { if (myProcess == null || myProcess.HasExited) { progressTimer.Stop(); closePlayer(); } };
            // the page editor of PageEditWindow (not that of the database panel) is the one of the Pages commands and the player's messages
            Loaded += (s, e) => { if (PageRTF.FindParent<BDDWindow>(this) == null) myApp.getWPageEdit(this, e); };
        }

        /// <summary>The page changed; refresh shows its fields again.</summary>
        public void update(bool refresh)
        {
            changed = true;
            if (refresh) myListe.update();
        }

        public void selectLine(TELREVEXTemplateDefField f)
        {
            myListe.selectLine(f);
        }

        public void gereInsertion(TVTTemplateDefField f, int w, int h)
        {
            myListe.gereInsertion(f, w, h);
        }

        public bool gereDelete(TVTTemplateDefField f)
        {
            return myListe.gereDelete(f);
        }

        /// <summary>A field's editor changed its value.</summary>
        public void updatePreview1(object editor)
        {
            changed = true;
        }

        public void save()
        {
            myListe.save();
            changed = false;
        }

        public void saveAs()
        {
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog { Filter = "XML|*.xml", FileName = System.IO.Path.GetFileName(myListe.filename) };
            if (d.ShowDialog() != true) return;
            myListe.filename = d.FileName;
            save();
        }

        public void delete()
        {
            TVTTemplateDefField f = myListe.SelectedItem as TVTTemplateDefField;
            if (f != null && gereDelete(f)) update(true);
        }

        /// <summary>The template's options (its design, var1, var4).</summary>
        public void parameters()
        {
            TVTTemplateDef template = myListe.template;
            TELREVEXTemplateDef t = new TELREVEXTemplateDef { design = template.design, var1 = template.var1, var4 = template.var4 };
            PageEditProperties w = new PageEditProperties(t);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            template.design = t.design;
            template.var1 = t.var1;
            template.var4 = t.var4;
        }

        private readonly Stack<string> undoStack = new Stack<string>();
        private readonly Stack<string> redoStack = new Stack<string>();

        /// <summary>Keeps the page as it is, for undo.</summary>
        public void putSelection()
        {
            undoStack.Push(xmlSerial.saveToString(myListe.template));
            redoStack.Clear();
        }

        public void undo()
        {
            if (undoStack.Count == 0) return;
            redoStack.Push(xmlSerial.saveToString(myListe.template));
            myListe.show(xmlSerial.loadFromString<TVTTemplateDef>(undoStack.Pop()));
            changed = true;
        }

        public void redo()
        {
            if (redoStack.Count == 0) return;
            undoStack.Push(xmlSerial.saveToString(myListe.template));
            myListe.show(xmlSerial.loadFromString<TVTTemplateDef>(redoStack.Pop()));
            changed = true;
        }

        /// <summary>Saves when the template was changed since it was opened.</summary>
        public void verifieSiTemplateChange()
        {
            if (changed || undoStack.Count > 0) save();
        }

        /// <summary>Shows the page: the player (player.exe in prive) plays the template's file.</summary>
        public void preview()
        {
            App myApp = Application.Current as App;
            save();
            closePlayer();
            myProcess = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("player.exe", "\"" + myListe.filename + "\"") { WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive", UseShellExecute = true });
        }

        public void clickPreview1()
        {
            preview();
        }

        public void closePlayer()
        {
            if (myProcess != null && !myProcess.HasExited) myProcess.Kill();
            myProcess = null;
            hwndPlayer = IntPtr.Zero;
        }

        /// <summary>Puts a picture (its file) into the selected field.</summary>
        public void importeImage(string picture)
        {
            TVTTemplateDefField f = myListe.SelectedItem as TVTTemplateDefField;
            if (f == null) return;
            f.ISource = picture;
            update(true);
        }

        /// <summary>Puts the focus on the selected field (the one the player chose), else on the first.</summary>
        public void selectionneChamp()
        {
            if (myListe.SelectedIndex < 0 && myListe.Items.Count > 0) myListe.SelectedIndex = 0;
            UIElement row = myListe.ItemContainerGenerator.ContainerFromIndex(myListe.SelectedIndex) as UIElement;
            if (row != null) row.Focus();
        }
    }
}
