using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    public partial class travail : Window
    {
        // classe principale QuaviZo
        public App myApp;
        /// <summary>
        /// Stores the App instance so the window can reach shared state; it is null if the running
        /// application is not an App.
        /// </summary>
        public travail()
        {
            myApp = Application.Current as App; // recuperation de la classe principale
            InitializeComponent();
        }
    }
}
