using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The media information page when no media is selected.
    /// </summary>
    public partial class IDParametersNothing : CustomPage
    {
        public IDParametersNothing()
        {
            InitializeComponent();
            Loaded += (s, e) => (Application.Current as App).getWMainPage(this, EventArgs.Empty);
        }
    }
}
