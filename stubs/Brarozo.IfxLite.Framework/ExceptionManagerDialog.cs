// Stand-in for the IfxLite framework's exception dialog (Brarozo.IfxLite.Framework): shows an exception's details with an OK button.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Brarozo.IfxLite.Framework
{
    /// <summary>A dialog showing an exception's type, message and stack trace, and those of its inner exceptions.</summary>
    public class ExceptionManagerDialog : Form
    {
        /// <summary>Builds the dialog for <paramref name="exception"/>.</summary>
        public ExceptionManagerDialog(Exception exception)
        {
            StringBuilder details = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                details.Append(e == exception ? "" : "\r\n--- Inner exception ---\r\n")
                    .Append(e.GetType().FullName).Append(": ").Append(e.Message).Append("\r\n")
                    .Append(e.StackTrace).Append("\r\n");
            }
            Name = "ExceptionManagerDialog";
            Text = "Exception";
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterScreen;
            TextBox detailsBox = new TextBox { Name = "detailsBox", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = details.ToString() };
            Button okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(detailsBox);
            Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = okButton;
            ActiveControl = okButton;
        }
    }
}
