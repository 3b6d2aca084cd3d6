using System.Drawing;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Tells the user, before an ERS form is produced, which HMRC template it uses and that HMRC may have replaced it.
    /// </summary>
    public class HMRCInformationForERS : Form
    {
        /// <summary>
        /// Builds the information for form ERS yearSuffix (the tax year ending 5 April 20yearSuffix).
        /// </summary>
        public HMRCInformationForERS(int yearSuffix)
        {
            Text = "ERS " + yearSuffix;
            ClientSize = new Size(430, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label
            {
                Left = 12, Top = 10, Width = 410, Height = 115,
                Text = "Form ERS " + yearSuffix + " is HMRC's 'Other acquisition of securities' spreadsheet template for the tax year 6 April 20"
                    + (yearSuffix - 1).ToString("00") + " to 5 April 20" + yearSuffix.ToString("00") + ". BRAROZO fills in a copy of the template installed with it, "
                    + "ERS(" + yearSuffix + ").ods, from the recorded acquisitions.\n\n"
                    + "HMRC update their templates from time to time: check on GOV.UK that this is the current version before you upload the return to HMRC's ERS online service."
            });
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 288, Top = 135, Width = 130 };
            Controls.Add(ok);
            AcceptButton = ok;
            // OK is both the accept and cancel button, so Enter and Esc both close the dialog with
            // OK.
            CancelButton = ok;
        }
    }
}
