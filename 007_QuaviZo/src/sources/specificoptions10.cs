/*
 * Shows published parameters in a grid: on load it reads published.xml through myApp.loadFile,
 * parses the text into a TELREVEXPublishParams and binds its Elts list to dataGrid1. Cancel only
 * closes.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace QuaviZo.sources
{
	/// <summary>
	/// Logique d'interaction pour specificOptions10.xaml
	/// </summary>
	public partial class specificOptions10 : Window
	{

		public App myApp;
		public int com = 0;
		public TELREVEXPublishParams p;

		public specificOptions10()
		{
			myApp = System.Windows.Application.Current as App;
			InitializeComponent();
    		this.Title=myApp.TELREVEX.getMessage(1890);
			this.DataContext = this;
				
		}

		private void onLoaded(object sender, RoutedEventArgs e){
			string dd = myApp.loadFile("prive\\dotnet\\QuaviZoScanner\\published.xml",2,false,1);
			if(dd != ""){
				p = new TELREVEXPublishParams();
			    p = p.loadFromString(dd);
				// A failed parse (null) or an empty Elts list leaves the grid without a source.
				if(p != null && p.Elts.Count != 0){
					dataGrid1.ItemsSource=p.Elts;   
				}
			}
		}
		
		private void clickCancel(object sender, RoutedEventArgs e){
            
			Close();
			
		}

	}
}
