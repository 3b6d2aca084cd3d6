/*
 * Fills in missing corporate representatives in form submission XML from the client's officers in
 * the practice data. Each Corporate element whose CorporateRepresentative is missing or blank is
 * matched by normalised name against the client's corporate Officer elements, and the first
 * match's representative is written in. The XML is re-serialised only when something was written.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSeeds.FormClasses
{
    /// <summary>
    /// The appointment of a director or secretary (form 288a and its successors).
    /// </summary>
    public class CHF288a
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gives each corporate officer of the form (a Corporate element, named by its CorporateName) that has no
        /// CorporateRepresentative the representative the practice data holds for the client's corporate officer of that name
        /// (Officer corporate="true" representative="..."). One left without is reported by the validation (a Rule1 check).
        /// </summary>
        public static string CheckForUnsetCorporateRep(ref BRAROZO brarozo, string formSubmissionXml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(formSubmissionXml ?? "");
            }
            catch (XmlException)
            {
                // XML that does not parse is returned as given, and null comes back as null.
                return formSubmissionXml;
            }
            bool changed = false;
            foreach (XElement corporate in root.DescendantsAndSelf().Where(e => e.Name.LocalName == "Corporate"))
            {
                XElement representative = Child(corporate, "CorporateRepresentative");
                if (representative != null && representative.Value.Trim().Length > 0)
                {
                    continue;
                }
                XElement corporateName = Child(corporate, "CorporateName");
                // Both sides go through Normalised, so case and spacing do not matter: " Acme
                // Holdings ltd" becomes "ACME HOLDINGS LTD".
                string name = Normalised(corporateName == null ? "" : corporateName.Value);
                // A missing corporate attribute counts as false; with no client, no officer is
                // found and the warning below is logged.
                XElement officer = brarozo.Client == null ? null : brarozo.Client.Element.Elements("Officer")
                    .FirstOrDefault(o => ((bool?)o.Attribute("corporate") ?? false) && Normalised((string)o.Attribute("name")) == name);
                string known = officer == null ? "" : ((string)officer.Attribute("representative") ?? "").Trim();
                if (known.Length == 0)
                {
                    _logger.Warn("The corporate officer '" + name + "' has no corporate representative in the form or the practice data.");
                    continue;
                }
                // An existing empty element keeps its place. A new one goes straight after
                // CorporateName, or at the end of Corporate when there is no name, and uses the
                // Corporate's namespace.
                if (representative != null)
                {
                    representative.Value = known;
                }
                else if (corporateName != null)
                {
                    corporateName.AddAfterSelf(new XElement(corporate.Name.Namespace + "CorporateRepresentative", known));
                }
                else
                {
                    corporate.Add(new XElement(corporate.Name.Namespace + "CorporateRepresentative", known));
                }
                changed = true;
            }
            // An unchanged form comes back as the exact string given, keeping its formatting; a
            // changed one comes back unindented.
            return changed ? root.ToString(SaveOptions.DisableFormatting) : formSubmissionXml;
        }

        private static XElement Child(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static string Normalised(string name)
        {
            return Regex.Replace((name ?? "").Trim(), @"\s+", " ").ToUpperInvariant();
        }
    }
}
