// Stand-in for the DevExpress spreadsheet Workbook API (DevExpress.Spreadsheet): workbooks, worksheets,
// cells and columns, read from and written to xlsx files by ClosedXML.
using System;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Undefined, Xlsx, OpenXml = Xlsx, Xls, Csv }

    public interface IWorkbook : IDisposable
    {
        WorksheetCollection Worksheets { get; }
        bool LoadDocument(string fileName);
        void SaveDocument(string fileName, DocumentFormat format);
        void BeginUpdate();
        void EndUpdate();
    }

    /// <summary>A workbook: a new one has one empty worksheet.</summary>
    public class Workbook : IWorkbook
    {
        private XLWorkbook book = NewBook();

        public Workbook() { Worksheets = new WorksheetCollection(this); }

        internal XLWorkbook Book => book;
        public WorksheetCollection Worksheets { get; }
        /// <summary>The unit of the sizes set in points, inches ... (column widths in characters do not use it).</summary>
        public DevExpress.Office.DocumentUnit Unit { get; set; }

        private static XLWorkbook NewBook()
        {
            var b = new XLWorkbook();
            b.AddWorksheet("Sheet1");
            return b;
        }

        public bool LoadDocument(string fileName)
        {
            book.Dispose();
            book = new XLWorkbook(fileName);
            return true;
        }

        /// <summary>
        /// This stub ignores the format argument and always writes through ClosedXML's SaveAs,
        /// whereas DevExpress saves in the format given.
        /// </summary>
        public void SaveDocument(string fileName, DocumentFormat format) { book.SaveAs(fileName); }

        /// <summary>
        /// Both are empty in this stub, so nothing is held back, whereas DevExpress defers updating
        /// the document until the matching EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void Dispose() { book.Dispose(); }
    }

    public class WorksheetCollection
    {
        private readonly Workbook owner;
        private Worksheet active;

        internal WorksheetCollection(Workbook owner) { this.owner = owner; }

        public int Count => owner.Book.Worksheets.Count;
        public Worksheet this[int index] => new Worksheet(owner.Book.Worksheet(index + 1));
        public Worksheet this[string name] => new Worksheet(owner.Book.Worksheet(name));

        public Worksheet ActiveWorksheet
        {
            // In this stub the getter falls back to the first sheet and ignores which sheet a
            // loaded file marks active, whereas DevExpress reports the file's active sheet.
            get { return active ?? this[0]; }
            set { active = value; value.Sheet.SetTabActive(); }
        }
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet) { Sheet = sheet; }
        internal IXLWorksheet Sheet { get; }

        public string Name => Sheet.Name;
        public CellCollection Cells => new CellCollection(Sheet);
        public ColumnCollection Columns => new ColumnCollection(Sheet);
    }

    public class CellCollection
    {
        private readonly IXLWorksheet sheet;
        internal CellCollection(IXLWorksheet sheet) { this.sheet = sheet; }
        /// <summary>The cell at an A1 reference.</summary>
        public Cell this[string reference] => new Cell(sheet.Cell(reference));
        public Cell this[int row, int column] => new Cell(sheet.Cell(row + 1, column + 1));
    }

    public class ColumnCollection
    {
        private readonly IXLWorksheet sheet;
        internal ColumnCollection(IXLWorksheet sheet) { this.sheet = sheet; }
        public Column this[string letter] => new Column(sheet.Column(letter));
    }

    public class Column
    {
        private readonly IXLColumn column;
        internal Column(IXLColumn column) { this.column = column; }
        public double WidthInCharacters { get { return column.Width; } set { column.Width = value; } }
    }

    public class Cell
    {
        private readonly IXLCell cell;
        internal Cell(IXLCell cell) { this.cell = cell; }

        /// <summary>The cell's value; setting it writes the cell.</summary>
        public CellValue Value
        {
            get { return new CellValue(cell.Value); }
            set { cell.Value = value.Data; }
        }
    }

    /// <summary>A cell value: empty, text, number, boolean or date.</summary>
    public class CellValue
    {
        internal CellValue(XLCellValue data) { Data = data; }
        internal XLCellValue Data { get; }

        public bool IsEmpty => Data.IsBlank || (Data.IsText && Data.GetText().Length == 0);
        public bool IsText => Data.IsText;
        public bool IsNumeric => Data.IsNumber;
        public bool IsDateTime => Data.IsDateTime;
        public string TextValue => Data.IsText ? Data.GetText() : null;
        public double NumericValue => Data.IsNumber ? Data.GetNumber() : Data.IsDateTime ? Data.GetDateTime().ToOADate() : 0;
        public DateTime DateTimeValue => Data.IsDateTime ? Data.GetDateTime() : Data.IsNumber ? DateTime.FromOADate(Data.GetNumber()) : DateTime.MinValue;

        public static implicit operator CellValue(string value) { return new CellValue(value); }
        public static implicit operator CellValue(double value) { return new CellValue(value); }
        public static implicit operator CellValue(DateTime value) { return new CellValue(value); }
        public static implicit operator CellValue(bool value) { return new CellValue(value); }

        public override string ToString() { return Data.IsBlank ? "" : Data.ToString(); }
    }
}
