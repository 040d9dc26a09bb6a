using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The media information page: the selected media's title, description and duration, and its preview.
    /// </summary>
    public partial class IDParameters : PropertiesSEILVideo
    {
        public IDParameters()
        {
            InitializeComponent();
        }

        /// <summary>Shows the media chosen in the medias tree (App.idForIDParameters).</summary>
        protected override void load()
        {
            myApp.getWMainPage(this, EventArgs.Empty);
            mei = myApp.mil.ContainsKey(myApp.idForIDParameters) ? myApp.mil[myApp.idForIDParameters] : null;
            if (mei == null) return;
            nameText.Text = mei.name;
            m_Title.Text = mei.title;
            Description.Text = mei.description;
            durationT.Text = (mei.duration / 1000).ToString();
        }

        /// <summary>Before another media is shown: the page's changes are written back.</summary>
        public void verifieSiChange()
        {
            if (mei != null && (m_Title.Text != mei.title || Description.Text != mei.description)) updateParams();
        }
    }
}
