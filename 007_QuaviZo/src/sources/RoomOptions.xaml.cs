/*
 * Shows an options window for one room, titled with message 2464 followed by the room name. The
 * window binds to itself through DataContext. OK runs the empty clickOK and then closes.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraRichEdit.Fields;
using DevExpress.Xpf;

namespace QuaviZo.sources {
	/// <summary>
	/// Logique d'interaction pour RoomOptions.xaml
	/// </summary>
	public partial class roomOptions : Window {
		public App myApp;
		public int com = 0;

		Room curGroup = null;

		public roomOptions(Room r) {
			myApp = System.Windows.Application.Current as App;
			curGroup = r;
			InitializeComponent();
			this.Title = myApp.TVT.getMessage(2464) + " " + r.name;
			this.DataContext = this;
		}

		void clickOK() {
		}

		private void clickOK(object sender, RoutedEventArgs e) {
			clickOK();
			Close();
		}

	}
}
