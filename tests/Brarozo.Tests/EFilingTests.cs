/*
 * Checks e-filing to Companies House from end to end: FormFilingDelegate.ProcessForm sends a form
 * to the gateway object built on the practice folder, and FormStatusPolling queries that gateway,
 * writes statuses back into the practice data and runs the gateway test. Tests set up their data
 * by editing the practice data file through Change or by adding Submission rows with Recorded.
 * They then check three places: the submissions the gateway kept, the request and response files
 * kept under Logs, and the Submission, event and client elements of the practice data. Dialogs
 * answers the message boxes in turn, so neither filing nor polling waits on a user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Xunit;

namespace Brarozo.Tests
{
    /// <summary>
    /// E-filing to Companies House, status polling and the gateway test against the gateway stand-in.
    /// </summary>
    public class EFilingTests
    {
        /// <summary>Answers the dialogs that open, in turn, and records their titles.</summary>
        internal sealed class Dialogs : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks through the message loop, so it keeps firing while a
            /// modal dialog runs its own loop; every 100 ms it looks for a new dialog.
            /// </summary>
            private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
            /// <summary>
            /// Forms already answered, so a dialog still open on the next tick is not answered
            /// twice.
            /// </summary>
            private readonly HashSet<Form> _seen = new HashSet<Form>();

            /// <summary>
            /// Answers are used in order, one per new visible form; once all are used, later forms
            /// are left open.
            /// </summary>
            public Dialogs(params DialogResult[] answers)
            {
                _timer.Tick += (s, e) =>
                {
                    // FirstOrDefault gives null when every visible form has been seen, and the
                    // tick then does nothing.
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !_seen.Contains(f));
                    if (form != null && Titles.Count < answers.Length)
                    {
                        _seen.Add(form);
                        Titles.Add(form.Text);
                        // Find with searchAllChildren false looks only at the form's direct
                        // controls; a form without questionLabel records null, which keeps
                        // Questions in step with Titles.
                        Questions.Add(form.Controls.Find("questionLabel", false).FirstOrDefault()?.Text);
                        // The title was just added, so Titles.Count - 1 is this form's index into
                        // answers: the third form gets answers[2]. Setting DialogResult on a modal
                        // form closes it.
                        form.DialogResult = answers[Titles.Count - 1];
                    }
                };
                // The timer starts in the constructor, so the object must exist before the call
                // that opens the dialogs.
                _timer.Start();
            }

            public List<string> Titles { get; } = new List<string>();

            public List<string> Questions { get; } = new List<string>();

            public void Dispose()
            {
                // Until disposed, the timer keeps looking for forms to answer.
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Builds a submission as the gateway holds it when created with it: status PENDING,
        /// received now, number as given, and a FormSubmission whose header carries the company
        /// name; formPart goes inside Form, and null leaves Form empty.
        /// </summary>
        private static XElement Received(string number, string form, string company, string name, XElement formPart = null)
        {
            XNamespace h = "http://xmlgw.companieshouse.gov.uk/Header";
            return new XElement("Submission", new XAttribute("presenter", "60001234567"), new XAttribute("number", number), new XAttribute("form", form),
                new XAttribute("company", company), new XAttribute("name", name), new XAttribute("received", DateTime.UtcNow.ToString("o")), new XAttribute("status", "PENDING"),
                new XElement(h + "FormSubmission", new XElement(h + "FormHeader", new XElement(h + "CompanyName", name), new XElement(h + "CompanyType", "EW")),
                    new XElement(h + "Form", formPart)));
        }

        /// <summary>
        /// Adds one Submission row per number right after the last Client, each for event 1 of
        /// ACME01 and awaiting processing; row number 1 pairs with gateway submission 000001.
        /// </summary>
        private static void Recorded(PracticeFixture practice, params uint[] numbers)
        {
            Change(practice, root => root.Elements("Client").Last().AddAfterSelf(numbers.Select(n => new XElement("Submission", new XAttribute("number", n),
                new XAttribute("clientId", "ACME01"), new XAttribute("eventId", 1), new XAttribute("date", "2026-01-05"), new XAttribute("status", (short)EfileStatus.AWAITING_PROCESSING)))));
        }

        /// <summary>
        /// Single fails if no row or more than one row carries the number.
        /// </summary>
        private static XElement Submission(PracticeFixture practice, uint number)
        {
            return practice.Data.Elements("Submission").Single(s => (uint)s.Attribute("number") == number);
        }

        /// <summary>
        /// Polling set up for live gateway access; SubmissionNumber 0 is the default used by the
        /// tests that poll the recorded submissions, and the programs directory is given with a
        /// trailing separator.
        /// </summary>
        private static FormStatusPolling Polling(PracticeFixture practice, uint submissionNumber = 0, string authentication = "PRES4UTH42X")
        {
            return new FormStatusPolling
            {
                presenterID = "60001234567",
                presenterAuthentication = authentication,
                presenterResponseAddr = "efiling@practice.example",
                SubmissionNumber = submissionNumber,
                gatewayAccess = GatewayAccess.LIVE,
                programsDirectory = practice.Programs + Path.DirectorySeparatorChar,
                databaseDirectory = practice.Database
            };
        }

        /// <summary>
        /// The file is loaded, changed and saved, so an edit reaches the filing code only if made
        /// before it runs.
        /// </summary>
        private static void Change(PracticeFixture practice, Action<XElement> change)
        {
            XDocument data = XDocument.Load(practice.DataFile);
            change(data.Root);
            data.Save(practice.DataFile);
        }

        private static XElement Client(XElement root, string id)
        {
            return root.Elements("Client").Single(c => (string)c.Attribute("id") == id);
        }

        private static string[] KeptRequests(PracticeFixture practice)
        {
            string logs = Path.Combine(practice.Programs, "Logs");
            // A missing Logs folder gives an empty array rather than the exception GetFiles would
            // throw.
            return Directory.Exists(logs) ? Directory.GetFiles(logs, "*_FORMSUBMISSION_*_REQUEST.xml") : new string[0];
        }

        [Fact]
        public void CS01IsEFiledToTheGateway()
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            {
                // The native library must sit beside the filing assembly; with shadow copying on,
                // the assembly loads from elsewhere and this check fails with that hint.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(FormFilingDelegate).Assembly.Location), "libisolpaeh.so")),
                    "libisolpaeh.so is not beside the filing library: turn xunit shadow copying off");
                FormFilingDelegate filing = practice.Filing("ACME01", 2, "cs01", 0, FormState.FLRecordForFiling, Format.CHFormSubmsn);
                Assert.True(filing.ProcessForm());

                // The gateway keeps exactly one submission, still pending, under the client's
                // company number.
                XElement received = gateway.Submissions.Single();
                Assert.Equal("PENDING", (string)received.Attribute("status"));
                Assert.Equal("01234567", (string)received.Attribute("company"));
                Assert.StartsWith("CS01", (string)received.Attribute("form"));
                // The first submission number goes out as six digits, 000001.
                Assert.Equal("000001", received.Descendants().Single(e => e.Name.LocalName == "SubmissionNumber").Value);
                // The event records the number as 1, matching the Submission row added to the
                // practice data.
                Assert.Equal(1u, (uint)practice.Event("ACME01", 2).Element("EFiled").Attribute("submissionNumber"));
                Assert.Equal((short)EfileStatus.AWAITING_PROCESSING, (short)Submission(practice, 1).Attribute("status"));
                Assert.Equal("2027-05-28", (string)Client(practice.Data, "ACME01").Attribute("nextCS01Date"));
                Assert.Contains("event_type=3006 cl_record_type=1 cl_internal_id=1 event_curr=2", File.ReadAllText(Path.Combine(practice.Folder, "events.log")));
                // One request file is kept for the one submission.
                Assert.Single(KeptRequests(practice));
            }
        }

        [Fact]
        public void FileNowFilesTheFormWhoseTypeIsNotYetSet()
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.OK))
            {
                // With the false last argument, the first dialog asks whether to file now and gets
                // Yes, the second gets OK, and the AD01 reaches the gateway.
                Assert.True(practice.Filing("ACME01", 1, "ad01", 0, FormState.FLRecordForFiling, Format.CHFormSubmsn, false).ProcessForm());
                Assert.StartsWith("File this form with Companies House electronically now?", dialogs.Questions[0]);
                Assert.StartsWith("AD01", (string)gateway.Submissions.Single().Attribute("form"));
            }
        }

        [Fact]
        public void SubmissionNumberAndPackageReferenceAreWrittenIntoTheTestMessage()
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            {
                // 0x1A2B is written to the data file as decimal 6699; the message shows it as six
                // hex digits with leading zeros, 001A2B.
                Change(practice, root => root.Element("Practice").SetAttributeValue("nextSubmissionNumber", 0x1A2B));
                FormFilingDelegate filing = practice.Filing("ACME01", 1, "ad01", 0, FormState.FLRecordForFiling, Format.CHFormSubmsn);
                // With this calling package set, PackageReference reads 0012.
                filing.callingApplication = SoftwarePackage.BRAROZO;
                Assert.True(filing.ProcessForm());

                // The kept request is loaded as XML and values are found by local name, whatever
                // namespace the message uses.
                XElement message = XElement.Load(KeptRequests(practice).Single());
                Func<string, string> value = name => message.Descendants().Single(e => e.Name.LocalName == name).Value;
                Assert.Equal("001A2B", value("SubmissionNumber"));
                Assert.Equal("0012", value("PackageReference"));
                // GatewayTest reads 1, and the gateway keeps no submission for the message.
                Assert.Equal("1", value("GatewayTest"));
                Assert.Empty(gateway.Submissions);
            }
        }

        [Theory]
        [InlineData("companyNumber", "09999999")]
        [InlineData("full", "ACME GADGETS LIMITED")]
        public void ChosValidationRefusesWhatTheRegisterDoesNotHold(string attribute, string value)
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            {
                // The full name is an attribute of the client's Name child, the company number one
                // of the client itself, so the change goes to whichever element holds it.
                Change(practice, root => (attribute == "full" ? Client(root, "ACME01").Element("Name") : Client(root, "ACME01")).SetAttributeValue(attribute, value));
                Assert.False(practice.Filing("ACME01", 1, "ad01", 0, FormState.FLRecordForFiling, Format.CHFormSubmsn).ProcessForm());
                // No request file is kept, so the form was refused before anything was sent, and
                // the event is not marked EFiled.
                Assert.Empty(KeptRequests(practice));
                Assert.Null(practice.Event("ACME01", 1).Element("EFiled"));
            }
        }

        [Theory]
        [InlineData("GREEN01", "PRES4UTH42X", "602")]
        [InlineData("ACME01", "WRONG", "502")]
        public void GatewayRefusalsAreNotMarkedEFiled(string client, string presenterAuthentication, string error)
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            {
                // The presenter code is set on the Practice element: the GREEN01 case keeps the
                // right code yet is refused, and the ACME01 case gets a wrong code.
                Change(practice, root => root.Element("Practice").SetAttributeValue("presenterAuthentication", presenterAuthentication));
                Assert.False(practice.Filing(client, 1, "ad01", 0, FormState.FLRecordForFiling, Format.CHFormSubmsn).ProcessForm());
                // The response is kept beside the request, named with _RESPONSE in place of
                // _REQUEST, and carries the gateway's error number.
                Assert.Contains("<Number>" + error + "</Number>", File.ReadAllText(KeptRequests(practice).Single().Replace("_REQUEST", "_RESPONSE")));
                Assert.Null(practice.Event(client, 1).Element("EFiled"));
                Assert.Empty(gateway.Submissions);
            }
        }

        [Theory]
        [InlineData(AuditEventStatus.CH_ACCEPTED, new[] { DialogResult.OK })]
        [InlineData(AuditEventStatus.PENDING_CH, new[] { DialogResult.Yes, DialogResult.OK })]
        public void AnEventFiledBeforeIsNotFiledAgain(AuditEventStatus status, DialogResult[] answers)
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder, Received("000001", "AD01_ECCT", "01234567", "ACME WIDGETS LIMITED")))
            {
                Recorded(practice, 1);
                FormFilingDelegate filing = practice.Filing("ACME01", 1, "ad01", 0, FormState.FLRecordForFiling, Format.CHFormSubmsn, false);
                // The event is marked as already accepted, or as pending at Companies House,
                // before filing.
                filing.auditEventStatus = status;
                // A leading Yes answers the first question; the case adds one OK when accepted, or
                // Yes then OK when pending.
                using (Dialogs dialogs = new Dialogs(new[] { DialogResult.Yes }.Concat(answers).ToArray()))
                {
                    Assert.False(filing.ProcessForm());
                    // Every answer was used, one per dialog, so the number of dialogs depends on
                    // the event status.
                    Assert.Equal(answers.Length + 1, dialogs.Titles.Count);
                }
                // Nothing new reaches the gateway and no request file is kept.
                Assert.Single(gateway.Submissions);
                Assert.Empty(KeptRequests(practice));
                // In the pending case the recorded submission ends accepted; in the accepted case
                // it stays awaiting processing.
                Assert.Equal(status == AuditEventStatus.PENDING_CH ? (short)EfileStatus.ACCEPTED : (short)EfileStatus.AWAITING_PROCESSING, (short)Submission(practice, 1).Attribute("status"));
            }
        }

        [Fact]
        public void PollingStoresTheStatusesAndAcknowledgesThem()
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder, Received("000001", "AD01_ECCT", "01234567", "ACME WIDGETS LIMITED"),
                Received("000002", "AD01_ECCT", "07654321", "NORTHERN HOLDINGS LIMITED")))
            {
                Recorded(practice, 1, 2);
                // One poll with the default submission number updates both rows.
                Polling(practice).GetSubmissionStatus();

                Assert.Equal((short)EfileStatus.ACCEPTED, (short)Submission(practice, 1).Attribute("status"));
                Assert.Equal((short)EfileStatus.eParked, (short)Submission(practice, 2).Attribute("status"));
                Assert.Contains("under examination", (string)Submission(practice, 2).Element("Note").Attribute("text"));
                // The gateway marks each submission acknowledged with the status reported, ACCEPT
                // and PARKED.
                Assert.Equal(new[] { "ACCEPT", "PARKED" }, gateway.Submissions.Select(s => (string)s.Attribute("acknowledged")));

                // After resetting the first row's status to 0, a second poll leaves it at 0, so a
                // status already acknowledged is not written again.
                Change(practice, root => root.Elements("Submission").First().SetAttributeValue("status", 0));
                Polling(practice).GetSubmissionStatus();
                Assert.Equal((short)0, (short)Submission(practice, 1).Attribute("status"));
            }
        }

        [Fact]
        public void PollingStoresRejectionsIncorporationsAndInternalFailures()
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (new GatewayStandIn(practice.Folder, Received("000001", "CS01_01_2024", "01234567", "ACME GADGETS LIMITED"),
                Received("000002", "IN01_01_2024", "", "NEWCO VENTURES LIMITED", new XElement("CompanyIncorporation", new XElement("CompanyType", "BYSHR"))),
                Received("000003", "UNKNOWNFORM", "01234567", "ACME WIDGETS LIMITED")))
            {
                Recorded(practice, 1, 2, 3);
                // The key in this variable encrypts the scanner log line checked below; it is
                // cleared straight after polling, so later tests run without it.
                Environment.SetEnvironmentVariable("BRAROZO_PORTAL_XMLKEY", "scanner-key");
                Polling(practice).GetSubmissionStatus();
                Environment.SetEnvironmentVariable("BRAROZO_PORTAL_XMLKEY", null);

                XElement rejected = Submission(practice, 1);
                Assert.Equal((short)EfileStatus.REJECTED, (short)rejected.Attribute("status"));
                // A rejection stores its reference, starting RJ, and two notes: the reason with
                // its description, then the examiner's details.
                Assert.StartsWith("RJ", (string)rejected.Attribute("rejectReference"));
                Assert.Equal(new[] { (short)NoteType.eRejectReasonAndDescription, (short)NoteType.eExaminerDetails }, rejected.Elements("Note").Select(n => (short)n.Attribute("type")));
                Assert.StartsWith("1001, Company name does not match", (string)rejected.Element("Note").Attribute("text"));

                XElement incorporated = Submission(practice, 2);
                Assert.Equal((short)EfileStatus.ACCEPTED, (short)incorporated.Attribute("status"));
                // The new company's number comes back as eight digits starting with a zero.
                Assert.Matches("^0[0-9]{7}$", (string)incorporated.Element("Incorporation").Attribute("companyNumber"));
                string certificate = (string)incorporated.Element("Certificate").Attribute("file");
                // The certificate is saved under the database folder and is a PDF, as its first
                // four characters show.
                Assert.StartsWith(practice.Database, certificate);
                Assert.Equal("%PDF", new string(File.ReadAllText(certificate).Take(4).ToArray()));
                // The last Xml Filing line of the scanner log holds base64 text after the marker;
                // 16 is the marker's length, spaces and dashes included.
                string logged = File.ReadAllLines(Path.Combine(practice.Programs, "Logs", "CSEfileScanner.log")).Last(l => l.Contains(" - Xml Filing - "));
                byte[] cipher = Convert.FromBase64String(logged.Substring(logged.IndexOf(" - Xml Filing - ") + 16));
                // Decrypting with the same key gives the plain log text.
                Assert.StartsWith("Incorporation certificate logged", Brarozo.Portal.IPD.Core.Encryption.Crypto.Decrypt(cipher, "scanner-key"));

                XElement failed = Submission(practice, 3);
                // The unknown form ends with a partial status and a generic message note.
                Assert.Equal((short)EfileStatus.ePARTIAL, (short)failed.Attribute("status"));
                Assert.Equal((short)NoteType.eGenericMessage, (short)failed.Element("Note").Attribute("type"));
            }
        }

        [Fact]
        public void PollingAnUnknownSubmissionNumberSaysSo()
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (new GatewayStandIn(practice.Folder))
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                // 0x99 is a submission number the gateway does not hold.
                FormStatusPolling polling = Polling(practice, 0x99);
                polling.GetSubmissionStatus();
                // Nothing is updated, and a single dialog titled Query EFile Status reports it.
                Assert.False(polling.updateOccured);
                Assert.Equal(new[] { "Query EFile Status" }, dialogs.Titles);
            }
        }

        [Theory]
        [InlineData("PRES4UTH42X", true, "E-File Test Submission")]
        [InlineData("WRONG", false, "Company Secretarial Forms")]
        public void GatewayTestChecksThePresenter(string authentication, bool succeeded, string title)
        {
            using (PracticeFixture practice = new PracticeFixture())
            using (GatewayStandIn gateway = new GatewayStandIn(practice.Folder))
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                // The gateway test result shows in testSucceeded and in the title of the one
                // dialog: E-File Test Submission on success, Company Secretarial Forms on refusal.
                FormStatusPolling polling = Polling(practice, 0, authentication);
                polling.SubmissionTest();
                Assert.Equal(succeeded, polling.testSucceeded);
                Assert.Equal(new[] { title }, dialogs.Titles);
                // Neither outcome leaves a submission at the gateway.
                Assert.Empty(gateway.Submissions);
                polling.Clean();
            }
        }
    }
}
