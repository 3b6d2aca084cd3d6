/*
 * Runs one of two modal dialogs and hands back the form XML to file. The one-argument constructor
 * only asks the question, and the caller reads DialogResult. The other shows an indented copy of
 * the XML, set through chXML. Edits in the box update _xml and hasChanged. With an attachment
 * list, File now runs AttachDocuments before setting DialogResult to Yes, and the caller reads
 * chXML once the dialog closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// The "file electronically" dialog, in two kinds. The question (<see cref="FileElectronically(Forms)"/>): Yes files the form,
    /// OK files it after adding attachments, No does not file it. The form (<see cref="FileElectronically(string, bool, Forms)"/>):
    /// shows the form XML to check and correct before it is sent (<see cref="chXML"/>, <see cref="hasChanged"/>), and with
    /// attachments lets the user add PDF documents, which are put into the XML as Document elements; Yes files, No does not.
    /// </summary>
    public class FileElectronically : Form
    {
        private readonly Forms _formType;
        private readonly TextBox _xmlText;
        private readonly ListBox _attachmentList;
        /// <summary>
        /// _original is the XML as given (null made ""), _shown is the exact text put in the box,
        /// and _xml is what chXML returns; edits are compared with _shown, so indenting alone never
        /// counts as a change.
        /// </summary>
        private string _original = "";
        private string _shown = "";
        private string _xml = "";
        /// <summary>
        /// True while the chXML setter writes the box, so that write does not run the TextChanged
        /// handler and mark the XML as changed.
        /// </summary>
        private bool _settingText;

        /// <summary>Asks whether to file the form electronically now: Yes (file), OK (file with attachments) or No.</summary>
        public FileElectronically(Forms formType)
        {
            _formType = formType;
            Setup(new Size(460, 150));
            // A formType of 0 is worded as "this" form instead of looking up a form identifier.
            Controls.Add(new Label
            {
                Name = "questionLabel", Left = 12, Top = 12, Width = 436, Height = 80,
                Text = "File " + (formType == 0 ? "this" : "the " + FormSubmissionGenerator.FormIdentifier(formType)) + " form with Companies House electronically now?\n\n"
                    + "\"File with attachments\" shows the form first, so that documents (PDF) can be added to it."
            });
            Button file = new Button { Name = "fileButton", Text = "File now", DialogResult = DialogResult.Yes, Left = 12, Top = 108, Width = 130 };
            Button attach = new Button { Name = "attachButton", Text = "File with attachments...", DialogResult = DialogResult.OK, Left = 154, Top = 108, Width = 160 };
            Button no = new Button { Name = "noButton", Text = "Don't file", DialogResult = DialogResult.No, Left = 326, Top = 108, Width = 122 };
            Controls.AddRange(new Control[] { file, attach, no });
            AcceptButton = file;
            CancelButton = no;
        }

        /// <summary>Shows the form XML for checking and correcting before it is filed; attachments: documents can be added.</summary>
        public FileElectronically(string xml, bool attachments, Forms formType)
        {
            _formType = formType;
            // The extra 100 pixels hold the attachment controls and match the 100 added to top
            // below, so the buttons land at 424 or 524, inside the 460 or 560 high client area.
            Setup(new Size(720, attachments ? 560 : 460));
            Controls.Add(new Label
            {
                Name = "xmlLabel", Left = 12, Top = 10, Width = 696, Height = 20,
                Text = "The " + FormSubmissionGenerator.FormIdentifier(formType) + " form below is sent to Companies House. Correct it here if needed."
            });
            _xmlText = new TextBox
            {
                Name = "xmlText", Left = 12, Top = 34, Width = 696, Height = 374, Multiline = true, AcceptsReturn = true, AcceptsTab = true,
                ScrollBars = ScrollBars.Both, WordWrap = false, MaxLength = int.MaxValue, Font = new Font(FontFamily.GenericMonospace, 9f)
            };
            _xmlText.TextChanged += (s, e) =>
            {
                // Editing back to exactly the shown text makes hasChanged false again and restores
                // _original, so the unindented XML is filed when nothing was really corrected.
                if (!_settingText)
                {
                    hasChanged = _xmlText.Text != _shown;
                    _xml = hasChanged ? _xmlText.Text : _original;
                }
            };
            Controls.Add(_xmlText);
            Shown += (s, e) => _xmlText.Select(0, 0);
            // Set only after the box exists, because the setter fills the box only when _xmlText
            // is not null.
            chXML = xml;

            int top = 420;
            if (attachments)
            {
                Controls.Add(new Label { Name = "attachmentLabel", Left = 12, Top = top, Width = 580, Height = 18, Text = "Documents (PDF) to attach to the form:" });
                _attachmentList = new ListBox { Name = "attachmentList", Left = 12, Top = top + 20, Width = 580, Height = 68, HorizontalScrollbar = true };
                Button browse = new Button { Name = "browseButton", Text = "Browse...", Left = 604, Top = top + 20, Width = 104 };
                Button remove = new Button { Name = "removeButton", Text = "Remove", Left = 604, Top = top + 54, Width = 104 };
                browse.Click += (s, e) => Browse();
                remove.Click += (s, e) =>
                {
                    if (_attachmentList.SelectedIndex >= 0)
                    {
                        _attachmentList.Items.RemoveAt(_attachmentList.SelectedIndex);
                    }
                };
                Controls.AddRange(new Control[] { _attachmentList, browse, remove });
                top += 100;
            }

            // It has no DialogResult of its own, so a click closes the dialog only when its
            // handler sets Yes; when AttachDocuments fails, the dialog stays open for the list or
            // the XML to be changed.
            Button yes = new Button { Name = "yesButton", Text = "File now", Left = 496, Top = top + 4, Width = 100 };
            Button no = new Button { Name = "noButton", Text = "Don't file", DialogResult = DialogResult.No, Left = 608, Top = top + 4, Width = 100 };
            yes.Click += (s, e) =>
            {
                if (_attachmentList == null || AttachDocuments())
                {
                    DialogResult = DialogResult.Yes;
                }
            };
            Controls.AddRange(new Control[] { yes, no });
            CancelButton = no;
        }

        /// <summary>The form XML: as given, or as the user corrected it, with the documents added when it was filed with attachments.</summary>
        public string chXML
        {
            get
            {
                return _xml;
            }
            set
            {
                // Setting chXML resets the dialog: the new value is both the original and the
                // result, and hasChanged is cleared.
                _original = value ?? "";
                _xml = _original;
                hasChanged = false;
                try
                {
                    // XDocument.ToString indents the XML for reading; XML that does not parse is
                    // shown as given so it can still be corrected.
                    _shown = XDocument.Parse(_original).ToString();
                }
                catch (XmlException)
                {
                    _shown = _original;
                }
                if (_xmlText != null)
                {
                    _settingText = true;
                    // Line ends are made uniform first so "\r\n" does not become "\r\r\n"; _shown
                    // is then read back from the box so the TextChanged comparison uses exactly
                    // what the box holds.
                    _xmlText.Text = _shown.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                    _shown = _xmlText.Text;
                    _settingText = false;
                }
            }
        }

        /// <summary>The user corrected the form XML.</summary>
        public bool hasChanged { get; private set; }

        /// <summary>Adds a document to attach (what Browse... does with the file chosen).</summary>
        internal void AddAttachment(string file)
        {
            // Does nothing where the list is null (the question dialog, or no attachments), and
            // skips a path already listed, so a file chosen twice is attached once.
            if (_attachmentList != null && !_attachmentList.Items.Contains(file))
            {
                _attachmentList.Items.Add(file);
            }
        }

        private void Setup(Size size)
        {
            Name = "FileElectronically";
            Text = "Companies House electronic filing";
            ClientSize = size;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
        }

        private void Browse()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "Document to attach", Filter = "PDF documents (*.pdf)|*.pdf|All files (*.*)|*.*", Multiselect = true })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string file in dialog.FileNames)
                    {
                        AddAttachment(file);
                    }
                }
            }
        }

        // Puts the documents chosen, and those the form names (Attachment elements), into the XML; false (with the reason shown)
        // when that cannot be done.
        private bool AttachDocuments()
        {
            // Starts from _xml, so the user's corrections are kept; on failure _xml is left as it
            // was.
            string xml = _xml;
            if (_attachmentList.Items.Count > 0)
            {
                string identifier = FormSubmissionGenerator.FormIdentifier(_formType);
                // Only incorporation forms (identifiers starting IN01 or LLIN01) pass the MEMARTS
                // category to AddDocument; every other form passes null.
                string category = identifier.StartsWith("IN01", StringComparison.Ordinal) || identifier.StartsWith("LLIN01", StringComparison.Ordinal) ? "MEMARTS" : null;
                try
                {
                    XElement root = XElement.Parse(xml);
                    // Matched by local name from the root down, so a FormSubmission in any
                    // namespace is found, and the first one gets all the documents.
                    XElement submission = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "FormSubmission");
                    if (submission == null)
                    {
                        // Raised as an XmlException so the catch below reports it like a parse
                        // error and returns false.
                        throw new XmlException("The form XML holds no FormSubmission.");
                    }
                    foreach (string file in _attachmentList.Items)
                    {
                        FormSubmissionV2_11.FormSubmission.AddDocument(submission, file, category);
                    }
                    xml = root.ToString(SaveOptions.DisableFormatting);
                }
                catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException)
                {
                    // Only the three exception types in the filter are reported here; any other
                    // one propagates out of the click handler.
                    MessageBox.Show(this, "The documents cannot be attached: " + e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            // Runs even when the list is empty, so the XML always goes through Attach before
            // filing.
            _xml = FormSubmissionV2_11.FormSubmission.Attach(xml, true);
            return true;
        }
    }
}
