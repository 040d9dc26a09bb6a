// Stand-in for DevExpress rich text (XtraRichEdit, Xpf.RichEdit): a document held as characters with their
// formatting, edited through ranges and positions; RTF goes in and out through WPF's FlowDocument.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum UnderlineType { None, Single, Double, Dotted }

    public class DocumentPosition
    {
        private readonly int offset;
        internal DocumentPosition(int offset) { this.offset = offset; }
        /// <summary>The offset of the position in the document's text.</summary>
        public int ToInt() { return offset; }
        public override string ToString() { return offset.ToString(); }
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int length) { Start = new DocumentPosition(start); End = new DocumentPosition(start + length); Length = length; }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        public int Length { get; }
    }

    /// <summary>Character formatting; a null value is "not the same over the range" or "leave as is".</summary>
    public class CharacterPropertiesBase
    {
        public string FontName { get; set; }
        public float? FontSize { get; set; }
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public bool? AllCaps { get; set; }
        public UnderlineType? Underline { get; set; }
        public System.Drawing.Color? ForeColor { get; set; }

        internal CharacterPropertiesBase Copy() { return (CharacterPropertiesBase)MemberwiseClone(); }

        internal void Apply(CharacterPropertiesBase p)
        {
            if (p.FontName != null) FontName = p.FontName;
            if (p.FontSize.HasValue) FontSize = p.FontSize;
            if (p.Bold.HasValue) Bold = p.Bold;
            if (p.Italic.HasValue) Italic = p.Italic;
            if (p.AllCaps.HasValue) AllCaps = p.AllCaps;
            if (p.Underline.HasValue) Underline = p.Underline;
            if (p.ForeColor.HasValue) ForeColor = p.ForeColor;
        }

        internal static CharacterPropertiesBase Common(IEnumerable<CharacterPropertiesBase> all)
        {
            var list = all.ToList();
            var c = list.Count > 0 ? list[0].Copy() : new CharacterPropertiesBase();
            foreach (var p in list.Skip(1))
            {
                if (c.FontName != p.FontName) c.FontName = null;
                if (c.FontSize != p.FontSize) c.FontSize = null;
                if (c.Bold != p.Bold) c.Bold = null;
                if (c.Italic != p.Italic) c.Italic = null;
                if (c.AllCaps != p.AllCaps) c.AllCaps = null;
                if (c.Underline != p.Underline) c.Underline = null;
                if (c.ForeColor != p.ForeColor) c.ForeColor = null;
            }
            return c;
        }
    }

    public class CharacterProperties : CharacterPropertiesBase
    {
        internal DocumentRange Range;
    }

    public class Paragraph
    {
        internal Paragraph(DocumentRange range) { Range = range; }
        public DocumentRange Range { get; }
    }

    public class StyleCollection<T> : List<T>
    {
        public void Delete(T style) { Remove(style); }
    }

    /// <summary>
    /// These style classes hold no formatting, and the style collections start empty. DevExpress
    /// documents come with built-in styles. Nothing here reads these classes.
    /// </summary>
    public class CharacterStyle { }
    public class ParagraphStyle { }
    public class TableStyle { }

    /// <summary>The text, one formatting record a character.</summary>
    public class Document
    {
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<CharacterPropertiesBase> formats = new List<CharacterPropertiesBase>();

        public CharacterPropertiesBase DefaultCharacterProperties { get; } =
            new CharacterPropertiesBase { FontName = "Segoe UI", FontSize = 12, Bold = false, Italic = false, AllCaps = false, Underline = UnderlineType.None };
        public StyleCollection<CharacterStyle> CharacterStyles { get; } = new StyleCollection<CharacterStyle>();
        public StyleCollection<ParagraphStyle> ParagraphStyles { get; } = new StyleCollection<ParagraphStyle>();
        public StyleCollection<TableStyle> TableStyles { get; } = new StyleCollection<TableStyle>();

        public int Length => text.Length;
        public DocumentRange Range => CreateRange(0, Length);
        public DocumentRange Selection { get; set; } = new DocumentRange(0, 0);
        public DocumentPosition CaretPosition { get; set; } = new DocumentPosition(0);

        public List<Paragraph> Paragraphs
        {
            get
            {
                var list = new List<Paragraph>();
                int start = 0;
                for (int i = 0; i <= text.Length; i++)
                {
                    if (i == text.Length || text[i] == '\n')
                    {
                        list.Add(new Paragraph(new DocumentRange(start, i - start)));
                        start = i + 1;
                    }
                }
                return list;
            }
        }

        private int updates;
        private bool changedInUpdate;

        /// <summary>Raised after an edit (once, at EndUpdate, for the edits between BeginUpdate and EndUpdate).</summary>
        internal event Action Changed;

        private void Touch()
        {
            if (updates > 0) changedInUpdate = true;
            else Changed?.Invoke();
        }

        public void BeginUpdate() { updates++; }

        public void EndUpdate()
        {
            if (updates > 0) updates--;
            if (updates == 0 && changedInUpdate)
            {
                changedInUpdate = false;
                Changed?.Invoke();
            }
        }

        public DocumentRange CreateRange(int start, int length)
        {
            start = Math.Max(0, Math.Min(start, Length));
            return new DocumentRange(start, Math.Max(0, Math.Min(length, Length - start)));
        }

        public string GetText(DocumentRange range) { return text.ToString(range.Start.ToInt(), range.Length); }

        public DocumentRange InsertText(DocumentPosition pos, string s)
        {
            int at = Math.Max(0, Math.Min(pos.ToInt(), Length));
            var f = at > 0 ? formats[at - 1] : DefaultCharacterProperties;
            text.Insert(at, s);
            formats.InsertRange(at, s.Select(c => f.Copy()));
            CaretPosition = new DocumentPosition(at + s.Length);
            Touch();
            return new DocumentRange(at, s.Length);
        }

        public DocumentRange AppendText(string s) { return InsertText(new DocumentPosition(Length), s); }

        /// <summary>Appends HTML text: b, strong, i, em and u tags format it, br and p end lines.</summary>
        public DocumentRange AppendHtmlText(string html)
        {
            int start = Length;
            bool bold = false, italic = false, underline = false;
            void Add(string s)
            {
                DocumentRange r = AppendText(s);
                CharacterProperties p = BeginUpdateCharacters(r);
                p.Bold = bold;
                p.Italic = italic;
                p.Underline = underline ? UnderlineType.Single : UnderlineType.None;
                EndUpdateCharacters(p);
            }
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html ?? "", "<(/?)([a-zA-Z0-9]+)[^>]*>|[^<]+"))
            {
                if (!m.Groups[2].Success) { Add(System.Net.WebUtility.HtmlDecode(m.Value)); continue; }
                bool on = m.Groups[1].Value.Length == 0;
                // Any tag other than these, and every attribute including style, is dropped along
                // with its formatting. DevExpress imports the HTML's layout and styles.
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "b": case "strong": bold = on; break;
                    case "i": case "em": italic = on; break;
                    case "u": underline = on; break;
                    case "br": Add("\n"); break;
                    case "p": if (!on) Add("\n"); break;
                }
            }
            return CreateRange(start, Length - start);
        }

        public void Delete(DocumentRange range)
        {
            text.Remove(range.Start.ToInt(), range.Length);
            formats.RemoveRange(range.Start.ToInt(), range.Length);
            Touch();
        }

        public CharacterProperties BeginUpdateCharacters(DocumentRange range)
        {
            var common = CharacterPropertiesBase.Common(formats.Skip(range.Start.ToInt()).Take(range.Length));
            var p = new CharacterProperties { Range = range };
            p.Apply(common);
            return p;
        }

        public void EndUpdateCharacters(CharacterProperties p)
        {
            for (int i = p.Range.Start.ToInt(); i < p.Range.End.ToInt() && i < formats.Count; i++)
            {
                var f = formats[i].Copy();
                f.Apply(p);
                formats[i] = f;
            }
            Touch();
        }

        /// <summary>Runs of characters sharing one format.</summary>
        internal IEnumerable<(string Text, CharacterPropertiesBase Format)> Runs(int from = 0)
        {
            int i = from;
            while (i < text.Length)
            {
                int j = i + 1;
                while (j < text.Length && text[j] != '\n' && text[i] != '\n' && SameFormat(formats[i], formats[j])) j++;
                yield return (text.ToString(i, j - i), formats[i]);
                i = j;
            }
        }

        private static bool SameFormat(CharacterPropertiesBase a, CharacterPropertiesBase b)
        {
            return a.FontName == b.FontName && a.FontSize == b.FontSize && a.Bold == b.Bold && a.Italic == b.Italic
                && a.AllCaps == b.AllCaps && a.Underline == b.Underline && a.ForeColor == b.ForeColor;
        }

        internal void Clear() { text.Clear(); formats.Clear(); Touch(); }
    }
}

namespace DevExpress.XtraRichEdit
{
    public enum RichEditViewType { Simple, Draft, PrintLayout }
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml }

    /// <summary>
    /// BackColor is only stored. Nothing paints the editor with it, unlike in DevExpress, which
    /// uses it as the view's background.
    /// </summary>
    public class RichEditView { public System.Drawing.Color BackColor { get; set; } }

    public class RichEditViews
    {
        public RichEditView SimpleView { get; } = new RichEditView();
        public RichEditView DraftView { get; } = new RichEditView();
        public RichEditView PrintLayoutView { get; } = new RichEditView();
    }

    /// <summary>
    /// ExportTheme is only stored. The RTF is written by WPF, and nothing here reads this option.
    /// </summary>
    public class RtfExportOptions { public bool ExportTheme { get; set; } = true; }
    public class ExportOptions { public RtfExportOptions Rtf { get; } = new RtfExportOptions(); }
    public class RichEditControlOptions { public ExportOptions Export { get; } = new ExportOptions(); }

    /// <summary>Text, RTF and HTML forms of a document.</summary>
    internal static class DocumentText
    {
        public static string GetPlain(Document d) { return d.GetText(d.Range); }

        public static void SetPlain(Document d, string s)
        {
            d.BeginUpdate();
            d.Clear();
            d.AppendText((s ?? "").Replace("\r\n", "\n"));
            d.EndUpdate();
        }

        public static string GetRtf(Document d)
        {
            var fd = new FlowDocument();
            foreach (var para in SplitParagraphs(d))
            {
                var p = new System.Windows.Documents.Paragraph();
                foreach (var (t, f) in para) p.Inlines.Add(ToRun(t, f));
                fd.Blocks.Add(p);
            }
            var range = new TextRange(fd.ContentStart, fd.ContentEnd);
            using (var ms = new MemoryStream())
            {
                range.Save(ms, DataFormats.Rtf);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static void SetRtf(Document d, string rtf)
        {
            var fd = new FlowDocument();
            var range = new TextRange(fd.ContentStart, fd.ContentEnd);
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(rtf ?? "")))
                range.Load(ms, DataFormats.Rtf);
            d.BeginUpdate();
            d.Clear();
            bool first = true;
            foreach (var block in fd.Blocks.OfType<System.Windows.Documents.Paragraph>())
            {
                if (!first) d.AppendText("\n");
                first = false;
                foreach (var run in block.Inlines.OfType<Run>())
                {
                    var r = d.AppendText(run.Text);
                    var p = d.BeginUpdateCharacters(r);
                    p.FontName = run.FontFamily.Source;
                    p.FontSize = (float)(run.FontSize * 72.0 / 96.0);
                    p.Bold = run.FontWeight == FontWeights.Bold;
                    p.Italic = run.FontStyle == FontStyles.Italic;
                    p.Underline = run.TextDecorations != null && run.TextDecorations.Count > 0 ? UnderlineType.Single : UnderlineType.None;
                    if (run.Foreground is SolidColorBrush b) p.ForeColor = System.Drawing.Color.FromArgb(b.Color.A, b.Color.R, b.Color.G, b.Color.B);
                    d.EndUpdateCharacters(p);
                }
            }
            d.EndUpdate();
        }

        public static string GetHtml(Document d)
        {
            var sb = new StringBuilder("<html><body>");
            foreach (var para in SplitParagraphs(d))
            {
                sb.Append("<p>");
                foreach (var (t, f) in para)
                {
                    string s = System.Net.WebUtility.HtmlEncode(f.AllCaps == true ? t.ToUpperInvariant() : t);
                    string style = "font-family:" + f.FontName + ";font-size:" + f.FontSize + "pt";
                    if (f.ForeColor.HasValue) style += ";color:#" + (f.ForeColor.Value.ToArgb() & 0xFFFFFF).ToString("X6");
                    if (f.Bold == true) s = "<b>" + s + "</b>";
                    if (f.Italic == true) s = "<i>" + s + "</i>";
                    if (f.Underline.HasValue && f.Underline != UnderlineType.None) s = "<u>" + s + "</u>";
                    sb.Append("<span style=\"" + style + "\">" + s + "</span>");
                }
                sb.Append("</p>");
            }
            return sb.Append("</body></html>").ToString();
        }

        private static List<List<(string, CharacterPropertiesBase)>> SplitParagraphs(Document d)
        {
            var all = new List<List<(string, CharacterPropertiesBase)>> { new List<(string, CharacterPropertiesBase)>() };
            foreach (var run in d.Runs())
            {
                if (run.Text == "\n") all.Add(new List<(string, CharacterPropertiesBase)>());
                else all[all.Count - 1].Add(run);
            }
            return all;
        }

        private static Run ToRun(string t, CharacterPropertiesBase f)
        {
            var run = new Run(f.AllCaps == true ? t.ToUpperInvariant() : t);
            if (f.FontName != null) run.FontFamily = new FontFamily(f.FontName);
            if (f.FontSize.HasValue) run.FontSize = f.FontSize.Value * 96.0 / 72.0;
            if (f.Bold == true) run.FontWeight = FontWeights.Bold;
            if (f.Italic == true) run.FontStyle = FontStyles.Italic;
            if (f.Underline.HasValue && f.Underline != UnderlineType.None) run.TextDecorations = TextDecorations.Underline;
            if (f.ForeColor.HasValue) run.Foreground = new SolidColorBrush(Color.FromArgb(f.ForeColor.Value.A, f.ForeColor.Value.R, f.ForeColor.Value.G, f.ForeColor.Value.B));
            return run;
        }
    }

    /// <summary>
    /// A document without a view, loaded from and saved to files. A docx file is saved as the file it was
    /// loaded from, with the text appended since after its own content.
    /// </summary>
    public class RichEditDocumentServer : IDisposable
    {
        private string loadedPath;
        private int loadedLength;

        public Document Document { get; } = new Document();

        public bool LoadDocument(string fileName, DocumentFormat format)
        {
            if (!File.Exists(fileName)) return false;
            switch (format)
            {
                case DocumentFormat.OpenXml: Docx.Load(Document, fileName); break;
                case DocumentFormat.Rtf: RtfText = File.ReadAllText(fileName); break;
                // Html, like every format other than OpenXml and Rtf, is read as plain text, so
                // its tags stay in the document as text. DevExpress parses the HTML.
                default: Text = File.ReadAllText(fileName); break;
            }
            loadedPath = fileName;
            loadedLength = Document.Length;
            return true;
        }

        public void SaveDocument(string fileName, DocumentFormat format)
        {
            switch (format)
            {
                case DocumentFormat.OpenXml:
                    bool fromLoaded = loadedPath != null && Path.GetExtension(loadedPath).Equals(".docx", StringComparison.OrdinalIgnoreCase);
                    Docx.Save(Document, fileName, fromLoaded ? loadedPath : null, fromLoaded ? loadedLength : 0);
                    break;
                case DocumentFormat.Rtf: File.WriteAllText(fileName, RtfText); break;
                case DocumentFormat.Html: File.WriteAllText(fileName, HtmlText); break;
                default: File.WriteAllText(fileName, Text); break;
            }
        }
        public string Text { get => DocumentText.GetPlain(Document); set => DocumentText.SetPlain(Document, value); }
        public string RtfText { get => DocumentText.GetRtf(Document); set => DocumentText.SetRtf(Document, value); }
        public string HtmlText => DocumentText.GetHtml(Document);
        public void Dispose() { }
    }
}

namespace DevExpress.XtraRichEdit
{
    using W = global::DocumentFormat.OpenXml.Wordprocessing;
    using global::DocumentFormat.OpenXml.Packaging;

    /// <summary>Word (docx) files read into a Document and written from one, by DocumentFormat.OpenXml.</summary>
    internal static class Docx
    {
        public static void Load(Document d, string path)
        {
            d.Clear();
            using (var doc = WordprocessingDocument.Open(path, false))
            {
                bool first = true;
                // Each paragraph in the body, including those inside table cells, becomes one line
                // of runs. Tables and images are not kept, and formatting that comes from styles
                // is not applied, whereas DevExpress loads all of these.
                foreach (W.Paragraph para in doc.MainDocumentPart.Document.Body.Descendants<W.Paragraph>())
                {
                    if (!first) d.AppendText("\n");
                    first = false;
                    foreach (W.Run run in para.Elements<W.Run>())
                    {
                        var sb = new StringBuilder();
                        foreach (var e in run.ChildElements)
                        {
                            if (e is W.Text text) sb.Append(text.Text);
                            else if (e is W.TabChar) sb.Append('\t');
                            else if (e is W.Break) sb.Append('\n');
                        }
                        if (sb.Length == 0) continue;
                        DocumentRange r = d.AppendText(sb.ToString());
                        CharacterProperties p = d.BeginUpdateCharacters(r);
                        W.RunProperties rp = run.RunProperties;
                        p.Bold = rp?.Bold != null;
                        p.Italic = rp?.Italic != null;
                        p.Underline = rp?.Underline != null ? UnderlineType.Single : UnderlineType.None;
                        if (rp?.FontSize?.Val != null) p.FontSize = float.Parse(rp.FontSize.Val.Value) / 2;
                        if (rp?.RunFonts?.Ascii != null) p.FontName = rp.RunFonts.Ascii.Value;
                        if (rp?.Color?.Val != null && rp.Color.Val.Value.Length == 6)
                            p.ForeColor = System.Drawing.Color.FromArgb(255, System.Drawing.ColorTranslator.FromHtml("#" + rp.Color.Val.Value));
                        d.EndUpdateCharacters(p);
                    }
                }
            }
        }

        /// <summary>Writes the text from 'from' on as paragraphs after the content of 'template' (or of a new file).</summary>
        public static void Save(Document d, string path, string template, int from)
        {
            if (template != null && !string.Equals(Path.GetFullPath(template), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                File.Copy(template, path, true);
            if (template == null)
            {
                using (var created = WordprocessingDocument.Create(path, global::DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    created.AddMainDocumentPart().Document = new W.Document(new W.Body());
                }
            }
            using (var doc = WordprocessingDocument.Open(path, true))
            {
                W.Body body = doc.MainDocumentPart.Document.Body;
                W.SectionProperties section = body.Elements<W.SectionProperties>().LastOrDefault();
                var para = new W.Paragraph();
                bool any = false;
                foreach (var (text, f) in d.Runs(from))
                {
                    if (text == "\n")
                    {
                        if (any) Insert(body, section, para);
                        para = new W.Paragraph();
                        any = true;
                        continue;
                    }
                    para.Append(ToRun(text, f));
                    any = true;
                }
                if (para.HasChildren) Insert(body, section, para);
                doc.MainDocumentPart.Document.Save();
            }
        }

        private static void Insert(W.Body body, W.SectionProperties section, W.Paragraph para)
        {
            if (section != null) body.InsertBefore(para, section); else body.Append(para);
        }

        private static W.Run ToRun(string text, CharacterPropertiesBase f)
        {
            var rp = new W.RunProperties();
            if (f.FontName != null) rp.Append(new W.RunFonts { Ascii = f.FontName, HighAnsi = f.FontName });
            if (f.Bold == true) rp.Append(new W.Bold());
            if (f.Italic == true) rp.Append(new W.Italic());
            if (f.AllCaps == true) rp.Append(new W.Caps());
            if (f.ForeColor.HasValue) rp.Append(new W.Color { Val = (f.ForeColor.Value.ToArgb() & 0xFFFFFF).ToString("X6") });
            if (f.FontSize.HasValue) rp.Append(new W.FontSize { Val = ((int)Math.Round(f.FontSize.Value * 2)).ToString() });
            if (f.Underline.HasValue && f.Underline != UnderlineType.None) rp.Append(new W.Underline { Val = W.UnderlineValues.Single });
            var run = new W.Run(rp);
            string[] parts = text.Split('\t');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) run.Append(new W.TabChar());
                if (parts[i].Length > 0) run.Append(new W.Text(parts[i]) { Space = global::DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            }
            return run;
        }
    }
}

namespace DevExpress.XtraRichEdit.Services
{
    public interface IRichEditCommandFactoryService { }
}

namespace DevExpress.XtraSpellChecker
{
    public interface ISpellChecker { }

    /// <summary>A spell checker of a language (Culture): the editor it is given to underlines the unknown words (WPF's own checker).</summary>
    public class SpellChecker : ISpellChecker
    {
        public System.Globalization.CultureInfo Culture { get; set; } = System.Globalization.CultureInfo.CurrentUICulture;
    }
}

namespace DevExpress.Xpf.RichEdit
{
    using DevExpress.XtraRichEdit;

    /// <summary>
    /// The editor of a Document: a WPF RichTextBox showing it, kept in step both ways (typing rewrites the
    /// document, edits through the document API redraw the box); its text, RTF and HTML forms, services and views.
    /// </summary>
    public class RichEditControl : ContentControl
    {
        private readonly ServiceContainer services = new ServiceContainer();
        private readonly RichTextBox box = new RichTextBox { AcceptsTab = true };
        private bool syncing;

        public RichEditControl()
        {
            Content = box;
            box.TextChanged += (s, e) => { if (!syncing) FromBox(); };
            box.SelectionChanged += (s, e) => { if (!syncing) FromSelection(); };
            Document.Changed += () => { if (!syncing) ToBox(); };
        }

        public Document Document { get; } = new Document();
        public string Text { get => DocumentText.GetPlain(Document); set => DocumentText.SetPlain(Document, value); }
        public string RtfText { get => DocumentText.GetRtf(Document); set => DocumentText.SetRtf(Document, value); }
        public string HtmlText { get => DocumentText.GetHtml(Document); }
        /// <summary>
        /// ActiveViewType and Views are only stored. The box shows one layout whatever is chosen,
        /// unlike DevExpress, which switches between its simple, draft and print layouts.
        /// </summary>
        public RichEditViewType ActiveViewType { get; set; }
        public RichEditViews Views { get; } = new RichEditViews();
        public RichEditControlOptions Options { get; } = new RichEditControlOptions();
        private XtraSpellChecker.ISpellChecker spellChecker;
        public XtraSpellChecker.ISpellChecker SpellChecker
        {
            get { return spellChecker; }
            set
            {
                spellChecker = value;
                box.SpellCheck.IsEnabled = value != null;
                if (value is XtraSpellChecker.SpellChecker sc) box.Language = System.Windows.Markup.XmlLanguage.GetLanguage(sc.Culture.IetfLanguageTag);
            }
        }
        /// <summary>Visible: a scroll bar when needed; Hidden: none shown; Collapsed: lines wrap.</summary>
        public Visibility HorizontalScrollBarVisibility
        {
            get
            {
                switch (box.HorizontalScrollBarVisibility)
                {
                    case ScrollBarVisibility.Disabled: return Visibility.Collapsed;
                    case ScrollBarVisibility.Hidden: return Visibility.Hidden;
                    default: return Visibility.Visible;
                }
            }
            set
            {
                box.HorizontalScrollBarVisibility = value == Visibility.Visible ? ScrollBarVisibility.Auto
                    : value == Visibility.Hidden ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Disabled;
            }
        }

        /// <summary>
        /// The container starts empty, so GetService returns null for the services DevExpress
        /// registers on its editor by default, such as IRichEditCommandFactoryService, unless one
        /// has been added with AddService.
        /// </summary>
        public T GetService<T>() where T : class { return services.GetService(typeof(T)) as T; }
        public void AddService(Type serviceType, object serviceInstance) { services.AddService(serviceType, serviceInstance); }
        public void RemoveService(Type serviceType) { services.RemoveService(serviceType); }

        public void SelectAll()
        {
            box.SelectAll();
            Document.Selection = Document.Range;
        }

        private void ToBox()
        {
            syncing = true;
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(DocumentText.GetRtf(Document))))
                new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Load(ms, DataFormats.Rtf);
            syncing = false;
        }

        private void FromBox()
        {
            syncing = true;
            using (var ms = new MemoryStream())
            {
                new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Save(ms, DataFormats.Rtf);
                DocumentText.SetRtf(Document, Encoding.UTF8.GetString(ms.ToArray()));
            }
            FromSelection();
            syncing = false;
        }

        /// <summary>The document's selection and caret, as offsets in its text.</summary>
        private void FromSelection()
        {
            int Offset(TextPointer p) { return new TextRange(box.Document.ContentStart, p).Text.Replace("\r\n", "\n").Length; }
            int start = Offset(box.Selection.Start);
            Document.Selection = Document.CreateRange(start, Offset(box.Selection.End) - start);
            Document.CaretPosition = new DocumentPosition(Math.Min(Offset(box.CaretPosition), Document.Length));
        }
    }

    public class RichEditUICommand : DependencyObject { }
    public class FontComboBoxEditSettings : Editors.Settings.ComboBoxEditSettings { }
    public class RichEditFontSizeComboBoxEditSettings : Editors.Settings.ComboBoxEditSettings { }
    public class RichEditStyleComboBoxEditSettings : Editors.Settings.ComboBoxEditSettings { }
}
