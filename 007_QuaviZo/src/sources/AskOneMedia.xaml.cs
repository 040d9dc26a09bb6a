using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a media in the medias tree, starting in the folder level; res is the id of the media chosen.
    /// </summary>
    public partial class AskOneMedia : PickerWindow
    {
        public AskOneMedia(string title, int type, int level, bool multi, int mode)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            startPicker(title, TitleBox, PickerList.medias(myApp.mil), level, Liste);
        }
    }
}
