// Stand-in for DevExpress WPF printing (Xpf.Printing): a grid view's rows, through its columns, exported to
// xlsx (ClosedXML), csv and pdf (PdfPig) and printed through WPF's print dialog; the print preview is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using ClosedXML.Excel;
using DevExpress.Xpf.Grid;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DevExpress.Xpf.Printing
{
    /// <summary>
    /// Nothing in these printing classes reads ExportSettings or PageNumberExportSettings, so a
    /// page-number target set on a footer element has no effect on the pdf, csv, xlsx or printed
    /// output.
    /// </summary>
    public enum ExportTarget { None, Text, PageNumber }
    public enum PageNumberKind { Number, NumberOfTotal }

    public static class ExportSettings
    {
        public static readonly DependencyProperty TargetTypeProperty =
            DependencyProperty.RegisterAttached("TargetType", typeof(ExportTarget), typeof(ExportSettings));
        public static ExportTarget GetTargetType(DependencyObject d) { return (ExportTarget)d.GetValue(TargetTypeProperty); }
        public static void SetTargetType(DependencyObject d, ExportTarget value) { d.SetValue(TargetTypeProperty, value); }
    }

    public static class PageNumberExportSettings
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.RegisterAttached("Kind", typeof(PageNumberKind), typeof(PageNumberExportSettings));
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.RegisterAttached("Format", typeof(string), typeof(PageNumberExportSettings));
        public static PageNumberKind GetKind(DependencyObject d) { return (PageNumberKind)d.GetValue(KindProperty); }
        public static void SetKind(DependencyObject d, PageNumberKind value) { d.SetValue(KindProperty, value); }
        public static string GetFormat(DependencyObject d) { return (string)d.GetValue(FormatProperty); }
        public static void SetFormat(DependencyObject d, string value) { d.SetValue(FormatProperty, value); }
    }

    /// <summary>Prints or exports the rows of a grid view, one column per grid column.</summary>
    public class PrintableControlLink
    {
        private readonly DataViewBase view;

        public PrintableControlLink(DataViewBase view) { this.view = view; }

        /// <summary>
        /// None of these four properties changes what is printed. Only Landscape is read, and only
        /// by the pdf export, whose pages are always A4 with 40-point margins. DevExpress lays out
        /// its pages from all four.
        /// </summary>
        public DataTemplate PageFooterTemplate { get; set; }
        public bool Landscape { get; set; }
        public System.Drawing.Printing.PaperKind PaperKind { get; set; }
        public System.Drawing.Printing.Margins Margins { get; set; }

        /// <summary>
        /// This builds nothing. Each export and print call reads the rows afresh, whereas in
        /// DevExpress this call creates the pages that those calls then use.
        /// </summary>
        public void CreateDocument(bool buildPagesInBackground) { }

        /// <summary>Prints the rows through WPF's print dialog, one table row each (the preview itself is not rebuilt).</summary>
        public void ShowPrintPreviewDialog(Window owner)
        {
            var dialog = new System.Windows.Controls.PrintDialog();
            if (dialog.ShowDialog() != true) return;
            var group = new System.Windows.Documents.TableRowGroup();
            foreach (string[] row in Table())
            {
                var line = new System.Windows.Documents.TableRow();
                foreach (string v in row) line.Cells.Add(new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(v ?? ""))));
                group.Rows.Add(line);
            }
            var table = new System.Windows.Documents.Table();
            table.RowGroups.Add(group);
            var document = new System.Windows.Documents.FlowDocument(table)
            {
                PageWidth = dialog.PrintableAreaWidth, PageHeight = dialog.PrintableAreaHeight, ColumnWidth = dialog.PrintableAreaWidth,
                PagePadding = new Thickness(40), FontSize = 10
            };
            dialog.PrintDocument(((System.Windows.Documents.IDocumentPaginatorSource)document).DocumentPaginator, owner?.Title ?? "");
        }

        private List<GridColumn> Columns => view.DataControl.Columns.ToList();

        private string[][] Table()
        {
            var rows = new List<string[]> { Columns.Select(c => Convert.ToString(c.Header ?? c.FieldName)).ToArray() };
            foreach (object row in view.DataControl.Rows())
                rows.Add(Columns.Select(c => Convert.ToString(Value(row, c.FieldName))).ToArray());
            return rows.ToArray();
        }

        /// <summary>The value at a dotted path of properties or fields.</summary>
        internal static object Value(object o, string path)
        {
            foreach (string name in (path ?? "").Split('.'))
            {
                if (o == null) return null;
                Type t = o.GetType();
                PropertyInfo p = t.GetProperty(name);
                FieldInfo f = p == null ? t.GetField(name) : null;
                o = p != null ? p.GetValue(o) : f?.GetValue(o);
            }
            return o;
        }

        public void ExportToXlsx(string path)
        {
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Sheet1");
                string[][] table = Table();
                for (int r = 0; r < table.Length; r++)
                    for (int c = 0; c < table[r].Length; c++)
                        ws.Cell(r + 1, c + 1).Value = table[r][c];
                wb.SaveAs(path);
            }
        }

        public void ExportToCsv(string path)
        {
            var sb = new StringBuilder();
            foreach (string[] row in Table())
                sb.AppendLine(string.Join(",", row.Select(v => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"")));
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        public void ExportToPdf(string path)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = null;
            double y = 0;
            foreach (string[] row in Table())
            {
                if (page == null || y < 40)
                {
                    page = builder.AddPage(PageSize.A4, !Landscape);
                    y = page.PageSize.Height - 40;
                }
                string line = string.Join("   ", row);
                // Characters above code 255 are dropped, and each row is one unwrapped line of
                // text. DevExpress instead exports the grid as a laid-out table that keeps every
                // character.
                page.AddText(new string(line.Where(ch => ch < 256).ToArray()), 9, new PdfPoint(40, y), font);
                y -= 14;
            }
            if (page == null) builder.AddPage(PageSize.A4);
            File.WriteAllBytes(path, builder.Build());
        }
    }
}
