/*
 * Shows the scheduled jobs kept in myApp.TELREVEX.telrevex.list_jobs as a list, and lets the user
 * edit one job's name, parameter text, recurrence and target computers, create jobs and delete
 * them. Each list entry (everyWherePlannedDatas) holds an index i into list_jobs rather than the
 * job itself, so handlers re-read the job through curGroup.i. Pending text edits are written back
 * by regardeModifs before the selection changes, on refresh, on unload and before a new job is
 * created. regardeModifs compares the job with oldJob, a copy taken when the job was selected, and
 * calls updateOrCreateJob only when they differ. The doNot flag blocks the selection handler while
 * the list is being rebuilt or cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;

using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Timers;
using ICSharpCode.SharpZipLib.Zip;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class DashEveryWhereCommandesPlannifieesWindow : UserControl
    {
        /// <summary>
        /// The running App, taken from Application.Current; it supplies the job list, the current
        /// user, the messages and the job update and delete calls.
        /// </summary>
        public App myApp;

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public DispatcherTimer messageTimer = null;
        /// <summary>
        /// While true, ListeSelectionChanged ignores selection changes. The constructor sets it,
        /// and it is only cleared again at the end of UserControl_Loaded, in clearAll or when a new
        /// job is created.
        /// </summary>
        public bool doNot = false;
        public bool veryFirstTime = true;

        /// <summary>
        /// The job list is loaded before getCommandeDifferree because that method reads list_jobs.
        /// myListe is not bound here; update in UserControl_Loaded binds it.
        /// </summary>
        public DashEveryWhereCommandesPlannifieesWindow()
        {
            doNot = true;
        

            myApp = (Application.Current as App);

            DataContext = this;
            InitializeComponent();

            AllowDrop = true;

            myApp.getScheduledJobsList();

            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }

            getCommandeDifferree();
        }

        /// <summary>
        /// update(false) binds the already-built myListeCD without rebuilding it. If an entry is
        /// already selected, its job is loaded and snapshotted before doNot is cleared, so that
        /// selection is not handled twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            update(false);

            clearVisi();

            everyWherePlannedDatas selectedItem = myListe.SelectedItem as everyWherePlannedDatas;
            if (selectedItem != null)
            {
                curGroup = selectedItem;
                // The copy is the baseline that regardeModifs compares against when it decides
                // whether to push the job.
                oldJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i].copy();
                metInfos();
            }

            doNot = false;
        }

        /// <summary>
        /// Writes back any unsaved name or parameter edit when the control leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            regardeModifs();
        }


        /// <summary>
        /// The dialog gets the live job object, so its edits land directly in list_jobs. Only when
        /// dia.com is 1 are the description, the pushed job and the list refreshed.
        /// </summary>
        private void clickConfig(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];
                ChoixConditionJob dia = new ChoixConditionJob(curJob);
                dia.Owner = Application.Current.MainWindow;
                dia.ShowDialog();
                if (dia.com == 1)
                {
                    Description.Text = myApp.getJobRecurenceText(curJob);
                    myApp.updateOrCreateJob(curJob, false);
                    update(true);
                }
            }
        }


        private void clickUpdate(object sender, RoutedEventArgs e)
        {
            regardeModifs();
            update(true);
        }

        /// <summary>
        /// Entries backing myListe. Each one has an index into list_jobs, an owner display name and
        /// a one-line recurrence text.
        /// </summary>
        private List<everyWherePlannedDatas> myListeCD = new List<everyWherePlannedDatas>();



        /// <summary>
        /// Rebuilds myListeCD in two passes per job. The first gate lets a job through if the user
        /// is admin or the job type is 4 or 5. The second keeps it for an admin (with an empty user
        /// name), for its own owner, or when the owner's TELREVEXUserL entry has Admin equal to the
        /// current user's Compteur. Example: a non-admin with Compteur 7 sees a type 4 job whose
        /// user is 12 only if user 12's entry has Admin 7. A job with user 0 shows only for admins.
        /// </summary>
        public void getCommandeDifferree()
        {

            myListeCD = new List<everyWherePlannedDatas>();
            if (myApp.TELREVEX.telrevex.list_jobs != null && myApp.TELREVEX.telrevex.list_jobs.Count > 0)
            {
                for (int i = 0; i < myApp.TELREVEX.telrevex.list_jobs.Count; i++)
                {
                    bool vas = false;
                    if (myApp.checkAdmin())
                    {
                        vas = true;
                    }
                    if (myApp.TELREVEX.telrevex.list_jobs[i].type == 4 ||
                        myApp.TELREVEX.telrevex.list_jobs[i].type == 5)
                    {
                        vas = true;
                    }

                    if (vas)
                    {
                        vas = false;
                        // metArgument runs on every job that passes the first gate, even one the
                        // second gate then hides.
                        myApp.TELREVEX.telrevex.list_jobs[i].metArgument();
                        string user = "";

                        if (myApp.checkAdmin())
                        {
                            vas = true;
                        }
                        else
                        {
                            if (myApp.TELREVEX.telrevex.list_jobs[i].user != 0)
                            {
                                if (myApp.myTELREVEXUser.Compteur == myApp.TELREVEX.telrevex.list_jobs[i].user)
                                {
                                    user = myApp.myTELREVEXUser.Name;
                                    vas = true;
                                }
                                else
                                {
                                    int mat = myApp.TELREVEX.telrevex.list_jobs[i].user;
                                    for (int h = 0; h < myApp.TELREVEX.telrevex.TELREVEXUserL.Count; h++)
                                    {
                                        if (myApp.TELREVEX.telrevex.TELREVEXUserL[h].Compteur == mat)
                                        {
                                            if (myApp.TELREVEX.telrevex.TELREVEXUserL[h].Admin == myApp.myTELREVEXUser.Compteur)
                                            {
                                                user = myApp.TELREVEX.telrevex.TELREVEXUserL[h].Name;
                                                vas = true;
                                            }
                                            // Only the first TELREVEXUserL entry with a matching
                                            // Compteur is checked.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (vas)
                        {
                            everyWherePlannedDatas tmp = new everyWherePlannedDatas();
                            // The index stays valid only while list_jobs keeps its order, which is
                            // why a deletion is followed by a full rebuild.
                            tmp.i = i;
                            tmp.user = user;
                            tmp.recurrence = myApp.getJobRecurenceTextOneLine(myApp.TELREVEX.telrevex.list_jobs[i]);
                            myListeCD.Add(tmp);
                        }
                    }
                }
            }
        }

        bool modifs = false;

        /// <summary>
        /// Copies the name and parameter text boxes into the selected job and pushes the job if it
        /// now differs from oldJob. Only a name change rebuilds the list, because the name is what
        /// the list shows. oldJob is not refreshed here, so a later call pushes again while the job
        /// still differs from that snapshot.
        /// </summary>
        public void regardeModifs()
        {
            bool changement = false;
            if (curGroup != null)
            {
                ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];

                if (curJob.name != ItemName.Text)
                {

                    curJob.name = ItemName.Text;

                    modifs = true;
                    changement = true;
                }

                if (parameters.Text !=  curJob.Param4)
                {
                    curJob.Param4 = parameters.Text;
                    modifs = true;
                }

                // faitArgument runs before the comparison so that the job's derived argument data
                // reflects the new Param4.
                curJob.faitArgument();
                if (!curJob.compare(oldJob))
                {
                    myApp.updateOrCreateJob(curJob, false);
                }
            }

            if (changement)
            {
                update(true);
            }
        }

        /// <summary>
        /// Drops the selection and unbinds both lists. The parameter controls keep their current
        /// visibility.
        /// </summary>
        public void clearInfos()
        {

            ItemName.Text = "";
            curGroup = null;
            myListe.ItemsSource = null;

            myListe1.ItemsSource = null;
            userName.Text = "";
            
            Description.Text = "";

        }

        /// <summary>
        /// Fills the detail panel from the job at curGroup.i and rebuilds myListeComputer from its
        /// sessionIDs, numbering rows from 1. Example: sessionIDs [40, 52] gives rows with id 1 and
        /// 2, holding the computers looked up for 40 and 52.
        /// </summary>
        public void metInfos()
        {


            clearVisi();

            myListeComputer = new List<everyWhereDatasIran>();
            if (curGroup != null)
            {

                ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];

                ItemName.Text = curJob.name;
                parameters.Text = curJob.Param4;

                taskNameID.Text = curJob.compteur.ToString();
                taskType.Text = curJob.type.ToString();

                bool neverExecuted = false;

                // A missing value or a date in year 2000 both count as never executed. For
                // example, 2000-01-01 shows "never executed".
                if (curJob.lastExecuted != null)
                {
                    if (curJob.lastExecuted.HasValue)
                    {
                        DateTime v = curJob.lastExecuted.Value;
                        if (v.Year != 2000)
                        {
                            lastExecuted.Text = v.ToShortDateString() + " " + v.ToShortTimeString();
                        }
                        else neverExecuted = true;
                    }
                    else
                    {
                        neverExecuted = true;
                    }
                }
                else
                {
                    neverExecuted = true;
                }
                if (neverExecuted)
                {
                    lastExecuted.Text = "never executed";
                }


                if (curJob.sessionIDs != null && curJob.sessionIDs.Count > 0)
                {
                    for (int i = 0; i < curJob.sessionIDs.Count; i++)
                    {
                        everyWhereDatasIran tmp = new everyWhereDatasIran();

                        int ican = curJob.sessionIDs[i];

                        tmp.computer = myApp.getComputerFromId(ican);

                        tmp.id = i + 1;
                        myListeComputer.Add(tmp);
                    }

                }

                Description.Text = myApp.getJobRecurenceText(curJob);
                
                // A job owner of 0 is shown with a fixed label; otherwise the list entry's User
                // value is shown.
                if (curJob.user == 0)
                {
                    userName.Text = "Master admin"; ;
                }
                else
                {
                    userName.Text = curGroup.User;
                }

                metVisi();
            }
            else
            {
                ItemName.Text = "";
                userName.Text = "";
            }
            myListe1.ItemsSource = null;
            myListe1.ItemsSource = myListeComputer;

        }

        /// <summary>
        /// The selected list entry, or null when nothing is selected. oldJob is the copy of its job
        /// taken at selection time.
        /// </summary>
        private everyWherePlannedDatas curGroup = null;
        private ScheduledJobs oldJob = null;

        /// <summary>
        /// Writes back pending edits and clears the panel, but leaves doNot true, so selection
        /// changes stay ignored until it is reset.
        /// </summary>
        public void Show(int id)
        {
            doNot = true;
            regardeModifs();

            clearInfos();
        }
        /// <summary>
        /// doNot covers clearInfos because nulling ItemsSource raises SelectionChanged.
        /// </summary>
        public void clearAll()
        {
            doNot = true;
            clearInfos();
            doNot = false;
        }
        
        /// <summary>
        /// The previous job's edits are written back before curGroup moves, so they are not applied
        /// to the newly selected job.
        /// </summary>
        private void ListeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!doNot)
            {
                regardeModifs();
                everyWherePlannedDatas tmp = myListe.SelectedItem as everyWherePlannedDatas;
                if (tmp != null)
                {
                    curGroup = tmp;
                    oldJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i].copy();
                    metInfos();
                }
            }
        }


        /// <summary>
        /// After the job is deleted through the App and removed locally, later jobs shift down one
        /// index. clearInfos and update(true) therefore rebuild every entry with fresh indices.
        /// curGroup is null by then, so nothing is reselected.
        /// </summary>
        private void clickDelete(object sender, RoutedEventArgs e)
        {

            if (myListe.SelectedItem != null)
            {
                if (curGroup != null)
                {
                    ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];

                    myApp.deleteJob(curJob.compteur, false);
                    myApp.TELREVEX.telrevex.list_jobs.Remove(curJob);

                    clearInfos();
                    update(true);
                }
            }

        }

        /// <summary>
        /// With true, myListeCD is rebuilt and the entry whose job has the same compteur as the
        /// previous selection is selected again, because the entry objects and indices are new. A
        /// compteur of 0, or no selection, skips this step. With false, the existing list is only
        /// rebound.
        /// </summary>
        public void update(bool jenesaisQuoi)
        {

            int choisir = 0;
            if (jenesaisQuoi)
            {
                if(curGroup != null)
                {
                    ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];
                    choisir = curJob.compteur;

                }
                
                modifs = false;
                getCommandeDifferree();
            }
            myListe.ItemsSource = null;
            myListe.ItemsSource = myListeCD;

            if(choisir != 0)
            {
                if (myListeCD != null && myListeCD.Count > 0)
                {
                    for (int i = 0; i < myListeCD.Count; i++)
                    {
                        ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[myListeCD[i].i];

                        if (curJob.compteur == choisir)
                        {
                            // When doNot is false, this assignment runs ListeSelectionChanged,
                            // which writes back edits and reloads the details for the reselected
                            // job.
                            myListe.SelectedItem = myListeCD[i];
                            break;
                        }
                    }
                }
            }

        }



        public void AddSEItem(List<int> ID, int type, int place, int chooseThumbnail)
        {

        }



        public void DNew(bool newMode)
        {

        }

        public void DSave()
        {

        }
        public void DDelete()
        {

        }

        public void DParametres()
        {

        }

        /// <summary>
        /// The name is pushed as soon as the box loses focus, and the list is rebuilt so the new
        /// name appears. regardeModifs later finds the name unchanged.
        /// </summary>
        private void ItemName_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (curGroup != null)
            {
                ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];

                if (curJob.name != ItemName.Text)
                {
                    curJob.name = ItemName.Text;
                    myApp.updateOrCreateJob(curJob, false);
                    update(true);
                }
            }
        }

        /// <summary>
        /// Rows for the selected job's target computers, rebuilt by metInfos and extended or shrunk
        /// by the add and remove handlers.
        /// </summary>
        public List<everyWhereDatasIran> myListeComputer = null;

        /// <summary>
        /// Adds each chosen device's counterID to the job's sessionIDs and appends a row numbered
        /// after the current count. List.Add accepts an ID that is already present. This handler
        /// makes no updateOrCreateJob call.
        /// </summary>
        private void choisirDeviceClick(object sender, RoutedEventArgs e)
        {

            if (curGroup != null)
            {
                AskOneDevice aa = new AskOneDevice(myApp.TELREVEX.getMessage(1744));
                aa.Owner = Application.Current.MainWindow;
                aa.ShowDialog();

                if (aa.com != 0)
                {
                    if (aa.res != null && aa.res.Count > 0)
                    {
                        ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];
                        // sessionIDs is created on the first add when the job has none.
                        if (curJob.sessionIDs == null) curJob.sessionIDs = new List<int>();

                        for (int i = 0; i < aa.res.Count; i++)
                        {

                            curJob.sessionIDs.Add(aa.res[i].computer.counterID);

                            everyWhereDatasIran tmp = new everyWhereDatasIran();

                            int ican = aa.res[i].computer.counterID;

                            tmp.computer = myApp.getComputerFromId(ican);
                            tmp.id = myListeComputer.Count + 1;
                            myListeComputer.Add(tmp);
                        }
                        myListe1.ItemsSource = null;
                        myListe1.ItemsSource = myListeComputer;
                    }
                }
            }
        }


        /// <summary>
        /// List.Remove drops only the first occurrence of the computer's ID. The remaining rows
        /// keep their old id numbers until metInfos rebuilds them.
        /// </summary>
        private void clickDelete1(object sender, RoutedEventArgs e)
        {
           
            if (myListe1.SelectedItem != null)
            {
                if (curGroup != null)
                {
                    ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];

                    if (curJob != null)
                    {
                        everyWhereDatasIran tmp2 = myListe1.SelectedItem as everyWhereDatasIran;
                        curJob.sessionIDs.Remove(tmp2.computer.counterID);

                        myListeComputer.Remove(tmp2);
                        myListe1.SelectedItem = null;

                        myListe1.ItemsSource = null;
                        myListe1.ItemsSource = myListeComputer;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a .bat file from the server folder "tasks" and only fills the parameters box; it
        /// reaches Param4 at the next regardeModifs. An empty result leaves the box unchanged.
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                string ccv = myApp.choixFichierSurServeur("tasks", 0, myApp.TELREVEX.getMessage(2083), ".bat", myApp.TELREVEX.getMessage(2084), false);
                if (ccv != "")
                {
                    parameters.Text = ccv;
                }
                
            }
        }


        /// <summary>
        /// Type 4 shows the parameter box and its label. Type 5 also shows the browse button
        /// parametersB. Other types keep all three hidden.
        /// </summary>
        public void metVisi()
        {
            clearVisi();

            if (curGroup != null)
            {
                ScheduledJobs curJob = myApp.TELREVEX.telrevex.list_jobs[curGroup.i];
                switch (curJob.type)
                {
                    case 4:
                        parameters.Visibility = Visibility.Visible;
                        parametersT.Visibility = Visibility.Visible;
                        parametersT.Text = myApp.TELREVEX.getMessage(2086);
                        break;
                    case 5:
                        parameters.Visibility = Visibility.Visible;
                        parametersB.Visibility = Visibility.Visible;
                        parametersT.Visibility = Visibility.Visible;
                        parametersT.Text = myApp.TELREVEX.getMessage(2085);
                        break;
                }
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the controls' layout space, so the panel does not reflow
        /// when the job type changes.
        /// </summary>
        public void clearVisi()
        {
            parameters.Visibility = Visibility.Hidden;
            parametersB.Visibility = Visibility.Hidden;
            parametersT.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Current edits are written back before doNot is raised. The new job gets its owner and
        /// metArgument before its type is set, then it is added to list_jobs and pushed.
        /// </summary>
        private void Nouevau1_Click(object sender, RoutedEventArgs e)
        {
            AskOneNewJob aa = new AskOneNewJob(myApp.TELREVEX.getMessage(2081));
            aa.Owner = Application.Current.MainWindow;
            aa.ShowDialog();

            if (aa.com != 0)
            {

                regardeModifs();
                doNot = true;

                ScheduledJobs addik = new ScheduledJobs();
                addik.name = "New Task";
                if (myApp.myTELREVEXUser != null)
                {
                    addik.user = myApp.myTELREVEXUser.Compteur;
                }

                addik.metArgument();

                addik.type = aa.res;

                myApp.TELREVEX.telrevex.list_jobs.Add(addik);
                myApp.updateOrCreateJob(addik, false);
                

                everyWherePlannedDatas tmpik = new everyWherePlannedDatas();
                // The job was just appended, so its index is Count - 1. Its user and recurrence
                // texts stay empty until the next rebuild.
                tmpik.i = myApp.TELREVEX.telrevex.list_jobs.Count - 1;
                tmpik.user = "";
                tmpik.recurrence = "";

                myListeCD.Add(tmpik);
                myListe.ItemsSource = null;
                myListe.ItemsSource = myListeCD;

                // doNot is cleared before the selection is set, so the selection handler runs and
                // loads the new job with a fresh oldJob snapshot.
                doNot = false;
                myListe.SelectedItem = tmpik;
                myListe.ScrollIntoView(myListe.SelectedItem);
            }
        }
    }
}
