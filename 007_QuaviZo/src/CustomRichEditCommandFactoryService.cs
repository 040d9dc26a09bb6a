using System.Windows;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit.Services;

namespace QuaviZo
{
    /// <summary>
    /// The command factory of a text editor with paste special (App.modePasteSpecial, PageRTF): what is pasted into
    /// the editor comes in as plain text, without its formatting; the other commands stay those of the factory it
    /// replaces (service).
    /// </summary>
    public class CustomRichEditCommandFactoryService : IRichEditCommandFactoryService
    {
        private readonly IRichEditCommandFactoryService service;

        public CustomRichEditCommandFactoryService(RichEditControl control, IRichEditCommandFactoryService service)
        {
            this.service = service;
            DataObject.AddPastingHandler(control, pastePlainText);
        }

        /// <summary>Keeps only the text of what is pasted; nothing is pasted when it holds no text.</summary>
        private void pastePlainText(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text == null)
            {
                e.CancelCommand();
                return;
            }
            e.DataObject = new DataObject(DataFormats.UnicodeText, text);
        }
    }
}
