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
        /// <summary>The template's file: a template of TVTSTemplate (id 0) or the media id.</summary>
        private string filename;
        private TVTTemplateDef template = new TVTTemplateDef();

        public PageEdit(string name, bool modeEdit, int id)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            filename = id == 0 ? myApp.TVT.BraraLinLocalDirectory + "\\TVTSTemplate\\" + name + ".xml" : myApp.TVT.BraraLinLocalDirectory + "\\" + myApp.getFullName(id);
            template = new TVTTemplateDef().load(filename, myApp.TVT.BraraLinLocalDirectory) ?? new TVTTemplateDef();
            myListe.IsEnabled = modeEdit;
        }

        public void update(bool refresh)
        {
            myListe.update();
        }

        public void selectLine(TVTTemplateDefField f)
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

        /// <summary>A field's editor changed: the fields are shown again.</summary>
        public void updatePreview1(object editor)
        {
            myListe.update();
        }

        public void save()
        {
            xmlSerial.save(template, filename);
        }

        public void saveAs()
        {
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog { Filter = "XML|*.xml", FileName = System.IO.Path.GetFileName(filename) };
            if (d.ShowDialog() != true) return;
            filename = d.FileName;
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

        /// <summary>Keeps the template as it is, for undo.</summary>
        public void putSelection()
        {
            undoStack.Push(xmlSerial.saveToString(template));
            redoStack.Clear();
        }

        public void undo()
        {
            if (undoStack.Count == 0) return;
            redoStack.Push(xmlSerial.saveToString(template));
            template = xmlSerial.loadFromString<TVTTemplateDef>(undoStack.Pop());
        }

        public void redo()
        {
            if (redoStack.Count == 0) return;
            undoStack.Push(xmlSerial.saveToString(template));
            template = xmlSerial.loadFromString<TVTTemplateDef>(redoStack.Pop());
        }

        /// <summary>Saves when the template was changed since it was opened.</summary>
        public void verifieSiTemplateChange()
        {
            if (undoStack.Count > 0) save();
        }

        /// <summary>Shows the page: the player (player.exe in prive) plays the template's file.</summary>
        public void preview()
        {
            App myApp = Application.Current as App;
            save();
            closePlayer();
            myProcess = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("player.exe", "\"" + filename + "\"") { WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive" });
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

        /// <summary>Selects the first field.</summary>
        public void selectionneChamp()
        {
            if (myListe.Items.Count > 0) myListe.SelectedIndex = 0;
        }
    }
}
