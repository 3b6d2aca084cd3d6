// Stand-in for Microsoft Excel's interop types (Microsoft.Office.Interop.Excel): placeholder until issue 6.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }
    public enum XlFileFormat { xlOpenDocumentSpreadsheet = 60 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public interface Application
    {
        Workbook ActiveWorkbook { get; }
        Application Application { get; }
        bool Visible { get; set; }
        void Quit();
    }

    public class Workbook
    {
        public bool Saved { get; set; }
        public void Close(object a, object b, object c) { }
        public void Protect(object a, object b, object c) { }
        public void Save() { }
        public void SaveAs(object a, object b, object c, object d, object e, object f, XlSaveAsAccessMode g, object h, object i, object j, object k, object l) { }
    }

    public class PageSetup
    {
        public XlPageOrientation Orientation { get; set; }
        public string PrintArea { get; set; }
    }

    public class Range
    {
        public object this[object row, object column] { get { return null; } set { } }
        public object Value2 { get; set; }
    }

    public class RangeIndexer
    {
        public Range this[object a, object b] { get { return null; } }
    }

    public class Worksheet
    {
        public Range Cells { get; } = new Range();
        public PageSetup PageSetup { get; } = new PageSetup();
        public RangeIndexer Range { get; } = new RangeIndexer();
        public void Activate() { }
        public void PrintOutEx(object a, object b, object c, object d, object e, object f, object g, object h, object i) { }
        public void PrintPreview(object a) { }
        public void Protect(object a, object b, object c, object d, object e, object f, object g, object h, object i, object j, object k, object l, object m, object n, object o, object p) { }
    }
}
