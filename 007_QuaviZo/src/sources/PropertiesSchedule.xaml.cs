/*
 * Property page for one schedule column, whose number it reads from the app's properties window on
 * load. Column 0 clears the title and hides the button. Otherwise the title shows that column's
 * date, which comes from the app in daily mode or is computed from the week's start day in weekly
 * mode, where the button is also shown. Apply hands off to the main window's ScheduleProperties1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace QuaviZo.sources
{
	public partial class PropertiesSchedule : CustomPage
	{
		private App myApp;

		public int modeRun = 0;

		public int colonne = 0;

		public PropertiesSchedule()
		{
			modeRun = 0;
			InitializeComponent();
			myApp = Application.Current as App;
			this.DataContext = this;
		}

		public void updateParams() {
			try {
			}
			catch(Exception err) {
				myApp.TELREVEXMessageBox("ERROR " + err.Message);
			}
		}

		private void clickApply(object sender, RoutedEventArgs e) {
			myApp.W1.ScheduleProperties1();
		}

		private void Page_Loaded(Object sender, RoutedEventArgs e) {

			myApp.getWMainPage(this, new EventArgs());
			modeRun = 1;

			colonne = (int)myApp.wTELREVEXProperties.objectEcranParam;
			if (colonne != 0)
            {
                switch (ScheduleSettings.MasterMode)
                {
                    case (int)MasterMode.DAILY:
                        {
                            titre.Text = myApp.retourneDateDailySchedule(myApp.getDateSchedule(colonne - 1));
                            break;
                        }
                    case (int)MasterMode.WEEKLY:
                        {
                            long tick = ScheduleSettings.startDay.Ticks;
                            // Adds whole days in 100 ns ticks (86400 s × 10,000,000): column 1 is
                            // startDay itself and column 3 is two days later.
                            tick += (colonne - 1) * 86400L * 10000000L;
                            DateTime dts = new DateTime(tick);
                            string sdts = myApp.retourneDate(dts);
                            titre.Text = sdts;
                            button.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }
			else {
				titre.Text = "";
				button.Visibility = Visibility.Hidden;
			}
		}
	}
}
