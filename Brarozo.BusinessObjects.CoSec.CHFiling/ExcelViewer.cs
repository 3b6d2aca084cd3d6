/*
 * Wraps an Excel interop session around one worksheet so the filing code can fill cells, preview
 * or print the sheet, protect it, save it and show it to the user. The path-taking constructor
 * loads the first worksheet through LoadExcelSheet. Every other member then works on the oXL, oWB
 * and oSheet fields, which the parameterless constructor never assigns. DisplayWorkbook can block
 * on a modal waiting form, whose result sets the printed flag that Printed reports.
 */
using System;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Linq;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Displays an Excel workbook in the default Excel window
    /// </summary>
    internal partial class ExcelViewer
    {
        /// <summary>
        /// Excel sheet indexes are 1-based, so this selects the first sheet.
        /// </summary>
        private const int worksheetIndex = 1;
        private Microsoft.Office.Interop.Excel.Application oXL;
        private Microsoft.Office.Interop.Excel.Workbook oWB;
        private Microsoft.Office.Interop.Excel.Worksheet oSheet;

        String filePath;
        bool printed;

        #region methods

        public ExcelViewer()
        {
        }

        public ExcelViewer(String workBookPath)
        {
            LoadExcelSheet(workBookPath, worksheetIndex);
            filePath = workBookPath;
            printed = false;
        }

        public void SetCellValue(int row, int column, String value)
        {
            oSheet.Cells[row, column] = value;
        }

        /// <summary>
        /// startCellX is the row and startCellY the column. The data goes down one column in a
        /// single Value2 assignment rather than cell by cell. Example: start (2, 3) with 40 items
        /// fills C2:C41.
        /// </summary>
        public void SetMultipleCellValues(int startCellX, int startCellY, string[] data)
        {
            Range startCell = oSheet.Cells[startCellX, startCellY] as Range;
            Range endCell = oSheet.Cells[startCellX + data.Count<string>() - 1, startCellY] as Range;
            object[,] column = new object[data.Length, 1];
            for (int i = 0; i < data.Length; i++)
            {
                column[i, 0] = data[i];
            }
            oSheet.Range[startCell, endCell].Value2 = column;
        }

        /// <summary>
        /// Excel is made visible before the preview opens in its window. An empty printArea keeps
        /// whatever print area the sheet already has.
        /// </summary>
        public void DisplayPrintPreview(bool landscapePage, string printArea = "")
        {
            oXL.Visible = true;

            XlPageOrientation pageorientation = XlPageOrientation.xlPortrait;

            if (landscapePage == true)
            {
                pageorientation = XlPageOrientation.xlLandscape;
            }

            oSheet.PageSetup.Orientation = pageorientation;
            if (printArea != string.Empty)
            {
                oSheet.PageSetup.PrintArea = printArea;
            }

            oSheet.PrintPreview(true);
        }

        public void Print(bool landscapePage, string printArea = "")
        {
            XlPageOrientation pageorientation = XlPageOrientation.xlPortrait;

            if (landscapePage == true)
            {
                pageorientation = XlPageOrientation.xlLandscape;
            }

            oSheet.PageSetup.Orientation = pageorientation;
            if (printArea != string.Empty)
            {
                oSheet.PageSetup.PrintArea = printArea;
            }

            // Prints one copy (third argument) with preview off (fourth argument), leaving page
            // range and printer at their defaults.
            oSheet.PrintOutEx(
                    Type.Missing,
                    Type.Missing,
                    1,
                    false,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing
                    );
        }

        /// <summary>
        /// Displays the loaded workbook in Excel, optionally followed by the BRAROZO 'waiting' dialogue
        /// </summary>
        public void DisplayWorkbook(Boolean displayBRAROZOWaitingDialogue = true)
        {
            oXL.Visible = true;

            oSheet.Activate();

            if (displayBRAROZOWaitingDialogue == true)
            {
                WaitForExcel();
            }
        }

        public void CloseExcelViewer()
        {
            // Closes the active workbook without saving changes, then quits the Excel application.
            oXL.ActiveWorkbook.Close(false, null, null);
            oXL.Application.Quit();
        }

        public void SaveWithoutPrompt(String filename)
        {
            // Writes OpenDocument spreadsheet format whatever extension the filename carries.
            oWB.SaveAs(filename, XlFileFormat.xlOpenDocumentSpreadsheet,
                 Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                 XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing,
                 Type.Missing, Type.Missing, Type.Missing);
        }

        public void SetWorkbookSaved(Boolean savedState)
        {
            // Setting true marks the workbook as unchanged, so Excel will not ask to save it on
            // close.
            oWB.Saved = savedState;
        }

        public void Save()
        {
            oWB.Save();
        }

        public Boolean Printed()
        {
            // Stays false from the path constructor until WaitForExcel runs and the waiting form
            // reports a print.
            return this.printed;
        }

        public void ProtectEverything()
        {
            // Locks workbook structure and windows, then the sheet's drawing objects, contents and
            // scenarios with user-interface-only protection, all without a password.
            oWB.Protect(null, true, true);
            oSheet.Protect(
                null,
                true,
                true,
                true,
                true,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing);
        }
        #endregion

        #region private methods
        private void WaitForExcel()
        {
            try
            {
                Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator.WaitForExcel form = new Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator.WaitForExcel();
                // ShowDialog blocks until the waiting form closes, so the printed state is read
                // only after the user has finished.
                form.ShowDialog();

                //Interrogate the form to see if it has printed
                this.printed = form.Printed();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an ApplicationException that carries only the
                // original message.
                throw new ApplicationException("Failed to wait for Excel to close: " + ex.Message);
            }
        }
        #endregion

    }
}
