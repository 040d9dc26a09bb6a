using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The media information panel: App shows the selected media's page (IDParameters, IDParametersNothing) in myFrame.
    /// </summary>
    public partial class IDParametersWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public IDParametersWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Media";
        }
    }
}
