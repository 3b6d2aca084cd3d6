/*
 * Turns a form submission's XML into an HTML page saved to fileName and shows the same content in
 * a read-only window. The FormHeader and Form children are found by local name, so any namespace
 * works. Each row is built once as an HTML table row and then reused: written into the page file
 * and read back into the list view. Nothing is shown until the file has been written.
 */
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// The BRAROZO HTML Viewer: writes the AA02 form's printed XML as an HTML page into a file and shows that page
    /// (its heading, its table of the company's details and the form's values, and its footer) read-only.
    /// </summary>
    public class AA02Report : Form
    {
        /// <summary>
        /// Writes the page of the form XML to fileName and builds the viewer; the client's type and id are named in the footer.
        /// </summary>
        public AA02Report(string fileName, byte clientType, int clientId, string xml)
        {
            XElement submission = XElement.Parse(xml);
            // A missing header or form becomes an empty element, so Value returns "" for it.
            XElement header = submission.Elements().FirstOrDefault(e => e.Name.LocalName == "FormHeader") ?? new XElement("FormHeader");
            XElement form = submission.Elements().FirstOrDefault(e => e.Name.LocalName == "Form") ?? new XElement("Form");
            // If the first child of the form is "DormantCompanyAccounts", the title is
            // "<FormIdentifier> - Dormant company accounts". A form with no children gives "Form".
            string title = Value(header, "FormIdentifier") + " - " + Label(form.Elements().Select(e => e.Name.LocalName).FirstOrDefault() ?? "form");

            XElement table = new XElement("table",
                Row("Company number", Value(header, "CompanyNumber")),
                Row("Company name", Value(header, "CompanyName")),
                Row("Date signed", FormSeeds.FormSeeds.DisplayValue(Value(submission, "DateSigned"))),
                form.Descendants().Where(e => !e.HasElements).Select(e => Row(Label(e.Name.LocalName), FormSeeds.FormSeeds.DisplayValue(e.Value))));
            string footer = "Printed on " + FormSeeds.FormSeeds.DisplayValue((string)submission.Attribute("printedOn") ?? "") + " for client " + clientType + "/" + clientId;
            XDocument page = new XDocument(new XDocumentType("html", null, null, null),
                new XElement("html", new XElement("head", new XElement("meta", new XAttribute("charset", "utf-8")), new XElement("title", title)),
                    new XElement("body", new XElement("h1", title), table, new XElement("p", footer))));
            // Any existing file is overwritten, and a parse or write error stops the window being
            // built.
            System.IO.File.WriteAllText(fileName, page.ToString());

            Text = "BRAROZO HTML Viewer - " + title;
            ClientSize = new Size(560, 360);
            StartPosition = FormStartPosition.CenterScreen;
            ListView values = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };
            values.Columns.Add("", 200);
            values.Columns.Add("", 330);
            // Every row built by Row has both a th and a td, so neither Element call returns null
            // here.
            values.Items.AddRange(table.Elements("tr").Select(tr => new ListViewItem(new[] { tr.Element("th").Value, tr.Element("td").Value })).ToArray());
            Label heading = new Label { Text = title, Dock = DockStyle.Top, Height = 36, Font = new Font(Font.FontFamily, 13f, FontStyle.Bold), Padding = new Padding(6) };
            Label footnote = new Label { Text = footer, Dock = DockStyle.Bottom, Height = 24, Padding = new Padding(6, 4, 6, 0) };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Docking runs from the last control added to the first. The close button takes the
            // bottom, the footnote sits above it, the heading takes the top, and the list fills
            // what is left.
            Controls.AddRange(new Control[] { values, heading, footnote, close });
            // Enter and Esc both close the window with OK.
            AcceptButton = close;
            CancelButton = close;
        }

        private static string Value(XElement parent, string name)
        {
            // Only the first child with that name is read.
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";
        }

        private static XElement Row(string label, string value)
        {
            return new XElement("tr", new XElement("th", label), new XElement("td", value));
        }

        // "DormantCompanyAccounts" -> "Dormant company accounts"
        private static string Label(string name)
        {
            // A space goes before each capital that follows a lowercase letter or digit, so
            // "DateSigned" becomes "Date Signed" and then "Date signed". Runs of capitals such as
            // "AA02" stay joined.
            string words = Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
            return words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
        }
    }
}
