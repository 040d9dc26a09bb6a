/*
 * A resource dictionary whose constructor can first merge the shared visual-style dictionary and
 * then loads its own XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Interaction logic for PropertyGridVS2010Style.xaml
    /// </summary>
    public partial class PropertyGridVS2010Style
    {
        public PropertyGridVS2010Style(bool mergeCommon)
        {
            if(mergeCommon)
                this.MergedDictionaries.Add(new VisualStylesDictionary());
            InitializeComponent();
        }
    }
}
