/*
 * Edits a Cinema's title and guid in a window: the constructor copies both fields into two text
 * boxes, and OK writes the boxes back through putModif and sets com to 1 before closing. Cancel
 * closes without writing anything back.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
	/// <summary>
	/// Logique d'interaction pour cinemaProperties.xaml
	/// </summary>
	public partial class CinemaProperties : Window
	{
		
		public int 			com 				= 0;
		public App 			myApp;
		public int 			previewDesignID 	= 0;
		public myXML 		res;
		public Cinema 		cinema;
		
		public CinemaProperties(Cinema _cinema)
		{
			myApp = System.Windows.Application.Current as App;
			InitializeComponent();
			cinema = _cinema;
            this.Title = myApp.TELREVEX.getMessage(1798);
			this.DataContext = this;
			
			titleT.Text = cinema.title;
            guidName.Text = cinema.guid;
		}

		private void clickCancel(object sender, RoutedEventArgs e){
            
			Close();
			
		}

		private void clickOK()
		{
			putModif();
			com = 1;
		}
		
		private void clickOK(object sender, RoutedEventArgs e){

			clickOK();
			Close();
		}

		/// <summary>
		/// Copies both boxes back without checks, so an empty box gives an empty title or guid.
		/// </summary>
		public void putModif()
		{
			cinema.title	= titleT.Text;
            cinema.guid = guidName.Text;
		}

	
	}
}
