/*
 * Builds a fixed confirmation dialog with two buttons. Send closes it with DialogResult.Yes and Do
 * not send closes it with No, so a caller that shows it modally reads the choice from its result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Warns before an electronic incorporation (IN01) is sent to Companies House: Yes sends it, No does not.
    /// </summary>
    public class EINCWarning : Form
    {
        /// <summary>
        /// Builds the warning.
        /// </summary>
        public EINCWarning()
        {
            Text = "Company Formations - Electronic incorporation";
            // The 170-pixel height fits the 115-pixel label above the button row at 135.
            ClientSize = new Size(430, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label
            {
                Left = 12, Top = 10, Width = 410, Height = 115,
                Text = "You are about to send the application to register a company (IN01) to Companies House.\n\n"
                    + "The company is registered, and the fee charged to your presenter account, when Companies House accept the application. "
                    + "It cannot be withdrawn once it is sent.\n\nSend the application now?"
            });
            Button send = new Button { Text = "Send", DialogResult = DialogResult.Yes, Left = 150, Top = 135, Width = 130 };
            Button dontSend = new Button { Text = "Do not send", DialogResult = DialogResult.No, Left = 288, Top = 135, Width = 130 };
            Controls.AddRange(new Control[] { send, dontSend });
            // Enter presses Send and Escape presses Do not send. Closing the window by its title
            // bar gives Cancel, which is neither Yes nor No.
            AcceptButton = send;
            CancelButton = dontSend;
        }
    }
}
