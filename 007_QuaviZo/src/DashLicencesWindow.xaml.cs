/*
 * A WPF user control that edits the customer and administrator contact details and the licence
 * list of one schedule level, chosen from the application's dashboard value when the control
 * loads. On load it copies that level's ScheduleLevels record into the text boxes and binds the
 * level's licence items to Liste1. updateInfos writes edited text back into the record and raises
 * modif whenever something differs. Adding a licence posts the code, level, server host name and a
 * Base64-encoded serialized customer record to the licence server, and on an "ok" reply stores the
 * new item and reloads the list. On navigating away, changes are persisted through the App only
 * when the save button was used or the user answers Yes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviZo.sources;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Navigation;
using WinProps;
using System.Net;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Contacts;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Calendar.v3.Data;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.SharePoint.Client;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using System.Web;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Data.Odbc;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Data.SqlServerCe;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Microsoft.WindowsAPICodePack.Dialogs;
using DevExpress.Xpf.WindowsUI.Internal;
using Chilkat;
using System.ServiceProcess;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using ISqlCeScripting;
using SqlCeScripting;
using System.Xml.Serialization;
using DevExpress.Data.Filtering;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using DevExpress.Xpf.Core;

using Microsoft.IdentityModel;
using DevExpress.XtraRichEdit.Fields;

#pragma warning disable CS8603
#pragma warning disable CS0168
#pragma warning disable CS8625
#pragma warning disable CS8622
#pragma warning disable CS8602

namespace QuaviZo
{
    public partial class DashLicencesWindow : UserControl, INavigationAware
    {

        public App myApp;
        /// <summary>
        /// Set by the save button or by a Yes answer when leaving; NavigatingFrom persists only
        /// when it is true, and UserControl_Loaded resets it.
        /// </summary>
        public bool doNot = false;
        public int com = 0;
        public int level = 0;


        /// <summary>
        /// Licence set for the current level: ldi holds the items shown in Liste1, and
        /// Delete1_Click moves removed items into ldiD before everything is handed to
        /// LicencesItemUpdateAll.
        /// </summary>
        public TVTLicence licences;

        /// <summary>
        /// Record of the edited level, taken from myApp.sll[level]; the text boxes are filled from
        /// it and written back into it.
        /// </summary>
        public ScheduleLevels SL = null;
        /// <summary>
        /// Raised by updateInfos, by compteLicences and at the end of an add request; it is never
        /// cleared here, and once true NavigatingFrom asks whether to save.
        /// </summary>
        public bool modif=false;

        /// <summary>
        /// Cleared while Liste1 is rebuilt in the add and delete handlers and set again afterwards
        /// and at the end of loading.
        /// </summary>
        bool doit = false;

        /// <summary>
        /// Customer ID on the licence server: read from SL at load, replaced by the server's reply
        /// after a successful add, and copied back into SL by updateInfos.
        /// </summary>
        int jjID = 0;

        public DashLicencesWindow()
        {

            myApp = Application.Current as App;
            doNot = false;

            // DataContext is set before InitializeComponent so bindings declared in the XAML
            // resolve against this control from the start.
            this.DataContext = this;
            InitializeComponent();
        }
        void INavigationAware.NavigatedFrom(NavigationEventArgs e)
        {
        }

        void INavigationAware.NavigatedTo(NavigationEventArgs e)
        {
        }
        void INavigationAware.NavigatingFrom(NavigatingEventArgs e)
        {
            // Refreshing SL from the boxes first makes modif reflect edits made since the last
            // refresh.
            updateInfos();

            if (modif)
            {
                // The prompt appears only when something changed; Yes sets doNot, while No leaves
                // an earlier true value from the save button in place.
                var res = myApp.TVTMessageBox(myApp.TVT.getMessage(2174), myApp.TVT.getMessage(17), 0);
                if (res == MessageBoxResult.Yes)
                {
                    doNot = true;
                }
            }


            if (doNot)
            {
                // Order kept here: the record is processed by faitArgument, the licence items are
                // stored, then the level record, then the App is told the licences changed.
                SL.faitArgument();
                myApp.LicencesItemUpdateAll(ref licences);
                myApp.ScheduleLevelsUpdate(SL);
                myApp.SayLicencesHaveChanged();
            }
          
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
         
            doNot = false;
            // level indexes myApp.sll below, so dashBoardValue1 must be a valid index into it; a
            // new TVTLicence is built on every load, so an earlier ldiD list is dropped.
            level = myApp.dashBoardValue1;
            myID.Visibility = Visibility.Hidden ;
            licences = new TVTLicence();
            licences.level = level;
            licences.ldi = myApp.getTVTLicencesItemList(level);


            Liste1.ItemsSource = licences.ldi;
            Liste1.SelectedItem = null;
            SL = myApp.sll[level];

            // putArgument runs on SL before any of its fields are read into the boxes.
            SL.putArgument();

            myID.Text = "ID=" + SL.jjID.ToString();
            jjID = SL.jjID;

       


            companyName.Text = SL.Societe;
            integrateur.Text = SL.Integrateur;
            clientNom.Text = SL.clientName;
            clientPrenom.Text = SL.clientPrenom;
            clientEmail.Text = SL.clientMail;
            clientTel.Text = SL.clientTel;
            adminName.Text = SL.adminName;
            
            adminPrenom.Text = SL.adminPrenom;
            adminEmail.Text = SL.adminMail;
            adminTel.Text = SL.adminTel;
            adresse.Text = SL.adresse;
            ville.Text = SL.ville;
            codePostal.Text = SL.codePostal;
            pays.Text = SL.pays;
            commentaires.Text = SL.commentaires;
            clientPortable.Text = SL.clientPortable;
            adminPortable.Text = SL.adminPortable;

            // Can raise modif immediately if the stored total differs from the sum of the loaded
            // items.
            compteLicences();

            doit = true;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }








        private void mySave_Click_1(object sender, RoutedEventArgs e)
        {
            // Going back through the enclosing NavigationFrame's journal triggers NavigatingFrom,
            // where doNot makes the save happen.
            doNot = true;
            var te = DevExpress.Xpf.Core.Native.LayoutHelper.FindLayoutOrVisualParentObject<NavigationFrame>(sender as DependencyObject, false);
            te.Journal.GoBack();

        }

        /// <summary>
        /// Compares each box with its SL field, copies only differing values and raises modif; for
        /// example, changing only the town box writes SL.ville and leaves every other field
        /// untouched. jjID is compared too, so an ID returned by the server reaches SL.
        /// </summary>
        private void updateInfos()
        {
            if (companyName.Text != SL.Societe)
            {
                SL.Societe = companyName.Text;
                modif = true;
            }


            if (integrateur.Text != SL.Integrateur)
            {
                SL.Integrateur = integrateur.Text;
                modif = true;
            }

            if (clientNom.Text != SL.clientName)
            {
                SL.clientName = clientNom.Text;
                modif = true;
            }
            if (clientPrenom.Text != SL.clientPrenom)
            {
                SL.clientPrenom = clientPrenom.Text;
                modif = true;
            }

            if (clientEmail.Text != SL.clientMail)
            {
                SL.clientMail = clientEmail.Text;
                modif = true;
            }

            if (clientTel.Text != SL.clientTel)
            {
                SL.clientTel = clientTel.Text;
                modif = true;
            }

            if (adminName.Text != SL.adminName)
            {
                SL.adminName = adminName.Text;
                modif = true;
            }

            if (adminPrenom.Text != SL.adminPrenom)
            {
                SL.adminPrenom = adminPrenom.Text;
                modif = true;
            }


            if (adminEmail.Text != SL.adminMail)
            {
                SL.adminMail = adminEmail.Text;
                modif = true;
            }

            if (adminTel.Text != SL.adminTel)
            {
                SL.adminTel = adminTel.Text;
                modif = true;
            }

            if (adresse.Text != SL.adresse)
            {
                SL.adresse = adresse.Text;
                modif = true;
            }

            if (ville.Text != SL.ville)
            {
                SL.ville = ville.Text;
                modif = true;
            }

            if (codePostal.Text != SL.codePostal)
            {
                SL.codePostal = codePostal.Text;
                modif = true;
            }
            if (pays.Text != SL.pays)
            {
                SL.pays = pays.Text;
                modif = true;
            }
            if (commentaires.Text != SL.commentaires)
            {
                SL.commentaires = commentaires.Text;
                modif = true;
            }
            if (clientPortable.Text != SL.clientPortable)
            {
                SL.clientPortable = clientPortable.Text;
                modif = true;
            }
            if (adminPortable.Text != SL.adminPortable)
            {
                SL.adminPortable = adminPortable.Text;
                modif = true;
            }
            if (jjID != SL.jjID)
            {
                SL.jjID = jjID;
                modif = true;
            }


        }

        /// <summary>
        /// Sums nbreDiffs over ldi and shows the total; items with 5 and 3 give 8, and if
        /// SL.nbreLicences was 5 it becomes 8 and modif is raised. An empty list gives 0.
        /// </summary>
        public void compteLicences()
        {

            int lic = 0;
            if (licences.ldi.Count > 0)
            {
                for (int i = 0; i < licences.ldi.Count; i++)
                {
                    lic = lic + licences.ldi[i].nbreDiffs;
                }
            }
            myLicence.Text = lic.ToString();
            if(SL.nbreLicences!=lic)
            {
                SL.nbreLicences = lic;
                modif = true;
            }
        }
        private void Nouevau2_Click(object sender, RoutedEventArgs e)
        {
            updateInfos();
            // Company, integrator and the five customer-contact fields from name to phone must be
            // non-empty; address and administrator fields are optional.
            if(companyName.Text == "" || integrateur.Text == "" || clientNom.Text == "" || clientPrenom.Text == "" || clientEmail.Text == "" || clientTel.Text == "")
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(2115));
                return;
            }

            AskOneLicence ask = new AskOneLicence("QuaviZo", myApp.TVT.getMessage(2132),"");
            ask.Owner = Application.Current.MainWindow;
           
            ask.ShowDialog();
            // Continues only when the dialog reports com equal to 1.
            if (ask.com != 1) return;
            string s = ask.res;
            // Dashes are removed before the length check, so "XXXX-XXXX-XXXX" passes as 12
            // characters, while the stored item name at ast.name keeps the text as typed.
            string numero = s.Replace("-", "");
            if (numero.Length != 12)
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(2133));//Le nbre de chiffres du numero de licence est incorrect !
                return;
            }
            // A code already present in the current list is rejected before any request is sent.
            if (myApp.chercheSiLicenceExisteDeja(licences.ldi,numero)==true)
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(2186));
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;



            // Customer record sent to the server; contact names are joined as name, one space,
            // first name.
            ClientFinal1 cf = new ClientFinal1();
            cf.ClientFinalId = jjID;
            cf.Societe = companyName.Text;
            cf.Integrateur = integrateur.Text;
            cf.Adresse = adresse.Text;
            cf.CP = codePostal.Text;
            cf.Ville = ville.Text;
            cf.Pays = pays.Text;
            cf.Contact = clientNom.Text + " "+ clientPrenom.Text;
            cf.Mail_Contact = clientEmail.Text;
            cf.TelFixe = clientTel.Text;
            cf.TelMobile = clientPortable.Text;
            cf.Contact_Administratif = adminName.Text + " "+ adminPrenom.Text;
            cf.Mail_Contact_A = adminEmail.Text;
            cf.TelFixe_Contact_A = adminTel.Text;
            cf.TelMobile_Contact_A = adminPortable.Text;
            cf.Commentaires = commentaires.Text;

           

            string mys = myApp.TVT.SerializeObject(cf);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(mys);
            // Base64 lets the serialized record travel as a single form value.
            string encoded = Convert.ToBase64String(bytes);

            string xx = myApp.TVT.tvt.tvto.bufSX[10];
            string nomTvtCloud = "";
            try
            {
                xx = xx.ToLower();
                xx = xx.Replace("http://", "");
                xx = xx.Replace("https://", "");
                int passHTTP = xx.IndexOf('/');
                if (!(passHTTP == -1))
                {
                    xx = xx.Substring(0, passHTTP);
                }


            }
            catch
            {
                
            }
            nomTvtCloud = xx;


            string res = "";
            using (var client = new WebClient())
            {
                var values = new NameValueCollection();

                values["code"] = numero;
                values["schlvl"] = level.ToString();
                values["nomtvtcloud"] = nomTvtCloud;
                values["objclient"] = encoded;

                // UploadValues posts the values as a URL-encoded form to licenceServerURL and
                // returns the raw reply, decoded below as UTF-8 and parsed by
                // resultatJJ.loadFromString.
                var response = client.UploadValues(myApp.licenceServerURL, values);

                res = System.Text.Encoding.UTF8.GetString(response);

                resultatJJ r = new resultatJJ();
                r = r.loadFromString(res);
                if (r == null) MessageBox.Show("r is null!");
                else
                {
                    // Three outcomes: "echec" and any other status other than "ok" show the server
                    // message; only "ok" adds the licence.
                    if (r.statut == "echec")
                    {
                        System.Windows.MessageBox.Show(r.message);
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                    else
                    {if (r.statut == "ok")
                        {
                            doit = false;
                            // The server's customer ID replaces jjID, so the next updateInfos
                            // stores it in SL.
                            jjID = r.client;
                            myID.Text = "ID=" + jjID.ToString();
                            TVTLicenceItem ast = new TVTLicenceItem();
                            ast.name = s;
                            ast.dtStart = DateTime.Now;
                            try
                            {
                                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                // Expiration is read as day/month/year with a 24-hour time; the
                                // escaped slashes require literal '/' characters. If parsing
                                // fails, dtEnd is left unset by this code.
                                ast.dtEnd = DateTime.ParseExact(r.expiration, "dd\\/MM\\/yyyy HH:mm:ss", provider);
                            }
                            catch
                            {

                            }
                            ast.nbreDiffs = r.nb_licences;
                            ast.level = level;
                            ast.faitArgument();
                            licences.ldi.Add(ast);

                          

                            // The new item is stored at once, then the list is reloaded from the
                            // App so the display and the total reflect what was stored.
                            myApp.LicencesItemUpdateAll(ref licences);

                            licences = new TVTLicence();
                            licences.level = level;
                            licences.ldi = myApp.getTVTLicencesItemList(level);
                            compteLicences();

                            // Clearing ItemsSource before reassigning it forces Liste1 to rebuild
                            // from the new list.
                            Liste1.ItemsSource = null;
                            Liste1.Focus();
                            Liste1.ItemsSource = licences.ldi;
                            Liste1.SelectedItem = null;
                            Liste1.ScrollIntoView(Liste1.SelectedItem);
                            doit = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(r.message);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }
                }
            }
            // Restores the normal cursor on every path that gets a reply, whatever the status.
            Mouse.OverrideCursor = Cursors.Arrow;

            // Any add attempt that reaches this point marks the screen as modified, so leaving
            // will prompt.
            modif = true;
        }

        /// <summary>
        /// Removes the selected licence from the list and moves it into ldiD, so the deletion is
        /// applied when LicencesItemUpdateAll runs on leaving; nothing is sent to the licence
        /// server. With no selection nothing happens.
        /// </summary>
        private void Delete1_Click(object sender, RoutedEventArgs e)
        {
            TVTLicenceItem ast = Liste1.SelectedItem as TVTLicenceItem;
            if (!(ast == null))
            {
                doit = false;
                licences.ldiD.Add(ast);
                int index = Liste1.Items.IndexOf(ast);
                licences.ldi.Remove(ast);

                Liste1.ItemsSource = null;
                Liste1.ItemsSource = licences.ldi;
                Liste1.Focus();
                Liste1.SelectedItem = null;
                // Recounting after removal updates the total and raises modif when it changes.
                compteLicences();
                doit = true;
            }

        }
    }
}
