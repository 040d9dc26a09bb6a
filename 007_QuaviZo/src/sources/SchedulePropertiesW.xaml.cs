/*
 * Shows the day of the schedule held in s and lets the user mark it as default. Confirming writes
 * SType 1 if the box is checked and 0 if not, while cancelling closes without changing it.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour SchedulePropertiesW.xaml
    /// </summary>
    public partial class SchedulePropertiesW : Window
    {
        public App myApp;
        public Schedule s;
        public SchedulePropertiesW(Schedule so)
        {
            myApp = Application.Current as App;
            s = so;
            InitializeComponent();

            //Init langage
            this.Title = myApp.TELREVEX.getMessage(73);

        }

        /// <summary>
        /// Any incoming SType other than 1 becomes 0 here when the box is left unchecked, so values
        /// other than 0 and 1 do not survive a confirm.
        /// </summary>
        private void fermer(object sender, RoutedEventArgs e)
        {
            //Editer la zone default
            if (ScheduleDefault.IsChecked == true)
            {
                s.SType = 1;
            }
            else
            {
                s.SType = 0;
            }

            this.Close();

        }

        private void myLoaded(object sender, RoutedEventArgs e)
        {
            ScheduleDate.Text = " " + myApp.retourneDateDailySchedule(s.SDay);

            // Any SType value other than 1 leaves the checkbox in its initial XAML state.
            if (s.SType == 1) ScheduleDefault.IsChecked = true;

        }

        private void OnUncheckSD(object sender, RoutedEventArgs e)
        {
        }

        private void OnCheckSD(object sender, RoutedEventArgs e)
        {
        }

        private void mycancel(object sender, RoutedEventArgs e)
        {
            this.Close();

        }
    }
}
