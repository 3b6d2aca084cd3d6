// Stand-in for the Brarozo PDF reporting product's viewer: shows a produced report's lines with Print and Save buttons.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Brarozo.App.Reporting.PDF.API_2;
using Brarozo.App.Reporting.PDF.Generator;

namespace Brarozo.App.Reporting.PDF.Viewer
{
    internal sealed class ReportViewerWindow : Form
    {
        private readonly ReportFile _report;
        private readonly ViewerUserPrintDelegate _printHandler;
        private readonly ViewerUserSaveDelegate _saveHandler;
        private readonly Label _statusLabel = new Label { Name = "statusLabel", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(8) };

        internal bool Printed { get; private set; }

        internal bool Saved { get; private set; }

        internal ReportViewerWindow(string caption, ReportFile report, bool printEnabled, bool saveEnabled,
            ViewerUserPrintDelegate printHandler, ViewerUserSaveDelegate saveHandler)
        {
            _report = report;
            _printHandler = printHandler;
            _saveHandler = saveHandler;
            Name = "ReportViewerWindow";
            Text = caption;
            ClientSize = new Size(720, 520);
            StartPosition = FormStartPosition.CenterScreen;

            ListBox lines = new ListBox { Name = "reportLines", Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false,
                Font = new Font(FontFamily.GenericMonospace, 9f) };
            lines.Items.AddRange(report.Lines.ToArray());
            Button printButton = new Button { Name = "printButton", Text = "&Print", Enabled = printEnabled, AutoSize = true };
            Button saveButton = new Button { Name = "saveButton", Text = "&Save", Enabled = saveEnabled, AutoSize = true };
            Button closeButton = new Button { Name = "closeButton", Text = "&Close", DialogResult = DialogResult.OK, AutoSize = true };
            printButton.Click += (s, e) => PrintReport();
            saveButton.Click += (s, e) => SaveReport();
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4) };
            buttons.Controls.AddRange(new Control[] { printButton, saveButton, closeButton, _statusLabel });
            Controls.Add(lines);
            Controls.Add(buttons);
            AcceptButton = closeButton;
            CancelButton = closeButton;
        }

        /// <summary>Shows the window modally, owned by the parent window when it is one of this process's controls.</summary>
        internal DialogResult ShowModal(IWin32Window parent)
        {
            Control owner = parent == null ? null : Control.FromHandle(parent.Handle);
            return owner == null ? ShowDialog() : ShowDialog(owner);
        }

        private void PrintReport()
        {
            bool allowed = true;
            _printHandler?.Invoke(out allowed);
            if (!allowed)
            {
                _statusLabel.Text = "Printing is not allowed.";
                return;
            }
            _statusLabel.Text = "Sent to printer: " + Path.GetFileName(_report.Spool());
            Printed = true;
        }

        private void SaveReport()
        {
            bool allowed = true;
            _saveHandler?.Invoke(out allowed);
            if (!allowed)
            {
                _statusLabel.Text = "Saving is not allowed.";
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog { FileName = Path.GetFileName(_report.Path), Filter = "PDF files (*.pdf)|*.pdf" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    File.Copy(_report.Path, dialog.FileName, true);
                    Saved = true;
                    _statusLabel.Text = "Saved to " + dialog.FileName;
                }
            }
        }
    }
}
