using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel App puts the playlist groups tree in (its Content).
    /// </summary>
    public partial class ContainerForGroups : DevExpress.Xpf.Docking.LayoutPanel
    {
        public ContainerForGroups()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Groups";
        }
    }
}
