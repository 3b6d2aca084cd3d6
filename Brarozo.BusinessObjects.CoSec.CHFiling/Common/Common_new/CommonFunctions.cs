using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.Common.Common_new
{
    /// <summary>
    /// Checks on the client's data that decide which confirmation statement or incorporation form applies.
    /// </summary>
    public static class CommonFunctions
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Entries must be lower case, because form descriptions are lower-cased before they are
        /// compared.
        /// </summary>
        private static readonly string[] _in01OrCS01 = { "in01", "einc", "llin01", "cs01", "llcs01" };

        /// <summary>Whether the client has officers, in office at the event date, who are not corporate.</summary>
        public static bool HasNonCorporateInvolvements(BRAROZO brarozo)
        {
            DateTime date = brarozo.ClientEvent.DateOccurred();
            // A missing corporate attribute counts as not corporate. An officer appointed on the
            // event date counts, one resigning on it does not, and one with no resigned attribute
            // is still in office.
            return brarozo.Client.Element.Elements("Officer").Any(o => !((bool?)o.Attribute("corporate") ?? false)
                && PracticeData.Date(o, "appointed") <= date
                && (o.Attribute("resigned") == null || PracticeData.Date(o, "resigned") > date));
        }

        /// <summary>
        /// Whether an IN01 or CS01 of the client dated on or after the date has been filed (electronically or on paper);
        /// excludeThisEvent leaves the event being produced out.
        /// </summary>
        public static bool IN01OrCS01FiledSinceDate(BRAROZO brarozo, DateTime date, bool excludeThisEvent)
        {
            int thisEvent = brarozo.ClientEvent.BrarozoId();
            // The date bound is inclusive. An event counts as filed only once it has an EFiled or
            // Printed child. The brarozoId cast runs only when excludeThisEvent is true.
            return brarozo.Client.Element.Elements("Event").Any(e => _in01OrCS01.Contains(((string)e.Attribute("formDesc")).ToLowerInvariant())
                && !(excludeThisEvent && (int)e.Attribute("brarozoId") == thisEvent)
                && PracticeData.Date(e, "date") >= date
                && (e.Elements("EFiled").Any() || e.Elements("Printed").Any()));
        }

        /// <summary>
        /// The ECCT Act schema of a statement made up on or after the date needs the company's incorporation date,
        /// on or before the event: false (and says why) when it is missing or later.
        /// </summary>
        public static bool ValidateIncorporationDateForECCTASchema(BRAROZO brarozo, DateTime date)
        {
            DateTime eventDate = brarozo.ClientEvent.DateOccurred();
            // Events made up before the date are not held to the ECCT schema, so nothing is asked
            // of them.
            if (eventDate < date)
            {
                return true;
            }
            DateTime incorporated = PracticeData.Date(brarozo.Client.Element, "incorporated");
            // ZeroDate marks an unrecorded incorporation date. An incorporation on the event date
            // itself passes.
            if (incorporated != BRAROZO.ZeroDate && incorporated <= eventDate)
            {
                return true;
            }
            string msg = "The incorporation date of " + brarozo.Client.NameAsAt(eventDate) + " must be recorded, on or before " + eventDate.ToShortDateString() + ", to produce this form.";
            // Batch runs must not open dialogs, so there the message goes to the log.
            if (brarozo.batchProcess)
            {
                _logger.Warn(msg);
            }
            else
            {
                MessageBox.Show(msg, "Company Secretarial Forms", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return false;
        }
    }
}
