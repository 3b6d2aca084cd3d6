using System;
using System.Collections.Generic;
using System.Xml;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore
{
    /// <summary>
    /// The state a form is produced in. 0 is a new, not yet recorded form.
    /// </summary>
    public enum FormState
    {
        /// <summary>
        /// Values count up from 0, so Fill is 3. PRINTING and READYTOSTORE below share that value,
        /// so adding a member before Fill shifts all three.
        /// </summary>
        NEW = 0,
        BLANK,
        Draft,
        Fill,
        Reprint,
        FLPreview,
        FLRecordForPreview,
        FLRecordForFiling,

        // The live form, printed from the recorded details and ready to store
        PRINTING = Fill,
        /// <summary>
        /// These are aliases of Fill. A switch cannot list Fill and either alias as separate cases,
        /// and ToString of the value may return any of the three names.
        /// </summary>
        READYTOSTORE = Fill
    }

    /// <summary>
    /// The document a form is produced as. 0 is none.
    /// </summary>
    public enum Format
    {
        CHFormSimpleText = 1,
        CHFormWordDoc,
        CHFormExcel,
        CHFormSubmsn
    }

    /// <summary>
    /// The e-filing status of a submission, as stored in the practice data. 0 is no update.
    /// </summary>
    public enum EfileStatus : short
    {
        /// <summary>
        /// This is stored as a short in the practice data, so existing members must keep their
        /// numbers and new ones belong at the end.
        /// </summary>
        NO_UPDATE = 0,
        ACCEPTED,
        REJECTED,
        AWAITING_PROCESSING,
        BEING_PROCESSED,
        CH_SERVICE_UNAVAILABLE,
        ePARTIAL,
        eInternalFailure,

        // The status codes of the gateway's status replies
        ePROCESSED = ACCEPTED,
        eREJECTED = REJECTED,
        ePENDING = AWAITING_PROCESSING,
        eParked = BEING_PROCESSED
    }

    /// <summary>
    /// How serious a form generator's problem is.
    /// </summary>
    public enum ErrorSeverity
    {
        ERROR = 1,
        CHECK_REQD
    }

    /// <summary>
    /// The application that asks for a form. 0 is none.
    /// </summary>
    public enum SoftwarePackage
    {
        BRAROZO = 1,
        IRISAS,
        CompS,
        PDC,
        CoSec,
        AuthCodes,
        formations,

        // Company Secretarial under its older name
        CORPSEC = CoSec
    }

    /// <summary>
    /// Which Companies House gateway is used.
    /// </summary>
    public enum GatewayAccess
    {
        /// <summary>
        /// TEST is 0, so an unset GatewayAccess means the test gateway. Testing (2) is a separate
        /// value.
        /// </summary>
        TEST = 0,
        LIVE,
        Testing
    }

    /// <summary>
    /// The audit status of the event's last e-filing. 0 is not e-filed.
    /// </summary>
    public enum AuditEventStatus
    {
        CH_ACCEPTED = 1,
        PENDING_CH,
        PENDING_RETRY
    }

    /// <summary>
    /// The Companies Act whose forms apply to the event.
    /// </summary>
    public enum FormsAct
    {
        Act1985 = 0,
        Act2006
    }

    /// <summary>
    /// How the practice produces 363 annual returns.
    /// </summary>
    public enum ProductionOptions363
    {
        plain = 1,
        server
    }

    /// <summary>
    /// Who updated a submission's status (stored in the practice data).
    /// </summary>
    public enum UpdatedByMethod : short
    {
        ScanDirectorySubmissionEvent = 1,
        IndividualSubmissionMarkedByUser
    }

    /// <summary>
    /// The kind of a note kept for a submission (stored in the practice data).
    /// </summary>
    public enum NoteType : short
    {
        eRejectReasonAndDescription = 1,
        eCompanyNumber,
        eIncorporationDate,
        eAuthenticationCode,
        eGenericMessage,
        eExaminerDetails
    }

    /// <summary>
    /// Receives a form generator's problems.
    /// </summary>
    public delegate void GeneratorErrorDelegate(ErrorSeverity severity, string shortMsg, string longMsg);

    /// <summary>
    /// Receives a warning a form generator wants shown before the form is produced.
    /// </summary>
    public delegate void GeneratorFormWarningDelegate(string message, string caption);

    /// <summary>
    /// A problem a form generator reported.
    /// </summary>
    public class GeneratorError
    {
        /// <summary>How serious it is.</summary>
        public ErrorSeverity Severity { get; set; }

        /// <summary>The short message.</summary>
        public string ShortMsg { get; set; }

        /// <summary>The long message.</summary>
        public string LongMsg { get; set; }
    }

    /// <summary>
    /// Helpers shared by the form generators.
    /// </summary>
    public static class FilingHelper
    {
        /// <summary>Where the generators send the warnings to show before production.</summary>
        public static GeneratorFormWarningDelegate FormWarningDelegate { get; set; }
    }

    /// <summary>
    /// Common functions of the filing component.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Whether the UK left the EU without a deal: the practice setting NoDealBrexit, from the Brexit date on.
        /// </summary>
        public static bool IsNoDealBrexit()
        {
            // The date test runs first and && stops there, so the setting is only read from the
            // Brexit date on. Only the exact lowercase "true" counts.
            return DateTime.Today >= DataAccessWrappers.BRAROZO.brexit_date && DataAccessWrappers.PracticeData.Setting("NoDealBrexit") == "true";
        }

        /// <summary>
        /// Sets the text of every element of the given local name in the XML; returns the new XML, or "" when the XML
        /// cannot be read or holds no such element.
        /// </summary>
        public static string UpdateXmlNode(string xml, string nodeName, string value)
        {
            // Callers treat "" as "keep the XML as it was", so every failure path returns ""
            // rather than the input.
            if (string.IsNullOrEmpty(xml))
            {
                return "";
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                return "";
            }
            // Matches are collected before any change because setting InnerText replaces child
            // nodes, which would alter the live list from GetElementsByTagName while it is walked.
            // Matching on LocalName ignores any prefix or namespace.
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (XmlNode node in doc.GetElementsByTagName("*"))
            {
                if (node.LocalName == nodeName)
                {
                    nodes.Add(node);
                }
            }
            if (nodes.Count == 0)
            {
                return "";
            }
            foreach (XmlNode node in nodes)
            {
                // A matching element loses all its children to a single text node. When one match
                // contains another, the outer one is set first in document order and the inner one
                // goes with its old content.
                node.InnerText = value;
            }
            // PreserveWhitespace is off by default, so whitespace-only text between elements is
            // not kept in the returned XML.
            return doc.OuterXml;
        }
    }
}
