using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a media for another program (the designer, the player); filename is the one it has now.
    /// res is the id of the media chosen, resFilename its full name.
    /// </summary>
    public partial class AskOneMedia1 : PickerWindow
    {
        public string resFilename = "";

        public AskOneMedia1(string title, int type, string filename, bool multi, bool directoriesOnly, int param, bool withFilename)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            startPicker(title, TitleBox, PickerList.medias(myApp.mil), 0, Liste);
        }

        protected override void chosen(PickerEntry sel)
        {
            resFilename = ((App)Application.Current).getFullName(sel.id);
        }
    }
}
