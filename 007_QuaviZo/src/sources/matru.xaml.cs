/*
 * A WPF dialog that unpacks a stored key into seven fields, lets the user edit them and builds a
 * new key from them. On opening, myApp.extraitMatru fills name, three numeric and three text
 * values from ScheduleSettings.key; an empty second text field is prefilled from the configured
 * server address. calcule joins the fields with a hash and encrypts the result. OK saves that key
 * and passes it to myApp.matru, while the EveryWhere button only displays it.
 */
using System.Windows.Controls;

using System;
using System.Windows;

using System.Security.Cryptography;
using DevComponents.WpfEditors;


using System.Net.Http;

using Newtonsoft.Json;

using Google.Apis.Drive.v2.Data;
using Google.Apis.Drive.v2;

using Google.Apis.Auth.OAuth2;
using System.Security.Policy;

using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Requests;
using Microsoft.Win32;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour matru.xaml
    /// </summary>
    public partial class matruWindow : System.Windows.Window
    {
        public App myApp;
        public int com = 0;

        public matruWindow()
        {
            myApp = System.Windows.Application.Current as App;
            InitializeComponent();
            string name = "";
            string Var1 = "";
            string Var2 = "";
            string Var3 = "";
            string s1 = "";
            string s2 = "";
            string s3 = "";

            // The seven locals receive their values by ref; they share names with the controls,
            // hence the this. prefix below.
            myApp.extraitMatru(ScheduleSettings.key, ref name, ref Var1, ref Var2, ref Var3, ref s1, ref s2, ref s3);
            NameT.Text = name;
            this.Var1.Text = Var1;
            this.Var2.Text = Var2;
            this.Var3.Text = Var3;
            this.s1.Text = s1;
            this.s2.Text = s2;
            string shada = myApp.TVT.tvt.tvto.bufSX[10]; //url du serveur
            
            //se contenter de la partie qui comporte le nom du serveur
            try
            {
                shada = shada.ToLower();
                shada = shada.Replace("http://", "");
                shada = shada.Replace("https://", "");
                //découpe derrière "/" pour ne mettre que la base de données
                int lastIndex = shada.LastIndexOf('/');
                if (lastIndex != -1) {
                    shada = shada.Substring(0,lastIndex);
                }
                //uniformisation avec l'héritage
                shada = shada.Replace('/', '_');
            }
            catch
            {
                
            }
            
            // The server value is used only when the decoded key holds no second text value.
            if (s2 == "") this.s2.Text = shada;
            this.s3.Text = s3;
        }

       
        //--- methode to calculate a hash of a string ---
        //-----------------------------------------------------------------------
        public UInt32 calculeHash(string name)
        {
            // Null or empty input gives 0.
            if (name == null || name.Length == 0) return 0;
            UInt32 hash=0;
            int len = name.Length;
            for (int i = 0; i < len; ++i)
            {
                // The hash is the sum of the UTF-16 code units, so "ab" gives 97 + 98 = 195, and
                // reordered characters give the same value.
                hash += name[i];
            }
            return hash;
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        string calcule()
        {
            //name
            string name = NameT.Text;
            if (name == null) name = "";
            //int1
            string var1 = Var1.Text;
            // Empty numeric fields become "0" so the comma-separated layout always has seven
            // values.
            if (var1 == null || var1 == "") var1 = "0";
            //int2
            string var2 = Var2.Text;
            if (var2 == null || var2 == "") var2 = "0";
            //int3
            string var3 = Var3.Text;
            if (var3 == null || var3 == "") var3 = "0";
            //string1
            string s1 = this.s1.Text;
            if (s1 == null) s1 = "";
            //string2
            string s2 = this.s2.Text;
            if (s2 == null) s2 = "";
            //string3
            string s3 = this.s3.Text;
            if (s3 == null) s3 = "";
            //cacule
            string to_swap = name + "," + var1 + "," + var2 + "," + var3 + "," + s1 + "," + s2 + "," + s3;

            // Continuing the example, the hash is 65 + 6×44 + 3×48 = 473, giving "A,0,0,0,,,,473".
            string tab = to_swap + "," + calculeHash(to_swap);
            string my_key = everyWhereDatabase.CryptorEngine.Encrypt(tab,true);
            my_key = my_key.Trim();
            return my_key;
        }

        void clickOK()
        {
            // The key is stored before myApp.matru is called so that call receives the new value.
            ScheduleSettings.key = calcule();
            myApp.matru(NameT.Text, ScheduleSettings.key, 0);
        }
        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
            Close();
        }



        private void clickEveryWhere(object sender, RoutedEventArgs e)
        {
            // This shows the key without storing it or calling myApp.matru.
            everyWhere.Text = calcule();
        }

        private void clickServeurs(object sender, RoutedEventArgs e)
        {
            ServeursLicense dlg = new ServeursLicense();

            // The dialog is owned by the application's main window and blocks until it closes.
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        private void s3_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
