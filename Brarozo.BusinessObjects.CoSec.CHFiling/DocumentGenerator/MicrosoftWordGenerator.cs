using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;
using NLog;
using Word = Microsoft.Office.Interop.Word;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator
{
    /// <summary>
    /// Produces a form as a Microsoft Word document: a new document from the form's template
    /// (Report Templates\FORM.dot under the programs directory, FORM being the form's Companies House name, e.g. AD01_ECCT)
    /// with each «Field» placeholder replaced by the seed's field of that name, saved as <see cref="getTempFileName"/> + "doc".
    /// </summary>
    public class MicrosoftWordGenerator
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private BRAROZO _brarozo;
        private readonly string _tempFileName;
        private Word.Application _word;
        private Word.Document _document;

        /// <summary>
        /// A generator for the practice application's client event; takes a temporary file name for the document.
        /// </summary>
        public MicrosoftWordGenerator(ref BRAROZO brarozo)
        {
            _brarozo = brarozo;
            _tempFileName = brarozo.MakeTempFileName("");
        }

        /// <summary>
        /// Fills the form's template with the seed XML (see <see cref="FormSeeds.FormSeeds.GetFormSeed"/>) and saves the document;
        /// shows it in Word when showDocument is true, prints it when printDocument is true and, instead of showing it, in a batch run.
        /// False (after saying why) when the form has no template.
        /// </summary>
        public bool GenerateForm(string seedXml, string formDesc, Forms formType, bool showDocument, bool printDocument)
        {
            string templatePath = Path.Combine(_brarozo.programsDirectory, "Report Templates", FormSubmissionGenerator.FormIdentifier(formType) + ".dot");
            if (!File.Exists(templatePath))
            {
                string msg = "There is no Word template for form " + formDesc.ToUpper() + ": " + templatePath + " is missing.";
                _logger.Warn(msg);
                // A batch run only logs, so no dialog waits for a user.
                if (!_brarozo.batchProcess)
                {
                    MessageBox.Show(msg, "Company Secretarial Forms", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Starts a Word instance on each call; CloseWord quits it unless it was shown.
            _word = new Word.ApplicationClass();
            object template = templatePath;
            _document = _word.Documents.Add(ref template);
            foreach (XElement field in XElement.Parse(seedXml).Elements("Field"))
            {
                // Every occurrence of «name» takes the field's value. A value that itself contains
                // «…» is replaced in turn by a later field of that name, or emptied below.
                _document.Content.Find.Execute(FindText: "«" + (string)field.Attribute("name") + "»", ReplaceWith: field.Value, Replace: Word.WdReplace.wdReplaceAll);
            }
            // placeholders the seed has no field for stay empty
            _document.Content.Find.Execute(FindText: "«*»", MatchWildcards: true, ReplaceWith: "", Replace: Word.WdReplace.wdReplaceAll);

            // The temp name ends in ".", so this gives a .doc file.
            object fileName = _tempFileName + "doc";
            _document.SaveAs(ref fileName);
            _logger.Info("Form " + formDesc.ToUpper() + " written to " + fileName);

            // A batch run always prints, as nobody sees the document.
            if (printDocument || _brarozo.batchProcess)
            {
                _document.PrintOut();
            }
            if (showDocument && !_brarozo.batchProcess)
            {
                // Once visible, Word belongs to the user, and CloseWord then leaves it open.
                _word.Visible = true;
            }
            return true;
        }

        /// <summary>The temporary file name (ending in ".") that the document is saved under, with "doc" after it.</summary>
        public string getTempFileName()
        {
            return _tempFileName;
        }

        /// <summary>Closes the document and Word unless Word is shown to the user, who then keeps it; lets go of Word.</summary>
        public void CloseWord()
        {
            // A visible Word is left running with its document; only a hidden one is closed
            // without saving and quit.
            if (_word != null && !_word.Visible)
            {
                object doNotSave = Word.WdSaveOptions.wdDoNotSaveChanges;
                _document?.Close(ref doNotSave);
                _word.Quit();
            }
            // References are dropped either way, so this generator no longer holds Word.
            _document = null;
            _word = null;
        }

        /// <summary>Lets go of the practice application object.</summary>
        public void ReleaseBrarozoObject()
        {
            _brarozo = null;
        }
    }
}
