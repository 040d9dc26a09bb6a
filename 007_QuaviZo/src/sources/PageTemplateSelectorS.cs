/*
 * Chooses which of thirteen DataTemplate properties displays a TVIssue, keyed first on its type
 * field and then on its snumber field. The templates are assigned from outside through the public
 * properties, and SelectTemplate returns null for anything it does not map.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources {
    public class PageTemplateSelectorS : DataTemplateSelector {
        public DataTemplate Stats1 { get; set; }
        public DataTemplate Stats2 { get; set; }
        public DataTemplate Stats3 { get; set; }
        public DataTemplate Stats4 { get; set; }
        public DataTemplate Stats11 { get; set; }
        public DataTemplate Stats12 { get; set; }
        public DataTemplate Stats13 { get; set; }
        public DataTemplate Stats14 { get; set; }
        public DataTemplate Stats15 { get; set; }
        public DataTemplate Stats16 { get; set; }
        public DataTemplate Stats17 { get; set; }
        public DataTemplate Stats18 { get; set; }
        public DataTemplate Stats19 { get; set; }
        /// <summary>
        /// Type 0 maps snumber 2 to 5 onto Stats1 to Stats4, and type 1 maps snumber 2 to 10 onto
        /// Stats11 to Stats19; for example type 1 with snumber 6 yields Stats15.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (item != null) {
                if (item is TVIssue) {
                    TVIssue i = (TVIssue)item;
                    if (i != null) {
                        switch (i.type) {
                            case 0:
                                switch (i.snumber) {
                                    case 2: return Stats1;
                                    case 3: return Stats2;
                                    case 4: return Stats3;
                                    case 5: return Stats4;
                                }
                                // An unmapped snumber breaks out to the final null rather than
                                // trying the other type's table.
                                break;
                            case 1:
                                switch (i.snumber) {
                                    case 2: return Stats11;
                                    case 3: return Stats12;
                                    case 4: return Stats13;
                                    case 5: return Stats14;
                                    case 6: return Stats15;
                                    case 7: return Stats16;
                                    case 8: return Stats17;
                                    case 9: return Stats18;
                                    case 10: return Stats19;
                                }
                                break;
                        }
                    }
                }
            }
            // Reached for null items, non-TVIssue items, other type values and unlisted snumbers,
            // so in those cases no template is chosen here.
            return null;
        }
    }
}
