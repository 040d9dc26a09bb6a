/*
 * Edits the scheduling conditions of one ScheduledJobs object in a dialog. The constructor copies
 * the job's three times, day bitmask, three day numbers, recurrence type and encoded date list
 * into the controls. putModifs writes them back, raising the job's modified flag only for values
 * that changed. metType picks which controls are visible for the recurrence type, at load and
 * whenever the combo box changes afterwards. OK calls putModifs and sets com to 1 before closing,
 * while Cancel closes without touching the job and leaves com at 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Data.SqlClient;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;

namespace QuaviZo.sources
{
	public partial class ChoixConditionJob : Window
	{
        /// <summary>
        /// Used to split condDate in the constructor and to fetch label and dialog texts in metType
        /// and the time handlers.
        /// </summary>
        public App myApp;
        /// <summary>
        /// Holds Heure1 to Heure3 as minutes since midnight while the dialog is open; the job
        /// itself changes only in putModifs.
        /// </summary>
        public myBoolH SEMode { get; set; }
        /// <summary>
        /// Stays 0 unless OK was clicked, so the caller can tell a confirmed dialog from a
        /// cancelled one.
        /// </summary>
        public int com = 0;
        /// <summary>
        /// The job is edited in place: putModifs writes into this same object, so the caller sees
        /// the changes without copying anything back.
        /// </summary>
        private ScheduledJobs curGroup = null;
        /// <summary>
        /// False while the constructor fills the controls, so the SelectionChanged raised by
        /// setting comboBoxD1.SelectedIndex does not run metType early.
        /// </summary>
        public bool mustUpdate = false;
        public ChoixConditionJob(ScheduledJobs curGroup1)
        {
            SEMode = new myBoolH();
            mustUpdate = false;
            curGroup = curGroup1;
            myApp = Application.Current as App;
            InitializeComponent();
            this.Title = "Parameters";
            DataContext = this;
            try
            {
                // Any exception while loading, including one from a null job, is swallowed and
                // leaves the remaining controls at their defaults; mustUpdate is still set
                // afterwards.
                SEMode.Heure1 = curGroup.heure1;
                SEMode.Heure2 = curGroup.heure2;
                SEMode.Heure3 = curGroup.heure3;
                myCalendar.SelectedDates.Clear();
                if (curGroup.condDate !="")
                {
                    // A bad token stops date loading at that point; dates already added stay
                    // selected.
                    try
                    {
                        int i2 = myApp.getNumberOfArgument(curGroup.condDate);
                        if (i2 >0)
                        {
                            int i;
                            int j = 0;
                            string ls2;
                            var bufferDatesS = myCalendar.SelectedDates;
                            DateTime prec = DateTime.Now;
                            DateTime da = DateTime.Now;
                            // condDate is a list of tokens. A plain token is a single date in
                            // d/M/yyyy form and becomes the start of a range. A token prefixed
                            // with '-' is an exclusive end date that fills in every day after the
                            // last plain date. For example, D followed by -(D+3) selects D, D+1
                            // and D+2. Empty tokens are skipped.
                            for (i = j;i < i2;i++ )
                            {
                                ls2 = myApp.getSubArgument(curGroup.condDate, i,i2);
                                if (ls2 != "")
                                {
                                    if(ls2[0] == '-')
                                    {
                                        ls2 = ls2.Substring(1);
                                        System.Globalization.CultureInfo frCulture = new System.Globalization.CultureInfo("fr-FR");
                                        // The d/M/yyyy pattern also reads the zero-padded
                                        // dd/MM/yyyy text that putModifs writes.
                                        da = DateTime.ParseExact(ls2, "d/M/yyyy", frCulture);
                                        // k2 = 0 is prec itself, already added by its plain token,
                                        // so adding starts at k2 = 1; the loop stops on reaching
                                        // the end date or after 364 added days.
                                        for (int k2 = 0; k2 < 365; k2++)
                                        {
                                            DateTime dfi = prec.AddDays(k2);
                                            if (dfi == da) break;
                                            else if (k2 != 0) bufferDatesS.Add(dfi);
                                        }
                                    }
                                    else
                                    {
                                        System.Globalization.CultureInfo frCulture = new System.Globalization.CultureInfo("fr-FR");
                                        prec = DateTime.ParseExact(ls2, "d/M/yyyy", frCulture);
                                        bufferDatesS.Add(prec);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // The bits with values 1 to 64 map in turn to forbid1 to forbid7; putModifs
                // rebuilds the same mask.
                if ((curGroup.days & 1) != 0) forbid1.IsChecked=true;
                if ((curGroup.days & 2) != 0) forbid2.IsChecked = true;
                if ((curGroup.days & 4) != 0) forbid3.IsChecked = true;
                if ((curGroup.days & 8) != 0) forbid4.IsChecked = true;
                if ((curGroup.days & 16) != 0) forbid5.IsChecked = true;
                if ((curGroup.days & 32) != 0) forbid6.IsChecked = true;
                if ((curGroup.days & 64) != 0) forbid7.IsChecked = true;
                // Zero means unset, so the text box is left untouched rather than showing 0.
                if (curGroup.J1 != 0) J1.Text = curGroup.J1.ToString();
                if (curGroup.J2 != 0) J2.Text = curGroup.J2.ToString();
                if (curGroup.J3 != 0) J3.Text = curGroup.J3.ToString();
                // Setting SelectedIndex raises clickTypeChanged, which does nothing yet because
                // mustUpdate is false, so metType is called explicitly.
                comboBoxD1.SelectedIndex = curGroup.recurType;
                metType(curGroup.recurType);
            }
            catch { }
            mustUpdate = true;
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Copies every control value back into curGroup. Each field is compared first, and
        /// modified is set to true only when a value differs, so an unchanged dialog leaves
        /// modified as it was. Does nothing when curGroup is null.
        /// </summary>
        public void putModifs()
        {
            System.Globalization.CultureInfo frCulture = new System.Globalization.CultureInfo("fr-FR");
            if (curGroup != null) {
                // An empty selection (-1) keeps the stored recurrence type.
                if (comboBoxD1.SelectedIndex != -1)
                {
                    if (curGroup.recurType != comboBoxD1.SelectedIndex)
                    {
                        curGroup.recurType = comboBoxD1.SelectedIndex;
                        curGroup.modified = true;
                    }
                }
                if (curGroup.heure1 != SEMode.Heure1)
                {
                    curGroup.heure1 = SEMode.Heure1;
                    curGroup.modified = true;
                }
                if (curGroup.heure2 != SEMode.Heure2)
                {
                    curGroup.heure2 = SEMode.Heure2;
                    curGroup.modified = true;
                }
                if (curGroup.heure3 != SEMode.Heure3)
                {
                    curGroup.heure3 = SEMode.Heure3;
                    curGroup.modified = true;
                }
                int dy = 0;
                if (forbid1.IsChecked == true)dy+=1;
                if (forbid2.IsChecked == true)dy+=2;
                if (forbid3.IsChecked == true)dy+=4;
                if (forbid4.IsChecked == true)dy+=8;
                if (forbid5.IsChecked == true)dy+=16;
                if (forbid6.IsChecked == true)dy+=32;
                if (forbid7.IsChecked == true)dy+=64;
                if (curGroup.days!=dy)
                {
                    curGroup.days=dy;
                    curGroup.modified=true;
                }
                int J =0;
                // Empty or non-numeric text leaves J at 0, which clears the stored value and
                // matches the constructor's treatment of 0 as unset.
                try{
                    J=int.Parse(J1.Text);
                }catch{}
                if (J != curGroup.J1)
                {
                    curGroup.J1 = J;
                    curGroup.modified = true;
                }
                J =0;
                try{
                    J=int.Parse(J2.Text);
                }catch{}
                if (J != curGroup.J2)
                {
                    curGroup.J2 = J;
                    curGroup.modified = true;
                }
                J =0;
                try{
                    J=int.Parse(J3.Text);
                }catch{}
                if (J != curGroup.J3)
                {
                    curGroup.J3 = J;
                    curGroup.modified = true;
                }
                // Encodes the calendar selection into the token list the constructor reads. Each
                // run of consecutive days becomes its first date, followed by '-' and the day
                // after its last date. A lone day becomes just its date. Every token is preceded
                // by a comma, so a non-empty result starts with one. Runs are detected in the
                // collection's order.
                String mds="";
                var bufferDatesS = myCalendar.SelectedDates;
                if (bufferDatesS != null)
                {
                    // prec is the start of the current run and i2 its length in days; the first
                    // date normally differs from both prec and prec+1, so it opens the first run.
                    DateTime prec = new DateTime(2000, 1, 1);
                    DateTime da;
                    int k2 = bufferDatesS.Count;
                    int i2 = 1;
                    for (int k = 0; k < k2; k++)
                    {
                        da = prec;
                        // A date equal to the run start is skipped as a duplicate.
                        if (bufferDatesS[k] != da)
                        {
                            da = prec.AddDays(i2);
                            // Example with dates D, D+1, D+2 and D+7: D opens a run and writes
                            // ',D'. D+1 and D+2 match prec+1 and prec+2, raising i2 to 3. D+7
                            // differs from prec+3, so ',-(D+3)' closes the first run and ',D+7'
                            // opens the next.
                            if (bufferDatesS[k] != da)
                            {
                                prec = bufferDatesS[k];
                                // da was computed from the old run start plus i2, so it is the
                                // exclusive end of the run just finished.
                                if (i2 != 1)
                                {
                                    String s1 = da.ToString("dd/MM/yyyy", frCulture);
                                    mds+="," + "-" + s1;
                                    String s2 = prec.ToString("dd/MM/yyyy", frCulture);
                                    mds += "," + s2;
                                }
                                else
                                {
                                    String s1 = prec.ToString("dd/MM/yyyy", frCulture);
                                    mds+="," + s1;
                                }
                                i2 = 1;
                            }
                            else
                            {
                                i2++;
                            }
                        }
                    }
                    // Closes a run still open when the list ends; a final single day needs no end
                    // token.
                    if (i2 != 1)
                    {
                        da = prec.AddDays(i2);
                        String s1 = da.ToString("dd/MM/yyyy", frCulture);
                        mds += "," + "-" + s1;
                    }
                }

                // This is a plain string comparison, so the same dates stored in a different token
                // layout still count as a change.
                if (mds != curGroup.condDate)
                {
                    curGroup.condDate = mds;
                    curGroup.modified = true;
                }
            }
        }
        /// <summary>
        /// Shows the controls for a recurrence type. 0 shows the calendar and the first time. 1 and
        /// 2 show all three times with different label texts, and only 1 also shows HeuresT1 and
        /// HeuresT2. 3 shows the seven forbid check boxes and the first time. 4 shows the three
        /// day-number boxes and no time. Other values leave visibility unchanged. Hidden controls
        /// keep their values, and putModifs still saves them.
        /// </summary>
        public void metType(int type)
        {
            switch (type)
            {
                case 0:
                    myCalendar.Visibility = Visibility.Visible;
                    HeuresT.Visibility = Visibility.Collapsed;
                    HeuresT1.Visibility = Visibility.Collapsed;
                    HeuresT2.Visibility = Visibility.Collapsed;
                    startTimeD.Visibility = Visibility.Visible;
                    startTimeD2.Visibility = Visibility.Collapsed;
                    startTimeD3.Visibility = Visibility.Collapsed;
                    forbid1.Visibility = Visibility.Collapsed;
                    forbid2.Visibility = Visibility.Collapsed;
                    forbid3.Visibility = Visibility.Collapsed;
                    forbid4.Visibility = Visibility.Collapsed;
                    forbid5.Visibility = Visibility.Collapsed;
                    forbid6.Visibility = Visibility.Collapsed;
                    forbid7.Visibility = Visibility.Collapsed;
                    J1.Visibility = Visibility.Collapsed;
                    J2.Visibility = Visibility.Collapsed;
                    J3.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    myCalendar.Visibility = Visibility.Collapsed;
                    HeuresT.Text = myApp.TELREVEX.getMessage(1887);
                    HeuresT.Visibility = Visibility.Visible;
                    HeuresT1.Visibility = Visibility.Visible;
                    HeuresT2.Visibility = Visibility.Visible;
                    startTimeD.Visibility = Visibility.Visible;
                    startTimeD2.Visibility = Visibility.Visible;
                    startTimeD3.Visibility = Visibility.Visible;
                    forbid1.Visibility = Visibility.Collapsed;
                    forbid2.Visibility = Visibility.Collapsed;
                    forbid3.Visibility = Visibility.Collapsed;
                    forbid4.Visibility = Visibility.Collapsed;
                    forbid5.Visibility = Visibility.Collapsed;
                    forbid6.Visibility = Visibility.Collapsed;
                    forbid7.Visibility = Visibility.Collapsed;
                    J1.Visibility = Visibility.Collapsed;
                    J2.Visibility = Visibility.Collapsed;
                    J3.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    myCalendar.Visibility = Visibility.Collapsed;
                    HeuresT.Text = myApp.TELREVEX.getMessage(1858);
                    HeuresT.Visibility = Visibility.Visible;
                    HeuresT1.Visibility = Visibility.Collapsed;
                    HeuresT2.Visibility = Visibility.Collapsed;
                    startTimeD.Visibility = Visibility.Visible;
                    startTimeD2.Visibility = Visibility.Visible;
                    startTimeD3.Visibility = Visibility.Visible;
                    forbid1.Visibility = Visibility.Collapsed;
                    forbid2.Visibility = Visibility.Collapsed;
                    forbid3.Visibility = Visibility.Collapsed;
                    forbid4.Visibility = Visibility.Collapsed;
                    forbid5.Visibility = Visibility.Collapsed;
                    forbid6.Visibility = Visibility.Collapsed;
                    forbid7.Visibility = Visibility.Collapsed;
                    J1.Visibility = Visibility.Collapsed;
                    J2.Visibility = Visibility.Collapsed;
                    J3.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    myCalendar.Visibility = Visibility.Collapsed;
                    HeuresT.Visibility = Visibility.Collapsed;
                    HeuresT1.Visibility = Visibility.Collapsed;
                    HeuresT2.Visibility = Visibility.Collapsed;
                    startTimeD.Visibility = Visibility.Visible;
                    startTimeD2.Visibility = Visibility.Collapsed;
                    startTimeD3.Visibility = Visibility.Collapsed;
                    forbid1.Visibility = Visibility.Visible;
                    forbid2.Visibility = Visibility.Visible;
                    forbid3.Visibility = Visibility.Visible;
                    forbid4.Visibility = Visibility.Visible;
                    forbid5.Visibility = Visibility.Visible;
                    forbid6.Visibility = Visibility.Visible;
                    forbid7.Visibility = Visibility.Visible;
                    J1.Visibility = Visibility.Collapsed;
                    J2.Visibility = Visibility.Collapsed;
                    J3.Visibility = Visibility.Collapsed;
                    break;
                case 4:
                    myCalendar.Visibility = Visibility.Collapsed;
                    HeuresT.Text = myApp.TELREVEX.getMessage(1860);
                    HeuresT.Visibility = Visibility.Visible;
                    HeuresT1.Visibility = Visibility.Collapsed;
                    HeuresT2.Visibility = Visibility.Collapsed;
                    startTimeD.Visibility = Visibility.Collapsed;
                    startTimeD2.Visibility = Visibility.Collapsed;
                    startTimeD3.Visibility = Visibility.Collapsed;
                    forbid1.Visibility = Visibility.Collapsed;
                    forbid2.Visibility = Visibility.Collapsed;
                    forbid3.Visibility = Visibility.Collapsed;
                    forbid4.Visibility = Visibility.Collapsed;
                    forbid5.Visibility = Visibility.Collapsed;
                    forbid6.Visibility = Visibility.Collapsed;
                    forbid7.Visibility = Visibility.Collapsed;
                    J1.Visibility = Visibility.Visible;
                    J2.Visibility = Visibility.Visible;
                    J3.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// com is set before saving, so the caller sees the confirmation even though putModifs
        /// reports nothing itself.
        /// </summary>
        private void clickOK()
        {
            com = 1;
            putModifs();
        }
        private void clickOK1(object sender, RoutedEventArgs e)
        {
            clickOK();
            Close();
        }

        private void clickTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mustUpdate)
            {
                // After loading, each change of type by the user immediately switches the visible
                // controls.
                int myValue = comboBoxD1.SelectedIndex;
                metType(myValue);
            }
        }

        /// <summary>
        /// Edits Heure1, stored as minutes since midnight. 570 gives hour 9 and minute 30 for the
        /// dialog, and a confirmed 14:05 is stored back as 14*60+5 = 845. The value must be below
        /// 1440, because the DateTime constructor rejects hours above 23. The date part only
        /// carries the time. Nothing changes unless AskOneTime reports com == 1.
        /// </summary>
        private void startTimeLBD(object sender, MouseButtonEventArgs e)
        {
            int val = SEMode.Heure1;
            int minutes = val % 60;
            val /= 60;
            DateTime valD = new DateTime(1900, 1, 2, val, minutes, 0);
            AskOneTime subForm = new AskOneTime(myApp.TELREVEX.getMessage(408), valD, true, false);
            subForm.Owner = App.Current.MainWindow;
            subForm.ShowDialog();
            if (subForm.com == 1)
            {
                val = subForm.res.Hour;
                minutes = subForm.res.Minute;
                SEMode.Heure1 = val * 60 + minutes;
            }
        }
        /// <summary>
        /// Same conversion and confirmation rule as startTimeLBD, applied to Heure2.
        /// </summary>
        private void startTimeLBD2(object sender, MouseButtonEventArgs e)
        {
            int val = SEMode.Heure2;
            int minutes = val % 60;
            val /= 60;
            DateTime valD = new DateTime(1900, 1, 2, val, minutes, 0);
            AskOneTime subForm = new AskOneTime(myApp.TELREVEX.getMessage(408), valD, true, false);
            subForm.Owner = App.Current.MainWindow;
            subForm.ShowDialog();
            if (subForm.com == 1)
            {
                val = subForm.res.Hour;
                minutes = subForm.res.Minute;
                SEMode.Heure2 = val * 60 + minutes;
            }
        }
        /// <summary>
        /// Same conversion and confirmation rule as startTimeLBD, applied to Heure3.
        /// </summary>
        private void startTimeLBD3(object sender, MouseButtonEventArgs e)
        {
            int val = SEMode.Heure3;
            int minutes = val % 60;
            val /= 60;
            DateTime valD = new DateTime(1900, 1, 2, val, minutes, 0);
            AskOneTime subForm = new AskOneTime(myApp.TELREVEX.getMessage(408), valD, true, false);
            subForm.Owner = App.Current.MainWindow;
            subForm.ShowDialog();
            if (subForm.com == 1)
            {
                val = subForm.res.Hour;
                minutes = subForm.res.Minute;
                SEMode.Heure3 = val * 60 + minutes;
            }
        }


    }
}
