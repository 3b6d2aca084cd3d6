// Stand-in for Microsoft Excel's interop types (Microsoft.Office.Interop.Excel, the Office PIA): the members that
// ExcelViewer calls. A workbook file is an OpenDocument spreadsheet in its flat XML form (one office:document file,
// whatever its extension): opening reads its tables, cell texts, print ranges and protection; saving writes them back.
// Printing writes a text rendering of the print area (tab-separated rows) to the printer stand-in, a folder:
// BRAROZO_PRINTER_SPOOL, else "Printed" beside the workbook. Excel shows no window here except the print preview.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Page orientation.</summary>
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }

    /// <summary>File formats.</summary>
    public enum XlFileFormat { xlOpenDocumentSpreadsheet = 60 }

    /// <summary>Access modes of SaveAs.</summary>
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    /// <summary>Excel.</summary>
    public interface Application
    {
        /// <summary>The open workbooks.</summary>
        Workbooks Workbooks { get; }
        /// <summary>The workbook opened last, or null.</summary>
        Workbook ActiveWorkbook { get; }
        /// <summary>Excel itself.</summary>
        Application Application { get; }
        /// <summary>Whether Excel is shown.</summary>
        bool Visible { get; set; }
        /// <summary>Closes the workbooks without saving and ends Excel.</summary>
        void Quit();
    }

    /// <summary>An Excel instance.</summary>
    public class ApplicationClass : Application
    {
        /// <summary>Starts Excel, hidden.</summary>
        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        /// <inheritdoc/>
        public Workbooks Workbooks { get; }

        /// <inheritdoc/>
        public Workbook ActiveWorkbook => Workbooks.Opened.LastOrDefault();

        /// <inheritdoc/>
        public Application Application => this;

        /// <inheritdoc/>
        public bool Visible { get; set; }

        /// <inheritdoc/>
        public void Quit()
        {
            foreach (Workbook workbook in Workbooks.Opened.ToList())
            {
                workbook.Close(false, Type.Missing, Type.Missing);
            }
        }
    }

    /// <summary>The open workbooks.</summary>
    public class Workbooks
    {
        internal List<Workbook> Opened { get; } = new List<Workbook>();

        /// <summary>Opens a workbook file.</summary>
        public Workbook Open(string Filename)
        {
            Workbook workbook = new Workbook(this, Filename);
            Opened.Add(workbook);
            return workbook;
        }
    }

    /// <summary>A workbook.</summary>
    public class Workbook
    {
        internal static readonly XNamespace OfficeNs = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        internal static readonly XNamespace TableNs = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
        internal static readonly XNamespace TextNs = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";

        private readonly Workbooks _owner;
        private readonly XDocument _document;
        private readonly XElement _spreadsheet;

        internal Workbook(Workbooks owner, string fileName)
        {
            _owner = owner;
            FullName = Path.GetFullPath(fileName);
            if (!File.Exists(FullName))
            {
                throw new COMException("'" + FullName + "' could not be found.");
            }
            _document = XDocument.Load(FullName);
            _spreadsheet = _document.Root.Element(OfficeNs + "body")?.Element(OfficeNs + "spreadsheet");
            if (_spreadsheet == null)
            {
                throw new COMException("'" + Name + "' is not an OpenDocument spreadsheet.");
            }
            Worksheets = new Sheets(_spreadsheet.Elements(TableNs + "table").Select(t => new Worksheet(this, t)).ToList());
            ProtectStructure = (string)_spreadsheet.Attribute(TableNs + "structure-protected") == "true";
            Saved = true;
        }

        /// <summary>The workbook's file.</summary>
        public string FullName { get; private set; }

        /// <summary>The workbook's file name.</summary>
        public string Name => Path.GetFileName(FullName);

        /// <summary>The worksheets.</summary>
        public Sheets Worksheets { get; }

        /// <summary>False once something changed since the workbook was opened or saved.</summary>
        public bool Saved { get; set; }

        /// <summary>Whether the workbook's structure is protected.</summary>
        public bool ProtectStructure { get; private set; }

        /// <summary>Protects the workbook's structure (the password is not kept).</summary>
        public void Protect(object Password, object Structure, object Windows)
        {
            ProtectStructure = Structure is bool structure && structure;
            Saved = false;
        }

        /// <summary>Saves the workbook to its file.</summary>
        public void Save()
        {
            _spreadsheet.SetAttributeValue(TableNs + "structure-protected", ProtectStructure ? "true" : null);
            foreach (Worksheet sheet in Worksheets.All)
            {
                sheet.WriteTable();
            }
            _document.Save(FullName, SaveOptions.DisableFormatting);
            Saved = true;
        }

        /// <summary>Saves the workbook to another file, which it is then kept in.</summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            FullName = Path.GetFullPath((string)Filename);
            Save();
        }

        /// <summary>Closes the workbook, saving it first when SaveChanges is true.</summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (SaveChanges is bool save && save)
            {
                if (Filename is string name)
                {
                    FullName = Path.GetFullPath(name);
                }
                Save();
            }
            _owner.Opened.Remove(this);
        }
    }

    /// <summary>The worksheets of a workbook.</summary>
    public class Sheets
    {
        private readonly List<Worksheet> _sheets;

        internal IEnumerable<Worksheet> All => _sheets;

        internal Sheets(List<Worksheet> sheets)
        {
            _sheets = sheets;
        }

        /// <summary>The sheet with the number (from 1).</summary>
        public object this[object Index]
        {
            get
            {
                int number = Convert.ToInt32(Index);
                Worksheet sheet = number >= 1 && number <= _sheets.Count ? _sheets[number - 1] : null;
                return sheet ?? throw new COMException("Invalid index: the workbook has no sheet " + Index + ".");
            }
        }
    }

    /// <summary>A worksheet: the texts of its cells.</summary>
    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private readonly XElement _table;
        private readonly Dictionary<(int Row, int Column), string> _values = new Dictionary<(int, int), string>();

        internal Worksheet(Workbook workbook, XElement table)
        {
            Workbook = workbook;
            _table = table;
            Name = (string)table.Attribute(Workbook.TableNs + "name") ?? "Sheet";
            ProtectContents = (string)table.Attribute(Workbook.TableNs + "protected") == "true";
            Cells = new Range(this, 1, 1, MaxRows, MaxColumns);
            Range = new RangeIndexer(this);
            PageSetup = new PageSetup();
            string printRanges = (string)table.Attribute(Workbook.TableNs + "print-ranges");
            if (!string.IsNullOrEmpty(printRanges))
            {
                PageSetup.PrintArea = Regex.Replace(printRanges.Split(' ')[0], @"[^:\s]*\.", "");
            }
            int row = 1;
            foreach (XElement tableRow in table.Descendants(Workbook.TableNs + "table-row"))
            {
                int rows = (int?)tableRow.Attribute(Workbook.TableNs + "number-rows-repeated") ?? 1;
                int column = 1;
                foreach (XElement cell in tableRow.Elements().Where(e => e.Name.LocalName == "table-cell" || e.Name.LocalName == "covered-table-cell"))
                {
                    int columns = (int?)cell.Attribute(Workbook.TableNs + "number-columns-repeated") ?? 1;
                    if (cell.Elements(Workbook.TextNs + "p").Any())
                    {
                        string text = string.Join("\n", cell.Elements(Workbook.TextNs + "p").Select(p => p.Value));
                        for (int r = row; r < row + rows; r++)
                        {
                            for (int c = column; c < column + columns; c++)
                            {
                                _values[(r, c)] = text;
                            }
                        }
                    }
                    column += columns;
                }
                row += rows;
            }
        }

        /// <summary>The workbook of the sheet.</summary>
        public Workbook Workbook { get; }

        /// <summary>The sheet's name.</summary>
        public string Name { get; }

        /// <summary>Whether the cells are protected.</summary>
        public bool ProtectContents { get; private set; }

        /// <summary>All cells: index with [row, column].</summary>
        public Range Cells { get; }

        /// <summary>A block of cells: Range[firstCell, lastCell] or Range["A1:B2"].</summary>
        public RangeIndexer Range { get; }

        /// <summary>The print settings.</summary>
        public PageSetup PageSetup { get; }

        /// <summary>Makes the sheet the workbook's active sheet (the stand-in shows one sheet at a time, so nothing changes).</summary>
        public void Activate()
        {
        }

        /// <summary>Protects the sheet; Contents true protects its cells (the password is not kept).</summary>
        public void Protect(object Password, object DrawingObjects, object Contents, object Scenarios, object UserInterfaceOnly, object AllowFormattingCells,
            object AllowFormattingColumns, object AllowFormattingRows, object AllowInsertingColumns, object AllowInsertingRows, object AllowInsertingHyperlinks,
            object AllowDeletingColumns, object AllowDeletingRows, object AllowSorting, object AllowFiltering, object AllowUsingPivotTables)
        {
            ProtectContents = !(Contents is bool contents) || contents;
            Workbook.Saved = false;
        }

        /// <summary>Prints the print area (the used cells when there is none or IgnorePrintAreas is true) Copies times; Preview true shows the preview instead.</summary>
        public void PrintOutEx(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile, object Collate, object PrToFileName, object IgnorePrintAreas)
        {
            if (Preview is bool preview && preview)
            {
                PrintPreview(true);
                return;
            }
            int copies = Copies is int count ? count : 1;
            for (int i = 0; i < copies; i++)
            {
                Spool(IgnorePrintAreas is bool ignore && ignore);
            }
        }

        /// <summary>Shows the print preview (modal) with a Print button.</summary>
        public void PrintPreview(object EnableChanges)
        {
            using (PrintPreviewWindow window = new PrintPreviewWindow(this))
            {
                window.ShowDialog();
            }
        }

        internal void Set(int row, int column, object value)
        {
            if (ProtectContents)
            {
                throw new COMException("The cell or chart you're trying to change is on a protected sheet.");
            }
            string text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
            {
                _values.Remove((row, column));
            }
            else
            {
                _values[(row, column)] = text;
            }
            Workbook.Saved = false;
        }

        /// <summary>The rendering of the print area: a title line, then the rows with their cells tab-separated.</summary>
        internal List<string> Render(bool ignorePrintArea)
        {
            string area = ignorePrintArea || string.IsNullOrEmpty(PageSetup.PrintArea) ? null : PageSetup.PrintArea;
            int[] bounds = area != null ? RangeIndexer.Parse(area)
                : new[] { 1, 1, _values.Keys.Select(k => k.Row).DefaultIfEmpty(1).Max(), _values.Keys.Select(k => k.Column).DefaultIfEmpty(1).Max() };
            List<string> lines = new List<string>
            {
                Workbook.Name + " - " + Name + " - " + (area ?? "used range") + " - " + (PageSetup.Orientation == XlPageOrientation.xlLandscape ? "landscape" : "portrait")
            };
            for (int row = bounds[0]; row <= bounds[2]; row++)
            {
                lines.Add(string.Join("\t", Enumerable.Range(bounds[1], bounds[3] - bounds[1] + 1)
                    .Select(c => _values.TryGetValue((row, c), out string v) ? v.Replace('\n', ' ') : "")).TrimEnd('\t'));
            }
            return lines;
        }

        /// <summary>Writes the rendering into the printer's spool folder; returns the file.</summary>
        internal string Spool(bool ignorePrintArea)
        {
            string spool = Environment.GetEnvironmentVariable("BRAROZO_PRINTER_SPOOL");
            if (string.IsNullOrEmpty(spool))
            {
                spool = Path.Combine(Path.GetDirectoryName(Workbook.FullName), "Printed");
            }
            Directory.CreateDirectory(spool);
            string job = Path.GetFileNameWithoutExtension(Workbook.FullName) + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string target = Path.Combine(spool, job + ".txt");
            for (int i = 2; File.Exists(target); i++)
            {
                target = Path.Combine(spool, job + "-" + i + ".txt");
            }
            File.WriteAllLines(target, Render(ignorePrintArea));
            return target;
        }

        /// <summary>Puts the cells, print area and protection back into the sheet's table:table element.</summary>
        internal void WriteTable()
        {
            XNamespace table = Workbook.TableNs;
            _table.SetAttributeValue(table + "protected", ProtectContents ? "true" : null);
            _table.SetAttributeValue(table + "print-ranges", string.IsNullOrEmpty(PageSetup.PrintArea) ? null
                : string.Join(":", PageSetup.PrintArea.Replace("$", "").Split(':').Select(a => "'" + Name + "'." + a)));
            _table.Descendants(table + "table-row").Remove();
            int next = 1;
            foreach (IGrouping<int, KeyValuePair<(int Row, int Column), string>> row in _values.GroupBy(v => v.Key.Row).OrderBy(g => g.Key))
            {
                if (row.Key > next)
                {
                    _table.Add(new XElement(table + "table-row", new XAttribute(table + "number-rows-repeated", row.Key - next), new XElement(table + "table-cell")));
                }
                XElement tableRow = new XElement(table + "table-row");
                int column = 1;
                foreach (KeyValuePair<(int Row, int Column), string> cell in row.OrderBy(c => c.Key.Column))
                {
                    if (cell.Key.Column > column)
                    {
                        tableRow.Add(new XElement(table + "table-cell", new XAttribute(table + "number-columns-repeated", cell.Key.Column - column)));
                    }
                    tableRow.Add(new XElement(table + "table-cell", new XAttribute(Workbook.OfficeNs + "value-type", "string"),
                        cell.Value.Split('\n').Select(p => new XElement(Workbook.TextNs + "p", p))));
                    column = cell.Key.Column + 1;
                }
                _table.Add(tableRow);
                next = row.Key + 1;
            }
        }
    }

    /// <summary>A block of cells.</summary>
    public class Range
    {
        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        /// <summary>The sheet of the block.</summary>
        public Worksheet Worksheet { get; }

        /// <summary>The first row.</summary>
        public int Row { get; }

        /// <summary>The first column.</summary>
        public int Column { get; }

        internal int LastRow { get; }

        internal int LastColumn { get; }

        /// <summary>The cell at [row, column] counted from the block's first cell (1, 1); setting it sets the cell's value.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(RowIndex) - 1;
                int column = Column + Convert.ToInt32(ColumnIndex) - 1;
                if (row < 1 || row > Worksheet.MaxRows || column < 1 || column > Worksheet.MaxColumns)
                {
                    throw new COMException("Cell [" + row + ", " + column + "] is outside the sheet.");
                }
                return new Range(Worksheet, row, column, row, column);
            }
            set
            {
                ((Range)this[RowIndex, ColumnIndex]).Value2 = value;
            }
        }

        /// <summary>
        /// Sets the cells: a one-dimensional array fills each row of the block from its first column (#N/A past the array's end),
        /// a two-dimensional array fills rows and columns, anything else fills every cell.
        /// </summary>
        public object Value2
        {
            set
            {
                Array array = value as Array;
                for (int row = Row; row <= LastRow; row++)
                {
                    for (int column = Column; column <= LastColumn; column++)
                    {
                        object cell = value;
                        if (array != null && array.Rank == 1)
                        {
                            int index = array.GetLowerBound(0) + column - Column;
                            cell = index <= array.GetUpperBound(0) ? array.GetValue(index) : "#N/A";
                        }
                        else if (array != null)
                        {
                            int r = array.GetLowerBound(0) + row - Row;
                            int c = array.GetLowerBound(1) + column - Column;
                            cell = r <= array.GetUpperBound(0) && c <= array.GetUpperBound(1) ? array.GetValue(r, c) : "#N/A";
                        }
                        Worksheet.Set(row, column, cell);
                    }
                }
            }
        }
    }

    /// <summary>Worksheet.Range[...]: the block between two cells, or of an address such as "$A$1:$AN$12".</summary>
    public class RangeIndexer
    {
        private readonly Worksheet _sheet;

        internal RangeIndexer(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>The block from Cell1 to Cell2 (Ranges), or of the address Cell1.</summary>
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                int[] first = Cell1 is Range a ? new[] { a.Row, a.Column, a.LastRow, a.LastColumn } : Parse((string)Cell1);
                int[] last = Cell2 is Range b ? new[] { b.Row, b.Column, b.LastRow, b.LastColumn } : Cell2 == null ? first : Parse((string)Cell2);
                return new Range(_sheet, Math.Min(first[0], last[0]), Math.Min(first[1], last[1]), Math.Max(first[2], last[2]), Math.Max(first[3], last[3]));
            }
        }

        /// <summary>First row, first column, last row and last column of an A1-style address.</summary>
        internal static int[] Parse(string address)
        {
            Match m = Regex.Match(address ?? "", @"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");
            if (!m.Success)
            {
                throw new COMException("'" + address + "' is not a cell address.");
            }
            int[] bounds = { int.Parse(m.Groups[2].Value), ColumnNumber(m.Groups[1].Value), 0, 0 };
            bounds[2] = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : bounds[0];
            bounds[3] = m.Groups[3].Success ? ColumnNumber(m.Groups[3].Value) : bounds[1];
            return bounds;
        }

        private static int ColumnNumber(string letters)
        {
            return letters.ToUpperInvariant().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
        }
    }

    /// <summary>The print settings of a sheet.</summary>
    public class PageSetup
    {
        private string _printArea;

        /// <summary>The page orientation.</summary>
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;

        /// <summary>The block printed, e.g. "$A$1:$AN$12" ("" for none).</summary>
        public string PrintArea
        {
            get { return _printArea; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    RangeIndexer.Parse(value);
                }
                _printArea = value;
            }
        }
    }

    /// <summary>The print preview: the rendering of the print area, Print and Close.</summary>
    internal sealed class PrintPreviewWindow : System.Windows.Forms.Form
    {
        internal PrintPreviewWindow(Worksheet sheet)
        {
            Text = sheet.Workbook.Name + " - Print Preview";
            ClientSize = new System.Drawing.Size(800, 480);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            System.Windows.Forms.TextBox page = new System.Windows.Forms.TextBox
            {
                Multiline = true, ReadOnly = true, WordWrap = false, Dock = System.Windows.Forms.DockStyle.Fill,
                ScrollBars = System.Windows.Forms.ScrollBars.Both, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f),
                Text = string.Join(Environment.NewLine, sheet.Render(false))
            };
            System.Windows.Forms.Button print = new System.Windows.Forms.Button { Text = "&Print", Dock = System.Windows.Forms.DockStyle.Bottom };
            print.Click += (s, e) =>
            {
                sheet.Spool(false);
                Close();
            };
            Controls.Add(page);
            Controls.Add(print);
            ActiveControl = print;
        }
    }
}
