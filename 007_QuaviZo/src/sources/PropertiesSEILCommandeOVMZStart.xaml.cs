using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of a overlay multizone start command item; its zone lines (ligneMultizoneCommand) call maj when they change.
    /// </summary>
    public partial class PropertiesSEILCommandeOVMZStart : PropertiesSEILBase
    {
        public PropertiesSEILCommandeOVMZStart()
        {
            InitializeComponent();
        }

        /// <summary>A zone line changed: the item is written back.</summary>
        public void maj()
        {
            updateParams();
        }
    }
}
