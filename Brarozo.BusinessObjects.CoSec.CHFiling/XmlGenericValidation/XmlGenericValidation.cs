using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation
{
    /// <summary>
    /// The generic rules every form submission must pass before it is sent to Companies House, with the results of the
    /// other checks added to them; shown in a results dialog, or written to the log in batch runs.
    /// Rule0 failures (and schema failures) stop the filing; Rule1 failures are checks the user must make.
    /// </summary>
    public static class XmlGenericValidation
    {
        /// <summary>The file, in the log directory, that batch runs write the results to.</summary>
        public const string LogFileName = "ValidationResults.log";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>The practice data the rules compare the submission with (set by the caller around a validation).</summary>
        public static BRAROZO brarozoDao { get; set; }

        /// <summary>The results of the last validation.</summary>
        public static List<ValidationResult> ValidationResults { get; } = new List<ValidationResult>();

        /// <summary>Adds the result of a check made elsewhere (schema, form generator) to the results.</summary>
        public static void AddExternalValidationResult(ValidationResult result)
        {
            ValidationResults.Add(result);
        }

        /// <summary>
        /// Clears the results and applies the generic rules to the form submission in the GovTalk message (the message is read,
        /// not changed); formName names the form in the results.
        /// </summary>
        public static void DoValidation(ref string govTalkMessage, string formName, Forms formType)
        {
            // The results are cleared first, so external results for this submission must be added
            // after DoValidation or they are lost.
            ValidationResults.Clear();
            ValidationResults.AddRange(Check(govTalkMessage, formName, brarozoDao));
        }

        /// <summary>Shows the results; OK files the form, Cancel stops (a Schema or Rule0 failure allows Cancel only).</summary>
        public static DialogResult ShowDialog(Forms formType)
        {
            using (ValidationResultsDialog dialog = new ValidationResultsDialog(ValidationResults, formType))
            {
                return dialog.ShowDialog();
            }
        }

        /// <summary>Writes the results to the log; Cancel when a Schema or Rule0 check failed, else OK.</summary>
        public static DialogResult OutputToLog(Forms formType)
        {
            return OutputToLog(ValidationResults, formType, brarozoDao);
        }

        /// <summary>Whether the results stop the filing: a failure of the schema or of a Rule0 rule.</summary>
        internal static bool Stops(IEnumerable<ValidationResult> results)
        {
            // Only Rule1 is excluded, so Schema, Rule0 and any category added later stop the
            // filing. Success results never stop it, and an empty list does not either.
            return results.Any(r => r.Result == ValidationResult.ResultCategory.Fail && r.ValidationCategory != ValidationResult.Category.Rule1);
        }

        /// <summary>Shows the results (the log in batch runs) and returns OK to file the form or Cancel.</summary>
        internal static DialogResult Report(List<ValidationResult> results, Forms formType, BRAROZO brarozo)
        {
            // Without practice data the dialog is always shown.
            if (brarozo != null && brarozo.batchProcess)
            {
                return OutputToLog(results, formType, brarozo);
            }
            using (ValidationResultsDialog dialog = new ValidationResultsDialog(results, formType))
            {
                return dialog.ShowDialog();
            }
        }

        private static DialogResult OutputToLog(List<ValidationResult> results, Forms formType, BRAROZO brarozo)
        {
            bool stops = Stops(results);
            StringBuilder text = new StringBuilder();
            // The invariant culture keeps the timestamp format independent of the user's regional
            // settings.
            text.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + FormSubmissionGenerator.FormIdentifier(formType) + ": "
                + (stops ? "validation failed, the form is not filed" : "validation passed, the form is filed"));
            foreach (ValidationResult result in results)
            {
                text.AppendLine("  " + result.Result + " " + result.ValidationCategory + ": " + result.ValidationShortResultText
                    + (string.IsNullOrEmpty(result.ValidationLongResultText) ? "" : " - " + result.ValidationLongResultText.Trim().Replace("\r\n", "; ").Replace("\n", "; ")));
            }
            // Appending keeps earlier runs. Without practice data only the file name is used,
            // which resolves against the working directory.
            File.AppendAllText(Path.Combine(brarozo == null ? "" : brarozo.logDirectory, LogFileName), text.ToString());
            if (stops)
            {
                _logger.Warn(text.ToString().TrimEnd());
            }
            else
            {
                _logger.Info(text.ToString().TrimEnd());
            }
            // The return value mirrors the dialog: Cancel whenever a failure stops the filing.
            return stops ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>The generic rules' failures for the form submission in the message (or the form submission itself).</summary>
        internal static List<ValidationResult> Check(string message, string formName, BRAROZO brarozo)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            // Check adds failures only, so an empty list means every generic rule passed.
            Action<ValidationResult.Category, string, string> fail = (category, shortText, longText) => results.Add(new ValidationResult
            {
                Result = ValidationResult.ResultCategory.Fail,
                ValidationCategory = category,
                ValidationShortResultText = shortText,
                ValidationLongResultText = longText
            });
            XElement submission;
            try
            {
                // FormSubmission is found at any depth by local name, whatever namespace the
                // GovTalk envelope uses. A null message is parsed as empty text, which throws
                // XmlException and is reported as unreadable.
                submission = XDocument.Parse(message ?? "").Descendants().FirstOrDefault(e => e.Name.LocalName == "FormSubmission");
            }
            catch (XmlException e)
            {
                fail(ValidationResult.Category.Rule0, "Message unreadable", "The " + formName + " message cannot be read: " + e.Message);
                return results;
            }
            if (submission == null)
            {
                fail(ValidationResult.Category.Rule0, "No form submission", "The " + formName + " message holds no FormSubmission.");
                return results;
            }

            XElement header = Child(submission, "FormHeader");
            string identifier = Text(Child(header, "FormIdentifier"));
            // An incorporation is recognised by a CompanyType in the header, an identifier
            // starting IN01 or LLIN01, or exactly CompanyIncorporation. Such forms skip the
            // company number, authentication code and name checks below.
            bool incorporation = Child(header, "CompanyType") != null || identifier.StartsWith("IN01", StringComparison.Ordinal)
                || identifier.StartsWith("LLIN01", StringComparison.Ordinal) || identifier == "CompanyIncorporation";
            if (identifier.Length == 0)
            {
                fail(ValidationResult.Category.Rule0, "Form identifier missing", "The form header does not say which form is filed (" + formName + ").");
            }
            if (!incorporation && Text(Child(header, "CompanyNumber")).Length == 0)
            {
                fail(ValidationResult.Category.Rule0, "Company number missing", "Only an incorporation may be filed without a company number.");
            }
            if (!incorporation && Text(Child(header, "CompanyAuthenticationCode")).Length == 0)
            {
                fail(ValidationResult.Category.Rule0, "Authentication code missing", "Companies House accept the form only with the company's authentication code.");
            }

            DateTime signed;
            string dateSigned = Text(Child(submission, "DateSigned"));
            // The format must match exactly: a time part, a single-digit month or day, or
            // surrounding text all fail. The comparison uses the local clock, so a form signed
            // today passes and one signed tomorrow fails.
            if (!DateTime.TryParseExact(dateSigned, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out signed))
            {
                fail(ValidationResult.Category.Rule0, "Date signed missing", "The date the form is signed ('" + dateSigned + "') is not a date (yyyy-mm-dd).");
            }
            else if (signed > DateTime.Today)
            {
                fail(ValidationResult.Category.Rule0, "Date signed in the future", "The form is dated as signed on " + dateSigned + ", which is after today.");
            }

            XElement form = Child(submission, "Form");
            // Attributes alone do not count as details; the Form needs child elements or non-blank
            // text.
            if (form == null || (!form.HasElements && string.IsNullOrWhiteSpace(form.Value)))
            {
                fail(ValidationResult.Category.Rule0, "Form empty", "The " + formName + " form holds no details.");
            }
            foreach (XElement attachment in submission.Descendants().Where(e => e.Name.LocalName == "Attachment"))
            {
                string file = (string)attachment.Attribute("file") ?? "";
                fail(ValidationResult.Category.Rule0, "Document not attached", "The document '" + file + "' named by the form is not attached"
                    + (File.Exists(file) ? "." : ": the file does not exist."));
            }

            Client client = brarozo == null ? null : brarozo.Client;
            if (!incorporation && client != null && brarozo.ClientEvent != null)
            {
                DateTime date = brarozo.ClientEvent.DateOccurred();
                string name = Text(Child(header, "CompanyName"));
                // The client's name as at the event date is read with the flag true and false,
                // plus the old name from the event. A form filed around a name change therefore
                // matches any of them. known[0] is the name quoted in the message.
                string[] known = { client.NameAsAt(date, true), client.NameAsAt(date, false), brarozo.ClientEvent.GetOldNameFromEvent() };
                // This is a Rule1 failure only, so the user may still file with a differing name.
                if (!known.Any(k => Normalised(k) == Normalised(name)))
                {
                    fail(ValidationResult.Category.Rule1, "Company name differs", "The company name '" + name + "' is not the name the practice holds for the client ('"
                        + known[0] + "'); Companies House reject a form whose name is not the registered name.");
                }
            }
            foreach (XElement corporate in submission.Descendants().Where(e => e.Name.LocalName == "Corporate"))
            {
                if (Text(Child(corporate, "CorporateRepresentative")).Length == 0)
                {
                    fail(ValidationResult.Category.Rule1, "Corporate representative missing", "The corporate officer '" + Text(Child(corporate, "CorporateName"))
                        + "' has no corporate representative.");
                }
            }
            return results;
        }

        private static XElement Child(XElement parent, string localName)
        {
            // Only direct children are searched, and a null parent gives null, so chained lookups
            // on missing elements do not throw.
            return parent == null ? null : parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static string Text(XElement element)
        {
            // A missing element gives "", so the Length checks treat missing and blank alike.
            return element == null ? "" : element.Value.Trim();
        }

        private static string Normalised(string name)
        {
            // Names are compared trimmed, with whitespace runs collapsed and in upper case, so
            // "Acme  ltd " matches "ACME LTD".
            return Regex.Replace((name ?? "").Trim(), @"\s+", " ").ToUpperInvariant();
        }
    }

    /// <summary>
    /// The result of one validation check.
    /// </summary>
    public class ValidationResult
    {
        /// <summary>Whether the check passed.</summary>
        public enum ResultCategory
        {
            Success = 1,
            Fail
        }

        /// <summary>The kind of check: the schema, a rule whose failure stops the filing (Rule0), a check the user must make (Rule1).</summary>
        public enum Category
        {
            Schema = 1,
            Rule0,
            Rule1
        }

        /// <summary>Whether the check passed.</summary>
        public ResultCategory Result { get; set; }

        /// <summary>The kind of check.</summary>
        public Category ValidationCategory { get; set; }

        /// <summary>The details.</summary>
        public string ValidationLongResultText { get; set; }

        /// <summary>The one-line description.</summary>
        public string ValidationShortResultText { get; set; }
    }

    /// <summary>
    /// Shows validation results: OK files the form; Cancel is offered when a check failed, and is the only way out when a
    /// failure stops the filing.
    /// </summary>
    internal class ValidationResultsDialog : Form
    {
        private readonly TextBox _details = new TextBox { Name = "detailsText", Left = 12, Top = 250, Width = 616, Height = 90, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        internal ValidationResultsDialog(List<ValidationResult> results, Forms formType)
        {
            bool stops = XmlGenericValidation.Stops(results);
            bool failed = results.Any(r => r.Result == ValidationResult.ResultCategory.Fail);
            Name = "ValidationResultsDialog";
            Text = "Validation results - " + FormSubmissionGenerator.FormIdentifier(formType);
            ClientSize = new Size(640, 390);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;

            Label summary = new Label
            {
                Name = "summaryLabel", Left = 12, Top = 10, Width = 616, Height = 34,
                Text = stops ? "The form cannot be filed: correct the failures marked Schema or Rule0 and produce it again."
                    : failed ? "Check the failures listed below. OK files the form as it is; Cancel stops." : "The form passed validation. OK files it."
            };
            ListView list = new ListView { Name = "resultsList", Left = 12, Top = 48, Width = 616, Height = 192, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            list.Columns.Add("Result", 70);
            list.Columns.Add("Check", 70);
            list.Columns.Add("Description", 470);
            foreach (ValidationResult result in results)
            {
                ListViewItem item = new ListViewItem(new[] { result.Result.ToString(), result.ValidationCategory.ToString(), result.ValidationShortResultText ?? "" }) { Tag = result };
                if (result.Result == ValidationResult.ResultCategory.Fail)
                {
                    // Red marks failures that stop the filing; orange marks Rule1 checks the user
                    // may accept.
                    item.ForeColor = result.ValidationCategory == ValidationResult.Category.Rule1 ? Color.DarkOrange : Color.Red;
                }
                list.Items.Add(item);
            }
            list.SelectedIndexChanged += (s, e) =>
            {
                ValidationResult selected = list.SelectedItems.Count == 0 ? null : (ValidationResult)list.SelectedItems[0].Tag;
                // Line breaks are turned into Environment.NewLine so the multiline TextBox shows
                // them. CRLF is folded to LF first so it does not become CR CRLF.
                _details.Text = selected == null ? "" : (selected.ValidationLongResultText ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            };
            if (list.Items.Count > 0)
            {
                // The handler is attached before this selection, so the first result's details
                // appear as soon as the dialog opens.
                list.Items[0].Selected = true;
            }

            Button ok = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Left = 436, Top = 352, Width = 90, Enabled = !stops };
            // Cancel is hidden when every check passed, leaving OK as the only button.
            Button cancel = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 538, Top = 352, Width = 90, Visible = failed };
            Controls.AddRange(new Control[] { summary, list, _details, ok, cancel });
            // While the filing is stopped OK is disabled, so Enter gives Cancel.
            AcceptButton = stops ? cancel : ok;
            if (failed)
            {
                CancelButton = cancel;
            }
        }
    }
}
