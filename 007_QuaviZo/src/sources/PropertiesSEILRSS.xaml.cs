using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of an RSS item.
    /// </summary>
    public partial class PropertiesSEILRSS : PropertiesSEILBase
    {
        public PropertiesSEILRSS()
        {
            InitializeComponent();
        }
    }
}
