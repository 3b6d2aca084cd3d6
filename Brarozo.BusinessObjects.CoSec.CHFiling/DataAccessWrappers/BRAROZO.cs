using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers
{
    /// <summary>
    /// The practice application object: the client and event a form is produced for, the practice's settings
    /// and the e-filing records, read from and written to the practice data file.
    /// </summary>
    public class BRAROZO
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #region Dates

        /// <summary>The zero date of the practice data (the OLE automation date 0).</summary>
        public static readonly DateTime ZeroDate = new DateTime(1899, 12, 30);
        /// <summary>The date the Companies Act 2006 forms came into force.</summary>
        private static readonly DateTime Act2006_date = new DateTime(2009, 10, 1);
        /// <summary>The October 2015 form changes.</summary>
        public static readonly DateTime october10_2015 = new DateTime(2015, 10, 10);
        /// <summary>The February 2016 form changes.</summary>
        public static readonly DateTime february1_2016 = new DateTime(2016, 2, 1);
        /// <summary>The PSC register and confirmation statement changes of 30 June 2016.</summary>
        public static readonly DateTime june30_2016 = new DateTime(2016, 6, 30);
        /// <summary>The PSC changes of 26 June 2017.</summary>
        public static readonly DateTime june26_2017 = new DateTime(2017, 6, 26);
        /// <summary>The November 2017 form changes.</summary>
        public static readonly DateTime november09_2017 = new DateTime(2017, 11, 9);
        /// <summary>The date the UK left the EU.</summary>
        public static readonly DateTime brexit_date = new DateTime(2020, 1, 31);
        /// <summary>The first measures of the Economic Crime and Corporate Transparency Act 2023.</summary>
        public static readonly DateTime ECCT_bill_date = new DateTime(2024, 3, 4);
        /// <summary>Confirmation statements made up from this date follow the ECCT Act.</summary>
        public static readonly DateTime CS01_ECCT_bill_date = new DateTime(2024, 3, 5);
        /// <summary>The May 2024 form changes.</summary>
        public static readonly DateTime may01_2024 = new DateTime(2024, 5, 1);
        /// <summary>Identity verification under the ECCT Act.</summary>
        public static readonly DateTime ECCT_Verification_ID_Update_date = new DateTime(2025, 11, 18);
        /// <summary>The February 2026 form changes.</summary>
        public static readonly DateTime Feb01_2026 = new DateTime(2026, 2, 1);

        #endregion

        /// <summary>Ids of the status messages.</summary>
        public enum StatusMessages
        {
            fmInitialCheck = 1
        }

        /// <summary>
        /// Every StatusMessages value needs an entry here, or DisplayStatusMessage(int) throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, string> _statusMessages = new Dictionary<int, string>
        {
            { (int)StatusMessages.fmInitialCheck, "Performing initial checks" }
        };

        /// <summary>
        /// This is replaced as a whole by RefreshAll and Update. Client and ClientEvent look
        /// themselves up by id, so they follow the latest tree, but XElements held from before
        /// belong to the old one.
        /// </summary>
        private XElement _root;
        private readonly string _clientID;
        private readonly int _eventID;
        private readonly List<string> _tidyList = new List<string>();
        private ProgressWindow _progress;

        /// <summary>
        /// Loads the practice data with the given client and event ("" and 0: none).
        /// </summary>
        public BRAROZO(string clientID, int eventID)
        {
            _clientID = clientID;
            _eventID = eventID;
            // The data must be loaded before the checks below, since Client and ClientEvent read
            // _root.
            RefreshAll();
            // An empty client id and a zero event id mean none and are not checked. Any other id
            // must be present when the object is built.
            if (!string.IsNullOrEmpty(clientID) && Client == null)
            {
                throw new ApplicationException("Client '" + clientID + "' is not in the practice data.");
            }
            if (eventID != 0 && ClientEvent == null)
            {
                throw new ApplicationException("Event " + eventID + " of client '" + clientID + "' is not in the practice data.");
            }
        }

        #region Properties

        internal XElement Root
        {
            get { return _root; }
        }

        internal XElement Practice
        {
            get { return _root.Element("Practice"); }
        }

        /// <summary>The batch flags of a batch run.</summary>
        public short batchFlags { get; set; }
        /// <summary>Log the batch's documents as sent.</summary>
        public bool batchLogComms { get; set; }
        /// <summary>The batch sends nothing by email.</summary>
        public bool batchPreventEmail { get; set; }
        /// <summary>The batch prints on paper.</summary>
        public bool batchPrintPaper { get; set; }

        private bool _batchProcess;
        /// <summary>This is a batch run: no dialogs.</summary>
        public bool batchProcess
        {
            get { return _batchProcess; }
            set
            {
                _batchProcess = value;
                // The setter keeps UnsafeNativeMethods.BatchProcess in step with this flag.
                UnsafeNativeMethods.BatchProcess = value;
            }
        }

        /// <summary>The application that asks for the form.</summary>
        public SoftwarePackage CallingApplication { get; set; }
        /// <summary>The state the form is produced in.</summary>
        public FormState CHState { get; set; }
        /// <summary>The document the form is produced as.</summary>
        public Format DocFormat { get; set; }
        /// <summary>The form is to be filed electronically.</summary>
        public bool fileElectronically { get; set; }
        /// <summary>The Companies House gateway used.</summary>
        public GatewayAccess gatewayAccess { get; set; }
        /// <summary>The programs directory.</summary>
        public string programsDirectory { get; private set; } = "";
        /// <summary>The database directory.</summary>
        public string databaseDirectory { get; private set; } = "";
        /// <summary>The directory the e-filing exchanges are kept in.</summary>
        public string logDirectory { get; private set; } = "";

        /// <summary>The client the form is for, or null.</summary>
        public Client Client
        {
            // A new wrapper is made on each read; nothing is cached.
            get { return string.IsNullOrEmpty(_clientID) ? null : GetClient(_clientID); }
        }

        /// <summary>The event the form is for, or null.</summary>
        public ClientEvent ClientEvent
        {
            get
            {
                Client client = Client;
                // The event element is read only to decide between null and a wrapper, and the
                // wrapper is built from the ids.
                XElement ev = client == null ? null : client.Element.Elements("Event").FirstOrDefault(e => (int)e.Attribute("id") == _eventID);
                return ev == null ? null : new ClientEvent(this, _clientID, _eventID);
            }
        }

        /// <summary>How the practice produces 363 returns.</summary>
        public ProductionOptions363 productionOptions363
        {
            // A missing attribute means "plain". Enum.Parse is case-sensitive and throws
            // ArgumentException on text that names no member.
            get { return (ProductionOptions363)Enum.Parse(typeof(ProductionOptions363), (string)Practice.Attribute("productionOptions363") ?? "plain"); }
        }

        #endregion

        #region Data

        /// <summary>Reads the practice data again.</summary>
        public void RefreshAll()
        {
            _root = PracticeData.Load().Root;
        }

        /// <summary>Applies a change to the practice data file and reads it again.</summary>
        internal void Update(Action<XElement> change)
        {
            // The change is applied to the file and the result is read back, so _root always
            // reflects what was written.
            _root = PracticeData.Update(change).Root;
        }

        /// <summary>Sets the programs and database directories; the e-filing log directory is Logs under the programs directory.</summary>
        public void SetDirectoryLocations(string programs, string database)
        {
            programsDirectory = programs ?? "";
            databaseDirectory = database ?? "";
            // The path ends with a separator so file names can be appended directly. With no
            // programs directory this gives "Logs" relative to the current directory.
            // CreateDirectory does nothing when the directory exists.
            logDirectory = Path.Combine(programsDirectory, "Logs") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(logDirectory);
        }

        /// <summary>The client with the given id, or null.</summary>
        public Client GetClient(string clientID)
        {
            XElement client = _root.Elements("Client").FirstOrDefault(c => (string)c.Attribute("id") == clientID);
            return client == null ? null : new Client(this, clientID);
        }

        /// <summary>The practice's details.</summary>
        public PracticeDetails PracticeDetails()
        {
            return new PracticeDetails(this);
        }

        /// <summary>The company secretarial module.</summary>
        public CompanySecretarial CompanySecretarial()
        {
            return new CompanySecretarial(this);
        }

        /// <summary>The start of the accounting period: its recorded start, else a year before its end.</summary>
        public DateTime GetAccountPeriodStart(Client client, AccountingPeriod period)
        {
            if (period.Start != ZeroDate)
            {
                return period.Start;
            }
            // With a recorded end of 31 March 2024 this gives 1 April 2023. When neither date is
            // recorded, ZeroDate is returned.
            return period.End == ZeroDate ? ZeroDate : period.End.AddYears(-1).AddDays(1);
        }

        /// <summary>The Companies Act whose forms apply to the event.</summary>
        public FormsAct GetFormVersion()
        {
            ClientEvent ev = ClientEvent;
            // With no event the 2006 Act applies. An event on 1 October 2009 itself already uses
            // the 2006 Act forms.
            return ev == null || ev.DateOccurred() >= Act2006_date ? FormsAct.Act2006 : FormsAct.Act1985;
        }

        /// <summary>Whether the form is a Companies Act 2006 form.</summary>
        public bool Is2006Form(Forms formType)
        {
            // The test compares numeric values, so a Forms member counts as a 2006 form only if
            // Forms2006 defines the same number.
            return Enum.IsDefined(typeof(Forms2006), (int)formType);
        }

        /// <summary>Whether the event occurred on or after the date.</summary>
        public bool IsDateOrLater(DateTime date)
        {
            // This requires an event; ClientEvent is null when the object was built with event 0.
            return ClientEvent.DateOccurred() >= date;
        }

        /// <summary>Whether the event occurred on or after the ECCT Act's confirmation statement date.</summary>
        public bool Is_CS01_ECCTBillDateOrLater()
        {
            return IsDateOrLater(CS01_ECCT_bill_date);
        }

        /// <summary>Licence check for Company Formations: nothing here grants it.</summary>
        public bool IsCoFormsLicenced()
        {
            return false;
        }

        /// <summary>Licence check for Company Secretarial: nothing here grants it.</summary>
        public bool IsCoSecLicenced()
        {
            return false;
        }

        /// <summary>
        /// An old form version can no longer be e-filed once the date of its successor has passed: says so and returns true.
        /// </summary>
        public bool PreventOldFormEfile(string formDescription, DateTime checkDate)
        {
            // The test uses today's date, not the event date, and blocking starts on the check
            // date itself.
            if (DateTime.Today < checkDate)
            {
                return false;
            }
            // A null or empty description is shown as "form".
            string msg = "The " + (string.IsNullOrEmpty(formDescription) ? "form" : formDescription) + " version for an event before " + checkDate.ToShortDateString() + " can no longer be filed electronically; Companies House only accept the current version.";
            if (batchProcess)
            {
                _logger.Warn(msg);
            }
            else
            {
                MessageBox.Show(msg, "Company Secretarial Forms", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return true;
        }

        /// <summary>The id of the staff member signed on.</summary>
        public string SignedOnStaff()
        {
            // This is null when no staff member is recorded.
            return (string)Practice.Attribute("signedOnStaff");
        }

        /// <summary>The staff member with the id.</summary>
        public Staff StaffMember(string id)
        {
            XElement staff = _root.Elements("Staff").FirstOrDefault(s => (string)s.Attribute("id") == id);
            if (staff == null)
            {
                throw new ApplicationException("Staff member '" + id + "' is not in the practice data.");
            }
            return new Staff((int)staff.Attribute("brarozoId"));
        }

        /// <summary>Takes the next submission number from the practice's counter.</summary>
        public uint GetNewSubmissionNumber()
        {
            // The number is captured inside the change, so the value returned is the one read
            // under the same update that stores the next one. The stored counter is the next
            // number to hand out.
            uint number = 0;
            Update(root =>
            {
                XAttribute next = root.Element("Practice").Attribute("nextSubmissionNumber");
                // The attribute must exist: the explicit conversion of a missing XAttribute to
                // uint throws.
                number = (uint)next;
                next.Value = (number + 1).ToString();
            });
            return number;
        }

        #endregion

        #region Companies House logo

        /// <summary>The practice's filing logo.</summary>
        public void GetLogoPath(ref string logoPath)
        {
            // An unset logo gives "".
            logoPath = (string)Practice.Attribute("logoFile") ?? "";
        }

        /// <summary>The Companies House logo is shown.</summary>
        public bool CHLogoCH()
        {
            // With no chLogo attribute the Companies House logo is shown. Any value other than
            // "CH" or "None" makes both this and CHLogoNone false.
            return ((string)Practice.Attribute("chLogo") ?? "CH") == "CH";
        }

        /// <summary>No logo is shown.</summary>
        public bool CHLogoNone()
        {
            return (string)Practice.Attribute("chLogo") == "None";
        }

        /// <summary>The logo of a 1985 Act form sits on the left.</summary>
        public bool CHLogoAlignLeft()
        {
            return (string)Practice.Attribute("chLogoAlign") == "Left";
        }

        /// <summary>The logo of a 2006 Act form sits on the left.</summary>
        public bool CHLogo2006AlignLeft()
        {
            // With the attribute missing or set to "Both", this and CHLogo2006AlignRight are both
            // true.
            return ((string)Practice.Attribute("chLogo2006Align") ?? "Both") != "Right";
        }

        /// <summary>The logo of a 2006 Act form sits on the right.</summary>
        public bool CHLogo2006AlignRight()
        {
            return ((string)Practice.Attribute("chLogo2006Align") ?? "Both") != "Left";
        }

        /// <summary>The logo has no border.</summary>
        public bool CHLogoNoBorders()
        {
            return (bool?)Practice.Attribute("chLogoNoBorders") ?? false;
        }

        #endregion

        #region E-filing records

        /// <summary>Records a response to a submission; '1' (rejected) lets its event be filed again.</summary>
        public void InputEfileResponse(string submissionNumber, char response)
        {
            // The submission number arrives as hexadecimal text, so "1A" is submission 26. Text
            // that is not hexadecimal throws FormatException.
            uint number = Convert.ToUInt32(submissionNumber, 16);
            Update(root =>
            {
                XElement sub = Submission(root, number);
                if (sub != null)
                {
                    sub.SetAttributeValue("response", response.ToString());
                    if (response == '1')
                    {
                        // Only that submission's EFiled records are removed, so the event stops
                        // counting as e-filed while its other filings stay. An unknown client or
                        // event changes nothing further.
                        EventOf(root, sub)?.Elements("EFiled").Where(e => (uint)e.Attribute("submissionNumber") == number).Remove();
                    }
                }
            });
        }

        /// <summary>Stores a submission's status; false when the submission is unknown.</summary>
        public bool UpdateEfileStatus(uint submissionNumber, short status, string rejectReference, short updatedBy)
        {
            return UpdateSubmission(submissionNumber, sub =>
            {
                // SetAttributeValue with null removes the attribute, so a null rejectReference
                // clears the earlier one.
                sub.SetAttributeValue("status", status);
                sub.SetAttributeValue("rejectReference", rejectReference);
                sub.SetAttributeValue("updatedBy", updatedBy);
            });
        }

        /// <summary>Adds a note to a submission; the first note replaces the earlier ones.</summary>
        public bool UpdateEfileNotes(uint submissionNumber, short noteType, string note, bool firstNote)
        {
            return UpdateSubmission(submissionNumber, sub =>
            {
                if (firstNote)
                {
                    // Clearing before adding leaves the submission with just this note.
                    sub.Elements("Note").Remove();
                }
                // Notes are kept together at the start of the submission in the order they were
                // added: a new one goes after the last, and the first becomes the first child.
                XElement last = sub.Elements("Note").LastOrDefault();
                XElement added = new XElement("Note", new XAttribute("type", noteType), new XAttribute("text", note));
                if (last != null)
                {
                    last.AddAfterSelf(added);
                }
                else
                {
                    sub.AddFirst(added);
                }
            });
        }

        /// <summary>Stores an incorporation's company number, authentication code and date, and gives them to the client.</summary>
        public bool UpdateEfileIncorpDetails(uint submissionNumber, string companyNumber, string authCode, string incorpDate)
        {
            return UpdateSubmission(submissionNumber, sub =>
            {
                // Only one Incorporation is kept, placed straight after the notes.
                sub.Elements("Incorporation").Remove();
                XElement incorporation = new XElement("Incorporation", new XAttribute("companyNumber", companyNumber ?? ""), new XAttribute("authCode", authCode ?? ""), new XAttribute("date", incorpDate ?? ""));
                XElement last = sub.Elements("Note").LastOrDefault();
                if (last != null)
                {
                    last.AddAfterSelf(incorporation);
                }
                else
                {
                    sub.AddFirst(incorporation);
                }
                XElement client = sub.Document.Root.Elements("Client").FirstOrDefault(c => (string)c.Attribute("id") == (string)sub.Attribute("clientId"));
                if (client != null)
                {
                    // Here a null value removes the client's attribute, whereas the Incorporation
                    // element above stores "".
                    client.SetAttributeValue("companyNumber", companyNumber);
                    client.SetAttributeValue("authCode", authCode);
                }
            });
        }

        /// <summary>Records a certificate file for a submission.</summary>
        public bool LogIncorporationCertificate(uint submissionNumber, string certificateFile)
        {
            // Only a path that exists now is recorded; the file itself is not copied.
            if (string.IsNullOrEmpty(certificateFile) || !File.Exists(certificateFile))
            {
                return false;
            }
            return UpdateSubmission(submissionNumber, sub => sub.Add(new XElement("Certificate", new XAttribute("file", certificateFile))));
        }

        private bool UpdateSubmission(uint submissionNumber, Action<XElement> change)
        {
            // The file is updated even when the submission is unknown; found reports whether the
            // change ran.
            bool found = false;
            Update(root =>
            {
                XElement sub = Submission(root, submissionNumber);
                if (sub != null)
                {
                    change(sub);
                    found = true;
                }
            });
            return found;
        }

        private static XElement Submission(XElement root, uint number)
        {
            // If numbers repeat, the first submission with that number is used.
            return root.Elements("Submission").FirstOrDefault(s => (uint)s.Attribute("number") == number);
        }

        private static XElement EventOf(XElement root, XElement submission)
        {
            XElement client = root.Elements("Client").FirstOrDefault(c => (string)c.Attribute("id") == (string)submission.Attribute("clientId"));
            return client?.Elements("Event").FirstOrDefault(e => (int)e.Attribute("id") == (int)submission.Attribute("eventId"));
        }

        #endregion

        #region Files and messages

        /// <summary>A new temporary file name with the extension.</summary>
        public string MakeTempFileName(string extension)
        {
            // This gives 12 hex characters of a new GUID. The extension is passed without its dot,
            // so "pdf" gives "CHF" followed by 12 characters and ".pdf".
            return Path.Combine(Path.GetTempPath(), "CHF" + Guid.NewGuid().ToString("N").Substring(0, 12) + "." + extension);
        }

        /// <summary>Remembers a temporary document to delete when this object is disposed.</summary>
        public void AddDocToTidyList(string fileName)
        {
            _tidyList.Add(fileName);
        }

        /// <summary>Deletes the temporary documents and closes the progress window.</summary>
        public void FinalDispose()
        {
            // The progress window is closed first. A file that fails to delete with an IOException
            // is left on disk and dropped from the list, while other exceptions propagate before
            // the list is cleared.
            stopProgressBar();
            foreach (string file in _tidyList)
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                }
            }
            _tidyList.Clear();
        }

        /// <summary>Shows a status message (the log, and the progress window when one is open).</summary>
        public void StatusMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                _logger.Info(message);
            }
            // An empty message is not logged but is still passed to an open window.
            _progress?.Show(message, -1);
        }

        /// <summary>Shows a status message by its id.</summary>
        public void DisplayStatusMessage(int messageId)
        {
            DisplayStatusMessage(_statusMessages[messageId]);
        }

        /// <summary>Shows a status message with the progress made so far (-1: unchanged).</summary>
        public void DisplayStatusMessage(string message, int percent = -1, bool wait = false)
        {
            // A percent of -1 or below is logged without a figure and leaves the window's progress
            // as it is.
            _logger.Info(percent >= 0 ? message + " (" + percent + "%)" : message);
            _progress?.Show(message, percent);
        }

        /// <summary>Opens the progress window, outside batch runs.</summary>
        public void startProgressBar(string title, string form)
        {
            // Batch runs never open a window, and a second call while one is open keeps the first.
            if (!batchProcess && _progress == null)
            {
                _progress = new ProgressWindow(title + " - " + form);
            }
        }

        /// <summary>Closes the progress window.</summary>
        public void stopProgressBar()
        {
            _progress?.Close();
            // Clearing the field lets startProgressBar open a new window, and makes a second call
            // harmless.
            _progress = null;
        }

        #endregion

        /// <summary>
        /// The Portal product's encryption, reached as BRAROZO.Portal.IPD.Core.Encryption.Crypto.
        /// </summary>
        public static class Portal
        {
            /// <summary>IPD.</summary>
            public static class IPD
            {
                /// <summary>Core.</summary>
                public static class Core
                {
                    /// <summary>Encryption.</summary>
                    public static class Encryption
                    {
                        /// <summary>Encrypts with the Portal's XML key.</summary>
                        public static class Crypto
                        {
                            /// <summary>The Portal's XML key.</summary>
                            public static string _xmlKey
                            {
                                // The nesting mirrors the namespace path, so
                                // BRAROZO.Portal.IPD.Core.Encryption.Crypto forwards to the type
                                // of the same name.
                                get { return Brarozo.Portal.IPD.Core.Encryption.Crypto.XmlKey; }
                            }

                            /// <summary>Encrypts the text with the key.</summary>
                            public static byte[] Encrypt(string plainText, string key)
                            {
                                return Brarozo.Portal.IPD.Core.Encryption.Crypto.Encrypt(plainText, key);
                            }
                        }
                    }
                }
            }
        }
    }
}
