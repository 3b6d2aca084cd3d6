using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;
using Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.XmlValidation
{
    /// <summary>
    /// Checks the form submission in a GovTalk message (or a form submission on its own) before it is sent: fixes the form
    /// header where it can (company number padded to 8 characters, company name trimmed and in capitals, authentication
    /// code trimmed), checks the presenter's email address when asked to, and checks the form submission against the
    /// schema that ships with this component (XmlValidation/FormSubmission.xsd). Problems are kept in schemaErrorList with
    /// the line of the message they are on.
    /// </summary>
    public class XmlValidator
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every validator and built once, on the first schema check.
        /// </summary>
        private static XmlSchemaSet _schemas;

        private readonly BRAROZO _brarozo;
        private readonly bool _checkEmail;
        /// <summary>
        /// Replaced, not added to, by PopulateGeneratorErrors.
        /// </summary>
        private List<GeneratorError> _generatorErrors = new List<GeneratorError>();

        /// <summary>A validator of the message; checkEmail: the presenter's email address in the GovTalk envelope must be given.</summary>
        public XmlValidator(ref BRAROZO brarozo, string govTalkMessage, bool checkEmail)
        {
            _brarozo = brarozo;
            _checkEmail = checkEmail;
            this.govTalkMessage = govTalkMessage;
        }

        /// <summary>The header checks changed the message (see <see cref="govTalkMessage"/>).</summary>
        public bool changesOccured { get; private set; }

        /// <summary>The message, with the header fixes made.</summary>
        public string govTalkMessage { get; private set; }

        /// <summary>The problems found (header and schema).</summary>
        public List<ValidationError> schemaErrorList { get; } = new List<ValidationError>();

        /// <summary>
        /// Deletes the files of the documents that the form names but that were not attached to it (the Attachment elements
        /// still in the submission: documents prepared for a filing that did not take place).
        /// </summary>
        public void DeleteAttchmentFiles()
        {
            // Read without line numbers because only the file names are needed. An unreadable
            // message deletes nothing.
            XDocument doc = Parse(govTalkMessage, LoadOptions.None);
            if (doc == null)
            {
                return;
            }
            // Matched by local name, so Attachment elements in any namespace count.
            foreach (XElement attachment in doc.Descendants().Where(e => e.Name.LocalName == "Attachment"))
            {
                string file = (string)attachment.Attribute("file");
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                        _logger.Info("Deleted the attachment file " + file);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        _logger.Warn("Cannot delete the attachment file " + file + ": " + e.Message);
                    }
                }
            }
        }

        /// <summary>Keeps the form generator's problems to report with the validation results.</summary>
        public void PopulateGeneratorErrors(List<GeneratorError> errors)
        {
            // Copies the list, so later changes to the caller's list are not seen. Null gives no
            // generator problems.
            _generatorErrors = new List<GeneratorError>(errors ?? new List<GeneratorError>());
        }

        /// <summary>
        /// Runs every check (header fixes, schema, the generic rules, the generator's problems) and shows the results (written
        /// to the log in batch runs); false when the form must not be filed: an error, or the user cancelled.
        /// </summary>
        public bool Validate(Forms formType)
        {
            // Add skips a short description that is already listed, so results of an earlier run
            // must go first or new ones would be dropped.
            schemaErrorList.Clear();
            string message = govTalkMessage;
            // The header fixes come first so the schema and generic checks read the corrected
            // message, which this.govTalkMessage holds afterwards. The local copy is not used
            // again.
            ValidateFormHeader(formType, ref message);
            ValidateFormSchemaOnly(formType);

            // Warnings become passing results in Rule1, so only errors fail here.
            List<ValidationResult> results = schemaErrorList.Select(e => new ValidationResult
            {
                Result = e.severity == ValidationError.Severity.ERROR ? ValidationResult.ResultCategory.Fail : ValidationResult.ResultCategory.Success,
                ValidationCategory = e.severity == ValidationError.Severity.ERROR ? ValidationResult.Category.Schema : ValidationResult.Category.Rule1,
                ValidationShortResultText = e.shortDesc,
                ValidationLongResultText = string.Concat(e.errorDetailslist.Select(d => "Line " + d.LineNo + ": " + d.errorMessage + "\r\n"))
            }).ToList();
            // The generic rules also read the corrected message. A result is dropped when its
            // short text matches a header or schema result; duplicates among the generic results
            // themselves are kept.
            results.AddRange(XmlGenericValidation.XmlGenericValidation.Check(govTalkMessage, FormSubmissionGenerator.FormIdentifier(formType), _brarozo)
                .Where(r => !results.Any(s => s.ValidationShortResultText == r.ValidationShortResultText)).ToList());
            // Generator problems always fail, including warnings. Only the category tells them
            // apart.
            results.AddRange(_generatorErrors.Select(g => new ValidationResult
            {
                Result = ValidationResult.ResultCategory.Fail,
                ValidationCategory = g.Severity == ErrorSeverity.ERROR ? ValidationResult.Category.Rule0 : ValidationResult.Category.Rule1,
                ValidationShortResultText = g.ShortMsg,
                ValidationLongResultText = g.LongMsg
            }));
            // No report is shown when nothing was found.
            if (results.Count == 0)
            {
                return true;
            }
            // Only Cancel on the report makes this false. Any other answer lets the filing go on.
            return XmlGenericValidation.XmlGenericValidation.Report(results, formType, _brarozo) != DialogResult.Cancel;
        }

        /// <summary>
        /// Checks the form header of the message and fixes it in the message where it can (the fixes are listed as warnings);
        /// the message checked from now on.
        /// </summary>
        public void ValidateFormHeader(Forms formType, ref string govTalkMessage)
        {
            // Set before any check, so later checks read this message even when nothing is fixed.
            this.govTalkMessage = govTalkMessage;
            // doc is null when the message cannot be read. submission is null then, or when there
            // is no FormSubmission. Load has already reported either case.
            XDocument doc = Load(govTalkMessage, out XElement submission);
            XElement header = Child(submission, "FormHeader");
            // A missing submission is Load's error, so only a submission without a header is
            // reported here.
            if (submission != null && header == null)
            {
                Add(ValidationError.Severity.ERROR, "Form header missing", Line(submission), "The form submission has no FormHeader.");
            }
            if (_checkEmail)
            {
                // Only the first EmailAddress whose parent is SenderDetails is checked.
                XElement email = doc == null ? null : doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "EmailAddress" && e.Parent.Name.LocalName == "SenderDetails");
                string address = email == null ? "" : email.Value.Trim();
                if (!Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                {
                    // The line is 0 when the message cannot be read.
                    Add(ValidationError.Severity.ERROR, "Presenter email address", Line(email ?? doc?.Root),
                        address.Length == 0 ? "The presenter's email address is missing: set it in the practice details." : "The presenter's email address '" + address + "' is not valid.");
                }
            }
            if (header == null)
            {
                return;
            }

            ValidationError fixes = new ValidationError { severity = ValidationError.Severity.WARNING, shortDesc = "Form header corrected" };
            Fix(fixes, Child(header, "CompanyNumber"), "Company number", PaddedCompanyNumber);
            // "  Acme   ltd " becomes "ACME LTD".
            Fix(fixes, Child(header, "CompanyName"), "Company name", v => Regex.Replace(v.Trim(), @"\s+", " ").ToUpperInvariant());
            Fix(fixes, Child(header, "CompanyAuthenticationCode"), "Authentication code", v => v.Trim());
            if (fixes.errorDetailslist.Count > 0)
            {
                schemaErrorList.Add(fixes);
                // Whitespace was kept on loading and formatting is disabled here, so only the
                // fixed values change. Nodes outside the root element other than the declaration
                // are not written back.
                govTalkMessage = (doc.Declaration == null ? "" : doc.Declaration + "\r\n") + doc.Root.ToString(SaveOptions.DisableFormatting);
                this.govTalkMessage = govTalkMessage;
                changesOccured = true;
                _logger.Info(FormSubmissionGenerator.FormIdentifier(formType) + ": " + string.Join("; ", fixes.errorDetailslist.Select(d => d.errorMessage)));
            }
        }

        /// <summary>Checks the form submission of the message against the form submission schema.</summary>
        public void ValidateFormSchemaOnly(Forms formType)
        {
            // Reloads the property so the header fixes are included. A load error already listed
            // is not repeated, because Add keys on the short description.
            Load(govTalkMessage, out XElement submission);
            if (submission == null)
            {
                return;
            }
            XmlSchemaSet schemas = Schemas();
            // The schema must declare exactly one global element. Single throws otherwise.
            XmlSchemaElement declaration = (XmlSchemaElement)schemas.GlobalElements.Values.Cast<XmlSchemaObject>().Single();
            // A submission in another namespace would fail on every element, so a single error is
            // reported and validation stops.
            if (submission.Name.NamespaceName != declaration.QualifiedName.Namespace)
            {
                Add(ValidationError.Severity.ERROR, "Form submission schema", Line(submission),
                    "The FormSubmission is in the namespace '" + submission.Name.NamespaceName + "', not '" + declaration.QualifiedName.Namespace + "'.");
                return;
            }
            ValidationError errors = new ValidationError { severity = ValidationError.Severity.ERROR, shortDesc = "Form submission schema" };
            ValidationError warnings = new ValidationError { severity = ValidationError.Severity.WARNING, shortDesc = "Form submission schema warnings" };
            submission.Validate(declaration, schemas, (sender, e) =>
            {
                // The node's own line is used when known. Otherwise the line comes from the schema
                // exception.
                int line = Line(sender as XObject);
                (e.Severity == XmlSeverityType.Error ? errors : warnings).errorDetailslist.Add(new ValidationErrorDetail { LineNo = line > 0 ? line : e.Exception.LineNumber, errorMessage = e.Message });
            });
            // Only groups that have problems are added, errors before warnings.
            schemaErrorList.AddRange(new[] { errors, warnings }.Where(v => v.errorDetailslist.Count > 0));
        }

        // Reads the message with line numbers; adds an error (once) when it cannot be read or holds no form submission.
        private XDocument Load(string message, out XElement submission)
        {
            submission = null;
            XDocument doc;
            try
            {
                // Line info gives problem lines. Preserved whitespace keeps element values and
                // line breaks as they are when the message is written back.
                doc = XDocument.Parse(message ?? "", LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace);
            }
            catch (XmlException e)
            {
                Add(ValidationError.Severity.ERROR, "Message unreadable", e.LineNumber, "The message cannot be read: " + e.Message);
                return null;
            }
            // XDocument.Descendants includes the root, so a bare FormSubmission is found as well
            // as one inside a GovTalk envelope.
            submission = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "FormSubmission");
            if (submission == null)
            {
                Add(ValidationError.Severity.ERROR, "No form submission", Line(doc.Root), "The message holds no FormSubmission.");
            }
            return doc;
        }

        private void Add(ValidationError.Severity severity, string shortDesc, int line, string message)
        {
            // One entry per short description. Validate loads the message twice, and this keeps an
            // unreadable message from being reported twice.
            if (schemaErrorList.Any(e => e.shortDesc == shortDesc))
            {
                return;
            }
            ValidationError error = new ValidationError { severity = severity, shortDesc = shortDesc };
            error.errorDetailslist.Add(new ValidationErrorDetail { LineNo = line, errorMessage = message });
            schemaErrorList.Add(error);
        }

        private static void Fix(ValidationError fixes, XElement element, string what, Func<string, string> correct)
        {
            // Value of an element with children joins their text, and setting it would replace
            // them, so such elements are left alone.
            if (element == null || element.HasElements)
            {
                return;
            }
            string value = correct(element.Value);
            // Only real changes are listed and written.
            if (value != element.Value)
            {
                fixes.errorDetailslist.Add(new ValidationErrorDetail { LineNo = Line(element), errorMessage = what + " '" + element.Value + "' changed to '" + value + "'" });
                element.Value = value;
            }
        }

        // Company numbers are 8 characters: digits, or a 2-letter prefix and digits (SC012345), padded with zeros.
        private static string PaddedCompanyNumber(string number)
        {
            // "sc 12345" becomes "SC12345" and then "SC012345". "12345" becomes "00012345". Values
            // of 8 or more characters, or of another shape, come back only stripped and in
            // capitals.
            string value = Regex.Replace(number, @"\s", "").ToUpperInvariant();
            Match match = Regex.Match(value, "^([A-Z]{2})?([0-9]+)$");
            if (value.Length == 0 || value.Length >= 8 || !match.Success)
            {
                return value;
            }
            return match.Groups[1].Value + match.Groups[2].Value.PadLeft(8 - match.Groups[1].Value.Length, '0');
        }

        private static XDocument Parse(string message, LoadOptions options)
        {
            try
            {
                return XDocument.Parse(message ?? "", options);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static XElement Child(XElement parent, string localName)
        {
            return parent == null ? null : parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static int Line(XObject node)
        {
            // Every XObject carries line info. A null node gives 0.
            IXmlLineInfo info = node;
            return info != null && info.HasLineInfo() ? info.LineNumber : 0;
        }

        private static XmlSchemaSet Schemas()
        {
            if (_schemas == null)
            {
                XmlSchemaSet set = new XmlSchemaSet();
                Assembly assembly = typeof(XmlValidator).Assembly;
                // Exactly one embedded resource must end in FormSubmission.xsd. Single throws
                // otherwise.
                string name = assembly.GetManifestResourceNames().Single(n => n.EndsWith("FormSubmission.xsd", StringComparison.Ordinal));
                using (Stream stream = assembly.GetManifestResourceStream(name))
                {
                    // A null target namespace takes the namespace declared in the schema.
                    set.Add(null, XmlReader.Create(stream));
                }
                // Compiling fills GlobalElements, which ValidateFormSchemaOnly reads.
                set.Compile();
                // The cache is stored only after a successful compile, so a failed load is tried
                // again on the next call.
                _schemas = set;
            }
            return _schemas;
        }
    }

    /// <summary>
    /// A problem found in the form submission, with the lines it is on.
    /// </summary>
    public class ValidationError
    {
        /// <summary>How serious a problem is: an ERROR stops the filing.</summary>
        public enum Severity
        {
            /// <summary>
            /// Starts at 1, so WARNING is 2 and a default of 0 is neither.
            /// </summary>
            ERROR = 1,
            WARNING
        }

        /// <summary>How serious the problem is.</summary>
        public Severity severity { get; set; }

        /// <summary>The one-line description.</summary>
        public string shortDesc { get; set; }

        /// <summary>Where and what, line by line.</summary>
        public List<ValidationErrorDetail> errorDetailslist { get; } = new List<ValidationErrorDetail>();
    }

    /// <summary>
    /// One occurrence of a problem: the line of the message and the message.
    /// </summary>
    public class ValidationErrorDetail
    {
        /// <summary>The line of the message (0: unknown).</summary>
        public int LineNo { get; set; }

        /// <summary>What is wrong.</summary>
        public string errorMessage { get; set; }
    }
}
