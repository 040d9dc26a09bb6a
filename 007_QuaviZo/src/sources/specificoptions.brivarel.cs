/*
 * Loads saved settings and invoice groups from an XML file in the local directory, lets the user
 * import invoice rows from a spreadsheet, and shows the groups and their invoice lines in two
 * linked grids. Settings move from myCybenexClass into the text boxes through putParameters, and
 * back through getParameters just before clickOK saves to cybenexName. Each invoice line carries
 * an iremoved flag. calcule sums the royalties of flagged lines. wordClick and fichierPDFClick
 * both rebuild a client-keyed cybenexWordClass from the unflagged lines and then write either a
 * report document or one PDF per invoice. All PDF work reads a single combined PDF file whose path
 * is held in the pdfsDir text box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using DevExpress.Xpf.Grid;
using DevExpress.Spreadsheet;
using Microsoft.WindowsAPICodePack.Dialogs;
using DevExpress.Xpf.Core;
using DevExpress.Pdf;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DevExpress.XtraRichEdit;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour specificoptionslolo.xaml
    /// </summary>
    public partial class specificOptionslolo : Window
    {
        /// <summary>
        /// Application instance; its TVT member supplies the message text, debug logging, directory
        /// creation and the local directory used throughout.
        /// </summary>
        public App myApp = null;
        public int com = 0;
        /// <summary>
        /// Holds the imported groups and the stored paths. The constructor replaces it with the
        /// loaded copy, importeExcel2 replaces its group list, and clickOK saves it.
        /// </summary>
        public cybenexClass myCybenexClass = null;
        /// <summary>
        /// Path of cybenex.xml. It is set even when the file does not exist yet, so clickOK later
        /// writes to that same path.
        /// </summary>
        public string cybenexName = "";
        /// <summary>
        /// When false, the selection and mouse handlers of both grids skip their work.
        /// </summary>
        public bool canSelect = true;

        /// <summary>
        /// With no cybenex.xml present, myCybenexClass stays a new empty instance, the first grid
        /// is left unbound, and the text boxes keep their XAML defaults.
        /// </summary>
        public specificOptionslolo()
        {
            myApp = Application.Current as App;
            this.InitializeComponent();
            this.Title = this.myApp.TVT.getMessage(947);

            /* Initialiser les variables de la liste*/
            this.DataContext = this;

            /* Lire les groupes */
            this.myCybenexClass = new cybenexClass();

            // The file lives in the local directory, so each machine keeps its own settings and
            // imported groups.
            this.cybenexName = this.myApp.TVT.BraraLinLocalDirectory + "\\cybenex.xml";
            if (File.Exists(this.cybenexName))
            {
                // load returns a separate instance, which replaces the empty one created just
                // above.
                this.myCybenexClass = this.myCybenexClass.load(this.cybenexName);
                // The order comes from cybenexGroup's own comparison, because List.Sort is called
                // without a comparer.
                this.myCybenexClass.groups.Sort();
                this.dataGrid1.ItemsSource = this.myCybenexClass.groups;
                this.putParameters();
            }
        }

        /// <summary>
        /// totalEnleve is not copied from the stored value here. calcule rebuilds it from the
        /// removal flags, so the displayed total always matches the loaded lines.
        /// </summary>
        public void putParameters()
        {
            /* Récupérer les données pour les afficher */
            this.acroDir.Text = this.myCybenexClass.acroDir;
            if (this.acroDir.Text == "")
            {
                // Fallback reader executable used when no path is stored. The text keeps its
                // surrounding double quotes, and pdfClick splits it into a file name and a
                // directory.
                this.acroDir.Text = "\"C:\\Program Files (x86)\\Adobe\\Reader 11.0\\Reader\\AcroRd32.exe\"";
            }
            this.fichierExcel.Text = this.myCybenexClass.excelFile;
            this.pdfsDir.Text = this.myCybenexClass.pdfsDir;
            this.exportPDFDir.Text = this.myCybenexClass.pdfsDirFacture;
            this.calcule();
        }
        /// <summary>
        /// Also stores the totalEnleve text, which putParameters never reads back. It must run
        /// before save, or edits made in the text boxes are lost.
        /// </summary>
        public void getParameters()
        {
            this.myCybenexClass.excelFile = this.fichierExcel.Text;
            this.myCybenexClass.pdfsDir = this.pdfsDir.Text;
            this.myCybenexClass.acroDir = this.acroDir.Text;
            this.myCybenexClass.totalEnleve = this.totalEnleve.Text;
            this.myCybenexClass.pdfsDirFacture = this.exportPDFDir.Text;
        }

        /// <summary>
        /// Rebuilds the group list from the first worksheet, starting at row 9 and reading column
        /// A. A row is taken only when A starts with "PRF" or "AV20". j counts consecutive skipped
        /// rows and resets on each match, so scanning stops after 20 skipped rows in a row. For
        /// example, a match on row 9 followed by twenty non-matching rows (10 to 29) ends the loop
        /// with r = 30.
        /// </summary>
        public void importeExcel2(string excelFilename)
        {
            int j;
            int r;
            // French culture, used for the exact day/month/year date parse below.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");

            this.myCybenexClass.groups = new List<cybenexGroup>();

            this.myApp.TVT.AjouteDebug("importeExcel excel:"+excelFilename);
            try
            {
                DevExpress.Spreadsheet.IWorkbook workbook = new Workbook();
                DevExpress.Spreadsheet.Worksheet worksheet;
                DevExpress.Spreadsheet.Cell cell;
                workbook.LoadDocument(excelFilename);
                worksheet = workbook.Worksheets[0];
                j = 0;
                // Data rows start at row 9; the rows above are not read.
                r = 9;
                while (j < 20)
                {
                    string s = "A" + r.ToString();
                    cell = worksheet.Cells[s];
                    s = "A" + r.ToString();
                    cell = worksheet.Cells[s];
                    string versioson = "";
                    string codeClient = "";
                    string client = "";
                    DateTime dt = new DateTime(1900, 1, 1);
                    string code = "";
                    string libelle = "";
                    double prix = 0;
                    double royalties = 0;
                    if (cell.Value.IsEmpty)
                    {
                        j++;
                        r++;
                        continue;
                    }
                    versioson = (cell.Value).ToString();
                    if (!versioson.StartsWith("PRF") && !versioson.StartsWith("AV20"))
                    {
                        j++;
                        r++;
                        continue;
                    }
                    // Resetting the skip counter lets the scan cross gaps of up to 19 unmatched
                    // rows between invoices.
                    j = 0;
                    /* On a trouvé une ligne */
                    s = "C" + r.ToString();
                    cell = worksheet.Cells[s];
                    if (!cell.Value.IsEmpty)
                    {
                        codeClient = (cell.Value).ToString();
                        // Both the client code and the client name take the text of column C.
                        client = (cell.Value).ToString();
                    }
                    s = "D" + r.ToString();
                    cell = worksheet.Cells[s];
                    if (!cell.Value.IsEmpty)
                    {
                        string sadt = (cell.Value).ToString();
                        // The cell text must match dd/MM/yyyy exactly. Otherwise ParseExact
                        // throws, and the catch below ends the import with the rows read so far.
                        dt = DateTime.ParseExact(sadt, "dd'/'MM'/'yyyy", provider);
                    }
                    s = "E" + r.ToString();
                    cell = worksheet.Cells[s];
                    if (!cell.Value.IsEmpty)
                    {
                        code = (cell.Value).ToString();
                    }
                    s = "H" + r.ToString();
                    cell = worksheet.Cells[s];
                    if (!cell.Value.IsEmpty)
                    {
                        libelle = (cell.Value).ToString();
                    }
                    s = "O" + r.ToString();
                    cell = worksheet.Cells[s];
                    if (!cell.Value.IsEmpty)
                    {
                        prix = (cell.Value).NumericValue;
                    }
                    s = "R" + r.ToString();
                    cell = worksheet.Cells[s];
                    if (!cell.Value.IsEmpty)
                    {
                        royalties = (cell.Value).NumericValue;
                    }

                    // The row's quantity is royalties divided by price, truncated toward zero. For
                    // example, 45 / 15 gives 3 and 50 / 15 gives 3.33, which becomes 3. If either
                    // value is 0, the quantity stays 0.
                    int count = 0;
                    if (royalties != 0 && prix != 0)
                    {
                        count = (int)(royalties / prix);
                    }

                    // Each matched row becomes a group with a single sub-line. The royalties
                    // column only feeds count here; the group's royalties field is not set from
                    // it.
                    cybenexGroup tmp = new cybenexGroup();
                    tmp.code = code;
                    tmp.libelle = libelle;
                    tmp.prix = prix;
                    tmp.count = count;
                    cybenexSubGroup stmp = new cybenexSubGroup();
                    stmp.facture = versioson;
                    stmp.client = client;
                    stmp.codeClient = codeClient;
                    stmp.dt = dt;
                    stmp.quantite = count;
                    tmp.subg.Add(stmp);
                    // addGroup receives the one-line group, and the grid later shows the resulting
                    // groups list.
                    this.myCybenexClass.addGroup(tmp);

                    this.myApp.TVT.AjouteDebug("importeExcel number=" + versioson + " client=" + client + " dt=" + dt.ToShortDateString() + " code=" + code + " libelle=" + libelle + " ht=" + prix.ToString());
                    r++;
                }
                /* Calculer les royalties */
                double grandTotal = 0;
                // The second pass counts groups with nonzero royalties and sums royalties × count.
                // The result is used only for the debug log line below.
                r = 0;
                j = 0;
                while (j < this.myCybenexClass.groups.Count)
                {
                    if (this.myCybenexClass.groups[j].royalties == 0)
                    {
                        j++;
                        continue;
                    }
                    r++;
                    grandTotal += (this.myCybenexClass.groups[j].royalties * this.myCybenexClass.groups[j].count);
                    j++;
                }
                this.myApp.TVT.AjouteDebug("Count="+r.ToString()+"/"+this.myCybenexClass.groups.Count.ToString()+" total="+grandTotal.ToString());
            }
            catch (Exception er)
            {
                // Errors are logged and shown. The grid then displays whatever groups were
                // read before the failure.
                this.myApp.TVT.AjouteDebug("importeExcel error:" + er.Message);
                MessageBox.Show(er.Message.ToString());
            }
        }

        /// <summary>
        /// When exactly one group is selected, the second grid shows that group's invoice lines.
        /// Clearing ItemsSource first forces a rebind even when the same list is assigned again.
        /// Any exception is swallowed.
        /// </summary>
        private void dataGrid1_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                if (this.canSelect == true)
                {
                    int i = this.view.DataControl.SelectedItems.Count;
                    if (i == 1)
                    {
                        cybenexGroup group = this.view.DataControl.SelectedItems[0] as cybenexGroup;
                        this.dataGrid2.ItemsSource = null;
                        this.dataGrid2.ItemsSource = group.subg;
                    }
                }
            }
            catch
            {
            }
        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.canSelect == true)
                {
                    int i = this.view.DataControl.SelectedItems.Count;
                    if (i == 1)
                    {
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Opens the combined PDF and finds the first case-sensitive whole-word match of word. It
        /// then copies pages, starting at that page, into a file named after the word in a fixed
        /// temp folder. Copying stops when the copied pages contain "Net à payer" or when the page
        /// index passes 4. That limit is an absolute page index, so a match on page 3 copies at
        /// most indexes 2, 3 and 4.
        /// </summary>
        private void testPDF(string word)
        {
            String pdfSource = this.pdfsDir.Text;
            using(PdfDocumentProcessor processor=new PdfDocumentProcessor())
            {
                processor.LoadDocument(pdfSource);
                PdfTextSearchParameters pars = new PdfTextSearchParameters();
                pars.CaseSensitive = true;
                pars.WholeWords = true;
                PdfTextSearchResults r = processor.FindText(word,pars);
                if(r.Status==PdfTextSearchStatus.Found)
                {
                    using (PdfDocumentProcessor document2 = new PdfDocumentProcessor())
                    {
                        // The destination name is built before word is reused as the
                        // end-of-invoice marker on the next lines.
                        String pdfDest = @"c:\temp\" + word + ".pdf";
                        document2.CreateEmptyDocument(pdfDest);
                        int i = r.PageNumber - 1;
                        while (true)
                        {
                            document2.Document.Pages.Add(processor.Document.Pages[i]);
                            word = "Net à payer";
                            PdfTextSearchParameters pars2 = new PdfTextSearchParameters();
                            pars2.CaseSensitive = false;
                            pars2.WholeWords = true;
                            PdfTextSearchResults r2 = document2.FindText(word, pars2); 
                            if (r2.Status==PdfTextSearchStatus.Found)
                            {
                                break;
                            }
                            i++;
                            if(i>4)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies the invoice number of the first selected line to the clipboard as text. This
        /// needs exactly one selected group and at least one selected line.
        /// </summary>
        private void pdfClick2(object sender, RoutedEventArgs e)
        {
            int i = this.view.DataControl.SelectedItems.Count;
            if (i == 1 && this.view2.DataControl.SelectedItems.Count > 0)
            {
                cybenexSubGroup subgroup = this.view2.DataControl.SelectedItems[0] as cybenexSubGroup;
                // il faut copier dans le presse papier quelque chose
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.Text, subgroup.facture);
            }
        }
        /// <summary>
        /// Sums group royalties × line quantity over the lines flagged iremoved, meaning the amount
        /// taken out, and shows it using current-culture formatting. For example, one removed line
        /// with quantity 4 in a group with royalties 12.5 adds 50.
        /// </summary>
        private void calcule()
        {
            int j;
            int r;
            double x = 0;
            /* Calculer les royalties */
            r = 0;
            j = 0;
            while (j < this.myCybenexClass.groups.Count)
            {
                cybenexGroup group = this.myCybenexClass.groups[j];
                if (group.subg == null || group.subg.Count == 0)
                {
                    j++;
                    continue;
                }
                r = 0;
                while (r < group.subg.Count)
                {
                    if (group.subg[r].iremoved == false)
                    {
                        /* on le garde */
                    }
                    else
                    {
                        x += group.royalties * group.subg[r].quantite;
                    }
                    r++;
                }
                j++;
            }
            this.totalEnleve.Text = x.ToString();
        }
        private void calculeClick(object sender, RoutedEventArgs e)
        {
            this.calcule();
        }
        /// <summary>
        /// Starts the reader executable from acroDir with the combined PDF and the selected line's
        /// invoice number as the search term. It needs one selected group and a selected line.
        /// </summary>
        private void pdfClick(object sender, RoutedEventArgs e)
        {
            int i = this.view.DataControl.SelectedItems.Count;
            if (i == 1 && this.view2.DataControl.SelectedItems.Count > 0)
            {
                cybenexSubGroup subgroup = this.view2.DataControl.SelectedItems[0] as cybenexSubGroup;
                string filename = System.IO.Path.GetFileName(this.acroDir.Text);
                string directory = System.IO.Path.GetDirectoryName(this.acroDir.Text);

                /* Lancer le pdf */
                System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo();

                startInfo.UseShellExecute = true;

                // The executable is given as a bare file name with WorkingDirectory set to its
                // folder, and it is started through the shell.
                startInfo.FileName = filename;
                startInfo.WorkingDirectory = directory;
                // Double quotes are stripped so the invoice number cannot close the quoted /A
                // argument early. A null invoice becomes an empty search.
                string facture = (subgroup.facture ?? "").Replace("\"", "");
                // "/A" passes reader open parameters: 100% zoom, navigation pane, and a search for
                // the invoice. The PDF path is appended in quotes.
                startInfo.Arguments = "/A \"zoom=100&navpanes=1=OpenActions&search=" + facture + "\" \"" + this.pdfsDir.Text + "\"";
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                // Process.Start can return null when the shell starts no new process. The handle
                // is released at once without waiting, and the reader keeps running.
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(startInfo);
                if (p != null)
                {
                    p.Close();
                    p.Dispose();
                    p = null;
                }
            }
        }

        private void dataGrid2_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                if (this.canSelect == true)
                {
                }
            }
            catch
            {
            }
        }

        private void dataGrid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.canSelect == true)
                {
                    int i = this.view.DataControl.SelectedItems.Count;
                    if (i == 1)
                    {
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes one PDF per kept invoice line into the export folder. Each file holds the pages
        /// of the combined PDF that begin at the first match of the invoice number. It stops with a
        /// message if no export folder is set.
        /// </summary>
        private void fichierPDFClick(object sender, RoutedEventArgs e)
        {
            if (this.exportPDFDir.Text == "")
            {
                MessageBox.Show("Merci de renseigner un directory pour sauvegarder les pdfs. Attention ce dossier doit être le même chez bernard et cybenex");
                return;
            }
            /* Calculer les royalties */
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            int j;
            int r;
            r = 0;
            /* Tout mettre ensemble */
            cybenexWordClass tmp = new cybenexWordClass();
            j = 0;
            // Same gathering as wordClick: each unflagged line becomes a one-line client group,
            // with price and royalties multiplied by the line quantity, for example price 15 ×
            // quantity 3 = 45. Flagged lines are only logged.
            while (j < this.myCybenexClass.groups.Count)
            {
                cybenexGroup group = this.myCybenexClass.groups[j];
                if (group.subg == null || group.subg.Count == 0)
                {
                    j++;
                    continue;
                }
                r = 0;
                while (r < group.subg.Count)
                {
                    if (group.subg[r].iremoved == false)
                    {
                        /* on le garde */
                        cybenexWordGroup tmp2 = new cybenexWordGroup();
                        tmp2.client = group.subg[r].client;
                        tmp2.codeClient = group.subg[r].codeClient;
                        cybenexWordSubGroup s2tmp2 = new cybenexWordSubGroup();
                        s2tmp2.prix = group.prix * group.subg[r].quantite;
                        s2tmp2.royalties = group.royalties * group.subg[r].quantite;
                        s2tmp2.facture = group.subg[r].Facture;
                        s2tmp2.dt = group.subg[r].dt;
                        tmp2.subg.Add(s2tmp2);
                        tmp.addGroup(tmp2);
                    }
                    else
                    {
                        this.myApp.TVT.AjouteDebug("ne prend pas en compte:" + group.subg[r].Facture);
                    }
                    r++;
                }
                j++;
            }
            /* Il faut tout trier */
            tmp.groups.Sort();
            /* on copie les fichiers pdfs */
            int i = 0;
            try
            {
                /* Rechercher dans la liste les pdfs s'il y en a */
                String pdfSource = this.pdfsDir.Text;
                using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
                {
                    // pdfsDir holds the path of one combined PDF that contains every invoice.
                    processor.LoadDocument(pdfSource);
                    PdfTextSearchParameters pars = new PdfTextSearchParameters();
                    pars.CaseSensitive = true;
                    pars.WholeWords = true;

                    j = 0;
                    while (j < tmp.groups.Count)
                    {
                        cybenexWordGroup tmpGroup = tmp.groups[j];
                        if (tmpGroup.subg == null || tmpGroup.subg.Count == 0)
                        {
                            j++;
                            continue;
                        }
                        r = 0;
                        while (r < tmpGroup.subg.Count)
                        {
                            // Case-sensitive whole-word search over the whole combined PDF. Only
                            // the first hit's page is used.
                            PdfTextSearchResults resultOfSearch = processor.FindText(tmpGroup.subg[r].facture, pars);
                            if (resultOfSearch.Status == PdfTextSearchStatus.Found)
                            {
                                using (PdfDocumentProcessor document2 = new PdfDocumentProcessor())
                                {
                                    // The file is named after the invoice number.
                                    // creeTousDirectory runs first so the export folder path
                                    // exists before the empty document is created.
                                    String pdfDest = this.exportPDFDir.Text + "\\" + tmpGroup.subg[r].facture + ".pdf";
                                    this.myApp.TVT.creeTousDirectory(pdfDest);
                                    document2.CreateEmptyDocument(pdfDest);
                                    // PageNumber is 1-based and turns into a 0-based page index
                                    // below. When it is 0, no page is copied and the file is not
                                    // counted in i.
                                    int iii = resultOfSearch.PageNumber;
                                    if (iii > 0)
                                    {
                                        iii -= 1;
                                        while (true)
                                        {
                                            // Pages are appended until the copied pages contain
                                            // "Net à payer", which ends an invoice, or until five
                                            // pages are copied or the document ends.
                                            document2.Document.Pages.Add(processor.Document.Pages[iii]);
                                            string word="Net à payer";
                                            PdfTextSearchParameters pars2 = new PdfTextSearchParameters();
                                            pars2.CaseSensitive = false;
                                            pars2.WholeWords = true;
                                            PdfTextSearchResults r2 = document2.FindText(word, pars2);
                                            if (r2.Status == PdfTextSearchStatus.Found)
                                            {
                                                break;
                                            }
                                            iii++;
                                            // With a start index s, pages s to s + 4 are copied at
                                            // most. For example, a match on page 2 copies indexes
                                            // 1 to 5 unless "Net à payer" appears sooner or the
                                            // document ends.
                                            if (iii - (resultOfSearch.PageNumber - 1) > 4 || iii >= processor.Document.Pages.Count)
                                            {
                                                break;
                                            }
                                        }
                                        i++;

                                    }
                                }
                            }
                            r++;
                        }
                        j++;
                    }
                }
                // i counts only files that received pages, so it can be lower than the number of
                // kept lines.
                MessageBox.Show("Procédure terminée, a généré " + i.ToString() + " pdfs");
            }
            catch (Exception er)
            {
                // Any failure ends the whole run. Files already written stay on disk, and the
                // completion message is not shown.
                if (er.Message != null)
                {
                    this.myApp.TVT.AjouteDebug("wordClick error:" + er.Message.ToString());
                    MessageBox.Show(er.Message.ToString());
                }
            }
            return;
        }
        /// <summary>
        /// Builds a report from the unflagged lines by appending to the royaltiesCybenex.docx
        /// template. The result is saved beside the spreadsheet under the same name with the
        /// extension replaced by .doc, and then opened.
        /// </summary>
        private void wordClick(object sender, RoutedEventArgs e)
        {
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            int j;
            int r;
            double grandTotal = 0;
            r = 0;
            /* Tout mettre ensemble */
            cybenexWordClass tmp = new cybenexWordClass();
            j = 0;
            while (j < this.myCybenexClass.groups.Count)
            {
                cybenexGroup group = this.myCybenexClass.groups[j];
                if (group.subg == null || group.subg.Count == 0)
                {
                    j++;
                    continue;
                }
                r = 0;
                while (r < group.subg.Count)
                {
                    if (group.subg[r].iremoved==false)
                    {
                        /* on le garde */
                        cybenexWordGroup tmp2 = new cybenexWordGroup();
                        tmp2.client = group.subg[r].client;
                        tmp2.codeClient = group.subg[r].codeClient;
                        cybenexWordSubGroup s2tmp2 = new cybenexWordSubGroup();
                        s2tmp2.prix = group.prix * group.subg[r].quantite;
                        s2tmp2.royalties = group.royalties * group.subg[r].quantite;
                        s2tmp2.facture = group.subg[r].Facture;
                        s2tmp2.dt = group.subg[r].dt;
                        tmp2.subg.Add(s2tmp2);
                        tmp.addGroup(tmp2);
                    }
                    else
                    {
                        this.myApp.TVT.AjouteDebug("ne prend pas en compte:"+ group.subg[r].Facture);
                    }
                    r++;
                }
                j++;
            }

            /* save en word en s'inspirant de celui présent */
            string filerename = this.fichierExcel.Text;
            int p = filerename.LastIndexOf('.');
            if (p != -1)
            {
                // For example, C:\data\roy.xlsx becomes C:\data\roy.doc.
                filerename = filerename.Substring(0, p) + ".doc";
            }
            try
            {
                // Any existing report is deleted first. Failures, such as the file being open
                // elsewhere, are ignored, and the save below then decides the outcome.
                File.Delete(filerename);
            }catch
            {
            }
            try
            {
                string filename = this.myApp.TVT.BraraLinLocalDirectory + "\\royaltiesCybenex.docx";

                using (RichEditDocumentServer server = new RichEditDocumentServer())
                {
                    // If the template does not load, nothing is written or opened and no message
                    // is shown.
                    bool b = server.LoadDocument(filename, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
                    if (b == true)
                    {
                        DevExpress.XtraRichEdit.API.Native.Document document = server.Document;
                        double total2 = 0;
                        // The appends are batched between BeginUpdate and EndUpdate so the
                        // document updates once.
                        document.BeginUpdate();

                        /* Make a letter for this one */
                        tmp.groups.Sort();
                        j = 0;
                        while (j < tmp.groups.Count)
                        {
                            cybenexWordGroup group = tmp.groups[j];
                            if (group.subg == null || group.subg.Count == 0)
                            {
                                j++;
                                continue;
                            }

                            // Each client's lines are sorted with cybenexWordSubGroup's comparison
                            // before printing.
                            group.subg.Sort();

                            document.AppendText("\n");
                            // The client code is printed in bold, followed by one tab-separated
                            // line per invoice with the date as day-month, the invoice number, the
                            // price and the royalties.
                            document.AppendHtmlText("<b>" + group.codeClient + "</b><br/>");
                            double totalGroup = 0;
                            r = 0;
                            while (r < group.subg.Count)
                            {
                                string sprix = "";
                                double db = group.subg[r].prix;
                                // Double.Epsilon is the smallest positive double, so this test
                                // holds only for exact whole numbers. Whole numbers print without
                                // decimals and others with two, using the current culture. For
                                // example, 30 prints as "30" and 12.5 as "12.50".
                                if (Math.Abs(db % 1) <= (Double.Epsilon * 100))
                                {
                                    sprix = db.ToString();
                                }
                                else
                                {
                                    sprix = String.Format("{0:0.00}", db);
                                }
                                string sroyalties = "";
                                double dbb = group.subg[r].royalties;
                                totalGroup += dbb;
                                if (Math.Abs(dbb % 1) <= (Double.Epsilon * 100))
                                {
                                    sroyalties = dbb.ToString();
                                }
                                else
                                {
                                    sroyalties = String.Format("{0:0.00}", dbb);
                                }
                                string text = "" + group.subg[r].dt.ToString("dd-MM", provider) + "  -  " + group.subg[r].facture + "\t\t" + sprix + "\t\t\t" + sroyalties;

                                document.AppendText(text + "\n");
                                r++;
                            }
                            string ssrt = "";
                            if (Math.Abs(totalGroup % 1) <= (Double.Epsilon * 100))
                            {
                                ssrt = totalGroup.ToString();
                            }
                            else
                            {
                                ssrt = String.Format("{0:0.00}", totalGroup);
                            }
                            // The per-client total is the sum of that client's line royalties,
                            // formatted by the same whole-number rule.
                            document.AppendText("\t\t\t\t\t\t\t\t\t\ttotal: "+ssrt+"\n");
                            total2 += totalGroup;
                            j++;
                        }

                        string ss = "";
                        if (Math.Abs(total2 % 1) <= (Double.Epsilon * 100))
                        {
                            ss = total2.ToString();
                        }
                        else
                        {
                            ss = String.Format("{0:0.00}", total2);
                        }
                        // The grand total adds up the per-client totals.
                        document.AppendText("\t\t\t\t\t\t\t\t\t\tgrand total: "+ ss + "\n");
                        document.EndUpdate();

                        // The document is written in OpenXml format to the derived file name and
                        // then opened with the shell's default handler.
                        server.SaveDocument(filerename, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);

                        System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.UseShellExecute = true;
                        startInfo.FileName = filerename;

                        System.Diagnostics.Process p2 = null;
                        p2= System.Diagnostics.Process.Start(startInfo);
                        if(p2!=null)
                        {
                            p2.Close();
                            p2.Dispose();
                            p2 = null;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                if (er.Message != null)
                {
                    this.myApp.TVT.AjouteDebug("wordClick error:" + er.Message.ToString());
                    MessageBox.Show(er.Message.ToString());
                }
            }

            return;
        }
        /// <summary>
        /// Chooses the combined PDF file that the PDF handlers read. This is the file picker,
        /// unlike the export handler, whose name differs only by letter case.
        /// </summary>
        private void fichierPdfClick(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.AllowNonFileSystemItems = true;
            dialog.EnsureReadOnly = true;
            dialog.DefaultDirectory = this.myApp.TVT.BraraLinLocalDirectory;
            dialog.InitialDirectory = this.myApp.TVT.BraraLinLocalDirectory;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                this.pdfsDir.Text = dialog.FileName;
            }
        }
        /// <summary>
        /// After a file is picked, the first grid is unbound, the group list is rebuilt by
        /// importeExcel2, and the list is sorted and rebound. The removed total is reset to 0 for
        /// the new lines.
        /// </summary>
        private void fichierExcelClick(object sender, RoutedEventArgs e)
        {
            /* Faire une grille pour afficher tout ce qui est possible d'afficher */
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.AllowNonFileSystemItems = true;
            dialog.EnsureReadOnly = true;
            dialog.DefaultDirectory = this.myApp.TVT.BraraLinLocalDirectory;
            dialog.InitialDirectory = this.myApp.TVT.BraraLinLocalDirectory;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                this.fichierExcel.Text = dialog.FileName;
                this.dataGrid1.ItemsSource = null;
                this.importeExcel2(dialog.FileName);
                this.myCybenexClass.groups.Sort();
                this.dataGrid1.ItemsSource = this.myCybenexClass.groups;
                this.totalEnleve.Text = "0";
            }
        }
        /// <summary>
        /// Closes without calling save, so in-memory changes are discarded.
        /// </summary>
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Copies the text boxes into myCybenexClass, shows the target path, and saves everything,
        /// including the removal flags, to cybenexName.
        /// </summary>
        private void clickOK()
        {
            this.getParameters();
            MessageBox.Show(this.cybenexName);
            this.myCybenexClass.save(this.cybenexName);
        }
        /// <summary>
        /// Saves first and then closes the window.
        /// </summary>
        private void clickOK(object sender, RoutedEventArgs e)
        {
            this.clickOK();
            this.Close();
        }
    }
}
