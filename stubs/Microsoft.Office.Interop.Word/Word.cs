// Stand-in for Microsoft Word's interop types (Microsoft.Office.Interop.Word, the Office PIA): the members that
// MicrosoftWordGenerator calls. A document is the text of the template it was made from (templates are plain UTF-8
// text files); Find.Execute finds and replaces in that text; SaveAs writes it as a plain text file; PrintOut copies the
// saved document to the printer stand-in, a folder (BRAROZO_PRINTER_SPOOL, else "Printed" beside the document).
// Word shows no window here: Visible is only remembered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>How many matches Find.Execute replaces.</summary>
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }

    /// <summary>Whether closing saves the document.</summary>
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }

    /// <summary>Word.</summary>
    public interface Application
    {
        /// <summary>The open documents.</summary>
        Documents Documents { get; }
        /// <summary>Whether Word is shown to the user.</summary>
        bool Visible { get; set; }
        /// <summary>Closes the documents without saving and ends Word.</summary>
        void Quit();
    }

    /// <summary>A Word instance.</summary>
    public class ApplicationClass : Application
    {
        /// <inheritdoc/>
        public Documents Documents { get; } = new Documents();

        /// <inheritdoc/>
        public bool Visible { get; set; }

        /// <inheritdoc/>
        public void Quit()
        {
            Documents.Opened.Clear();
        }
    }

    /// <summary>The open documents.</summary>
    public class Documents
    {
        internal List<Document> Opened { get; } = new List<Document>();

        /// <summary>A new document made from the template file.</summary>
        public Document Add(ref object Template)
        {
            string template = Template as string;
            if (template != null && !File.Exists(template))
            {
                throw new COMException("The template '" + template + "' could not be found.");
            }
            Document document = new Document(this, template == null ? "" : File.ReadAllText(template), "Document" + (Opened.Count + 1));
            Opened.Add(document);
            return document;
        }
    }

    /// <summary>A document: its text.</summary>
    public class Document
    {
        private readonly Documents _owner;

        internal Document(Documents owner, string text, string name)
        {
            _owner = owner;
            Content = new Range(text);
            FullName = name;
        }

        /// <summary>The document's file (its name until it is saved).</summary>
        public string FullName { get; private set; }

        /// <summary>The whole text of the document.</summary>
        public Range Content { get; }

        /// <summary>Saves the document as the file.</summary>
        public void SaveAs(ref object FileName)
        {
            FullName = Path.GetFullPath((string)FileName);
            File.WriteAllText(FullName, Content.Text, Encoding.UTF8);
        }

        /// <summary>Prints the saved document.</summary>
        public void PrintOut()
        {
            if (!Path.IsPathRooted(FullName))
            {
                throw new COMException("Save the document before printing it here.");
            }
            string spool = Environment.GetEnvironmentVariable("BRAROZO_PRINTER_SPOOL");
            if (string.IsNullOrEmpty(spool))
            {
                spool = Path.Combine(Path.GetDirectoryName(FullName), "Printed");
            }
            Directory.CreateDirectory(spool);
            string job = Path.GetFileNameWithoutExtension(FullName) + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string target = Path.Combine(spool, job + Path.GetExtension(FullName));
            for (int i = 2; File.Exists(target); i++)
            {
                target = Path.Combine(spool, job + "-" + i + Path.GetExtension(FullName));
            }
            File.WriteAllText(target, Content.Text, Encoding.UTF8);
        }

        /// <summary>Closes the document, saving it first for wdSaveChanges.</summary>
        public void Close(ref object SaveChanges)
        {
            if (SaveChanges is WdSaveOptions save && save == WdSaveOptions.wdSaveChanges && Path.IsPathRooted(FullName))
            {
                object file = FullName;
                SaveAs(ref file);
            }
            _owner.Opened.Remove(this);
        }
    }

    /// <summary>A stretch of a document's text.</summary>
    public class Range
    {
        internal Range(string text)
        {
            Text = text;
            Find = new Find(this);
        }

        /// <summary>The text.</summary>
        public string Text { get; set; }

        /// <summary>Find and replace in the text.</summary>
        public Find Find { get; }
    }

    /// <summary>Find and replace.</summary>
    public class Find
    {
        private readonly Range _range;

        internal Find(Range range)
        {
            _range = range;
        }

        /// <summary>
        /// Finds FindText (with MatchWildcards true, * stands for any text and ? for one character) and replaces the first or
        /// every match with ReplaceWith as Replace says; true when found.
        /// </summary>
        public bool Execute(object FindText = null, object MatchWildcards = null, object ReplaceWith = null, object Replace = null)
        {
            string pattern = Regex.Escape((string)FindText ?? "");
            if (MatchWildcards is bool wildcards && wildcards)
            {
                pattern = pattern.Replace(@"\*", ".*?").Replace(@"\?", ".");
            }
            Regex regex = new Regex(pattern);
            bool found = regex.IsMatch(_range.Text);
            WdReplace replace = Replace is WdReplace r ? r : WdReplace.wdReplaceNone;
            if (found && replace != WdReplace.wdReplaceNone)
            {
                string with = (string)ReplaceWith ?? "";
                _range.Text = regex.Replace(_range.Text, m => with, replace == WdReplace.wdReplaceAll ? -1 : 1);
            }
            return found;
        }
    }
}
