/*
 * A small window that records one button choice: each click handler stores a distinct code in com
 * and closes the window. locationChanged puts the window back at the position given to the
 * constructor.
 */
namespace QuaviZo.sources
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ChoixLangue : Window
    {
        public App myApp;
        public double Dx;
        public double Dy;
        /// <summary>
        /// Stays 0 if the window closes without a button click; the handlers set 1, 2 or 3.
        /// </summary>
        public int com = 0;
        public string res = null;

        /// <summary>
        /// dx and dy become the fixed Left and Top that locationChanged applies.
        /// </summary>
        public ChoixLangue(double dx, double dy)
        {
            this.Dx = dx;
            this.Dy = dy;
            this.myApp = System.Windows.Application.Current as App;
            this.InitializeComponent();
        }

        private void clickFrancais(object sender, RoutedEventArgs e)
        {
            this.com = 2;
            this.Close();
        }

        private void clickAllemand(object sender, RoutedEventArgs e)
        {
            this.com = 3;
            this.Close();
        }

        private void clickAnglais(object sender, RoutedEventArgs e)
        {
            this.com = 1;
            this.Close();
        }

        private void locationChanged(object sender, EventArgs e)
        {
            // Resets the position each time this runs, so any move is undone.
            this.Left = this.Dx;
            this.Top = this.Dy;
        }
    }
}
