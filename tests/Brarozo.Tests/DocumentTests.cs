/*
 * Checks how forms come out as documents rather than e-filings: a Word document filled from the
 * form's data, the HMRC ERS spreadsheet filled one row per acquisition, and the AA02 shown as an
 * HTML page. Most tests build a PracticeFixture, copy the template they need into the fixture's
 * programs folder, run FormFilingDelegate.ProcessForm and then read what it left: the Document
 * element logged in the practice data, the single file in the spool folder and the Printed element
 * on the event. Windows the filing opens are closed through PracticeFixture.WhenShown or answered
 * by EFilingTests.Dialogs, so ProcessForm does not wait on a user. ERSMapping_v1, ExcelViewer and
 * the private GetYearSuffix are also checked directly, without a full filing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Xunit;

namespace Brarozo.Tests
{
    /// <summary>
    /// Forms produced as a Word document, as HMRC's ERS spreadsheet on the Excel stand-in and as the AA02 HTML page.
    /// </summary>
    public class DocumentTests
    {
        /// <summary>
        /// Templates in the test build output; tests copy from here into each fixture's own
        /// folders, so every run works on its own copy and the shared template is never written to.
        /// </summary>
        private static readonly string Templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report Templates");

        /// <summary>
        /// Builds a minimal ERS submission in the Companies House header namespace, wrapping each
        /// argument in its own AcquisitionOfSecurities element in order: two arguments give two
        /// acquisitions, none gives a form with none. The CompanyType and BusinessType text must
        /// stay exactly as written, because the theory below swaps it with string.Replace.
        /// </summary>
        private static string ErsXml(params string[] acquisitions)
        {
            return "<FormSubmission xmlns=\"http://xmlgw.companieshouse.gov.uk/Header\"><FormHeader><CompanyNumber>01234567</CompanyNumber></FormHeader>"
                + "<Form><EmploymentRelatedSecurities2015><CompanyTown>Leeds</CompanyTown><CompanyType>8</CompanyType><BusinessType>1</BusinessType>"
                + string.Concat(acquisitions.Select(a => "<AcquisitionOfSecurities>" + a + "</AcquisitionOfSecurities>"))
                + "</EmploymentRelatedSecurities2015></Form></FormSubmission>";
        }

        [Fact]
        public void WordDocumentIsFilledFromTheFormSeedInBatch()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // File.Copy does not create directories, so the Report Templates folder is made
                // first.
                Directory.CreateDirectory(Path.Combine(practice.Programs, "Report Templates"));
                File.Copy(Path.Combine(Templates, "AD01_ECCT.dot"), Path.Combine(practice.Programs, "Report Templates", "AD01_ECCT.dot"));
                // Event 1 of ACME01 is processed in the printing state with the Word format; the
                // last argument keeps its default here, whereas the test that shows the sheet to
                // the user passes false.
                FormFilingDelegate filing = practice.Filing("ACME01", 1, "ad01", 0, FormState.PRINTING, Format.CHFormWordDoc);

                filing.ProcessForm();

                // Single fails the test if the filing logged no document or more than one.
                XElement logged = practice.Data.Elements("Document").Single();
                Assert.EndsWith(".doc", (string)logged.Attribute("file"));
                // The saved document is read as plain text, so the checks below match label and
                // value as laid out there, including the run of spaces between them.
                string document = File.ReadAllText((string)logged.Attribute("file"));
                Assert.Contains("Company number          01234567", document);
                Assert.Contains("ACME WIDGETS LIMITED", document);
                Assert.Contains("2 High Street", document);
                Assert.Contains("Date of change          02/06/2025", document);
                // No « may be left in the text, which the test takes to mean every merge marker in
                // the template was replaced.
                Assert.DoesNotContain("«", document);
                // Batch printing leaves exactly one spool file, and its text must equal the saved
                // document, so what went to print is the file that was logged.
                Assert.Equal(document, File.ReadAllText(Directory.GetFiles(Path.Combine(practice.Folder, "spool")).Single()));
            }
        }

        [Fact]
        public void ErsSpreadsheetIsFilledWithEachAcquisitionPrintedAndMarkedInBatch()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // CreateDirectory also makes the missing Report Templates parent, so one call
                // covers the HMRC subfolder.
                Directory.CreateDirectory(Path.Combine(practice.Programs, "Report Templates", "HMRC"));
                File.Copy(Path.Combine(Templates, "HMRC", "ERS(15).ods"), Path.Combine(practice.Programs, "Report Templates", "HMRC", "ERS(15).ods"));
                FormFilingDelegate filing = practice.Filing("ACME01", 6, "ers(15)", 0, FormState.FLRecordForFiling, Format.CHFormExcel);
                // The HMRCInformationForERS notice is closed as soon as it shows, so ProcessForm
                // can carry on.
                PracticeFixture.WhenShown<HMRCInformationForERS>(notice => notice.Close());

                filing.ProcessForm();

                // The spool file holds a header line followed by one tab-separated line per
                // printed row.
                string[] printed = File.ReadAllLines(Directory.GetFiles(Path.Combine(practice.Folder, "spool")).Single());
                // The header ends with the file, the sheet name, the print range and the
                // orientation: the acquisitions land on the Other_Acquisition sheet, printed
                // landscape over A1 to AP15.
                Assert.EndsWith(".ods - Other_Acquisition - $A$1:$AP$15 - landscape", printed[0]);
                // Fifteen rows in the range plus the header line give 16 lines.
                Assert.Equal(16, printed.Length);
                // Line i after the header is sheet row i, so Skip(14) leaves rows 14 and 15, one
                // per acquisition.
                string[][] rows = printed.Skip(14).Select(l => l.Split('\t')).ToArray();
                // Index 2 is column C, index 5 is F and index 25 is Z.
                Assert.Equal(new[] { "2025-06-01", "2025-09-15" }, rows.Select(r => r[2]));
                Assert.Equal(new[] { "JOHN", "MARY" }, rows.Select(r => r[5]));
                Assert.Equal(new[] { "100", "50" }, rows.Select(r => r[25]));
                // A row of 42 cells ends in column AP (A is index 0, AP index 41); a row of any
                // other length yields a text that makes the failure message say why.
                Assert.Equal(new[] { "NO", "NO" }, rows.Select(r => r.Length == 42 ? r[41] : "(row does not end in column AP)"));
                // Printing adds a Printed element to event 6 naming the form.
                Assert.Equal("ers(15)", (string)practice.Event("ACME01", 6).Element("Printed").Attribute("formDesc"));
            }
        }

        [Fact]
        public void ErsSpreadsheetShownToTheUserIsProtectedSavedLoggedAndMarkedWhenPrinted()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                Directory.CreateDirectory(Path.Combine(practice.Programs, "Report Templates", "HMRC"));
                File.Copy(Path.Combine(Templates, "HMRC", "ERS(26).ods"), Path.Combine(practice.Programs, "Report Templates", "HMRC", "ERS(26).ods"));
                // The false last argument makes the sheet go to the user, so the dialogs it opens
                // must be answered.
                FormFilingDelegate filing = practice.Filing("ACME01", 6, "ers(26)", 0, FormState.FLRecordForFiling, Format.CHFormExcel, false);

                // The dialogs are answered OK, Cancel and Yes in the order they open; the checks
                // read the titles of the second and third.
                using (EFilingTests.Dialogs dialogs = new EFilingTests.Dialogs(DialogResult.OK, DialogResult.Cancel, DialogResult.Yes))
                {
                    filing.ProcessForm();

                    // The second dialog is the print preview, titled with the .ods file name.
                    Assert.EndsWith(".ods - Print Preview", dialogs.Titles[1]);
                    Assert.Equal("Company Secretarial Forms", dialogs.Titles[2]);
                }

                // The saved sheet loads as one XML document and must hold exactly one table
                // element, whatever its namespace.
                XElement table = XDocument.Load((string)practice.Data.Elements("Document").Single().Attribute("file")).Descendants().Single(e => e.Name.LocalName == "table");
                Assert.Equal("true", (string)table.Attributes().Single(a => a.Name.LocalName == "protected"));
                XNamespace ods = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
                // Only the filled acquisition rows start with the year used in the seed dates.
                XElement[] rows = table.Elements(ods + "table-row").Where(r => r.Value.StartsWith("2025-")).ToArray();
                Assert.Equal(new[] { "2025-06-01", "2025-09-15" }, rows.Select(r => r.Elements(ods + "table-cell").First().Value));
                // A row with number-rows-repeated stands for that many sheet rows, so summing the
                // counts of the rows before it and adding one gives its 1-based row number: the
                // first acquisition sits on row 10 in ERS(26), where ERS(15) puts it on row 14.
                Assert.Equal(10, rows[0].ElementsBeforeSelf().Sum(r => (int?)r.Attribute(ods + "number-rows-repeated") ?? 1) + 1);
                Assert.Contains("MARY", rows[1].Value);
                Assert.Equal("ers(26)", (string)practice.Event("ACME01", 6).Element("Printed").Attribute("formDesc"));
            }
        }

        [Fact]
        public void ErsSheetTakesAColumnOfValuesCellByCell()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                string copy = Path.Combine(practice.Folder, "ERS(15).ods");
                File.Copy(Path.Combine(Templates, "HMRC", "ERS(15).ods"), copy);
                // ExcelViewer is used directly, without a filing, to check how a column of values
                // is written.
                ExcelViewer viewer = new ExcelViewer(copy);
                // Row 20, column 3: JOHN goes to C20 and MARY to C21, one cell per value.
                viewer.SetMultipleCellValues(20, 3, new[] { "JOHN", "MARY" });
                // Printing A1 to C22 gives a header line and 22 row lines, so Skip(20) below reads
                // rows 20 to 22.
                viewer.Print(true, "$A$1:$C$22");
                viewer.CloseExcelViewer();

                string[] printed = File.ReadAllLines(Directory.GetFiles(Path.Combine(practice.Folder, "spool")).Single());
                // Index 2 of a tab-split line is column C; ElementAtOrDefault gives null for a
                // shorter line, counted as empty, so row 22 must be blank and the values stop
                // after the second.
                Assert.Equal(new[] { "JOHN", "MARY", "" }, printed.Skip(20).Select(l => l.Split('\t').ElementAtOrDefault(2) ?? ""));
            }
        }

        /// <summary>
        /// Each case checks the four answers at indexes 19 to 22 joined by bars: LargestClass false
        /// gives NO and three empties; company type 8 with business type 1 gives YES, YES and two
        /// empties; business type 2 gives YES, NO, YES and the HMRC reference; company type 4 gives
        /// YES, NO, NO and no reference.
        /// </summary>
        [Theory]
        [InlineData("true", "8", "1", "HM1", "YES|YES||")]
        [InlineData("true", "8", "2", "HM1", "YES|NO|YES|HM1")]
        [InlineData("true", "4", "1", "", "YES|NO|NO|")]
        [InlineData("false", "8", "1", "HM1", "NO|||")]
        public void ErsLargestClassAimNexAndHmrcAgreementAnswers(string largestClass, string companyType, string businessType, string hmrcReference, string expected)
        {
            // The Replace only matches because its search text equals the header ErsXml writes,
            // character for character.
            string xml = ErsXml("<DateAcquired>2025-06-01</DateAcquired><LargestClass>" + largestClass + "</LargestClass><HMRCReference>" + hmrcReference + "</HMRCReference>")
                .Replace("<CompanyType>8</CompanyType><BusinessType>1</BusinessType>", "<CompanyType>" + companyType + "</CompanyType><BusinessType>" + businessType + "</BusinessType>");
            ERSMapping_v1 mapping = new ERSMapping_v1(xml);

            // The index is 1-based: 1 fills the data from the single acquisition and returns true.
            Assert.True(mapping.PopulateExcelSheetData(1));
            Assert.Equal(40, mapping.Data().Length);
            Assert.Equal(expected, string.Join("|", mapping.Data().Skip(19).Take(4)));
            // Index 2 is past the last acquisition, so the call returns false.
            Assert.False(mapping.PopulateExcelSheetData(2));
        }

        [Fact]
        public void ErsFormsHaveTheirYearSuffixAndTemplate()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                FormFilingDelegate filing = practice.Filing("ACME01", 1, "ers(15)", 0, FormState.PRINTING, Format.CHFormExcel);
                // GetYearSuffix is private, so it is reached through reflection and invoked on the
                // delegate with no arguments.
                MethodInfo yearSuffix = typeof(FormFilingDelegate).GetMethod("GetYearSuffix", BindingFlags.Instance | BindingFlags.NonPublic);
                Forms[] forms = { Forms.ch1210, Forms.ch1400, Forms.ch1410, Forms.ch1420, Forms.ch1430, Forms.ch1500, Forms.ch1600, Forms.ch1610, Forms.chSH06, Forms.check, Forms.chSH09, Forms.chFW01 };
                for (int i = 0; i < forms.Length; i++)
                {
                    // GetYearSuffix works from formType, so it is set on the delegate before each
                    // call.
                    filing.formType = forms[i];
                    // The twelve ERS form values are consecutive, ERS15 + i being the i-th in the
                    // list.
                    Assert.Equal(Forms.ERS15 + i, forms[i]);
                    // The suffix runs from 15 for the first form to 26 for the twelfth, and a
                    // template ERS(nn).ods must exist for each.
                    Assert.Equal(15 + i, (int)yearSuffix.Invoke(filing, null));
                    Assert.True(File.Exists(Path.Combine(Templates, "HMRC", "ERS(" + (15 + i) + ").ods")));
                }
                filing.formType = Forms.AD01;
                // AD01, outside the ERS forms, gets 26, the same as the last ERS form.
                Assert.Equal(26, (int)yearSuffix.Invoke(filing, null));
            }
        }

        [Fact]
        public void Aa02IsShownAsAnHtmlPageAndItsXmlKeptAndLogged()
        {
            using (PracticeFixture practice = new PracticeFixture())
            {
                // without an authentication code the form is not e-filed afterwards
                XDocument data = XDocument.Load(practice.DataFile);
                // Only the first client's authCode is removed, and the file is saved before Filing
                // reads it.
                data.Root.Elements("Client").First().Attribute("authCode").Remove();
                data.Save(practice.DataFile);
                FormFilingDelegate filing = practice.Filing("ACME01", 5, "aa02", 0, FormState.PRINTING, Format.CHFormSimpleText);
                filing.fileElectronically = true;
                string page = null;
                string title = null;
                // When the AA02Report window shows, its title and the newest CHF*.htm page in the
                // temp folder are captured, then the window is closed so ProcessForm can finish.
                PracticeFixture.WhenShown<AA02Report>(viewer =>
                {
                    title = viewer.Text;
                    // Ordering by last write time picks the page this run wrote even when older
                    // CHF pages remain in the temp folder.
                    page = File.ReadAllText(new DirectoryInfo(Path.GetTempPath()).GetFiles("CHF*.htm").OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
                    viewer.Close();
                });

                filing.ProcessForm();

                Assert.Equal("BRAROZO HTML Viewer - AA02 - Dormant company accounts", title);
                Assert.Contains("<h1>AA02 - Dormant company accounts</h1>", page);
                Assert.Contains("<th>Period end</th>", page);
                Assert.Contains("<td>31/03/2025</td>", page);
                XElement logged = practice.Data.Elements("Document").Single();
                // The logged document is marked for upload, and its file holds the form's XML
                // rather than the HTML page.
                Assert.Equal("true", (string)logged.Attribute("upload"));
                Assert.Contains("<DormantCompanyAccounts><PeriodEnd>2025-03-31</PeriodEnd>", File.ReadAllText((string)logged.Attribute("file")));
            }
        }
    }
}
