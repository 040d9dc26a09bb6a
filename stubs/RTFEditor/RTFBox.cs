// Stand-in for the RTFEditor control (RTFEditor.RTFBox): a WPF RichTextBox with a tool bar, its content set
// and read as RTF or plain text.
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RTFEditor
{
    public class RTFBox : UserControl
    {
        private readonly RichTextBox box = new RichTextBox();

        public RTFBox()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(ToolBarUnten, Dock.Bottom);
            panel.Children.Add(ToolBarUnten);
            panel.Children.Add(box);
            Content = panel;
        }

        /// <summary>The tool bar under the text.</summary>
        public ToolBar ToolBarUnten { get; } = new ToolBar();

        private TextRange All => new TextRange(box.Document.ContentStart, box.Document.ContentEnd);

        /// <summary>The text without its formatting.</summary>
        public string text => All.Text;

        public void SetText(string value) { All.Text = value ?? ""; }

        public void SetRTF(string rtf)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(rtf ?? "")))
                All.Load(ms, DataFormats.Rtf);
        }
    }
}
