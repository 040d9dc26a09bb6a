using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The survey panel: a survey page's questions, its settings (QuestionProperties), saving, printing and mailing.
    /// </summary>
    public partial class questionWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        private Survey survey = new Survey();
        private TVTAwesomiumParams gp = new TVTAwesomiumParams();
        private string filename = null;
        private int idSurvey = 0;

        public questionWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Questionnaire";
        }

        private void show()
        {
            titleText.Text = survey.title;
            questions.ItemsSource = survey.issues.ConvertAll(i => i.name + " (" + i.snumber + ")");
        }

        /// <summary>Opens the survey of the media id (its page file); mode is how the caller uses it (0 edit, 1 print, 4 mail).</summary>
        public void loadXMLFormID(int id, int mode)
        {
            App myApp = Application.Current as App;
            idSurvey = id;
            filename = myApp.getFullName(id);
            gp = (System.IO.File.Exists(filename) ? new TVTAwesomiumParams().load(filename) : null) ?? new TVTAwesomiumParams();
            survey = gp.survey ?? new Survey();
            show();
        }

        public void saveXML()
        {
            if (filename == null) { saveAsXML(0); return; }
            gp.survey = survey;
            gp.write(filename);
        }

        /// <summary>Saves the survey under another name (format 0), or its questions as a CSV file (other formats).</summary>
        public void saveAsXML(int format)
        {
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog { Filter = format == 0 ? "XML|*.xml" : "CSV|*.csv" };
            if (d.ShowDialog() != true) return;
            if (format == 0)
            {
                filename = d.FileName;
                saveXML();
            }
            else System.IO.File.WriteAllLines(d.FileName, survey.issues.ConvertAll(i => i.name + ";" + i.type + ";" + i.snumber), System.Text.Encoding.UTF8);
        }

        public void print(int mode)
        {
            PrintDialog p = new PrintDialog();
            if (mode != 0 || p.ShowDialog() == true) p.PrintVisual(this, survey.title);
        }

        /// <summary>Writes to the survey's users (survey.users, their ids) about the survey, at their e-mail addresses, in the mail program.</summary>
        public void sendmail(bool withResults, int mode)
        {
            App myApp = Application.Current as App;
            string mails = string.Join(",", myApp.TVT.tvt.TVTUserL.FindAll(u => u.email != "" && ("," + survey.users + ",").Contains("," + u.Compteur + ",")).ConvertAll(u => u.email));
            if (mails == "") return;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mailto:" + mails + "?subject=" + Uri.EscapeDataString(survey.title)) { UseShellExecute = true });
        }

        /// <summary>0 lets the survey be edited, 1 only shows it.</summary>
        public void viewMode(int mode)
        {
            questions.IsEnabled = mode == 0;
        }

        public void clearAll()
        {
            survey = new Survey();
            gp = new TVTAwesomiumParams();
            filename = null;
            idSurvey = 0;
            show();
        }

        public void Parametres()
        {
            QuestionProperties w = new QuestionProperties(survey, idSurvey);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            show();
        }
    }
}
