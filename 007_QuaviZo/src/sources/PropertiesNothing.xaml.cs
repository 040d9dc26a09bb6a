/*
 * Code-behind for a properties page with no element-specific logic: once loaded, it only calls the
 * application's getWMainPage with itself as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
	/// <summary>
	/// Logique d'interaction pour PropertiesNothing.xaml
	/// </summary>
	public partial class PropertiesNothing : CustomPage
	{
		private App myApp;

		public PropertiesNothing()
        {
			InitializeComponent();
			myApp = System.Windows.Application.Current as App;
        }

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			myApp.getWMainPage(this, new EventArgs());
		}
	}
}
