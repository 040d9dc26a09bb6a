using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a media (or its folder) in the medias tree, starting in the folder level; res is the id of the media or folder chosen.
    /// </summary>
    public partial class AskOneMedia2 : PickerWindow
    {
        public enum AskOMType { DIRECTORY = 0, MEDIA = 1 }

        public AskOneMedia2(string title, int type, int level, bool multi, bool directoriesOnly)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            startPicker(title, TitleBox, PickerList.medias(myApp.mil), level, Liste);
        }
    }
}
