using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Sends a command to EveryWhere devices now: the devices it goes to, confirmed with OK.
    /// </summary>
    public partial class AskOneCommandEVW : Window
    {
        private readonly List<int> ids;
        private readonly string command;

        public AskOneCommandEVW(string title, string label, List<int> ids, ref List<everyWhereDatas> devices, string command, bool planned, bool silent, int mode)
        {
            InitializeComponent();
            this.ids = ids;
            this.command = command;
            Title = title;
            TitleBox.Text = label;
            List<string> names = new List<string>();
            if (devices != null) foreach (everyWhereDatas d in devices) names.Add(d.computer != null ? d.computer.PCName : d.id.ToString());
            Liste.ItemsSource = names;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // The command goes to every device listed, now.
            (Application.Current as App).sendEVWMessage(ids, command);
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
