// Stand-in for the Brarozo PDF reporting product (Brarozo.App.Reporting.PDF.API_2): the report creators that render a client's
// form XML into a PDF report, show it in the viewer or send it to the printer.
using System;
using System.Windows.Forms;
using Brarozo.App.Reporting.PDF.Generator;
using Brarozo.App.Reporting.PDF.Viewer;

namespace Brarozo.App.Reporting.PDF.API_2
{
    /// <summary>The handlers the viewer asks before it prints or saves.</summary>
    public class ViewerEventHandlers
    {
        /// <summary>Asked before printing; null lets every print proceed.</summary>
        public ViewerUserPrintDelegate PrintHandler { get; set; }

        /// <summary>Asked before saving; null lets every save proceed.</summary>
        public ViewerUserSaveDelegate SaveHandler { get; set; }
    }

    /// <summary>Produces Companies House form reports.</summary>
    public class CompaniesHouseReportCreator
    {
        /// <summary>Whether the viewer's Print button is enabled.</summary>
        public bool EnableViewerPrintButton { get; set; } = true;

        /// <summary>Whether the viewer's Save button is enabled.</summary>
        public bool EnableViewerSaveButton { get; set; } = true;

        /// <summary>The handlers asked before the viewer prints or saves.</summary>
        public ViewerEventHandlers EventHandlers { get; } = new ViewerEventHandlers();

        /// <summary>True once the report has been sent to the printer.</summary>
        public bool ReportPrinted { get; private set; }

        /// <summary>True once the user has saved the report.</summary>
        public bool ReportUploaded { get; private set; }

        /// <summary>Writes the report into <paramref name="folder"/> and prints it without showing it.</summary>
        public void ReportToPrinter(hostingApplication application, CompaniesHouseClient[] clients, string folder, bool waitUntilPrinted)
        {
            ReportFile report = new ReportFile(folder, ReportFile.DefaultName(clients), "Companies House forms", clients);
            report.Spool();
            ReportPrinted = true;
        }

        /// <summary>
        /// Writes the report (to <paramref name="reportPath"/> when given, else to <paramref name="folder"/>\<paramref name="fileName"/>.pdf)
        /// and shows it in the viewer until the user closes it.
        /// </summary>
        public void ReportToViewer(hostingApplication application, CompaniesHouseClient[] clients, string folder, string reportPath, string title,
            reportLockingState lockState, string fileName, viewerInitialState initialState, IWin32Window parent)
        {
            ReportFile report = string.IsNullOrEmpty(reportPath)
                ? new ReportFile(folder, fileName, title, clients)
                : new ReportFile(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(reportPath)), System.IO.Path.GetFileNameWithoutExtension(reportPath), title, clients);
            using (ReportViewerWindow window = new ReportViewerWindow(title + " - " + fileName, report, EnableViewerPrintButton, EnableViewerSaveButton,
                EventHandlers.PrintHandler, EventHandlers.SaveHandler))
            {
                window.ShowModal(parent);
                ReportPrinted = window.Printed;
                ReportUploaded = window.Saved;
            }
        }
    }

    /// <summary>Produces reports of forms rendered by the tax-return engine.</summary>
    public class TaxReturnReportCreator
    {
        /// <summary>Whether the report may be edited in the viewer.</summary>
        public reportLockingState LockState { get; set; }

        /// <summary>True once the report has been sent to the printer.</summary>
        public bool ReportPrinted { get; private set; }

        /// <summary>True once the user has saved the report.</summary>
        public bool ReportUploaded { get; private set; }

        /// <summary>Writes the report into <paramref name="folder"/> and prints it without showing it.</summary>
        public void ReportToPrinter(hostingApplication application, reportType type, TaxReturnClient[] clients, string folder, int taxYear, bool waitUntilPrinted)
        {
            ReportFile report = new ReportFile(folder, ReportFile.DefaultName(clients), "Tax year " + taxYear, clients);
            report.Spool();
            ReportPrinted = true;
        }

        /// <summary>
        /// Writes the report to <paramref name="folder"/>\<paramref name="fileName"/>.pdf and shows it in the viewer (titled
        /// <paramref name="documentName"/>) until the user closes it. <paramref name="option"/> and <paramref name="optionValue"/>
        /// are accepted for the product's signature.
        /// </summary>
        public void ReportToViewer(hostingApplication application, reportType type, TaxReturnClient[] clients, string folder, string fileName, int taxYear,
            string title, bool option, string optionValue, string documentName, viewerInitialState initialState, IWin32Window parent)
        {
            ReportFile report = new ReportFile(folder, fileName, title + " - tax year " + taxYear, clients);
            using (ReportViewerWindow window = new ReportViewerWindow(title + " - " + documentName, report, true, true, null, null))
            {
                window.ShowModal(parent);
                ReportPrinted = window.Printed;
                ReportUploaded = window.Saved;
            }
        }
    }
}
