using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the SQL Server that holds the database: its name, the connection options and the database's prefix.
    /// </summary>
    public partial class ChoixCreationSQL : Window
    {
        /// <summary>2 when confirmed (serverName, serverOptions, serverPrefix hold the SQL Server connection), 0 when cancelled.</summary>
        public int com = 0;
        public string serverName = "";
        public string serverOptions = "";
        public string serverPrefix = "";

        public ChoixCreationSQL(int mode, string name, string options, string prefix, bool readOnly)
        {
            InitializeComponent();
            Title = "SQL Server";
            nameBox.Text = name;
            optionsBox.Text = options;
            prefixBox.Text = prefix;
            nameBox.IsReadOnly = readOnly;
            prefixBox.IsReadOnly = readOnly;
            nameBox.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (nameBox.Text.Trim() == "") return;
            serverName = nameBox.Text.Trim();
            serverOptions = optionsBox.Text.Trim();
            serverPrefix = prefixBox.Text.Trim();
            com = 2;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
