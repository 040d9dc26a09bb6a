/*
 * A WPF window for editing the app's shared scheduled job list in place. Liste1 is bound straight
 * to myApp.TELREVEX.telrevex.list_jobs. Picking a job copies its fields into the edit boxes.
 * Leaving it, or pressing OK, copies them back through putModifs and sets the job's modified flag.
 * Added and removed jobs change that in-memory list at once. Server calls happen only in clickOK,
 * which sends the queued deletions and then every modified job. Cancel just closes without those
 * calls, so in-memory changes stay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using QuaviZo.sources;

namespace QuaviZo.sources
{
	public partial class specificOptions8 : Window
    {
        /// <summary>
        /// The running App, which supplies the connection, the job list, the message texts and the
        /// computer list.
        /// </summary>
        public App myApp;

        public int com = 0;
        /// <summary>
        /// The job shown in the edit boxes, or null when nothing is selected; putModifs writes only
        /// to it.
        /// </summary>
        ScheduledJobs curGroup = null;
        /// <summary>
        /// Jobs removed in this window, held until OK so that the server deletions are sent only
        /// then.
        /// </summary>
        List<ScheduledJobs> deleteJobs = new List<ScheduledJobs>(); 
        /// <summary>
        /// Rows shown in myListe for the current job's devices, rebuilt by metDevices.
        /// </summary>
        public List<everyWhereDatas> Devices = new List<everyWhereDatas>();
        public specificOptions8()
        {
            myApp = System.Windows.Application.Current as App;
            InitializeComponent();
            // Parameter controls stay hidden until a job of type 4 or 5 is selected.
            this.clearVisi();
            this.Title = "Tasks";
            this.DataContext = this;

            // Connects when connectedEVW is 0 and refreshes otherwise, and loads the job list, all
            // before the list is bound.
            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }
            else
            {
                myApp.updateListEveryWhere(false);
            }
            myApp.getScheduledJobsList();

            // The list box gets the shared list itself, so adding and removing here change the
            // app's data directly.
            Liste1.ItemsSource = myApp.TELREVEX.telrevex.list_jobs;
        }

        void clickCancel(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void putModifs()
        {
            if (curGroup != null)
            {
                // te stays 0 when taskType does not parse as an integer, so such text stores type
                // 0 and marks the job modified if its type was different.
                int te = 0;
                try {
                    te = int.Parse(taskType.Text);
                }
                catch
                {

                }
                if (te != curGroup.type)
                {
                    curGroup.type = te;
                    curGroup.modified = true;
                }
                if (parameters.Text != curGroup.Param4)
                {
                    curGroup.Param4 = parameters.Text;
                    curGroup.modified = true;
                }
                // Runs after type and Param4 are written back, whether or not either changed.
                curGroup.faitArgument();

                if (curGroup.name != taskName.Text)
                {
                    curGroup.name = taskName.Text;
                    curGroup.modified = true;

                    // list_jobs is a plain List, so the list box does not see the new name.
                    // Refreshing the items forces it to redraw.
                    Liste1.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Deletions run before saves; a deleted job is no longer in list_jobs, so the save loop
        /// never sends it.
        /// </summary>
        private void clickOK()
        {
            int i = 0;
            // Flushes the edit boxes into the current job first, so that its changes are flagged
            // before the save loop reads modified.
            putModifs();
            if (deleteJobs.Count > 0)
            {
                for (i = 0; i < deleteJobs.Count; i++)
                {
                    // Only jobs with a nonzero compteur get a server delete; a job with compteur 0
                    // is just dropped from the list.
                    if (deleteJobs[i].compteur != 0)
                    {
                        myApp.deleteJob(deleteJobs[i].compteur, false);
                    }
                    if (myApp.TELREVEX.telrevex.list_jobs.Contains(deleteJobs[i]))
                    {
                        myApp.TELREVEX.telrevex.list_jobs.Remove(deleteJobs[i]);
                    }
                }
            }
            if (myApp.TELREVEX.telrevex.list_jobs.Count > 0)
            {
                for(i= 0; i < myApp.TELREVEX.telrevex.list_jobs.Count; i++)
                {
                    if(myApp.TELREVEX.telrevex.list_jobs[i].modified)
                    {
                        myApp.updateOrCreateJob(myApp.TELREVEX.telrevex.list_jobs[i], false);
                    }
                }
            }
            
        }

        void clickConfig(Object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                ChoixConditionJob fenetre = new ChoixConditionJob(curGroup);

                fenetre.Owner = System.Windows.Application.Current.MainWindow;
                fenetre.ShowDialog();
                // The description is reread after the dialog however it was closed, since the
                // dialog works on curGroup directly.
                Description.Text = myApp.getJobRecurenceText(curGroup);
            }
        }
        void clickChoisir(Object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                string nomFichier = myApp.choixFichierSurServeur("tasks", 0, myApp.TELREVEX.getMessage(2083), ".bat", myApp.TELREVEX.getMessage(2084), false);
                // An empty result means nothing was chosen and the box keeps its text; the value
                // reaches curGroup only later, through putModifs.
                if (nomFichier != "")
                {
                    parameters.Text = nomFichier;
                }
            }
        }

        private void clickOK(Object sender, RoutedEventArgs e)
        {
            clickOK();
            this.Close();
        }

        private void Nouevau1_Click(object sender, RoutedEventArgs e)
        {
            AskOneNewJob fenetre = new AskOneNewJob(myApp.TELREVEX.getMessage(2081));
            fenetre.Owner = System.Windows.Application.Current.MainWindow;
            fenetre.ShowDialog();
            if (fenetre.com != 0)
            {
                ScheduledJobs job = new ScheduledJobs();                
                // A dialog result of 11 names the job from message 2308; any other type gets the
                // fixed name.
                if (fenetre.res == 11)
                {
                    job.name = myApp.TELREVEX.getMessage(2308);
                }
                else
                {
                    job.name = "New Task";
                }
                if (myApp.myTELREVEXUser != null)
                {
                    job.user = myApp.myTELREVEXUser.Compteur;
                }
                job.metArgument();
                job.type = fenetre.res;
                myApp.TELREVEX.telrevex.list_jobs.Add(job);

                // list_jobs is a plain List, so the source is cleared and set again to make the
                // list box show the added job.
                Liste1.ItemsSource = null;
                Liste1.Focus();
                Liste1.ItemsSource = myApp.TELREVEX.telrevex.list_jobs;
                // Selecting the job fires Liste1_SelectionChanged, which saves the previous job
                // and loads this one into the boxes.
                Liste1.SelectedItem = job;
                Liste1.ScrollIntoView(Liste1.SelectedItem);                
            }
        }

        private void Delete1_Click(object sender, RoutedEventArgs e)
        {
            ScheduledJobs item = this.Liste1.SelectedItem as ScheduledJobs;
            if (item != null)
            {
                int i = this.Liste1.Items.IndexOf(item);
                // Clearing curGroup first means the selection changes caused by rebinding cannot
                // make putModifs write the boxes into the removed job.
                curGroup = null;

                deleteJobs.Add(item);
                myApp.TELREVEX.telrevex.list_jobs.Remove(item);

                Liste1.ItemsSource = null;
                Liste1.ItemsSource = myApp.TELREVEX.telrevex.list_jobs;
                Liste1.Focus();
                int j = myApp.TELREVEX.telrevex.list_jobs.Count;

                // Keeps the same position when it still exists, else takes the last row. With
                // three jobs, deleting index 2 leaves j = 2, so Items[1] is chosen; deleting index
                // 0 selects the job that was second.
                if (j > 0)
                {
                    if (j > i)
                    {
                        Liste1.SelectedItem = Liste1.Items[i];
                    }
                    else
                    {
                        Liste1.SelectedItem = Liste1.Items[j - 1];
                    }
                }
            }
        }
        public void metVisi()
        {
            this.clearVisi();
            if (curGroup != null)
            {
                // Type 4 shows the parameter box and label with message 2086. Type 5 also shows
                // parametersB and uses message 2085. Every other type leaves all three collapsed.
                switch (curGroup.type)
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
        public void clearVisi()
        {
            this.parameters.Visibility = Visibility.Collapsed;
            this.parametersB.Visibility = Visibility.Collapsed;
            this.parametersT.Visibility = Visibility.Collapsed;            
        }
        public void metDevices()
        {
            myListe.ItemsSource = null;
            this.Devices = new List<everyWhereDatas>();
            // When any check fails, myListe keeps a null source and Devices stays empty.
            if (curGroup != null && curGroup.sessionIDs != null && curGroup.sessionIDs.Count > 0 && myApp.listeComputers != null && myApp.listeComputers.Count > 0)
            {
                // Walks backwards so that RemoveAt does not shift ids that have not been visited
                // yet. Devices therefore come out in reverse order.
                for (int o = (curGroup.sessionIDs.Count - 1); o > -1; o--)
                {
                    int k = 0;
                    for (k = 0; k < myApp.listeComputers.Count; k++)
                    {
                        if (myApp.listeComputers[k].counterID == curGroup.sessionIDs[o])
                        {
                            everyWhereDatas data = new everyWhereDatas();
                            data.id = myApp.listeComputers[k].counterID;
                            data.computer = myApp.listeComputers[k];
                            Devices.Add(data);
                            break;
                        }
                    }
                    // k reaches Count only when no computer matched. Such an id is dropped from
                    // the job without setting modified. For example, with sessionIDs [5, 9] and
                    // only computer 9 known, 9 is added and 5 is removed.
                    if (k >= myApp.listeComputers.Count)
                    {
                        curGroup.sessionIDs.RemoveAt(o);
                    }
                }

                myListe.ItemsSource = Devices;
            }
        }

        private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the boxes into the previously selected job before curGroup is replaced.
            this.putModifs();
            ScheduledJobs item = this.Liste1.SelectedItem as ScheduledJobs;
            if (item != null)
            {
                curGroup = item;
                curGroup.metArgument();
                taskNameID.Text = curGroup.compteur.ToString();
                
                taskName.Text = curGroup.name;
                taskType.Text = curGroup.type.ToString();
                parameters.Text = curGroup.Param4;
                Description.Text = myApp.getJobRecurenceText(curGroup);
                this.metDevices();
                this.metVisi();
            }
            else
            {
                curGroup = null;
                this.clearVisi();
            }
        }
        private void choisirDeviceClick(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                AskOneDevice fenetre = new AskOneDevice(myApp.TELREVEX.getMessage(1744));

                fenetre.Owner = System.Windows.Application.Current.MainWindow;
                fenetre.ShowDialog();
                if (fenetre.com != 0 && fenetre.res != null && fenetre.res.Count > 0)
                {
                    // The first device added creates the id list; each chosen computer's counterID
                    // is appended as is.
                    if (curGroup.sessionIDs == null) curGroup.sessionIDs = new List<int>();
                    for (int o = 0; o < fenetre.res.Count; o++)
                    {
                        curGroup.sessionIDs.Add(fenetre.res[o].computer.counterID);
                    }
                    curGroup.modified = true;
                    this.metDevices();
                }
            }
        }

        private void ListeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            if (myListe.SelectedItem != null && curGroup != null)
            {
                everyWhereDatas data = myListe.SelectedItem as everyWhereDatas;
                // List.Remove drops only the first matching id, then the row is removed and the
                // source is reset so that myListe redraws.
                curGroup.sessionIDs.Remove(data.computer.counterID);
                curGroup.modified = true;
                Devices.Remove(data);
                myListe.SelectedItem = null;
                myListe.ItemsSource = null;
                myListe.ItemsSource = Devices;
            }
        }
    }
}
