using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The floating panel of the selected schedule element's items (its time block).
    /// </summary>
    public partial class timeBlockWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        /// <summary>The schedule element whose items are shown.</summary>
        public SElement SE = null;

        public timeBlockWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Time block";
        }

        /// <summary>Shows the items of the schedule element selected (none when se is null).</summary>
        public void setSE(SElement se)
        {
            SE = se;
            myListBox.ItemsSource = se == null ? null : se._seil;
            Caption = se == null ? "Time block" : se.SEName;
        }
    }
}
