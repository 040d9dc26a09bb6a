using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a playlist group in the groups tree, starting in the folder level; res is the id of the playlist group chosen.
    /// </summary>
    public partial class AskOneGroup : PickerWindow
    {
        public AskOneGroup(string title, int level, bool multi)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            startPicker(title, TitleBox, PickerList.groups(myApp.sgl), level, Liste);
        }
    }
}
