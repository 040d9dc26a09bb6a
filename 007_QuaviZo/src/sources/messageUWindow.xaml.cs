using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the scrolling messages (MMessagesControl).
    /// </summary>
    public partial class messageUWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public messageUWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Messages";
            update();
        }

        /// <summary>Reloads the messages tree.</summary>
        public void update()
        {
            messages.clearControl();
            messages.initControl(null);
        }
    }
}
