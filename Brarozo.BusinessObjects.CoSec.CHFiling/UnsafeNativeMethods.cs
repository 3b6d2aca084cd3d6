using System.Windows.Forms;
using Brarozo.App.CHOS.Verification;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// The Companies House company checks made before e-filing (the CHOS product), answered from the register the gateway
    /// serves. A refusal is shown with its reason (written to the log in batch runs).
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>This is a batch run: refusals go to the log, not to a message box.</summary>
        internal static bool BatchProcess { get; set; }

        /// <summary>True when the company number is on the Companies House register.</summary>
        internal static bool VerifyCompanyNumberForEFileSubmission(string companyNumber)
        {
            string reason;
            // The reason comes back through the out parameter and is used only when the check
            // fails.
            return Report(CompanyVerification.CompanyNumberExists(companyNumber, out reason), reason);
        }

        /// <summary>True when the name is the one registered for the company number (without a number: the name is free).</summary>
        internal static bool VerifyCompanyDetailsForEfileSubmission(string companyNumber, string companyName)
        {
            string reason;
            return Report(CompanyVerification.CompanyDetailsMatch(companyNumber, companyName, out reason), reason);
        }

        /// <summary>True when the period end date ends an accounting period of the company that can still be changed.</summary>
        internal static bool VerifyPeriodEndDateDetailsForEfileSubmission(string companyNumber, string periodEndDate)
        {
            string reason;
            return Report(CompanyVerification.PeriodEndDateMatches(companyNumber, periodEndDate, out reason), reason);
        }

        /// <summary>
        /// Every refusal is logged, including outside batch runs. The message box is skipped in
        /// batch runs because a modal box would halt the run until someone closes it. The verdict
        /// is returned unchanged, so callers branch on it directly.
        /// </summary>
        private static bool Report(bool passed, string reason)
        {
            if (!passed)
            {
                _logger.Warn("CHOS company check refused the e-filing: " + reason);
                if (!BatchProcess)
                {
                    MessageBox.Show(reason + "\n\nThe form cannot be filed electronically.", "CHOS Company Check", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            return passed;
        }
    }
}
