/*
 * These tests drive FormFilingDelegate against a fresh PracticeFixture copy of the practice data.
 * They check which Forms value ProcessForm picks and whether a PDF is spooled, printed, logged or
 * blocked. They also check how an unknown form and missing details are reported. Some tests edit
 * the fixture's XML file before creating the delegate, because the delegate reads the client and
 * event when it is set up. Tests that expect a window register a timer callback before calling
 * ProcessForm. The callback reads the window's controls and closes it so the call can return.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;
using Brarozo.IfxLite.Framework;
using Xunit;

namespace Brarozo.Tests
{
    /// <summary>
    /// Choosing the form, producing it as a PDF (in the viewer and in batch), comms tracking and error reporting.
    /// </summary>
    public class FormFilingTests
    {
        /// <summary>
        /// Matches on the form's Name, not its type, and returns null when no such window is open;
        /// BatchPrintsWithoutAWindow relies on that null.
        /// </summary>
        private static Form Viewer()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "ReportViewerWindow");
        }

        private static void WhenViewerShown(Action<Form> action)
        {
            // A Windows Forms timer ticks on the test thread only while a message loop is pumping,
            // which here is while ProcessForm has a window showing.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form viewer = Viewer();
                // A form can already be listed in OpenForms before it is visible, so the callback
                // waits until it is shown.
                if (viewer != null && viewer.Visible)
                {
                    // Disposing before the action stops further ticks, so the action runs once
                    // even if the viewer takes several ticks to appear.
                    timer.Dispose();
                    action(viewer);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// The chosen form depends on description, form id and state together. For example, ad01
        /// with id 0 gives AD01_ECCT when printing but AD01 when recording for preview. cs01 with
        /// id 0 when printing gives CS01_Feb2026, while id 333 for preview gives CS01_01_2024.
        /// </summary>
        [Theory]
        [InlineData("ad01", (short)0, FormState.PRINTING, Forms.AD01_ECCT)]
        [InlineData("ad01", (short)0, FormState.FLRecordForPreview, Forms.AD01)]
        [InlineData("cs01", (short)0, FormState.PRINTING, Forms.CS01_Feb2026)]
        [InlineData("cs01", (short)333, FormState.FLRecordForPreview, Forms.CS01_01_2024)]
        public void FormTypeFollowsStateDateAndFormId(string desc, short formId, FormState state, Forms expected)
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // ad01 is filed on event 1 and cs01 on event 2, the events the other tests also
                // use for those forms.
                FormFilingDelegate filing = practice.Filing("ACME01", desc == "ad01" ? 1 : 2, desc, formId, state, Format.CHFormSimpleText);
                filing.ProcessForm();
                Assert.Equal(expected, filing.formType);
            }
        }

        [Theory]
        [InlineData("cs01", Forms.CS01_01_2024)]
        [InlineData("llcs01", Forms.LLCS01_01_2024)]
        public void ConfirmationStatementAfterOneFiledSinceVerificationIsNotTheFeb2026Form(string desc, Forms expected)
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // Event 2 is given the form description under test. Event 7 of the same form,
                // already printed, is added beside it. With that earlier form present, printing
                // event 2 picks the older form type, where the plain cs01 case in the theory above
                // picks CS01_Feb2026.
                XDocument data = XDocument.Load(practice.DataFile);
                XElement acme = data.Root.Elements("Client").First();
                acme.Elements("Event").Single(e => (int)e.Attribute("id") == 2).SetAttributeValue("formDesc", desc);
                acme.Add(new XElement("Event", new XAttribute("id", 7), new XAttribute("brarozoId", 107), new XAttribute("formDesc", desc), new XAttribute("date", "2026-01-10"),
                    new XElement("Printed", new XAttribute("date", "2026-01-10"))));
                // The file must be saved before Filing creates the delegate, which loads the event
                // from it.
                data.Save(practice.DataFile);
                FormFilingDelegate filing = practice.Filing("ACME01", 2, desc, 0, FormState.PRINTING, Format.CHFormSimpleText);
                filing.ProcessForm();
                Assert.Equal(expected, filing.formType);
            }
        }

        /// <summary>
        /// An mg01 charge always offers MR01 as its substitute. OK switches the description and
        /// type to MR01. Yes keeps mg01 and still produces it. Cancel keeps mg01 and produces
        /// nothing.
        /// </summary>
        [Theory]
        [InlineData(DialogResult.OK, "MR01", Forms.MR01, true)]
        [InlineData(DialogResult.Yes, "mg01", Forms.MG01, true)]
        [InlineData(DialogResult.Cancel, "mg01", Forms.MG01, false)]
        public void MGChargeFormOffersItsMRSubstitute(DialogResult answer, string expectedDesc, Forms expected, bool produced)
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                FormFilingDelegate filing = practice.Filing("ACME01", 3, "mg01", 0, FormState.PRINTING, Format.CHFormSimpleText);
                // Starts at 0 so the MR01 assertion fails if the selection dialog never appears.
                Forms offered = 0;
                PracticeFixture.WhenShown<MRFormSelection>(dialog =>
                {
                    offered = dialog.SubstituteFormType;
                    dialog.DialogResult = answer;
                });
                filing.ProcessForm();
                Assert.Equal(Forms.MR01, offered);
                Assert.Equal(expectedDesc, filing.formDesc);
                Assert.Equal(expected, filing.formType);
                // The fixture only names the spool folder and never creates it, so its existence
                // shows that something was produced.
                Assert.Equal(produced, Directory.Exists(Path.Combine(practice.Folder, "spool")));
            }
        }

        [Fact]
        public void PdfIsPrintedFromTheViewerAndLogged()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // batch: false skips SetBatchOptions, so the viewer window is shown and the
                // callback can press its print button.
                FormFilingDelegate filing = practice.Filing("ACME01", 1, "ad01", 323, FormState.PRINTING, Format.CHFormSimpleText, batch: false);
                bool printEnabled = false;
                WhenViewerShown(viewer =>
                {
                    // Find searches nested controls too; indexing [0] throws if the viewer has no
                    // printButton.
                    Button print = (Button)viewer.Controls.Find("printButton", true)[0];
                    printEnabled = print.Enabled;
                    print.PerformClick();
                    viewer.Close();
                });
                filing.ProcessForm();

                Assert.True(printEnabled);
                // Printing from the viewer records a Printed element carrying the form description
                // and logs exactly one Document whose file exists. It also spools one file that
                // starts with the PDF signature and contains the client's address text.
                Assert.Equal("ad01", (string)practice.Event("ACME01", 1).Element("Printed").Attribute("formDesc"));
                XElement logged = practice.Data.Elements("Document").Single();
                Assert.True(File.Exists((string)logged.Attribute("file")));
                string spooled = Directory.GetFiles(Path.Combine(practice.Folder, "spool")).Single();
                Assert.StartsWith("%PDF", File.ReadAllText(spooled));
                Assert.Contains("High Street", File.ReadAllText(spooled));
            }
        }

        [Fact]
        public void BatchPrintsWithoutAWindow()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // Filing's default batch mode shows no viewer, so nothing needs closing and
                // ProcessForm returns by itself.
                FormFilingDelegate filing = practice.Filing("ACME01", 2, "cs01", 0, FormState.PRINTING, Format.CHFormSimpleText);
                filing.ProcessForm();

                Assert.Null(Viewer());
                Assert.Single(Directory.GetFiles(Path.Combine(practice.Folder, "spool")));
                Assert.Equal("2", (string)practice.Data.Elements("Document").Single().Attribute("type"));
                Assert.NotNull(practice.Event("ACME01", 2).Element("Printed"));
            }
        }

        [Fact]
        public void UnlicensedIncorporationFormCannotBePrintedOrSaved()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                FormFilingDelegate filing = practice.Filing("NEWCO01", 1, "einc", 0, FormState.PRINTING, Format.CHFormSimpleText, batch: false);
                // Both flags start true so the test fails if the viewer never shows and the
                // callback never runs.
                bool printEnabled = true, saveEnabled = true;
                WhenViewerShown(viewer =>
                {
                    printEnabled = viewer.Controls.Find("printButton", true)[0].Enabled;
                    saveEnabled = viewer.Controls.Find("saveButton", true)[0].Enabled;
                    viewer.Close();
                });
                filing.ProcessForm();

                // The einc request resolves to ch225. With both buttons disabled, no Printed
                // element is written for the event.
                Assert.Equal(Forms.ch225, filing.formType);
                Assert.False(printEnabled);
                Assert.False(saveEnabled);
                Assert.Null(practice.Event("NEWCO01", 1).Element("Printed"));
            }
        }

        /// <summary>
        /// logDocuments is either all, none or a space-separated list of form descriptions. Filing
        /// ad01 is logged for all and for a list containing ad01, and not for none or a list naming
        /// only cs01.
        /// </summary>
        [Theory]
        [InlineData("all", true)]
        [InlineData("none", false)]
        [InlineData("cs01 ad01", true)]
        [InlineData("cs01", false)]
        public void DocumentIsLoggedWhenThePracticeRequiresIt(string setting, bool logged)
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                XDocument data = XDocument.Load(practice.DataFile);
                data.Root.Element("Practice").SetAttributeValue("logDocuments", setting);
                data.Save(practice.DataFile);
                string document = Path.Combine(practice.Folder, "ad01.pdf");
                // A minimal PDF file gives CommsTrackForm an existing document to track without
                // running the viewer.
                File.WriteAllText(document, "%PDF-1.4");

                practice.Filing("ACME01", 1, "ad01", 0, FormState.PRINTING, Format.CHFormSimpleText).CommsTrackForm(document, true);

                // A matching entry must belong to ACME01 and carry upload set to true.
                Assert.Equal(logged, practice.Data.Elements("Document").Any(d => (string)d.Attribute("clientId") == "ACME01" && (bool)d.Attribute("upload")));
            }
        }

        [Fact]
        public void UnknownFormEndsInTheDetailedExceptionDialog()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // The variable is process-wide; the finally clears it so later tests, which run in
                // the same process one at a time, don't see it.
                Environment.SetEnvironmentVariable("TT_DEVELOP", "Y");
                try
                {
                    FormFilingDelegate filing = practice.Filing("ACME01", 1, "xx99", 0, FormState.PRINTING, Format.CHFormSimpleText);
                    string shown = null;
                    PracticeFixture.WhenShown<ExceptionManagerDialog>(dialog =>
                    {
                        // Only the dialog's top-level controls are read, and their texts are
                        // joined so the message can be found in any of them.
                        shown = string.Join("\n", dialog.Controls.Cast<Control>().Select(c => c.Text));
                        dialog.Close();
                    });
                    // An unknown description such as xx99 makes ProcessForm return false after the
                    // exception dialog has been shown and closed.
                    Assert.False(filing.ProcessForm());
                    Assert.Contains("Invalid form identifier xx99", shown);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TT_DEVELOP", null);
                }
            }
        }

        [Fact]
        public void GeneratorReportsMissingDetailsAndStopsTheEfile()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                XDocument data = XDocument.Load(practice.DataFile);
                // The client loses its authentication code and its first event loses its Form
                // element. BRAROZO is built afterwards so it reads the edited file.
                data.Root.Elements("Client").First().Attribute("authCode").Remove();
                data.Root.Elements("Client").First().Elements("Event").First().Element("Form").Remove();
                data.Save(practice.DataFile);
                BRAROZO brarozo = new BRAROZO("ACME01", 1);
                bool allowEfile = true, allowProduction = true;
                string printed = null;
                var errors = new System.Collections.Generic.List<Tuple<ErrorSeverity, string>>();

                // The ref flags and printed text come back as outputs. The callback records each
                // message's severity and short text, and drops the long text.
                string xml = new FormSubmissionGenerator(true).GenerateForm(Forms.AD01_ECCT, ref brarozo, Format.CHFormSimpleText, SoftwarePackage.CoSec,
                    ref allowEfile, ref allowProduction, ref printed, (s, shortMsg, longMsg) => errors.Add(Tuple.Create(s, shortMsg)));

                // The missing details stop the electronic filing but still allow production. The
                // header is generated with the client's company number, and the printed record
                // gets a printedOn attribute.
                Assert.False(allowEfile);
                Assert.True(allowProduction);
                Assert.Contains(Tuple.Create(ErrorSeverity.CHECK_REQD, "Authentication code missing"), errors);
                Assert.Contains(Tuple.Create(ErrorSeverity.ERROR, "No form details"), errors);
                XNamespace ns = "http://xmlgw.companieshouse.gov.uk/Header";
                Assert.Equal("01234567", (string)XElement.Parse(xml).Element(ns + "FormHeader").Element(ns + "CompanyNumber"));
                Assert.NotNull(XElement.Parse(printed).Attribute("printedOn"));
            }
        }
    }
}
