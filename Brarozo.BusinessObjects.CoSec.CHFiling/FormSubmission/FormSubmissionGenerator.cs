using System;
using System.Linq;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission
{
    /// <summary>
    /// Builds a form's Companies House form submission XML from the client and the event's recorded details.
    /// </summary>
    public class FormSubmissionGenerator
    {
        /// <summary>The namespace of the form submission.</summary>
        private static readonly XNamespace HeaderNamespace = "http://xmlgw.companieshouse.gov.uk/Header";

        private readonly bool _fileElectronically;

        /// <summary>
        /// A generator for a form that is (or is not) to be filed electronically.
        /// </summary>
        public FormSubmissionGenerator(bool fileElectronically)
        {
            _fileElectronically = fileElectronically;
        }

        /// <summary>
        /// Generates the form submission XML of the event's form; reports problems to errorDelegate and the warnings
        /// to show to <see cref="FilingHelper.FormWarningDelegate"/>; says whether the form may be e-filed and produced,
        /// and gives the XML of the printed document (with the date it is printed on) for formats other than a submission.
        /// </summary>
        public string GenerateForm(Forms formType, ref BRAROZO brarozo, Format docFormat, SoftwarePackage callingApplication,
            ref bool allowEfileSend, ref bool allowFormProduction, ref string printedDocXml, GeneratorErrorDelegate errorDelegate)
        {
            Client client = brarozo.Client;
            ClientEvent clientEvent = brarozo.ClientEvent;
            if (client == null || clientEvent == null)
            {
                errorDelegate(ErrorSeverity.ERROR, "No client event", "The form needs a client and one of its events.");
                allowEfileSend = false;
                allowFormProduction = false;
                return "";
            }

            string identifier = FormIdentifier(formType);
            DateTime eventDate = clientEvent.DateOccurred();
            // IN01 and LLIN01 register a company that has no number or authentication code yet.
            // The header therefore carries CompanyType instead of CompanyNumber and leaves out the
            // code; the prefix test is ordinal and case-sensitive.
            bool incorporation = identifier.StartsWith("IN01", StringComparison.Ordinal) || identifier.StartsWith("LLIN01", StringComparison.Ordinal);
            XNamespace ns = HeaderNamespace;

            XElement header = new XElement(ns + "FormHeader");
            if (!incorporation)
            {
                header.Add(new XElement(ns + "CompanyNumber", client.CompanyNumber()));
            }
            else
            {
                header.Add(new XElement(ns + "CompanyType", Jurisdiction(client.RegisteredInAsString())));
            }
            header.Add(new XElement(ns + "CompanyName", client.NameAsAt(eventDate, true)));
            if (!incorporation)
            {
                // A missing authCode attribute gives an empty CompanyAuthenticationCode element
                // rather than leaving it out.
                header.Add(new XElement(ns + "CompanyAuthenticationCode", (string)client.Element.Attribute("authCode") ?? ""));
            }
            header.Add(new XElement(ns + "PackageReference", ""),
                new XElement(ns + "Language", "EN"),
                new XElement(ns + "FormIdentifier", identifier),
                new XElement(ns + "SubmissionNumber", ""));

            XElement form = new XElement(ns + "Form");
            XElement details = clientEvent.FormDetails;
            if (details != null)
            {
                // Only the children of FormDetails are copied, not the element itself. Each one is
                // rebuilt in the header namespace, whatever namespace it was recorded in.
                form.Add(details.Elements().Select(e => InNamespace(e, ns)));
            }

            XElement submission = new XElement(ns + "FormSubmission", header,
                new XElement(ns + "DateSigned", PracticeData.Text(DateTime.Today)), form);

            // These checks run after the XML is built, so the XML is returned even when a check
            // fails. They only ever clear allowEfileSend and never set it, so the caller's value
            // stands otherwise.
            if (!incorporation && string.IsNullOrEmpty(client.CompanyNumber()))
            {
                errorDelegate(ErrorSeverity.CHECK_REQD, "Company number missing", "The client has no company number, which Companies House needs.");
                allowEfileSend = false;
            }
            // The authentication code is only demanded when the form is to be filed
            // electronically.
            if (!incorporation && _fileElectronically && string.IsNullOrEmpty((string)client.Element.Attribute("authCode")))
            {
                errorDelegate(ErrorSeverity.CHECK_REQD, "Authentication code missing", "The client has no Companies House authentication code, so the form cannot be filed electronically.");
                allowEfileSend = false;
            }
            if (!form.HasElements)
            {
                errorDelegate(ErrorSeverity.ERROR, "No form details", "No details of the " + identifier + " form are recorded for the event of " + eventDate.ToShortDateString() + ".");
                allowEfileSend = false;
            }
            if (identifier.StartsWith("ERS", StringComparison.Ordinal))
            {
                // HMRC's ERS forms are not filed with Companies House
                allowEfileSend = false;
            }
            // A future date only warns; it changes neither flag, and nothing happens when no
            // warning delegate is set.
            if (eventDate > DateTime.Today && FilingHelper.FormWarningDelegate != null)
            {
                FilingHelper.FormWarningDelegate("The event is dated " + eventDate.ToShortDateString() + ", which is in the future.", "Company Secretarial Forms");
            }

            // The submission XML is taken before the printed copy is made. The printedOn attribute
            // goes only on the copy, so it never reaches the submission.
            string xml = submission.ToString(SaveOptions.DisableFormatting);
            // For the submission format printedDocXml is left as the caller passed it.
            if (docFormat != Format.CHFormSubmsn)
            {
                XElement printed = new XElement(submission);
                printed.SetAttributeValue("printedOn", PracticeData.Text(DateTime.Today));
                printedDocXml = printed.ToString(SaveOptions.DisableFormatting);
            }
            return xml;
        }

        /// <summary>
        /// The form's name as Companies House and the form descriptions know it (for forms that other parts of the
        /// code know by an internal "ch" name as well).
        /// </summary>
        internal static string FormIdentifier(Forms formType)
        {
            // Several enum names can share a value. The first alias not starting with "ch" or
            // "CH_FormID_" is preferred, then any alias, then ToString for a value with no name.
            // Both prefixes are tested because the comparison is case-sensitive.
            string[] names = Enum.GetNames(typeof(Forms)).Where(n => (Forms)Enum.Parse(typeof(Forms), n) == formType).ToArray();
            return names.FirstOrDefault(n => !n.StartsWith("ch", StringComparison.Ordinal) && !n.StartsWith("CH_FormID_", StringComparison.Ordinal))
                ?? names.FirstOrDefault() ?? formType.ToString();
        }

        private static string Jurisdiction(string registeredIn)
        {
            // Anything but these exact strings, including null, gives EW.
            switch (registeredIn)
            {
                case "Scotland":
                    return "SC";
                case "Northern Ireland":
                    return "NI";
                default:
                    return "EW";
            }
        }

        private static XElement InNamespace(XElement element, XNamespace ns)
        {
            // Attributes keep their own namespaces; text and other non-element nodes are copied
            // unchanged.
            return new XElement(ns + element.Name.LocalName, element.Attributes(),
                element.Nodes().Select(n => n is XElement child ? InNamespace(child, ns) : n));
        }
    }
}
