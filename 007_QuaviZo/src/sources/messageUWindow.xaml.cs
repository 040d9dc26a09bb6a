using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the scrolling messages: their tree (MMessagesControl) and the message chosen, as the
    /// head dashboard's message page shows them (the tree hands each choice on to that page).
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
            messages.messages.clearControl();
            messages.messages.initControl(messages);
        }
    }
}
