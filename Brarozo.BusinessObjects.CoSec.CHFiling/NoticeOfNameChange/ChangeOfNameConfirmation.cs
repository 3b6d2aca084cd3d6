using System.Drawing;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.NoticeOfNameChange
{
    /// <summary>
    /// Asks the user to confirm a change of name before it is filed electronically: the company, its name before the change
    /// (the event's old name) and the name it takes (the client's name at the event's date). OK files, Cancel stops.
    /// </summary>
    public class ChangeOfNameConfirmation : Form
    {
        /// <summary>
        /// Builds the confirmation for the client event's change of name form.
        /// </summary>
        public ChangeOfNameConfirmation(ref BRAROZO brarozo, Forms formType)
        {
            Client client = brarozo.Client;
            ClientEvent clientEvent = brarozo.ClientEvent;
            // An empty old name is shown as "(not recorded)" rather than as a blank row.
            string oldName = clientEvent.GetOldNameFromEvent();

            Text = "Company Secretarial Forms - " + FormSubmissionGenerator.FormIdentifier(formType);
            ClientSize = new Size(470, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Left = 12, Top = 10, Width = 446, Height = 20, Text = "You are about to file a change of name with Companies House." });
            string[,] details =
            {
                { "Company number", client.CompanyNumber() },
                { "Name now", oldName == "" ? "(not recorded)" : oldName },
                { "New name", client.NameAsAt(clientEvent.DateOccurred(), true) },
                { "Dated", clientEvent.DateOccurred().ToLongDateString() }
            };
            // Each detail row sits 20 pixels below the last. The four rows start at 36, 56, 76 and
            // 96, which leaves room before the note at 122. A fifth row would start at 116 and
            // crowd that note.
            for (int i = 0; i < details.GetLength(0); i++)
            {
                Controls.Add(new Label { Left = 12, Top = 36 + i * 20, Width = 120, Text = details[i, 0] + ":" });
                Controls.Add(new Label { Left = 135, Top = 36 + i * 20, Width = 323, Text = details[i, 1] });
            }
            Controls.Add(new Label
            {
                Left = 12, Top = 122, Width = 446, Height = 34,
                Text = "The new name applies once Companies House issue the certificate. Is the new name correct?"
            });
            Button confirm = new Button { Text = "File the change", DialogResult = DialogResult.OK, Left = 196, Top = 162, Width = 130 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 334, Top = 162, Width = 124 };
            Controls.AddRange(new Control[] { confirm, cancel });
            // Enter presses "File the change" and Escape presses Cancel, so the dialog returns OK
            // or Cancel from either button.
            AcceptButton = confirm;
            CancelButton = cancel;
        }
    }
}
