using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers
{
    /// <summary>
    /// The practice's details, as the Companies House presenter.
    /// </summary>
    public class PracticeDetails
    {
        private readonly BRAROZO _owner;

        internal PracticeDetails(BRAROZO owner)
        {
            _owner = owner;
        }

        /// <summary>The practice's Companies House presenter ID.</summary>
        public string CHPresenterId()
        {
            // A missing attribute reads as an empty string, as for the other presenter details.
            return (string)_owner.Practice.Attribute("presenterId") ?? "";
        }

        /// <summary>The practice's Companies House presenter authentication code.</summary>
        public string CHPresenterAuthentication()
        {
            return (string)_owner.Practice.Attribute("presenterAuthentication") ?? "";
        }

        /// <summary>The email address Companies House answers the presenter at.</summary>
        public string CHPresenterEmail()
        {
            return (string)_owner.Practice.Attribute("presenterEmail") ?? "";
        }

        /// <summary>Releases the details.</summary>
        public void FinalDispose()
        {
        }
    }

    /// <summary>
    /// The company secretarial module of the practice.
    /// </summary>
    public class CompanySecretarial
    {
        private readonly BRAROZO _owner;

        internal CompanySecretarial(BRAROZO owner)
        {
            _owner = owner;
        }

        /// <summary>The document log (comms tracking).</summary>
        public DocumentTracking DocumentTracking()
        {
            // A new log object is made on each call; it keeps only the owner.
            return new DocumentTracking(_owner);
        }

        /// <summary>Releases the module.</summary>
        public void FinalDispose()
        {
        }
    }

    /// <summary>
    /// The practice's document log: the documents produced for each client.
    /// </summary>
    public class DocumentTracking
    {
        private readonly BRAROZO _owner;

        internal DocumentTracking(BRAROZO owner)
        {
            _owner = owner;
        }

        /// <summary>Whether the practice logs the documents of the form ("all", "none" or a list of form descriptions).</summary>
        public bool RequireLogging(string formDesc)
        {
            // No setting means all. The setting is trimmed and compared without regard to case.
            string setting = ((string)_owner.Practice.Attribute("logDocuments") ?? "all").Trim().ToLowerInvariant();
            if (setting == "all" || setting == "none")
            {
                return setting == "all";
            }
            // The list may be split by spaces, commas or semicolons. For example, "AD01, CS01"
            // logs cs01 but not AR01. A null form description never matches.
            return setting.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Contains((formDesc ?? "").ToLowerInvariant());
        }

        /// <summary>
        /// Logs a document for the client: a copy is kept under Documents in the database directory, and the log names it.
        /// </summary>
        public void LogDocuments(string clientId, string auditReference, string doctype, string fileName, short doctypeId, bool uploaded)
        {
            // Without a database directory the copies go under the temp path; the client id names
            // the subfolder.
            string store = Path.Combine(string.IsNullOrEmpty(_owner.databaseDirectory) ? Path.GetTempPath() : _owner.databaseDirectory, "Documents", clientId);
            Directory.CreateDirectory(store);
            // The name is prefixed with the time to the second, so a second copy of the same file
            // in the same second overwrites the first.
            string kept = Path.Combine(store, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Path.GetFileName(fileName));
            // Copied before the log entry is written, so the file the entry names exists. A failed
            // update leaves the copy unlogged.
            File.Copy(fileName, kept, true);
            // The entry goes after the root's last child; Last throws when the root has no
            // children.
            _owner.Update(root =>
            {
                XElement document = new XElement("Document", new XAttribute("clientId", clientId), new XAttribute("reference", auditReference),
                    new XAttribute("doctype", doctype), new XAttribute("file", kept), new XAttribute("type", doctypeId),
                    new XAttribute("upload", uploaded), new XAttribute("date", PracticeData.Text(DateTime.Today)));
                (root.Elements().Last()).AddAfterSelf(document);
            });
        }

        /// <summary>Releases the log.</summary>
        public void FinalDispose()
        {
        }
    }
}
