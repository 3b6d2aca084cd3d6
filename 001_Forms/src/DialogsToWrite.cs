using System;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    public class EINCWarning : Form { }
    public class HMRCInformationForERS : Form { public HMRCInformationForERS(int yearSuffix) { } }
    public class AA02Report : Form { public AA02Report(string fileName, byte clientType, int clientId, string xml) { } }
    internal partial class ExcelViewer
    {
        private void LoadExcelSheet(string workBookPath, int index) { throw new NotImplementedException(); }
        internal void SetSheetData(string[] data, int row, int startColumn) { throw new NotImplementedException(); }
    }
}
