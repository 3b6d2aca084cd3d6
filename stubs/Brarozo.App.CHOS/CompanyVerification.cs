// Stand-in for the Brarozo CHOS product (Companies House Online Services): the company checks made before an e-filing,
// answered from the register that the Companies House gateway (setting CH_GATEWAY_URL) serves.
using System;
using System.Globalization;
using System.Xml.Linq;
using Brarozo.App.CHOS.XMLGenerator;
using CHXmlGateway;

namespace Brarozo.App.CHOS.Verification
{
    /// <summary>Checks a company number, name and accounting period end against the Companies House register.</summary>
    public static class CompanyVerification
    {
        private static readonly XNamespace Ge = "http://www.govtalk.gov.uk/CM/envelope";

        /// <summary>True when the company number is on the register; otherwise false and the reason.</summary>
        public static bool CompanyNumberExists(string companyNumber, out string reason)
        {
            reason = string.IsNullOrWhiteSpace(companyNumber) ? "No company number is held for the company." : null;
            return reason == null && Lookup(companyNumber, null, out reason) != null;
        }

        /// <summary>
        /// True when the name is the one registered for the company number. Without a number (a company not yet incorporated),
        /// true when no company on the register has the name. Otherwise false and the reason.
        /// </summary>
        public static bool CompanyDetailsMatch(string companyNumber, string companyName, out string reason)
        {
            if (string.IsNullOrWhiteSpace(companyNumber))
            {
                bool notFound = false;
                reason = null;
                XElement holder = string.IsNullOrWhiteSpace(companyName) ? null : Lookup(null, companyName, out reason, out notFound);
                if (holder != null)
                {
                    reason = "The name '" + companyName + "' is already registered at Companies House to company " + (string)holder.Element(Ge + "CompanyNumber") + ".";
                }
                else if (notFound)
                {
                    reason = null;
                }
                else
                {
                    reason = reason ?? "No company number or name is held for the company.";
                }
                return reason == null;
            }
            XElement company = Lookup(companyNumber, null, out reason);
            if (company == null)
            {
                return false;
            }
            string registered = (string)company.Element(Ge + "CompanyName");
            if (!RegisterRules.NamesMatch(companyName, registered))
            {
                reason = "The company name '" + companyName + "' does not match the name registered at Companies House for company "
                    + (string)company.Element(Ge + "CompanyNumber") + ": '" + registered + "'.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the period end date (a date in the current culture's short format) ends an accounting period of the company
        /// that can still be changed: on its accounting reference date, after the last accounts filed, not beyond the current period.
        /// Otherwise false and the reason.
        /// </summary>
        public static bool PeriodEndDateMatches(string companyNumber, string periodEndDate, out string reason)
        {
            DateTime date;
            if (!DateTime.TryParse(periodEndDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                reason = "'" + periodEndDate + "' is not a date.";
                return false;
            }
            XElement company = Lookup(companyNumber, null, out reason);
            if (company == null)
            {
                return false;
            }
            XElement accounts = company.Element(Ge + "Accounts");
            string ard = (string)accounts.Element(Ge + "AccountRefDate");
            string lastText = (string)accounts.Element(Ge + "LastMadeUpDate");
            DateTime next = DateTime.Parse((string)accounts.Element(Ge + "NextMadeUpDate"), CultureInfo.InvariantCulture);
            DateTime current = RegisterRules.ArdAfter(ard, DateTime.Today.AddDays(-1));
            string number = (string)company.Element(Ge + "CompanyNumber");
            if (RegisterRules.ArdInYear(ard, date.Year) != date.Date)
            {
                reason = "The period end date " + date.ToShortDateString() + " does not fall on the accounting reference date (" + ard + ") held by Companies House for company " + number + ".";
            }
            else if (date < next)
            {
                reason = "Accounts for the period ending " + date.ToShortDateString() + " have already been filed for company " + number
                    + " (last accounts made up to " + DateTime.Parse(lastText, CultureInfo.InvariantCulture).ToShortDateString() + ").";
            }
            else if (date > (current > next ? current : next))
            {
                reason = "The period end date " + date.ToShortDateString() + " is beyond the current accounting period of company " + number
                    + ", which ends on " + (current > next ? current : next).ToShortDateString() + ".";
            }
            return reason == null;
        }

        private static XElement Lookup(string companyNumber, string companyName, out string reason)
        {
            XElement company = Lookup(companyNumber, companyName, out reason, out bool notFound);
            if (notFound)
            {
                reason = "Company number '" + companyNumber + "' is not on the Companies House register.";
            }
            return company;
        }

        private static XElement Lookup(string companyNumber, string companyName, out string reason, out bool notFound)
        {
            notFound = false;
            try
            {
                XElement company = CompanyDetailsRequest.Send(companyNumber == null ? null : RegisterRules.NormaliseNumber(companyNumber), companyName, out reason);
                notFound = company == null;
                return company;
            }
            catch (ApplicationException e)
            {
                reason = e.Message;
                return null;
            }
        }
    }
}
