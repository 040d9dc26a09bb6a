/*
 * Runs first-start setup, demo setup and saving and loading of the application's options for the
 * App class. startNormal asks through a chain of dialogs for a connection mode, then for a local
 * database file or a SQL Server database, or a remote server address. It fills myTVTOptions as it
 * goes, and only when a branch succeeded does it import, save and open the main window. loadConfig
 * reads the options and layout XML from the temp prive directory and hands off to executeConfig,
 * which applies database type, language culture and proxy settings. saveConfig and saveLayout
 * write the same files back. Encrypt and Decrypt turn strings to and from base64 ciphertext with a
 * key derived from a fixed passphrase.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using System.Windows;

namespace QuaviZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// First-start flow. langue goes to initApp and dx, dy go to every dialog constructor. The
        /// outcome is only side effects on TVT, myTVTOptions, modeNouveau and doitImportDatabase,
        /// plus a new main window when a branch succeeds.
        /// </summary>
        public void startNormal(int langue, double dx, double dy)
        {
            initApp(langue);

            // com picks the switch case below. It stays 1 when newCloud is set, so the mode dialog
            // is skipped and the local or SQL Server path runs directly.
            int com = 1;
            if (newCloud)
            {
                com = 1;
            }
            else
            {
                // The mode dialog's com is read after ShowDialog returns. Case 0 does nothing, 1
                // sets up a local or SQL Server database, and 2 and 3 take a server URL. Any other
                // value falls to default, so nothing is stored and no window opens.
                sources.ChoixModeConnexion ccc = new sources.ChoixModeConnexion(dx, dy);
                ccc.Owner = Application.Current.MainWindow;
                ccc.ShowDialog();
                com = ccc.com;
            }

            // A marker file switches the local database to the .sdf format with typeDB 1;
            // otherwise the .mdb format with typeDB 0 is used. This must run before cheminSDF is
            // built below, because that path takes its extension from extDB.
            if (TVT.isFileExist("_baseSDF.txt"))
            {
                TVT.extDB = "sdf";
                TVT.typeDB = 1;
            }
            else
            {
                TVT.extDB = "mdb";
                TVT.typeDB = 0;
            }

            // Set to 1 only by a branch that stored usable settings. It gates the import,
            // saveConfig and the main window at the end, so leaving it at 0 returns with no window
            // shown.
            int prendreEnCompte = 0;

            switch (com)
            {
                case 0:
                    break;

                case 1:
                    int enCours = 0;
                    // A pending export is detected by either of two file names: the plain one, or
                    // the one with the _0000 suffix when the plain one is absent. Either sets
                    // enCours to 1.
                    string fileName = TVT.BraraLinLocalDirectory + @"\prive\QuaviZo_Export.txt";
                    if (TVT.isFileExist(fileName))
                    {
                        enCours = 1;
                    }
                    else
                    {
                        fileName = TVT.BraraLinLocalDirectory + @"\prive\QuaviZo_Export_0000.txt";
                        if (TVT.isFileExist(fileName))
                        {
                            enCours = 1;
                        }
                    }
                    if (enCours == 1)
                    {
                        // Only a Yes answer goes on to the SQL Server choice. Any other answer
                        // resets enCours to 0, so the local-database block below runs instead.
                        MessageBoxResult rrr = TVTMessageBox(TVT.getMessage(2241), TVT.getMessage(17), 0);
                        if (rrr == MessageBoxResult.Yes)
                        {
                            // The SQL dialog starts with empty server, options and prefix. Only
                            // com 2 is acted on here; any other value leaves enCours at 1, which
                            // skips the local-database block, so nothing is stored.
                            sources.ChoixCreationSQL choixCreationSQL = new sources.ChoixCreationSQL(0, "", "", "", false);
                            choixCreationSQL.Owner = Application.Current.MainWindow;
                            choixCreationSQL.ShowDialog();
                            if (choixCreationSQL.com == 2)
                            {
                                // charge database SQL server
                                // verfie que le serveur existe et que l'user et la connexion existent et fonctionnent
                                // verifie que la database existe
                                // si non create it purely
                                // si oui message avec demande d'effacer ou annuler
                                string cs = "Data Source=" + choixCreationSQL.serverName;
                                // Builds the server connection string. For server srv with empty
                                // options the result is Data Source=srv;Trusted_Connection=true
                                // (Windows authentication); otherwise the options text is appended
                                // after a semicolon.
                                if (choixCreationSQL.serverOptions != "")
                                {
                                    cs += ";" + choixCreationSQL.serverOptions;
                                }
                                else
                                {
                                    cs += ";Trusted_Connection=true";
                                }
                                string er = "";
                                bool res = false;
                                // The database name is the prefix joined with _BraraLin, for
                                // example acme_BraraLin, or plain BraraLin when no prefix was
                                // given.
                                if (choixCreationSQL.serverPrefix != "")
                                {
                                    res = sources.BraraLinLocalDatabase.CheckDatabaseExists(cs, choixCreationSQL.serverPrefix + "_BraraLin", out er);
                                }
                                else
                                {
                                    res = sources.BraraLinLocalDatabase.CheckDatabaseExists(cs, "BraraLin", out er);
                                }
                                if (res)
                                {
                                    // If the database already exists, a Yes answer sets res to
                                    // false so the settings are stored as for a new database. A No
                                    // leaves res true and nothing is stored.
                                    rrr = TVTMessageBox(TVT.getMessage(2238), TVT.getMessage(17), 0);
                                    if (rrr == MessageBoxResult.Yes)
                                    {
                                        res = false; // on le sait deja mais faut l'indiquer pour creerla ap√®s
                                    }
                                }
                                if (!res)
                                {
                                    // Stores the SQL Server settings with name and options
                                    // encrypted and the prefix in plain text. doitImportDatabase
                                    // makes importDatabase run at the end, before saveConfig.
                                    TVT.typeDB = 2;
                                    myTVTOptions.typeBase = 2;
                                    myTVTOptions.sqlName = encryptString(choixCreationSQL.serverName);
                                    myTVTOptions.sqlOptions = encryptString(choixCreationSQL.serverOptions);
                                    myTVTOptions.sqlPrefix = choixCreationSQL.serverPrefix;
                                    myTVTOptions.autoConnect = 1;
                                    myTVTOptions.typeBase = 2;
                                    doitImportDatabase = true;
                                    prendreEnCompte = 1;
                                    TVT.AjouteDebug("ici!!");
                                }
                            }
                        }
                        else
                        {
                            enCours = 0;
                        }
                    }

                    if (enCours == 0)
                    {
                        // Local database path is prive\QuaviZo plus the extension chosen above. An
                        // exception from the existence check is swallowed and leaves enCours at 0,
                        // so the file is treated as missing.
                        string cheminSDF = TVT.BraraLinLocalDirectory + @"\prive\QuaviZo." + TVT.extDB;
                        try
                        {
                            if (TVT.isFileExist(cheminSDF)) enCours = 1;
                        }
                        catch
                        {
                        }
                        if (enCours == 1)
                        { // on la propose
                            // Yes opens the existing file and checks its company password; No
                            // leads to a second prompt offering to replace the file with a fresh
                            // copy.
                            MessageBoxResult res = TVTMessageBox(TVT.getMessage(317), TVT.getMessage(17), 0);
                            if (res == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    sources.BraraLinLocalDatabase dd = new sources.BraraLinLocalDatabase(TVT, cheminSDF, "TVTS");
                                    // Only the first company level returned is used. An empty list
                                    // stores nothing and prendreEnCompte stays 0.
                                    System.Collections.Generic.List<sources.CompaniesLevels> dg = dd.getCompaniesLevelsList(0);
                                    if (dg.Count > 0)
                                    { // ouvre la boite de dialogue pour recuperer le mot de passe et le contr√ïler
                                        sources.CompaniesLevels cl = dg[0];
                                        // The company dialog is prefilled with the stored name.
                                        // Its password is decrypted before being compared with the
                                        // stored plain password, so the dialog hands back
                                        // encrypted text. That encrypted form is what goes into
                                        // the options.
                                        sources.ChoixCreationCompany dc = new sources.ChoixCreationCompany(dx, dy);
                                        dc.companyName.Text = cl.name;
                                        dc.Owner = Application.Current.MainWindow;
                                        dc.ShowDialog();
                                        if (dc.com == 1)
                                        {
                                            // controle le mot de passe
                                            if (decryptString(dc.password) != cl.password)
                                            {
                                                TVTMessageBox(TVT.getMessage(320));
                                            }
                                            else
                                            {
                                                myTVTOptions.serverCompany = dc.company;
                                                myTVTOptions.serverPassword = dc.password;
                                                myTVTOptions.autoConnect = 1;
                                                prendreEnCompte = 1;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any failure opening or reading the file is shown with a " 1"
                                    // suffix, and prendreEnCompte is left unchanged.
                                    TVTMessageBox(e.Message.ToString() + " 1");
                                }
                            }
                            else
                            {
                                // on la met a la place
                                res = TVTMessageBox(TVT.getMessage(318), TVT.getMessage(17), 0);
                                // Reached only after the open offer was declined. A Yes here asks
                                // for a new company and builds a new file over the old one.
                                if (res == MessageBoxResult.Yes)
                                { // demande les parametres pour creer la base TVTS
                                    sources.ChoixCreationCompany df = new sources.ChoixCreationCompany(dx, dy);
                                    df.Owner = Application.Current.MainWindow;
                                    df.ShowDialog();
                                    if (df.com == 1)
                                    {
                                        // creer la base
                                        string ss = TVT.BraraLinLocalDirectory + @"\QuaviZo\QuaviZoDefault." + TVT.extDB;
                                        // Copying with overwrite true replaces any existing local
                                        // file with the default template. The new company is then
                                        // added with the decrypted dialog values, and modeNouveau
                                        // marks the database as newly created.
                                        System.IO.File.Copy(ss, cheminSDF, true);
                                        sources.BraraLinLocalDatabase fd = new sources.BraraLinLocalDatabase(TVT, cheminSDF, "TVTS");
                                        fd.CompaniesAddNewCompany(decryptString(df.company), decryptString(df.password));

                                        myTVTOptions.serverCompany = df.company;
                                        myTVTOptions.serverPassword = df.password;
                                        myTVTOptions.autoConnect = 1;
                                        modeNouveau = 1;
                                        prendreEnCompte = 1;
                                    }
                                }
                            }
                        }
                        else
                        { // on en met une
                            // No local file exists. With newCloud, cmd is forced to 2 on the
                            // .\SQLExpress instance with empty options and prefix, so Windows
                            // authentication and the database BraraLin are used without any
                            // dialog.
                            int cmd = 0;
                            string unc = "";
                            string pwd = "";
                            string pwdp = "";
                            if (newCloud)
                            {
                                cmd = 2;
                                unc = @".\SQLExpress";
                            }
                            else
                            {
                                sources.ChoixCreationSQL df = new sources.ChoixCreationSQL(0, "", "", "", false);
                                df.Owner = Application.Current.MainWindow;
                                df.ShowDialog();
                                // The dialog's com decides the rest: 0 cancels, 1 creates a local
                                // file from the template, and any other value goes to the SQL
                                // Server branch.
                                cmd = df.com;
                                unc = df.serverName;
                                pwd = df.serverOptions;
                                pwdp = df.serverPrefix;
                            }
                            if (cmd != 0)
                            {
                                if (cmd == 1)
                                { // demande les parametres pour creer la base TVTS
                                    sources.ChoixCreationCompany df = new sources.ChoixCreationCompany(dx, dy);
                                    df.Owner = Application.Current.MainWindow;
                                    df.ShowDialog();
                                    if (df.com == 1)
                                    {
                                        // creer la base
                                        string ss = TVT.BraraLinLocalDirectory + @"\QuaviZo\QuaviZoDefault." + TVT.extDB;
                                        // Same creation as in the replace path: template copied
                                        // over cheminSDF, company added, encrypted values kept in
                                        // the options.
                                        System.IO.File.Copy(ss, cheminSDF, true);
                                        sources.BraraLinLocalDatabase fd = new sources.BraraLinLocalDatabase(TVT, cheminSDF, "TVTS");
                                        fd.CompaniesAddNewCompany(decryptString(df.company), decryptString(df.password));

                                        myTVTOptions.serverCompany = df.company;
                                        myTVTOptions.serverPassword = df.password;
                                        myTVTOptions.autoConnect = 1;
                                        modeNouveau = 1;
                                        prendreEnCompte = 1;
                                    }
                                }
                                else
                                {   // charge database SQL server
                                    TVT.AjouteDebug("I1");
                                    // verfie que le serveur existe et que l'user et la connexion existent et fonctionnent
                                    // verifie que la database existe
                                    // si non create it purely
                                    // si oui message avec demande d'effacer ou annuler
                                    string cs = "Data Source=" + unc;
                                    // Same connection string rule as in the pending-export path,
                                    // built from unc and pwd, with pwdp choosing the database
                                    // name.
                                    if (pwd != "")
                                    {
                                        cs += ";" + pwd;
                                    }
                                    else
                                    {
                                        cs += ";Trusted_Connection=true";
                                    }
                                    string er = "";
                                    bool res = false;
                                    if (pwdp != "")
                                    {
                                        res = sources.BraraLinLocalDatabase.CheckDatabaseExists(cs, pwdp + "_BraraLin", out er);
                                    }
                                    else
                                    {
                                        res = sources.BraraLinLocalDatabase.CheckDatabaseExists(cs, "BraraLin", out er);
                                    }
                                    if (res)
                                    {
                                        // An existing database gets a Yes/No prompt. Yes reuses it
                                        // and checks the company password; No offers to drop it.
                                        MessageBoxResult rrr = TVTMessageBox(TVT.getMessage(2237), TVT.getMessage(17), 0);
                                        if (rrr == MessageBoxResult.Yes)
                                        {
                                            try
                                            {
                                                // These TVT fields are set before the database
                                                // object is built on unc, and they keep the SQL
                                                // Server values whatever the password check gives.
                                                TVT.typeDB = 2;
                                                TVT.sqlOptions = pwd;
                                                TVT.sqlPrefix = pwdp;
                                                sources.BraraLinLocalDatabase dd = new sources.BraraLinLocalDatabase(TVT, unc, "TVTS");
                                                System.Collections.Generic.List<sources.CompaniesLevels> dg = dd.getCompaniesLevelsList(0);
                                                if (dg.Count > 0)
                                                { // ouvre la boite de dialogue pour recuperer le mot de passe et le contr√ïler
                                                    sources.CompaniesLevels cl = dg[0];
                                                    sources.ChoixCreationCompany dc = new sources.ChoixCreationCompany(dx, dy);
                                                    dc.companyName.Text = cl.name;
                                                    dc.Owner = Application.Current.MainWindow;
                                                    dc.ShowDialog();
                                                    if (dc.com == 1)
                                                    {
                                                        // controle le mot de passe
                                                        MessageBox.Show(cl.password);
                                                        MessageBox.Show(dc.password + " " + decryptString(dc.password));
                                                        dc.password = encryptString(cl.password);
                                                        if (decryptString(dc.password) != cl.password)
                                                        {
                                                            TVTMessageBox(TVT.getMessage(320));
                                                        }
                                                        else
                                                        {
                                                            // On a matching password the company, password,
                                                            // encrypted server name and options, prefix and
                                                            // typeBase 2 are stored. Unlike the creation path,
                                                            // modeNouveau is not set here.
                                                            myTVTOptions.serverCompany = dc.company;
                                                            myTVTOptions.serverPassword = dc.password;
                                                            myTVTOptions.sqlName = encryptString(unc);
                                                            myTVTOptions.sqlOptions = encryptString(pwd);
                                                            myTVTOptions.sqlPrefix = pwdp;
                                                            myTVTOptions.autoConnect = 1;
                                                            myTVTOptions.typeBase = 2;
                                                            prendreEnCompte = 1;
                                                            TVT.AjouteDebug("ici2");
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With no company level found, the database object's
                                                    // error text is shown when it is not empty;
                                                    // otherwise nothing is shown and nothing is stored.
                                                    if (dd.error != "")
                                                    {
                                                        MessageBox.Show(dd.error);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                TVTMessageBox(e.Message.ToString() + " 1");
                                            }
                                        }
                                        else
                                        {
                                            rrr = TVTMessageBox(TVT.getMessage(2238), TVT.getMessage(17), 0);
                                            if (rrr == MessageBoxResult.Yes)
                                            {
                                                // detruit la database
                                                try
                                                {
                                                    // Every database whose lowercase name contains
                                                    // braralin is dropped, so both BraraLin and
                                                    // acme_BraraLin match. Names are gathered first and
                                                    // dropped in a second pass, so Drop does not change
                                                    // the collection while it is being enumerated.
                                                    Microsoft.SqlServer.Management.Smo.Server aServer = new Microsoft.SqlServer.Management.Smo.Server(unc);

                                                    System.Collections.Generic.List<string> eee = new System.Collections.Generic.List<string>();
                                                    foreach (Microsoft.SqlServer.Management.Smo.Database aDatabase in aServer.Databases)
                                                    {
                                                        if (aDatabase.Name.ToLower().Contains("braralin"))
                                                        {
                                                            eee.Add(aDatabase.Name);
                                                        }
                                                    }
                                                    eee.ForEach(delegate (string x)
                                                    {
                                                        Microsoft.SqlServer.Management.Smo.Database edb = new Microsoft.SqlServer.Management.Smo.Database(aServer, x);
                                                        edb.Refresh();
                                                        edb.Drop();

                                                        // res becomes false only if at least one database
                                                        // was dropped. With no match it stays true and
                                                        // creation below is skipped. If a later drop throws,
                                                        // the earlier drops still count.
                                                        res = false; // on le sait deja mais faut l'indiquer pour creerla ap√®s
                                                    }
                                                    );
                                                }
                                                catch (Exception e)
                                                {
                                                    string msg = "delete SQL table error3=" + e.Message.ToString();
                                                    TVT.AjouteDebug(msg);
                                                    MessageBox.Show(msg);
                                                }
                                            }
                                        }
                                    }
                                    // Reached with res false when no database existed or after a
                                    // drop. CreateDatabase is given the fixed name BraraLin and
                                    // the prive directory. A failure sets res true, which stops
                                    // both table and company creation.
                                    if (!res)
                                    {
                                        TVT.AjouteDebug("I2");
                                        // on cree la base sql server
                                        try
                                        {
                                            CreateDatabase(unc, "BraraLin", TVT.BraraLinLocalDirectory + @"\prive");
                                        }
                                        catch (Exception e3)
                                        {
                                            string msg = "create SQL Database error3=" + e3.Message.ToString();
                                            TVT.AjouteDebug(msg);
                                            MessageBox.Show(msg);
                                            res = true;
                                        }
                                    }

                                    if (!res)
                                    {
                                        TVT.AjouteDebug("I3");
                                        // on cree les tables sql server
                                        string s = "";
                                        // Scripts the schema and data of the default .sdf template
                                        // into temp\temp.txt, which becomes the script run on the
                                        // server below. s is reused as that script path for
                                        // execution and deletion.
                                        try
                                        { // on prepare le fichier
                                            s = TVT.BraraLinLocalDirectory + @"\QuaviZo\QuaviZoDefault.sdf";

                                            using (ErikEJ.SqlCeScripting.IRepository repository = new ErikEJ.SqlCeScripting.DBRepository("Data Source=" + s + ";password=YOUR_SDF_PASSWORD"))
                                            {
                                                s = TVT.BraraLinLocalDirectory + @"\QuaviZo\temp\temp.txt";
                                                TVT.creeTousDirectory(s);
                                                ErikEJ.SqlCeScripting.Generator generator = new ErikEJ.SqlCeScripting.Generator(repository, s);
                                                generator.ScriptDatabaseToFile(ErikEJ.SqlCeScripting.Scope.SchemaData);
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            string msg = "exporte default SQL tables error=" + exp.Message.ToString();
                                            TVT.AjouteDebug(msg);
                                            MessageBox.Show(msg);
                                            res = true;
                                        }

                                        if (!res)
                                        {
                                            TVT.AjouteDebug("I4");
                                            try
                                            {
                                                // Same connection rule as above plus an Initial
                                                // Catalog. For .\SQLExpress with empty options and
                                                // prefix it gives Data Source = .\SQLExpress;
                                                // Trusted_Connection = true; Initial Catalog =
                                                // BraraLin.
                                                string ssql = "Data Source = " + unc;
                                                if (pwd == "")
                                                {
                                                    if (pwdp != "")
                                                    {
                                                        ssql += "; Trusted_Connection = true; Initial Catalog = " + pwdp + "_BraraLin";
                                                    }
                                                    else
                                                    {
                                                        ssql += "; Trusted_Connection = true; Initial Catalog = " + "BraraLin";
                                                    }
                                                }
                                                else
                                                {
                                                    if (pwdp != "")
                                                    {
                                                        ssql += ";" + pwd + "; Initial Catalog = " + pwdp + "_BraraLin";
                                                    }
                                                    else
                                                    {
                                                        ssql += ";" + pwd + "; Initial Catalog = " + "BraraLin";
                                                    }
                                                }

                                                // Runs the generated script against the server
                                                // database, so the new tables get the template's
                                                // schema and rows.
                                                using (ErikEJ.SqlCeScripting.IRepository repository = new ErikEJ.SqlCeScripting.ServerDBRepository(ssql, false))
                                                {
                                                    repository.ExecuteSqlFile(s);
                                                }
                                            }
                                            catch (Exception exp)
                                            {
                                                string msg = "create SQL Tables error=" + exp.Message.ToString();
                                                TVT.AjouteDebug(msg);
                                                MessageBox.Show(msg);
                                                res = true;
                                            }
                                            // The temporary script is deleted whether or not
                                            // execution succeeded, and a failed delete is ignored.
                                            // If the export step failed, this block is never
                                            // reached.
                                            try
                                            {
                                                System.IO.File.Delete(s);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    if (!res)
                                    {
                                        TVT.AjouteDebug("I5");
                                        string company;
                                        string password;
                                        int cmdd;
                                        // newCloud creates a fixed company and password without a
                                        // dialog and sets cmdd to 1. The https credentials are
                                        // stored only when both are non-empty.
                                        if (newCloud)
                                        {
                                            TVT.AjouteDebug("I6 httpsUser=" + httpsUser);
                                            cmdd = 1;
                                            company = "Dorrera";
                                            password = "YOUR_DEFAULT_PASSWORD";
                                            TVT.typeDB = 2;
                                            TVT.sqlOptions = pwd;
                                            TVT.sqlPrefix = pwdp;
                                            sources.BraraLinLocalDatabase fd = new sources.BraraLinLocalDatabase(TVT, unc, "TVTS");
                                            fd.CompaniesAddNewCompany(company, password);
                                            myTVTOptions.serverCompany = encryptString(company);
                                            myTVTOptions.serverPassword = encryptString(password);
                                            if (httpsUser != "" && httpsPassword != "")
                                            {
                                                myTVTOptions.servicePassword = encryptString(httpsUser);
                                                myTVTOptions.serviceUser = encryptString(httpsPassword);
                                            }
                                        }
                                        else
                                        {
                                            // The company dialog returns encrypted values. They
                                            // are decrypted to create the company and stored as
                                            // returned in the options.
                                            sources.ChoixCreationCompany df = new sources.ChoixCreationCompany(dx, dy);
                                            df.Owner = Application.Current.MainWindow;
                                            df.ShowDialog();
                                            company = df.company;
                                            password = df.password;
                                            cmdd = df.com;
                                            if (cmdd == 1)
                                            {
                                                TVT.typeDB = 2;
                                                TVT.sqlOptions = pwd;
                                                TVT.sqlPrefix = pwdp;
                                                sources.BraraLinLocalDatabase fd = new sources.BraraLinLocalDatabase(TVT, unc, "TVTS");
                                                fd.CompaniesAddNewCompany(decryptString(company), decryptString(password));
                                                myTVTOptions.serverCompany = company;
                                                myTVTOptions.serverPassword = password;
                                            }
                                        }
                                        // Common storage for both creation routes. With newCloud,
                                        // the licence key is handed to ScheduleSettings, and
                                        // importDatabaseEVW runs at once, apart from the
                                        // importDatabase call at the end.
                                        if (cmdd == 1)
                                        {
                                            myTVTOptions.sqlName = encryptString(unc);
                                            myTVTOptions.sqlOptions = encryptString(pwd);
                                            myTVTOptions.sqlPrefix = pwdp;
                                            myTVTOptions.autoConnect = 1;
                                            myTVTOptions.typeBase = 2;
                                            modeNouveau = 1;
                                            prendreEnCompte = 1;

                                            if (newCloud)
                                            {
                                                sources.ScheduleSettings.key = newCloudLicence;
                                            }

                                            TVT.AjouteDebug("import everyWhere");
                                            importDatabaseEVW(false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case 2:
                    // Cases 2 and 3 use the same WAN dialog and differ only in modeServer, 2 here
                    // and 1 below. The dialog's unc value becomes the server URL.
                    sources.ChoixCreationWAN dw = new sources.ChoixCreationWAN(dx, dy);
                    dw.Owner = Application.Current.MainWindow;
                    dw.ShowDialog();
                    if (dw.com == 1)
                    {
                        myTVTOptions.modeServer = 2;
                        myTVTOptions.serverURL = dw.unc;
                        myTVTOptions.serverCompany = dw.company;
                        myTVTOptions.serverPassword = dw.password;
                        myTVTOptions.autoConnect = 1;
                        prendreEnCompte = 1;
                    }
                    break;

                case 3:
                    sources.ChoixCreationWAN dn = new sources.ChoixCreationWAN(dx, dy);
                    dn.Owner = Application.Current.MainWindow;
                    dn.ShowDialog();
                    if (dn.com == 1)
                    {
                        myTVTOptions.modeServer = 1;
                        myTVTOptions.serverURL = dn.unc;
                        myTVTOptions.serverCompany = dn.company;
                        myTVTOptions.serverPassword = dn.password;
                        myTVTOptions.autoConnect = 1;
                        prendreEnCompte = 1;
                    }
                    break;

                default:
                    break;
            }

            // saveConfig copies TVT.typeDB into typeBase, so the type set above is what gets
            // persisted. The options are saved before the main window is built and made the
            // application's MainWindow, with the stored theme applied when one is set.
            if (prendreEnCompte != 0)
            {
                if (doitImportDatabase) importDatabase();
                saveConfig();
                TVT.modeServer = myTVTOptions.modeServer;

                Window1 W1 = new Window1();
                if (myTVTOptions.theme != "") DevExpress.Xpf.Core.ThemeManager.SetThemeName(W1, myTVTOptions.theme);
                W1.Show();
                Application.Current.MainWindow = W1;
            }
        }

        /// <summary>
        /// Demo start. The config check and initApp run first so TVT paths and extDB are ready.
        /// demo 0 rebuilds the local file from the template with a fixed company; any other value
        /// keeps the file and only updates its schedule.
        /// </summary>
        public void startDemo(int langue, int demo)
        {
            testeConfig();
            initApp(langue);

            string company = "BraraLin";
            string password = "YOUR_DEFAULT_PASSWORD";
            if (demo == 0)
            {
                // on efface le fichier
                string cheminSDF = TVT.BraraLinLocalDirectory + @"\prive\QuaviZo." + TVT.extDB;
                string ss = TVT.BraraLinLocalDirectory + @"\QuaviZo\QuaviZoDefault." + TVT.extDB;
                // The overwriting copy discards whatever local database was there before the demo
                // company is added.
                System.IO.File.Copy(ss, cheminSDF, true);
                sources.BraraLinLocalDatabase fd = new sources.BraraLinLocalDatabase(TVT, cheminSDF, "TVTS");
                fd.CompaniesAddNewCompany(company, password);
            }
            else
            {
                string cheminSDF = TVT.BraraLinLocalDirectory + @"\prive\QuaviZo." + TVT.extDB;
                sources.BraraLinLocalDatabase fd = new sources.BraraLinLocalDatabase(TVT, cheminSDF, "TVTS");
                // The value comes from a message entry parsed with int.Parse, which throws
                // FormatException if that text is not an integer.
                fd.modifieScheduleDemo(int.Parse(TVT.getMessage(998)));
            }

            // Both demo routes store the same encrypted company and password with autoConnect,
            // then save. No window is opened here.
            myTVTOptions.serverCompany = encryptString(company);
            myTVTOptions.serverPassword = encryptString(password);
            myTVTOptions.autoConnect = 1;
            modeNouveau = 1;
            saveConfig();
        }

        /// <summary>
        /// Last-chance handler for exceptions on the UI dispatcher. It logs the message and stack
        /// trace through TVT, or writes them to UnhandledException.txt in the current directory
        /// when TVT is not yet built. CreateText overwrites that file, and any write error is
        /// ignored.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = string.Format("DispatcherUnhandledException: Exception occurs in {0}", e.Exception.Message);

            if (TVT != null)
            {
                TVT.AjouteDebug(errorMessage);
                TVT.AjouteDebug(e.Exception.StackTrace.ToString());
            }
            else
            {
                try
                {
                    System.IO.StreamWriter sw = System.IO.File.CreateText("UnhandledException.txt");
                    sw.WriteLine(errorMessage);
                    sw.WriteLine(e.Exception.StackTrace);
                    sw.Flush();
                    sw.Close();
                }
                catch
                {
                }
            }
            if (W1 != null) W1.statusBox.Content = errorMessage;

            // Marking the exception handled keeps the application running instead of letting WPF
            // shut it down.
            e.Handled = true;
        }

        /// <summary>
        /// Applies loaded options: database type and extension, language file and thread cultures,
        /// then proxies. A non-zero langue overrides and changes the stored language.
        /// </summary>
        public void executeConfig(int langue)
        {
            TVT.modeServer = myTVTOptions.modeServer;
            // typeBase 0 and any unknown value give .mdb with typeDB 0, 1 gives .sdf, and 2 gives
            // .mdf with typeDB 2.
            switch (myTVTOptions.typeBase)
            {
                case 0:
                default:
                    TVT.typeDB = 0;
                    TVT.extDB = "mdb";
                    break;

                case 1:
                    TVT.typeDB = 1;
                    TVT.extDB = "sdf";
                    break;

                case 2:
                    TVT.typeDB = 2;
                    TVT.extDB = "mdf";
                    break;
            }
            string lg = "";
            if (langue != 0)
            {
                // langue is one-based so that 0 can mean no override: 1 gives English (0), 2
                // French (1), 3 German (2).
                myTVTOptions.langue = langue - 1; // little trick
            }
            // A stored language outside 0 to 2 leaves lg empty and the resource culture unchanged,
            // and chargeMessage is still called with the empty path.
            switch (myTVTOptions.langue)
            {
                case 0:
                    QuaviZo.Properties.Resources.Culture = new System.Globalization.CultureInfo("en");
                    lg = @"languages/english.xml";
                    break;

                case 1:
                    QuaviZo.Properties.Resources.Culture = new System.Globalization.CultureInfo("fr-FR");
                    lg = @"languages/french.xml";
                    // When french2.xml exists, french2Update.xml is loaded instead of french.xml
                    // and modeFrench2 is set.
                    if (System.IO.File.Exists(@"languages\french2.xml"))
                    {
                        lg = @"languages/french2Update.xml";
                        modeFrench2 = true;
                    }
                    break;

                case 2:
                    QuaviZo.Properties.Resources.Culture = new System.Globalization.CultureInfo("de");
                    lg = @"languages/german.xml";
                    break;
            }
            TVT.chargeMessage(lg);
            // Thread cultures are set after the messages load, and the UI culture copies the
            // current culture, which follows the resource culture chosen above.
            System.Threading.Thread.CurrentThread.CurrentCulture = QuaviZo.Properties.Resources.Culture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            // Uses the system proxy with the logged-on user's credentials and turns off Expect:
            // 100-continue on outgoing requests.
            if (myTVTOptions.defaultProxyUse)
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.AuthenticationManager.CredentialPolicy = new ProxyCredentials();
                System.Net.WebRequest.DefaultWebProxy = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            }

            // Runs after the system-proxy block when both are set, so this named proxy replaces
            // DefaultWebProxy. Host and port are joined with a colon, for example host and 8080
            // give host:8080. The true argument bypasses the proxy for local addresses.
            if (myTVTOptions.proxyUse)
            {
                try
                {
                    var myCredentials = new NetworkCredential(decryptString(myTVTOptions.proxyUser), decryptString(myTVTOptions.proxyPassword));

                    if (myTVTOptions.proxyPort != "")
                    {
                        myProxy = new WebProxy(myTVTOptions.proxyName + ":" + myTVTOptions.proxyPort, true);
                    }
                    else
                    {
                        myProxy = new WebProxy(myTVTOptions.proxyName, true);
                    }
                    if (myProxy != null)
                    {
                        myProxy.Credentials = myCredentials;

                        System.Net.AuthenticationManager.CredentialPolicy = new ProxyCredentials();
                        System.Net.WebRequest.DefaultWebProxy = myProxy;
                    }
                }
                catch (Exception e)
                {
                    // A bad proxy address or failed credential decryption is only logged, and the
                    // default proxy is left as it was.
                    TVT.AjouteDebug(" proxy configuration error: " + e.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Tells whether an options file exists. With modeFenlezo 1 it looks in the temp prive
        /// directory, and if the file is missing there it copies it from the local prive directory.
        /// It returns false only when neither copy exists or an error is logged.
        /// </summary>
        public bool testeConfig()
        {
            try
            {
                string ff;
                if (modeFenlezo == 1)
                {
                    ff = TVT.BraraLinLocalTempDirectory + @"\prive\QuaviZoOptions.xml";
                    if (TVT.isFileExist(ff)) return true;

                    string ff2 = TVT.BraraLinLocalDirectory + @"\prive\QuaviZoOptions.xml";
                    if (!TVT.isFileExist(ff2)) return false;
                    System.IO.File.Copy(ff2, ff);
                    return true;
                }
                // Other modes check only the local prive directory, while loadConfig reads from
                // the temp one.
                ff = TVT.BraraLinLocalDirectory + @"\prive\QuaviZoOptions.xml";
                if (TVT.isFileExist(ff)) return true;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug(" testeConfig catch error: " + e.Message.ToString());
            }
            return false;
        }

        /// <summary>
        /// Loads options and layout from the temp prive directory, falling back to fresh defaults
        /// when a file is missing or fails to read, then applies them through executeConfig with
        /// mode as the language override.
        /// </summary>
        public void loadConfig(int mode)
        {
            // on charge le setup
            string fn = TVT.BraraLinLocalTempDirectory + @"\prive\QuaviZoOptions.xml";
            try
            {
                TVT.AjouteDebug("loadConfig filename=" + fn);
                if (TVT.isFileExist(fn))
                {
                    TVT.AjouteDebug(fn + " config found");
                    myTVTOptions = new sources.TVTOptions();
                    // The deserialized options are passed through gereDecryptTVTOptions only when
                    // the result is not null.
                    myTVTOptions = (sources.TVTOptions)TVT.DeserializeObject(fn, myTVTOptions);
                    if (myTVTOptions != null)
                    {
                        myTVTOptions = gereDecryptTVTOptions(myTVTOptions);
                    }
                }
                else
                {
                    myTVTOptions = new sources.TVTOptions();
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug(" loadConfig catch error: " + e.Message.ToString());
                TVTMessageBox(" loadConfig catch error: " + e.Message.ToString());
                myTVTOptions = new sources.TVTOptions();
            }

            if (myTVTOptions != null)
            {
                // A pending language choice is applied once with the same one-based rule as
                // executeConfig. It is cleared before saveConfig and written at once so it
                // survives a restart.
                if (mustSetLangue != 0)
                {
                    myTVTOptions.langue = mustSetLangue - 1;
                    mustSetLangue = 0;
                    saveConfig();
                }
            }

            // on charge le layout
            fn = TVT.BraraLinLocalTempDirectory + @"\prive\QuaviZoLayoutOptions.xml";
            try
            {
                if (TVT.isFileExist(fn))
                {
                    TVT.AjouteDebug(fn + " config found");
                    myTVTLayoutOptions = new sources.TVTLayoutOptions();
                    // The layout options are deserialized like the main options but get no
                    // decryption step.
                    myTVTLayoutOptions = (sources.TVTLayoutOptions)TVT.DeserializeObject(fn, myTVTLayoutOptions);
                }
                else
                {
                    myTVTLayoutOptions = new sources.TVTLayoutOptions();
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug(" loadLayoutConfig catch error: " + e.Message.ToString());
                TVTMessageBox(" loadLayoutConfig catch error: " + e.Message.ToString());
                myTVTLayoutOptions = new sources.TVTLayoutOptions();
            }

            // mode is passed as executeConfig's langue, so a non-zero mode overrides the language
            // once more.
            executeConfig(mode);
        }

        /// <summary>
        /// Empty input gives an empty result, and so does any failure, which is only logged. A
        /// caller cannot tell the two apart.
        /// </summary>
        public string Encrypt(string plainText)
        {
            if (plainText == "") return "";
            try
            {
                // Same key must be used in encryption and decryption    
                byte[] SaltValueBytes = System.Text.Encoding.ASCII.GetBytes("YOUR_16BYTE_SALT");
                string PassPhrase = "YOUR_PASSPHRASE";   // Can be any string
                // Convert string into byte array
                byte[] dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(plainText);

                // The key is 32 bytes (256 bits) derived from the passphrase with no salt, so
                // every call derives the same key and Decrypt can reverse the result. The salt
                // bytes are used as the IV and must be 16 bytes to match the default 128-bit
                // block.
                using (System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(PassPhrase, null))
                {
                    byte[] keyBytes = password.GetBytes(256 / 8);
                    using (System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged())
                    {
                        symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;

                        // Encryptor
                        using (System.Security.Cryptography.ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, SaltValueBytes))
                        {
                            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                            {
                                using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                                {
                                    cs.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                                    // FlushFinalBlock writes the padded last block before the
                                    // stream is read. Without it, output would be cut short. A
                                    // 5-byte input pads to 16 bytes and returns as 24 base64
                                    // characters.
                                    cs.FlushFinalBlock();

                                    // Return encrypted string    
                                    byte[] encryptedBytes = memoryStream.ToArray();
                                    return Convert.ToBase64String(encryptedBytes);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("Encrypt error=" + e.Message.ToString());
            }
            return "";
        }

        /// <summary>
        /// Reverses Encrypt with the same key and IV. Empty input, bad base64 or a padding mismatch
        /// all give an empty string, with failures logged.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            if (cipherText == "") return "";
            try
            {
                // Same key must be used in encryption and decryption    
                byte[] SaltValueBytes = System.Text.Encoding.ASCII.GetBytes("YOUR_16BYTE_SALT");
                string PassPhrase = "YOUR_PASSPHRASE";   // Can be any string
                byte[] bytesToDecrypt = System.Convert.FromBase64String(cipherText);

                using (System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(PassPhrase, null))
                {
                    byte[] keyBytes = password.GetBytes(256 / 8);
                    using (System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged())
                    {
                        symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;
                        // Decryptor
                        using (System.Security.Cryptography.ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, SaltValueBytes))
                        {
                            using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(bytesToDecrypt))
                            {
                                using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                                {
                                    // The buffer is sized to the ciphertext, which is never
                                    // shorter than the padded-off plaintext. Only the g bytes
                                    // actually read are decoded as UTF-8.
                                    byte[] abc = new byte[bytesToDecrypt.Length];
                                    int g = csDecrypt.Read(abc, 0, abc.Length);
                                    // return decrypted string    
                                    return System.Text.Encoding.UTF8.GetString(abc, 0, g);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("Decrypt error=" + e.Message.ToString());
            }
            return "";
        }

        /// <summary>
        /// typeBase is refreshed from TVT.typeDB before writing, so the saved type follows the
        /// current database. newCloud forces startEVW and remembered on. The file written is the
        /// one loadConfig reads.
        /// </summary>
        public void saveConfig()
        {
            myTVTOptions.typeBase = TVT.typeDB;
            string fn = TVT.BraraLinLocalTempDirectory + @"\prive\QuaviZoOptions.xml";
            if (newCloud)
            {
                myTVTOptions.startEVW = true;
                myTVTOptions.remembered = true;
            }
            TVT.SerializeObject(myTVTOptions, fn);
        }

        /// <summary>
        /// Writes two files: the layout options to the temp prive directory, and the dock
        /// container's layout to QuaviZoLayout.xml in the local prive directory.
        /// </summary>
        public void saveLayout()
        {
            string fn = TVT.BraraLinLocalTempDirectory + @"\prive\QuaviZoLayoutOptions.xml";
            TVT.SerializeObject(myTVTLayoutOptions, fn);

            fn = TVT.BraraLinLocalDirectory + @"\prive\QuaviZoLayout.xml";
            W1.DemoDockContainer.SaveLayoutToXml(fn);
        }

        /// <summary>
        /// Lets pending dispatcher work run before returning. A background-priority callback that
        /// ends a nested frame is queued, so all higher-priority pending work such as rendering and
        /// input runs inside PushFrame first. It must be called on the UI thread, since it uses the
        /// calling thread's dispatcher.
        /// </summary>
        internal void DoEvents()
        {
            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.DispatcherOperation oper = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(ExitFrameOperation), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            // If the frame ended before the queued callback ran, the callback is aborted so it
            // cannot later end a different frame.
            if (oper.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)
            {
                oper.Abort();
            }
        }

        /// <summary>
        /// Setting Continue to false makes the PushFrame call in DoEvents return.
        /// </summary>
        private object ExitFrameOperation(object obj)
        {
            ((System.Windows.Threading.DispatcherFrame)obj).Continue = false;
            return null;
        }

        /// <summary>
        /// Adds a schedule level of type 1 to sll for each computer with a non-zero level. When the
        /// current user has a non-zero starting level, only levels that
        /// verifieSiLevelDansStartingLevel accepts are added. Null entries are skipped.
        /// </summary>
        public void creeScheduleLevelsFromComputers()
        {
            try
            {
                for (int i = 0; i < listeComputers.Count; i++)
                {
                    sources.BraraLinResponseComputersEVW ligne = listeComputers[i];
                    if (ligne != null)
                    {
                        var level = ligne.level;
                        if (level != 0)
                        {
                            bool just = false;
                            if (myTVTUser != null && myTVTUser.startingLevel != 0)
                            {
                                just = verifieSiLevelDansStartingLevel(level, myTVTUser.startingLevel);
                            }
                            else
                            {
                                just = true;
                            }
                            if (just)
                            {
                                sources.ScheduleLevels sl = new sources.ScheduleLevels();
                                sl.company_ID = TVT.selectedCompaniesLevel;
                                sl.name = ligne.PCName;
                                sl.level = level;
                                sl.type = 1;
                                // Keys are negative and offset by 1000, so counterID 5 gives
                                // -1005.
                                sl.compteur = -(ligne.counterID + 1000);
                                sll.Add(sl.compteur, sl);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The try wraps the whole loop, so one failure logs and stops the remaining
                // computers, while entries already added stay in sll.
                if (e.Message != null) TVT.AjouteDebug("creeScheduleLevelsFromComputers error=" + e.Message.ToString());
            }
        }
    }
}
