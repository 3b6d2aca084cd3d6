using System;
using System.Linq;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers
{
    /// <summary>
    /// A client event (a change a form reports), read from and written to the practice data.
    /// </summary>
    public class ClientEvent
    {
        /// <summary>
        /// Only the ids are held; every read looks the event up again, so it sees the data as it is
        /// at that moment.
        /// </summary>
        private readonly BRAROZO _owner;
        private readonly string _clientID;
        private readonly int _eventID;

        internal ClientEvent(BRAROZO owner, string clientID, int eventID)
        {
            _owner = owner;
            _clientID = clientID;
            _eventID = eventID;
        }

        /// <summary>
        /// Found afresh on each access from the owner's root. Throws InvalidOperationException when
        /// the client or the event is no longer there.
        /// </summary>
        internal XElement Element
        {
            get { return Find(_owner.Root); }
        }

        /// <summary>The form's recorded details (the body of the form), or null.</summary>
        internal XElement FormDetails
        {
            get { return Element.Element("Form"); }
        }

        /// <summary>The event's internal id.</summary>
        public int BrarozoId()
        {
            // The non-nullable cast throws ArgumentNullException when brarozoId is missing.
            return (int)Element.Attribute("brarozoId");
        }

        /// <summary>The id of the event's client (see <see cref="BRAROZO.GetClient"/>).</summary>
        public string Client()
        {
            return _clientID;
        }

        /// <summary>The date of the event.</summary>
        public DateTime DateOccurred()
        {
            return PracticeData.Date(Element, "date");
        }

        /// <summary>The form is filed on paper.</summary>
        public bool PaperStatus()
        {
            // A missing attribute reads as false.
            return (bool?)Element.Attribute("paper") ?? false;
        }

        /// <summary>The register of members is kept in computer format.</summary>
        public bool RegisterMembersComputerFormat()
        {
            return (bool?)Element.Attribute("registerMembersComputerFormat") ?? false;
        }

        /// <summary>The register of debenture holders is kept in computer format.</summary>
        public bool RegisterDebenturesComputerFormat()
        {
            return (bool?)Element.Attribute("registerDebenturesComputerFormat") ?? false;
        }

        /// <summary>The company's name before a change of name.</summary>
        public string GetOldNameFromEvent()
        {
            return (string)Element.Attribute("oldName") ?? "";
        }

        /// <summary>The charge the event reports.</summary>
        public CSCharge CSCharge()
        {
            // A missing chargeCreated gives BRAROZO.ZeroDate, not an exception.
            return new CSCharge(PracticeData.Date(Element, "chargeCreated"));
        }

        /// <summary>The accounting period the event reports.</summary>
        public AccountingPeriod AccountingPeriod()
        {
            return new AccountingPeriod(PracticeData.Date(Element, "periodStart"), PracticeData.Date(Element, "periodEnd"));
        }

        /// <summary>The change of accounting reference date the event reports.</summary>
        public AccountingPeriodChange AccountingPeriodChange()
        {
            return new AccountingPeriodChange(PracticeData.Date(Element, "endDateBefore"));
        }

        /// <summary>Marks the form printed, adding the delta to its lifetime print count.</summary>
        public void FormHasBeenPrinted(short lifetimeDelta, string formDesc)
        {
            // The event is found again in the root the update is given, so the change lands on the
            // data being saved rather than on an earlier read.
            _owner.Update(root =>
            {
                XElement ev = Find(root);
                // Each Printed keeps a running total: the last one's lifetime plus the delta,
                // starting from 0. For example, a last lifetime of 3 and a delta of 2 give 5.
                short lifetime = (short)(((short?)ev.Elements("Printed").LastOrDefault()?.Attribute("lifetime") ?? 0) + lifetimeDelta);
                XElement printed = new XElement("Printed", new XAttribute("date", PracticeData.Text(DateTime.Today)), new XAttribute("formDesc", formDesc ?? ""), new XAttribute("lifetime", lifetime));
                // Keeps Printed entries together: after the last Printed, else straight after
                // Form, else first in the event.
                XElement after = ev.Elements("Printed").LastOrDefault() ?? ev.Element("Form");
                if (after != null)
                {
                    after.AddAfterSelf(printed);
                }
                else
                {
                    ev.AddFirst(printed);
                }
            });
        }

        /// <summary>Marks the form e-filed under the submission number and records the submission.</summary>
        public void FormHasBeenEFiled(uint submissionNumber, bool paperOnlyChangeOfName, bool paperOnlyProofOfDeath, bool recordSubmission)
        {
            _owner.Update(root =>
            {
                XElement ev = Find(root);
                // EFiled is added at the end of the event, after any Printed entries.
                ev.Add(new XElement("EFiled", new XAttribute("submissionNumber", submissionNumber), new XAttribute("date", PracticeData.Text(DateTime.Today)),
                    new XAttribute("paperOnlyChangeOfName", paperOnlyChangeOfName), new XAttribute("paperOnlyProofOfDeath", paperOnlyProofOfDeath)));
                if (recordSubmission)
                {
                    // The Submission goes after the last Submission, or after the last Client when
                    // there is none, so submissions stay grouped at the root. The status is
                    // written as the enum's number.
                    XElement submission = new XElement("Submission", new XAttribute("number", submissionNumber), new XAttribute("clientId", _clientID),
                        new XAttribute("eventId", _eventID), new XAttribute("formDesc", (string)ev.Attribute("formDesc")),
                        new XAttribute("date", PracticeData.Text(DateTime.Today)), new XAttribute("status", (short)EfileStatus.AWAITING_PROCESSING));
                    (root.Elements("Submission").LastOrDefault() ?? root.Elements("Client").Last()).AddAfterSelf(submission);
                }
            });
        }

        /// <summary>
        /// Client ids match case-sensitively. First throws InvalidOperationException on no match,
        /// and the int cast throws on an Event without an id.
        /// </summary>
        private XElement Find(XElement root)
        {
            XElement client = root.Elements("Client").First(c => (string)c.Attribute("id") == _clientID);
            return client.Elements("Event").First(e => (int)e.Attribute("id") == _eventID);
        }
    }

    /// <summary>
    /// A charge over the company's assets.
    /// </summary>
    public class CSCharge
    {
        private readonly DateTime _created;

        internal CSCharge(DateTime created)
        {
            _created = created;
        }

        /// <summary>The date the charge was created.</summary>
        public DateTime CreationDate()
        {
            return _created;
        }
    }

    /// <summary>
    /// An accounting period.
    /// </summary>
    public class AccountingPeriod
    {
        internal AccountingPeriod(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        internal DateTime Start { get; }

        internal DateTime End { get; }
    }

    /// <summary>
    /// A change of accounting reference date.
    /// </summary>
    public class AccountingPeriodChange
    {
        private readonly DateTime _endDateBefore;

        internal AccountingPeriodChange(DateTime endDateBefore)
        {
            _endDateBefore = endDateBefore;
        }

        /// <summary>The period end date before the change.</summary>
        public DateTime EndDateBefore()
        {
            return _endDateBefore;
        }
    }
}
