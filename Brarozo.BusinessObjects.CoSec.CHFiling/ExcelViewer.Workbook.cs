using Microsoft.Office.Interop.Excel;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Opening the workbook and writing rows (the other half of ExcelViewer).
    /// </summary>
    internal partial class ExcelViewer
    {
        /// <summary>Starts Excel (hidden), opens the workbook and takes its worksheetIndex'th sheet (from 1).</summary>
        private void LoadExcelSheet(string workBookPath, int worksheetIndex)
        {
            oXL = new ApplicationClass();
            oXL.Visible = false;
            try
            {
                // Opening the workbook and taking the sheet happen inside the try, so a failure in
                // either quits Excel.
                oWB = oXL.Workbooks.Open(workBookPath);
                oSheet = (Worksheet)oWB.Worksheets[worksheetIndex];
            }
            catch
            {
                // Excel was started hidden, so without Quit a failed open would leave an invisible
                // Excel running. The rethrow keeps the original stack.
                oXL.Quit();
                throw;
            }
        }

        /// <summary>Writes one row of values into the sheet's row, from startColumn (1 is column A) rightwards.</summary>
        internal void SetSheetData(string[] data, int row, int startColumn)
        {
            Range startCell = oSheet.Cells[row, startColumn] as Range;
            // The last column is startColumn + data.Length - 1. Three values from column 2 fill B
            // to D. An empty array puts the end cell before the start cell.
            Range endCell = oSheet.Cells[row, startColumn + data.Length - 1] as Range;
            // A one-dimensional array is written along the row.
            oSheet.Range[startCell, endCell].Value2 = data;
        }
    }
}
