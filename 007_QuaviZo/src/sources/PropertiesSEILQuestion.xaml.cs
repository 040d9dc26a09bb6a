using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of a survey item; the survey opens in the survey panel.
    /// </summary>
    public partial class PropertiesSEILQuestion : PropertiesSEILBase
    {
        public PropertiesSEILQuestion()
        {
            InitializeComponent();
        }

        private void clickSurvey(object sender, RoutedEventArgs e)
        {
            if (mei == null) return;
            myApp.openQuestionWindow(true, true);
            if (myApp.wQuestionWindow != null) myApp.wQuestionWindow.loadXMLFormID(mei.compteur, 0);
        }
    }
}
