using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The playlist-item property pages App.setFrameObject builds and no file held (design, video, survey, RSS, group,
    /// multizone commands): the item (sei) and its media (mei), their title, description and duration (seconds),
    /// written back by updateParams. Each page's XAML holds m_Title, Description and durationT.
    /// </summary>
    public class PropertiesSEILBase : CustomPage
    {
        public SEItem sei;
        public MediaItems mei;
        protected App myApp;

        public PropertiesSEILBase()
        {
            myApp = Application.Current as App;
            Loaded += (s, e) => load();
        }

        private TextBox box(string name)
        {
            return FindName(name) as TextBox;
        }

        /// <summary>Takes the item the properties panel shows, and fills the page.</summary>
        protected virtual void load()
        {
            myApp.getWMainPage(this, EventArgs.Empty);
            object o = myApp.wTVTProperties != null ? myApp.wTVTProperties.objectEcranParam : null;
            sei = o as SEItem;
            mei = sei != null ? (myApp.mil.ContainsKey(sei.MediaItemID) ? myApp.mil[sei.MediaItemID] : null) : o as MediaItems;
            if (mei == null) return;
            box("m_Title").Text = mei.title;
            box("Description").Text = mei.description;
            box("durationT").Text = ((sei != null ? sei.duration : mei.duration) / 1000).ToString();
        }

        /// <summary>Writes the page back into the media and the item.</summary>
        public virtual void updateParams()
        {
            if (mei == null) return;
            int d;
            mei.title = box("m_Title").Text;
            mei.description = box("Description").Text;
            if (int.TryParse(box("durationT").Text, out d) && d >= 0)
            {
                if (sei != null) sei.duration = d * 1000;
                else mei.duration = d * 1000;
            }
            mei.faitArgument();
            mei.change = true;
            myApp.updateModifsMediaItems(mei, true, false);
            if (sei != null) myApp.updateSEFromSEItem(sei);
        }

        protected void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
        }
    }
}
