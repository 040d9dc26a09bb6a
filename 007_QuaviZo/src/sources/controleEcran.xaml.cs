using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The commands the players send to the level's screens: on, off, state, and the Samsung command.
    /// </summary>
    public partial class controleEcran : Window
    {
        /// <summary>1 when the level's screen commands were changed.</summary>
        public int com = 0;
        private ScheduleLevels SL;

        public controleEcran(ScheduleLevels SL)
        {
            InitializeComponent();
            this.SL = SL;
            Title = "Screen control";
            screenOn.Text = SL.XMLScreenOn;
            screenOff.Text = SL.XMLScreenOff;
            screenState.Text = SL.XMLScreenState;
            samsung.Text = SL.SamsungScreenCommand;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            SL.XMLScreenOn = screenOn.Text;
            SL.XMLScreenOff = screenOff.Text;
            SL.XMLScreenState = screenState.Text;
            SL.SamsungScreenCommand = samsung.Text;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
