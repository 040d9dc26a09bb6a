using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel App puts the databases tree in (its Content).
    /// </summary>
    public partial class ContainerForDatabase : DevExpress.Xpf.Docking.LayoutPanel
    {
        public ContainerForDatabase()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Database";
        }
    }
}
