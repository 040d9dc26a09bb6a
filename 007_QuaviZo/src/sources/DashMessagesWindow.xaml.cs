using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV messages: their tree, and the message chosen.
    /// </summary>
    public partial class DashMessagesWindow : UserControl
    {
        public DashMessagesWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => messages.initControl(this);
        }

        /// <summary>Shows the message id.</summary>
        public void Show(int id)
        {
            App myApp = Application.Current as App;
            TELREVEXMessage m = myApp.tvmpl.ContainsKey(id) ? myApp.tvmpl[id] : null;
            messageText.Text = m == null ? "" : m.name;
        }

        public void clearAll()
        {
            messageText.Text = "";
        }
    }
}
