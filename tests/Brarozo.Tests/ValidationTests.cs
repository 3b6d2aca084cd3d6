using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.XmlValidation;
using Xunit;
using Generic = Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation;

namespace Brarozo.Tests
{
    /// <summary>
    /// The checks made before a form is sent to Companies House: header fixes, schema, generic rules, and a failure stopping the submission.
    /// </summary>
    public class ValidationTests
    {
        private static string Submission(string number = "01234567", string name = "ACME WIDGETS LIMITED", string dateSigned = null, string form = "<X>1</X>")
        {
            // Values are joined in as raw text, so an empty number gives an empty CompanyNumber
            // element and an empty form gives an empty Form element.
            return "<FormSubmission xmlns=\"http://xmlgw.companieshouse.gov.uk/Header\">\n<FormHeader>\n<CompanyNumber>" + number + "</CompanyNumber>\n<CompanyName>" + name
                + "</CompanyName>\n<CompanyAuthenticationCode>ACM3W1</CompanyAuthenticationCode>\n<Language>EN</Language>\n<FormIdentifier>AD01</FormIdentifier>\n"
                + "<SubmissionNumber>00000A</SubmissionNumber>\n</FormHeader>\n<DateSigned>" + (dateSigned ?? DateTime.Today.ToString("yyyy-MM-dd"))
                + "</DateSigned>\n<Form>" + form + "</Form>\n</FormSubmission>";
        }

        private static BRAROZO Practice(PracticeFixture practice, bool batch = true)
        {
            // Client ACME01 event 1 with the fixture's folders; batch mode by default, so no
            // dialogs are shown.
            BRAROZO brarozo = new BRAROZO("ACME01", 1);
            brarozo.SetDirectoryLocations(practice.Programs, practice.Database);
            brarozo.batchProcess = batch;
            return brarozo;
        }

        // Files the event's form in batch after changing the client and the form's recorded details; returns what the gateway holds.
        private static XElement[] FileInBatch(PracticeFixture practice, int eventId, string desc, Action<XElement, XElement> change)
        {
            XDocument data = XDocument.Load(practice.DataFile);
            XElement client = data.Root.Elements("Client").First();
            // The change gets the client element and the first child of the event's recorded Form.
            change(client, client.Elements("Event").Single(e => (int)e.Attribute("id") == eventId).Element("Form").Elements().First());
            data.Save(practice.DataFile);
            // The gateway starts after the edited data is saved and is stopped once its
            // submissions have been read.
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            {
                practice.Filing("ACME01", eventId, desc, 0, FormState.FLRecordForFiling, Format.CHFormSubmsn).ProcessForm();
                return gateway.Submissions.ToArray();
            }
        }

        [Fact]
        public void ValidationFailureStopsTheSubmissionInBatch()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // An attachment at a path with no file fails the generic rules. Nothing reaches
                // the gateway, no EFiled is recorded, and the validation log reports the failed
                // rule and that the form is not filed.
                XElement[] received = FileInBatch(practice, 2, "cs01", (client, form) => form.Add(new XElement("Attachment", new XAttribute("file", "/nowhere/resolution.pdf"))));

                Assert.Empty(received);
                Assert.Null(practice.Event("ACME01", 2).Element("EFiled"));
                string log = File.ReadAllText(Path.Combine(practice.Programs, "Logs", Generic.XmlGenericValidation.LogFileName));
                Assert.Contains("the form is not filed", log);
                Assert.Contains("Fail Rule0: Document not attached", log);
            }
        }

        [Fact]
        public void HeaderIsCorrectedBeforeItIsSent()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // A seven-digit company number is padded to eight digits in the header sent, and
                // the filing is recorded as EFiled.
                XElement[] received = FileInBatch(practice, 1, "ad01", (client, form) => client.SetAttributeValue("companyNumber", "1234567"));

                XElement header = received.Single().Descendants().Single(e => e.Name.LocalName == "FormHeader");
                Assert.Equal("01234567", header.Elements().Single(e => e.Name.LocalName == "CompanyNumber").Value);
                Assert.NotNull(practice.Event("ACME01", 1).Element("EFiled"));
            }
        }

        /// <summary>
        /// SC12345 is padded after its prefix to SC012345. The name is trimmed, its inner spaces
        /// are collapsed and it is upper-cased. 1234567 gets a leading zero while the name stays as
        /// it is.
        /// </summary>
        [Theory]
        [InlineData("SC12345", " acme  widgets limited ", "SC012345", "ACME WIDGETS LIMITED")]
        [InlineData("1234567", "ACME WIDGETS LIMITED", "01234567", "ACME WIDGETS LIMITED")]
        public void HeaderFixesAreMadeInTheMessage(string number, string name, string fixedNumber, string fixedName)
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                BRAROZO brarozo = Practice(practice);
                string message = Submission(number, name);
                XmlValidator validator = new XmlValidator(ref brarozo, message, false);
                // The fix is written back through the ref message, and the same text is kept in
                // govTalkMessage.
                validator.ValidateFormHeader(Forms.AD01, ref message);

                Assert.True(validator.changesOccured);
                Assert.Equal(message, validator.govTalkMessage);
                XElement header = XElement.Parse(message).Elements().First();
                Assert.Equal(new[] { fixedNumber, fixedName }, header.Elements().Take(2).Select(e => e.Value));
                ValidationError fixes = validator.schemaErrorList.Single();
                Assert.Equal(ValidationError.Severity.WARNING, fixes.severity);
                Assert.Equal(3, fixes.errorDetailslist[0].LineNo);
            }
        }

        [Fact]
        public void SchemaErrorsAndAMissingEmailStopValidate()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                BRAROZO brarozo = Practice(practice);
                // XYZ in place of the six-character submission number breaks the schema. The third
                // argument is true here, unlike the header test.
                XmlValidator validator = new XmlValidator(ref brarozo, Submission().Replace("00000A", "XYZ"), true);

                Assert.False(validator.Validate(Forms.AD01));
                Assert.Equal(new[] { "Presenter email address", "Form submission schema" }, validator.schemaErrorList.Select(e => e.shortDesc));
                ValidationErrorDetail schema = validator.schemaErrorList[1].errorDetailslist.Single();
                Assert.Equal(8, schema.LineNo);
                Assert.Contains("SubmissionNumber", schema.errorMessage);
            }
        }

        /// <summary>
        /// A missing number, a future signing date and an empty form each fail, and OutputToLog
        /// answers Cancel. A different company name fails but still answers OK. An incorporation
        /// without a number, and a name differing only in case and spacing, pass.
        /// </summary>
        [Theory]
        [InlineData("no number", "Company number missing", DialogResult.Cancel)]
        [InlineData("incorporation", null, DialogResult.OK)]
        [InlineData("signed later", "Date signed in the future", DialogResult.Cancel)]
        [InlineData("empty", "Form empty", DialogResult.Cancel)]
        [InlineData("other name", "Company name differs", DialogResult.OK)]
        [InlineData("name case", null, DialogResult.OK)]
        public void GenericRules(string variant, string failure, DialogResult logged)
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // The incorporation variant swaps CompanyNumber for CompanyType and the form
                // identifier for IN01_01_2024.
                string message = variant == "no number" ? Submission("")
                    : variant == "incorporation" ? Submission().Replace("<CompanyNumber>01234567</CompanyNumber>", "<CompanyType>EW</CompanyType>").Replace(">AD01<", ">IN01_01_2024<")
                    : variant == "signed later" ? Submission(dateSigned: "2999-01-01")
                    : variant == "empty" ? Submission(form: "")
                    : Submission(name: variant == "other name" ? "ACME SPROCKETS LIMITED" : "acme widgets  limited");
                Generic.XmlGenericValidation.brarozoDao = Practice(practice);
                // This external Fail result is added before DoValidation, yet the results read
                // afterwards list only the rule failures.
                Generic.XmlGenericValidation.AddExternalValidationResult(new Generic.ValidationResult { Result = Generic.ValidationResult.ResultCategory.Fail });
                Generic.XmlGenericValidation.DoValidation(ref message, "AD01", Forms.AD01);

                Assert.Equal(failure == null ? new string[0] : new[] { failure }, Generic.XmlGenericValidation.ValidationResults.Select(r => r.ValidationShortResultText));
                Assert.Equal(logged, Generic.XmlGenericValidation.OutputToLog(Forms.AD01));
                // brarozoDao is static, so it is cleared to keep this practice's object out of
                // later tests.
                Generic.XmlGenericValidation.brarozoDao = null;
            }
        }
    }
}
