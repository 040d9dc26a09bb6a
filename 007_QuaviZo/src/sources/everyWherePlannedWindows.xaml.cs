using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the commands planned on the EveryWhere devices.
    /// </summary>
    public partial class everyWherePlannedWindows : DevExpress.Xpf.Docking.LayoutPanel
    {
        public everyWherePlannedWindows()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Planned";
        }

        /// <summary>Reloads the planned commands.</summary>
        public void update(bool all)
        {
            planned.update(all);
        }
    }
}
