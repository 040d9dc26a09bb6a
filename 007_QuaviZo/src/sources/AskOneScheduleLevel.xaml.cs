using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a level (site, screen) in the levels tree, starting beside the level given; res is the id of the level chosen.
    /// </summary>
    public partial class AskOneScheduleLevel : PickerWindow
    {
        public AskOneScheduleLevel(string title, int level)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            startPicker(title, TitleBox, PickerList.levels(myApp.sll), myApp.sll.ContainsKey(level) ? myApp.sll[level].level : 0, Liste);
        }
    }
}
