// Stand-in for the Companies House XML gateway: the GovTalk message handling over the state file (see Program.cs for the protocol).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace CHXmlGateway
{
    /// <summary>A refusal answered as a GovTalk error.</summary>
    internal sealed class GatewayError : Exception
    {
        public GatewayError(int number, string text) : base(text)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>Answers GovTalk messages from the company register, presenters, submissions and documents of the state file.</summary>
    internal sealed class Gateway
    {
        private static readonly XNamespace Ge = "http://www.govtalk.gov.uk/CM/envelope";

        private static readonly HashSet<string> KnownForms = new HashSet<string>
        {
            "ChangeRegisteredOfficeAddress", "ConfirmationStatement", "CompanyIncorporation", "OfficerAppointment", "OfficerResignation",
            "OfficerChangeDetails", "ChangeAccountingReferenceDate", "ChangeOfName", "ReturnOfAllotmentOfShares", "PSCNotification",
            "PSCChangeDetails", "PSCCessation", "PSCStatementNotification", "ChargeRegistration", "ChargeUpdate", "SAILAddress",
            "RecordsAdministration", "MembersRegister", "AnnualReturn", "Accounts", "ChangeOfLocation", "ApplicationToStrikeOff"
        };

        private static readonly Regex PaperForm = new Regex(@"^(LL)?[A-Z]{2,4}\d{2}\w*$");

        private readonly string _statePath;
        private readonly int _processAfter;
        private readonly XDocument _state;
        private readonly Random _random = new Random();

        public Gateway(string statePath, int processAfter)
        {
            _statePath = statePath;
            _processAfter = processAfter;
            _state = XDocument.Load(statePath);
            foreach (string section in new[] { "Presenters", "Companies", "Submissions", "Documents" })
            {
                if (_state.Root.Element(section) == null)
                {
                    _state.Root.Add(new XElement(section));
                }
            }
        }

        /// <summary>Answers one GovTalk request with a GovTalk response, acknowledgement or error.</summary>
        public string Handle(string text)
        {
            string cls = "", transaction = "", test = "0";
            try
            {
                XDocument message;
                try
                {
                    message = XDocument.Parse(text);
                }
                catch (XmlException e)
                {
                    throw new GatewayError(100, "The message could not be read: " + e.Message);
                }
                if (message.Root.Name != Ge + "GovTalkMessage")
                {
                    throw new GatewayError(100, "The message is not a GovTalkMessage in namespace " + Ge.NamespaceName);
                }
                XElement header = message.Root.Element(Ge + "Header");
                XElement details = header?.Element(Ge + "MessageDetails");
                cls = (string)details?.Element(Ge + "Class") ?? "";
                transaction = (string)details?.Element(Ge + "TransactionID") ?? "";
                test = (string)details?.Element(Ge + "GatewayTest") == "1" ? "1" : "0";
                if ((string)details?.Element(Ge + "Qualifier") != "request")
                {
                    throw new GatewayError(100, "Header/MessageDetails must hold Class and Qualifier 'request'");
                }
                XElement body = message.Root.Element(Ge + "Body")?.Elements().FirstOrDefault();
                XElement presenter = Authenticate(header.Element(Ge + "SenderDetails")?.Element(Ge + "IDAuthentication"), cls == "CompanyDetails");
                bool isTest = test == "1";
                string qualifier = "response";
                XElement reply;
                switch (cls)
                {
                    case "FormSubmission":
                        reply = Submit(presenter, body, isTest);
                        qualifier = "acknowledgement";
                        break;
                    case "GetSubmissionStatus":
                        reply = Status(presenter, body, isTest);
                        break;
                    case "GetStatusAck":
                        reply = Acknowledge(presenter, isTest);
                        break;
                    case "GetDocument":
                        reply = Document(Field(body, "DocRequestKey"));
                        break;
                    case "CompanyDetails":
                        reply = Details(Field(body, "CompanyNumber"), Field(body, "CompanyName"));
                        break;
                    default:
                        throw new GatewayError(101, "Unknown message class '" + cls + "'");
                }
                Console.WriteLine("{0:HH:mm:ss} {1} {2} {3}", DateTime.Now, cls, isTest ? "(test) " + qualifier : qualifier, A(presenter, "id"));
                return Envelope(cls, qualifier, transaction, test, reply, null);
            }
            catch (GatewayError e)
            {
                Console.WriteLine("{0:HH:mm:ss} {1} error {2} {3}", DateTime.Now, cls, e.Number, e.Message);
                return Envelope(cls, "error", transaction, test, null, e);
            }
            finally
            {
                Console.Out.Flush();
            }
        }

        private XElement Authenticate(XElement id, bool optional)
        {
            if (id == null)
            {
                if (optional)
                {
                    return null;
                }
                throw new GatewayError(502, "Authentication failure: no presenter ID and authentication code were given");
            }
            string senderId = (string)id.Element(Ge + "SenderID") ?? "";
            string method = (string)id.Element(Ge + "Authentication")?.Element(Ge + "Method") ?? "";
            string value = (string)id.Element(Ge + "Authentication")?.Element(Ge + "Value") ?? "";
            bool md5 = string.Equals(method, "CHMD5", StringComparison.OrdinalIgnoreCase);
            if (!md5 && !string.Equals(method, "clear", StringComparison.OrdinalIgnoreCase))
            {
                throw new GatewayError(502, "Authentication failure: method '" + method + "' is not supported (CHMD5 or clear)");
            }
            XElement presenter = _state.Root.Element("Presenters").Elements("Presenter").FirstOrDefault(p => Same(A(p, "id"), senderId, md5));
            if (presenter == null)
            {
                throw new GatewayError(502, "Authentication failure: the presenter ID is not known to Companies House");
            }
            if (!Same(A(presenter, "authentication"), value, md5))
            {
                throw new GatewayError(502, "Authentication failure: the presenter authentication code is not valid");
            }
            return presenter;
        }

        private static bool Same(string clear, string given, bool md5)
        {
            if (!md5)
            {
                return clear == given.Trim();
            }
            using (MD5 hash = MD5.Create())
            {
                string hex = string.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes(clear)).Select(b => b.ToString("x2")));
                return string.Equals(hex, given.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        #region Form submission

        private XElement Submit(XElement presenter, XElement body, bool test)
        {
            XElement header = body?.Name.LocalName == "FormSubmission" ? body.Elements().FirstOrDefault(e => e.Name.LocalName == "FormHeader") : null;
            if (header == null)
            {
                throw new GatewayError(100, "The Body must hold a FormSubmission with a FormHeader");
            }
            string number = SubmissionNumber(Field(header, "SubmissionNumber"));
            string form = Field(header, "FormIdentifier");
            string name = Field(header, "CompanyName");
            string companyNumber = RegisterRules.NormaliseNumber(Field(header, "CompanyNumber"));
            if (form.Length == 0 || name.Length == 0)
            {
                throw new GatewayError(100, "FormHeader must hold FormIdentifier and CompanyName");
            }
            if (!IsIncorporation(form))
            {
                XElement company = Company(companyNumber);
                if (company == null)
                {
                    throw new GatewayError(601, "Company number '" + companyNumber + "' is not on the Companies House register");
                }
                if (!string.Equals(A(company, "authenticationCode"), Field(header, "CompanyAuthenticationCode"), StringComparison.OrdinalIgnoreCase))
                {
                    throw new GatewayError(602, "The company authentication code is not valid for company " + companyNumber);
                }
            }
            if (Submissions(presenter).Any(s => A(s, "number") == number))
            {
                throw new GatewayError(603, "Submission number " + number + " has already been used by this presenter");
            }
            DateTime received = DateTime.UtcNow;
            if (!test)
            {
                _state.Root.Element("Submissions").Add(new XElement("Submission",
                    new XAttribute("presenter", A(presenter, "id")), new XAttribute("number", number), new XAttribute("form", form),
                    new XAttribute("company", companyNumber), new XAttribute("name", name),
                    new XAttribute("received", received.ToString("o")), new XAttribute("status", "PENDING"), new XElement(body)));
                Save();
            }
            return new XElement(Ge + "SubmissionReceipt", new XElement(Ge + "SubmissionNumber", number), new XElement(Ge + "CompanyNumber", companyNumber),
                new XElement(Ge + "FormIdentifier", form), new XElement(Ge + "DateReceived", received.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement(Ge + "StatusCode", "PENDING"));
        }

        /// <summary>
        /// This stub settles a submission only when its status is polled and _processAfter seconds
        /// have passed since receipt, judging it against the register in the state file; at
        /// Companies House, examiners process submissions whether or not the presenter polls.
        /// </summary>
        private void Process(XElement s)
        {
            string status = A(s, "status");
            if ((status != "PENDING" && status != "PARKED" && status != "INTERNAL_FAILURE")
                || (DateTime.UtcNow - DateTime.Parse(A(s, "received"), null, DateTimeStyles.RoundtripKind)).TotalSeconds < _processAfter)
            {
                return;
            }
            s.Elements().Where(e => e.Name.LocalName != "FormSubmission").Remove();
            string form = A(s, "form");
            string name = A(s, "name");
            XElement submitted = s.Elements().First();
            if (!KnownForms.Contains(form) && !PaperForm.IsMatch(form))
            {
                Outcome(s, "INTERNAL_FAILURE", "The form type '" + form + "' could not be processed by Companies House. Please try again later.");
                return;
            }
            if (IsIncorporation(form))
            {
                Incorporate(s, submitted, form, name);
                return;
            }
            XElement company = Company(A(s, "company"));
            string newName = Field(submitted, "ProposedCompanyName");
            bool llp = A(company, "type") == "LLP";
            bool llpForm = form.StartsWith("LL") || form.EndsWith("LLP");
            if (company == null)
            {
                Reject(s, "1005", "Company not found", "Company " + A(s, "company") + " is no longer on the register.");
            }
            else if (A(company, "underExamination") == "true")
            {
                Outcome(s, "PARKED", "Referred to an examiner: the records of company " + A(company, "number") + " are under examination. The submission will be processed when the examination is complete.");
            }
            else if (!RegisterRules.NamesMatch(name, A(company, "name")))
            {
                Reject(s, "1001", "Company name does not match the company number",
                    "The name on the form '" + name + "' does not match the name '" + A(company, "name") + "' registered for company " + A(company, "number") + ".");
            }
            else if (PaperForm.IsMatch(form) && llpForm != llp)
            {
                Reject(s, "1003", llp ? "Form cannot be used by a limited liability partnership" : "Form can only be used by a limited liability partnership",
                    "Form " + form + " was filed for company " + A(company, "number") + ", which is of type " + A(company, "type") + ".");
            }
            else if (newName.Length > 0 && NameTaken(newName))
            {
                Reject(s, "1002", "Company name already on the Index of Company Names", "The proposed name '" + newName + "' is already registered.");
            }
            else
            {
                Outcome(s, "ACCEPT", null);
                if (newName.Length > 0)
                {
                    company.SetAttributeValue("name", newName);
                    s.Add(new XElement("ChangeOfName", new XAttribute("docRequestKey", AddDocument("NM", A(company, "number"), newName,
                        "Certificate of Incorporation on Change of Name", "formerly " + name))));
                }
            }
        }

        private void Incorporate(XElement s, XElement submitted, string form, string name)
        {
            XElement formPart = submitted.Elements().FirstOrDefault(e => e.Name.LocalName == "Form");
            string type = Field(formPart, "CompanyType");
            type = type.Length > 0 ? type.ToUpperInvariant() : form.StartsWith("LL") ? "LLP" : "BYSHR";
            string jurisdiction = Field(submitted.Elements().First(e => e.Name.LocalName == "FormHeader"), "CompanyType").ToUpperInvariant();
            string[] suffixes = type == "LLP" ? new[] { " LIMITED LIABILITY PARTNERSHIP" } : type == "PLC" ? new[] { " PUBLIC LIMITED COMPANY" } : new[] { " LIMITED", " CYFYNGEDIG", " CYF" };
            if (NameTaken(name))
            {
                Reject(s, "1002", "Company name already on the Index of Company Names", "The name '" + name + "' is already registered.");
                return;
            }
            if (!suffixes.Any(x => RegisterRules.NormaliseName(name).EndsWith(x)))
            {
                Reject(s, "1004", "Company name does not end with the words its type requires",
                    "A company of type " + type + " must end its name with" + string.Join(" or", suffixes) + " (or its abbreviation).");
                return;
            }
            string prefix = type == "LLP" ? (jurisdiction == "SC" || jurisdiction == "SO" ? "SO" : "OC") : jurisdiction == "SC" || jurisdiction == "NI" ? jurisdiction : "";
            int last = _state.Root.Element("Companies").Elements("Company").Select(c => A(c, "number"))
                .Where(n => n.StartsWith(prefix) && n.Substring(prefix.Length).All(char.IsDigit)).Select(n => int.Parse(n.Substring(prefix.Length))).DefaultIfEmpty(0).Max();
            string number = prefix + (last + 1).ToString(CultureInfo.InvariantCulture).PadLeft(8 - prefix.Length, '0');
            string code = new string(Enumerable.Range(0, 6).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[_random.Next(32)]).ToArray());
            DateTime today = DateTime.Today;
            _state.Root.Element("Companies").Add(new XElement("Company", new XAttribute("number", number), new XAttribute("name", name),
                new XAttribute("authenticationCode", code), new XAttribute("type", type), new XAttribute("jurisdiction", jurisdiction.Length > 0 ? jurisdiction : "EW"),
                new XAttribute("accountingReferenceDate", new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month)).ToString("dd-MM")),
                new XAttribute("incorporationDate", today.ToString("yyyy-MM-dd"))));
            Outcome(s, "ACCEPT", null);
            s.SetAttributeValue("company", number);
            s.Add(new XElement("Incorporation", new XAttribute("date", today.ToString("yyyy-MM-dd")), new XAttribute("authenticationCode", code),
                new XAttribute("docRequestKey", AddDocument("IN", number, name, "Certificate of Incorporation", "company of type " + type))));
        }

        private void Outcome(XElement s, string status, string comment)
        {
            s.SetAttributeValue("status", status);
            if (comment != null)
            {
                s.Add(new XElement("Examiner", new XAttribute("comment", comment)));
            }
        }

        private void Reject(XElement s, string code, string description, string comment)
        {
            int next = (int?)_state.Root.Attribute("nextRejectReference") ?? 1;
            _state.Root.SetAttributeValue("nextRejectReference", next + 1);
            s.SetAttributeValue("rejectReference", "RJ" + next.ToString("D6"));
            s.Add(new XElement("Reject", new XAttribute("code", code), new XAttribute("description", description)));
            Outcome(s, "REJECT", comment);
        }

        private bool NameTaken(string name)
        {
            return _state.Root.Element("Companies").Elements("Company").Any(c => RegisterRules.NamesMatch(A(c, "name"), name));
        }

        private static bool IsIncorporation(string form)
        {
            return form == "CompanyIncorporation" || Regex.IsMatch(form, "^(LL)?IN01");
        }

        #endregion

        #region Status, acknowledgement, documents, company details

        private XElement Status(XElement presenter, XElement body, bool test)
        {
            XElement result = new XElement(Ge + "SubmissionStatus");
            if (test)
            {
                return result;
            }
            List<XElement> mine = Submissions(presenter).ToList();
            mine.ForEach(Process);
            string number = Field(body, "SubmissionNumber");
            string company = RegisterRules.NormaliseNumber(Field(body, "CompanyNumber"));
            IEnumerable<XElement> chosen;
            if (number.Length > 0)
            {
                number = SubmissionNumber(number);
                chosen = mine.Where(s => A(s, "number") == number).ToList();
                if (!chosen.Any())
                {
                    Save();
                    throw new GatewayError(604, "Companies House have no record of submission number " + number + " for this presenter");
                }
            }
            else
            {
                chosen = mine.Where(s => A(s, "status") != A(s, "acknowledged") && (company.Length == 0 || A(s, "company") == company)).Take(20).ToList();
            }
            string telephone = A(_state.Root, "examinerTelephone");
            foreach (XElement s in chosen)
            {
                s.SetAttributeValue("reported", A(s, "status"));
                XElement status = new XElement(Ge + "Status", new XElement(Ge + "SubmissionNumber", A(s, "number")),
                    new XElement(Ge + "StatusCode", A(s, "status")), new XElement(Ge + "CompanyNumber", A(s, "company")));
                if (s.Element("Reject") != null)
                {
                    status.Add(new XElement(Ge + "Rejections", new XElement(Ge + "RejectReference", A(s, "rejectReference")),
                        s.Elements("Reject").Select(r => new XElement(Ge + "Reject", new XElement(Ge + "RejectCode", A(r, "code")), new XElement(Ge + "Description", A(r, "description"))))));
                }
                XElement inc = s.Element("Incorporation");
                if (inc != null)
                {
                    status.Add(new XElement(Ge + "IncorporationDetails", new XElement(Ge + "IncorporationDate", A(inc, "date")),
                        new XElement(Ge + "AuthenticationCode", A(inc, "authenticationCode")), new XElement(Ge + "DocRequestKey", A(inc, "docRequestKey"))));
                }
                if (s.Element("ChangeOfName") != null)
                {
                    status.Add(new XElement(Ge + "ChangeOfNameDetails", new XElement(Ge + "DocRequestKey", A(s.Element("ChangeOfName"), "docRequestKey"))));
                }
                if (s.Element("Examiner") != null)
                {
                    status.Add(new XElement(Ge + "Examiner", new XElement(Ge + "Telephone", telephone), new XElement(Ge + "Comment", A(s.Element("Examiner"), "comment"))));
                }
                result.Add(status);
            }
            Save();
            return result;
        }

        private XElement Acknowledge(XElement presenter, bool test)
        {
            int count = 0;
            foreach (XElement s in Submissions(presenter).Where(s => A(s, "reported").Length > 0 && !test))
            {
                s.SetAttributeValue("acknowledged", A(s, "reported"));
                s.SetAttributeValue("reported", null);
                count++;
            }
            Save();
            return new XElement(Ge + "StatusAck", new XElement(Ge + "Acknowledged", count));
        }

        private XElement Document(string key)
        {
            XElement doc = _state.Root.Element("Documents").Elements("Document").FirstOrDefault(d => key.Length > 0 && A(d, "key") == key);
            if (doc == null)
            {
                throw new GatewayError(605, "No document is held for DocRequestKey '" + key + "'");
            }
            return new XElement(Ge + "Document", new XElement(Ge + "DocumentData", doc.Value), new XElement(Ge + "DocumentID", A(doc, "id")),
                new XElement(Ge + "CompanyNumber", A(doc, "company")), new XElement(Ge + "DocumentDate", A(doc, "date")));
        }

        private XElement Details(string number, string name)
        {
            XElement company = number.Length > 0 ? Company(RegisterRules.NormaliseNumber(number))
                : _state.Root.Element("Companies").Elements("Company").FirstOrDefault(c => name.Length > 0 && RegisterRules.NamesMatch(A(c, "name"), name));
            if (company == null)
            {
                throw new GatewayError(601, "Company not found: " + (number.Length > 0 ? "number '" + number + "'" : "name '" + name + "'"));
            }
            string ard = A(company, "accountingReferenceDate");
            string last = A(company, "lastAccountsMadeUpDate");
            DateTime next = RegisterRules.NextMadeUpDate(ard, last.Length > 0 ? DateTime.Parse(last, CultureInfo.InvariantCulture) : (DateTime?)null,
                DateTime.Parse(A(company, "incorporationDate"), CultureInfo.InvariantCulture));
            return new XElement(Ge + "CompanyDetails", new XElement(Ge + "CompanyName", A(company, "name")), new XElement(Ge + "CompanyNumber", A(company, "number")),
                new XElement(Ge + "CompanyCategory", A(company, "type")), new XElement(Ge + "CompanyStatus", A(company, "underExamination") == "true" ? "Under examination" : "Active"),
                new XElement(Ge + "IncorporationDate", A(company, "incorporationDate")),
                new XElement(Ge + "Accounts", new XElement(Ge + "AccountRefDate", ard), new XElement(Ge + "LastMadeUpDate", last),
                    new XElement(Ge + "NextMadeUpDate", next.ToString("yyyy-MM-dd"))));
        }

        #endregion

        #region State and helpers

        /// <summary>
        /// The certificate is a PDF generated here from the given text, whereas Companies House
        /// returns the certificate it actually issued.
        /// </summary>
        private string AddDocument(string kind, string number, string name, string title, string detail)
        {
            string key = string.Concat(Enumerable.Range(0, 20).Select(i => _random.Next(16).ToString("X")));
            DateTime today = DateTime.Today;
            byte[] pdf = Pdf.Create(title, "Company number " + number, name, detail, "Issued by the Registrar of Companies on " + today.ToString("d MMMM yyyy", CultureInfo.InvariantCulture));
            _state.Root.Element("Documents").Add(new XElement("Document", new XAttribute("key", key), new XAttribute("id", kind + number + "_" + today.ToString("yyyyMMdd")),
                new XAttribute("company", number), new XAttribute("date", today.ToString("yyyy-MM-dd")), Convert.ToBase64String(pdf)));
            return key;
        }

        private XElement Company(string number)
        {
            return _state.Root.Element("Companies").Elements("Company").FirstOrDefault(c => A(c, "number") == number);
        }

        private IEnumerable<XElement> Submissions(XElement presenter)
        {
            return _state.Root.Element("Submissions").Elements("Submission").Where(s => A(s, "presenter") == A(presenter, "id"));
        }

        private static string SubmissionNumber(string value)
        {
            uint number;
            if (!Regex.IsMatch(value, "^[0-9A-Fa-f]{1,6}$") || !uint.TryParse(value, NumberStyles.AllowHexSpecifier, null, out number))
            {
                throw new GatewayError(100, "SubmissionNumber '" + value + "' is not a number of 1 to 6 hexadecimal digits");
            }
            return number.ToString("X6");
        }

        private static string Field(XElement parent, string localName)
        {
            return parent?.Descendants().FirstOrDefault(e => e.Name.LocalName == localName)?.Value.Trim() ?? "";
        }

        private static string A(XElement e, string name)
        {
            return (string)e?.Attribute(name) ?? "";
        }

        private void Save()
        {
            _state.Save(_statePath);
        }

        private static string Envelope(string cls, string qualifier, string transaction, string test, XElement body, GatewayError error)
        {
            XElement details = new XElement(Ge + "GovTalkDetails", new XElement(Ge + "Keys"));
            if (error != null)
            {
                details.Add(new XElement(Ge + "GovTalkErrors", new XElement(Ge + "Error", new XElement(Ge + "RaisedBy", "Gateway"),
                    new XElement(Ge + "Number", error.Number), new XElement(Ge + "Type", "fatal"), new XElement(Ge + "Text", error.Message))));
            }
            XElement message = new XElement(Ge + "GovTalkMessage", new XElement(Ge + "EnvelopeVersion", "1.0"),
                new XElement(Ge + "Header", new XElement(Ge + "MessageDetails", new XElement(Ge + "Class", cls), new XElement(Ge + "Qualifier", qualifier),
                    new XElement(Ge + "TransactionID", transaction), new XElement(Ge + "GatewayTest", test),
                    new XElement(Ge + "GatewayTimestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff")))),
                details, new XElement(Ge + "Body", body));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + message;
        }

        #endregion
    }
}
