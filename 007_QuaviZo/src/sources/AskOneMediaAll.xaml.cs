using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for any media of the medias tree: res is the id of the media chosen (0 when cancelled) and resType its kind (MediaItems.type).
    /// </summary>
    public partial class AskOneMediaAll : PickerWindow
    {
        public int resType = 0;

        public AskOneMediaAll()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            startPicker("Media", TitleBox, PickerList.medias(myApp.mil), 0, Liste);
        }

        protected override void chosen(PickerEntry sel)
        {
            resType = ((App)Application.Current).mil[sel.id].type;
        }
    }
}
