// Stand-in for the Companies House register rules (name matching, company numbers, accounting reference dates);
// shared by the XML gateway stand-in and the CHOS verification stand-in (linked into Brarozo.App.CHOS).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace CHXmlGateway
{
    /// <summary>Rules Companies House applies to names, numbers and accounting periods on its register.</summary>
    internal static class RegisterRules
    {
        /// <summary>Name in the form Companies House compares: upper case, no punctuation, standard suffixes spelt out.</summary>
        public static string NormaliseName(string name)
        {
            string n = Regex.Replace((name ?? "").ToUpperInvariant().Replace("&", " AND "), @"[.,'""()\-]", " ");
            n = Regex.Replace(n, @"\s+", " ").Trim();
            n = Regex.Replace(n, @" LTD$", " LIMITED");
            n = Regex.Replace(n, @" PLC$", " PUBLIC LIMITED COMPANY");
            return Regex.Replace(n, @" LLP$", " LIMITED LIABILITY PARTNERSHIP");
        }

        /// <summary>True when two names are the same name for Companies House.</summary>
        public static bool NamesMatch(string a, string b)
        {
            return NormaliseName(a) == NormaliseName(b);
        }

        /// <summary>Company number in register form: 8 characters, digits padded with zeros (prefixed numbers padded after the prefix).</summary>
        public static string NormaliseNumber(string number)
        {
            string n = new string((number ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
            Match m = Regex.Match(n, @"^([A-Z]{2})(\d{1,6})$");
            if (m.Success)
            {
                return m.Groups[1].Value + m.Groups[2].Value.PadLeft(6, '0');
            }
            return n.Length > 0 && n.All(char.IsDigit) ? n.PadLeft(8, '0') : n;
        }

        /// <summary>The day the accounting reference date ("dd-MM") falls on in the given year.</summary>
        public static DateTime ArdInYear(string ard, int year)
        {
            string[] parts = ard.Split('-');
            int month = int.Parse(parts[1], CultureInfo.InvariantCulture);
            return new DateTime(year, month, Math.Min(int.Parse(parts[0], CultureInfo.InvariantCulture), DateTime.DaysInMonth(year, month)));
        }

        /// <summary>The first accounting reference date strictly after the given date.</summary>
        public static DateTime ArdAfter(string ard, DateTime date)
        {
            DateTime d = ArdInYear(ard, date.Year);
            return d > date.Date ? d : ArdInYear(ard, date.Year + 1);
        }

        /// <summary>End of the first accounting period with no accounts filed: after the last made-up date, or the first period (more than 6 months after incorporation).</summary>
        public static DateTime NextMadeUpDate(string ard, DateTime? lastMadeUp, DateTime incorporated)
        {
            return lastMadeUp.HasValue ? ArdAfter(ard, lastMadeUp.Value) : ArdAfter(ard, incorporated.AddMonths(6));
        }
    }
}
