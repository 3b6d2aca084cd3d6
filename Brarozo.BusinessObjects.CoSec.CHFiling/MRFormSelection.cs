using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Offers the MR form that replaces an MG charge form (charges created from 6 April 2013 are registered on MR forms).
    /// Yes keeps the MG form, OK takes the chosen MR form, Cancel stops.
    /// </summary>
    public class MRFormSelection : Form
    {
        /// <summary>
        /// Both arrays run MR01 to MR10 in the same order. SuggestedIndex depends on these
        /// positions: 0 MR01, 1 MR02, 2 MR03, 3 MR04, 4 MR05.
        /// </summary>
        private static readonly Forms[] _mrForms = { Forms.MR01, Forms.MR02, Forms.MR03, Forms.MR04, Forms.MR05, Forms.MR06, Forms.MR07, Forms.MR08, Forms.MR09, Forms.MR10 };
        private static readonly Forms[] _llmrForms = { Forms.LLMR01, Forms.LLMR02, Forms.LLMR03, Forms.LLMR04, Forms.LLMR05, Forms.LLMR06, Forms.LLMR07, Forms.LLMR08, Forms.LLMR09, Forms.LLMR10 };

        /// <summary>The MR forms offered.</summary>
        internal ComboBox MRForms { get; } = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 12, Top = 70, Width = 120 };

        /// <summary>
        /// Builds the choice for an MG form of an event on eventDate; newFormsStartDate is when the MR forms began.
        /// </summary>
        public MRFormSelection(Forms formType, DateTime eventDate, DateTime newFormsStartDate)
        {
            // Only the LLMG forms listed here get the LLMR list; every other form, including an
            // LLMG form not listed, gets the MR list.
            bool llp = formType == Forms.LLMG01 || formType == Forms.LLMG02 || formType == Forms.LLMG04 || formType == Forms.LLMG06 || formType == Forms.LLMG09
                || formType == Forms.LLMG01s || formType == Forms.LLMG02s || formType == Forms.LLMG03s || formType == Forms.LLMG04s || formType == Forms.LLMG05s || formType == Forms.LLMG06s;
            Forms[] offered = llp ? _llmrForms : _mrForms;
            // Items are boxed Forms values, so SubstituteFormType can cast SelectedItem straight
            // back.
            MRForms.Items.AddRange(offered.Select(f => (object)f).ToArray());
            // The same index suits either list because both arrays share one order.
            MRForms.SelectedIndex = SuggestedIndex(formType);

            Text = "Company Secretarial Forms";
            ClientSize = new Size(430, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label
            {
                Left = 12, Top = 10, Width = 410, Height = 55,
                Text = "Charges created on or after " + newFormsStartDate.ToLongDateString() + " are registered on the MR forms. The event is dated "
                    + eventDate.ToLongDateString() + ".\nChoose the MR form to use, or keep the MG form."
            });
            Controls.Add(MRForms);
            Button use = new Button { Text = "Use MR form", DialogResult = DialogResult.OK, Left = 12, Top = 105, Width = 120 };
            // Keeping the MG form returns Yes, not OK, so the caller can tell it apart from using
            // the chosen MR form.
            Button keep = new Button { Text = "Keep MG form", DialogResult = DialogResult.Yes, Left = 150, Top = 105, Width = 120 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 288, Top = 105, Width = 120 };
            Controls.AddRange(new Control[] { use, keep, cancel });
            AcceptButton = use;
            CancelButton = cancel;
        }

        /// <summary>The MR form chosen.</summary>
        public Forms SubstituteFormType
        {
            // An item is always selected: the constructor sets the index and DropDownList allows
            // no free text.
            get { return (Forms)MRForms.SelectedItem; }
        }

        // The MR form that does the MG form's job: particulars of a charge (MR01), of a charge over acquired property (MR03),
        // satisfaction (MR04), release of property (MR05); a series of debentures (MR02).
        private static int SuggestedIndex(Forms mg)
        {
            // MG01 and any form not listed fall to the default and get MR01.
            switch (mg)
            {
                case Forms.MG09:
                case Forms.LLMG09:
                    return 1;
                case Forms.MG06:
                case Forms.LLMG06:
                    return 2;
                case Forms.MG02:
                case Forms.MG02s:
                case Forms.MG03s:
                case Forms.LLMG02:
                case Forms.LLMG02s:
                case Forms.LLMG03s:
                    return 3;
                case Forms.MG04:
                case Forms.MG04s:
                case Forms.MG05s:
                case Forms.LLMG04:
                case Forms.LLMG04s:
                case Forms.LLMG05s:
                    return 4;
                default:
                    return 0;
            }
        }
    }
}
