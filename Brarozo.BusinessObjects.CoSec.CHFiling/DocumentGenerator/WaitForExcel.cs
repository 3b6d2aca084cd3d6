using System.Drawing;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator
{
    /// <summary>
    /// Waits while the user works on the form in Microsoft Excel; the user closes it saying whether the form was printed.
    /// </summary>
    public class WaitForExcel : Form
    {
        /// <summary>
        /// Builds the dialog: "Form printed" (Yes) and "Not printed" (No).
        /// </summary>
        public WaitForExcel()
        {
            Text = "Company Secretarial Forms";
            ClientSize = new Size(430, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Kept above Excel so the question is not lost behind it.
            TopMost = true;
            Controls.Add(new Label
            {
                Left = 12, Top = 10, Width = 410, Height = 60,
                Text = "The form is open in Microsoft Excel. Print it from Excel if you want a paper copy, then close Excel.\n\nWas the form printed?"
            });
            Button printed = new Button { Text = "Form printed", DialogResult = DialogResult.Yes, Left = 150, Top = 82, Width = 130 };
            Button notPrinted = new Button { Text = "Not printed", DialogResult = DialogResult.No, Left = 288, Top = 82, Width = 130 };
            Controls.AddRange(new Control[] { printed, notPrinted });
            // Enter answers printed and Esc not printed. Closing the window gives Cancel, which
            // Printed reads as not printed.
            AcceptButton = printed;
            CancelButton = notPrinted;
        }

        /// <summary>Whether the user said the form was printed.</summary>
        public bool Printed()
        {
            // Only Yes counts; any other close means not printed.
            return DialogResult == DialogResult.Yes;
        }
    }
}
