using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The resources every visual style shares (the menu styles of MenuResources), and on top of
    /// them those of the chosen visual style; VisualStyleManager merges it into the resources of
    /// the element the style is set on.
    /// </summary>
    public class VisualStylesDictionary : ResourceDictionary
    {
        private VisualStyle _VisualStyle;
        private ResourceDictionary _StyleResources;

        public VisualStylesDictionary()
        {
            MergedDictionaries.Add(new MenuResources());
        }

        public VisualStyle VisualStyle
        {
            get { return _VisualStyle; }
            set
            {
                if (_VisualStyle == value)
                    return;
                _VisualStyle = value;
                if (_StyleResources != null)
                    MergedDictionaries.Remove(_StyleResources);
                // Only Visual Studio 2010 has resources of its own here; the Office 2010 and
                // Windows Explorer looks come from each control's skin dictionary.
                _StyleResources = value == VisualStyle.VisualStudio2010 ? new VisualStudio2010VisualStyleResources() : null;
                if (_StyleResources != null)
                    MergedDictionaries.Add(_StyleResources);
            }
        }
    }
}
