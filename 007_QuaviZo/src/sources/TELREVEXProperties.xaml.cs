using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The properties panel: the property page of the selected element (FrameParameter) under its title (subT).
    /// </summary>
    public partial class TELREVEXProperties : DevExpress.Xpf.Docking.LayoutPanel
    {
        /// <summary>The page shown (App.setFrameObject's number) and the object it is about.</summary>
        public int numEcranParam = 0;
        public object objectEcranParam = null;

        public TELREVEXProperties()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Properties";
        }
    }
}
