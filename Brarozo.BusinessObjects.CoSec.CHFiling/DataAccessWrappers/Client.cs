using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers
{
    /// <summary>
    /// A client of the practice, read from the practice data.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// IsChangeOfNameForm is decided only by membership here, so a new change-of-name form has
        /// to be added to this set.
        /// </summary>
        private static readonly HashSet<Forms> _changeOfNameForms = new HashSet<Forms>
        {
            Forms.NM01_01_2024, Forms.NM01_ECCT, Forms.NM02_01_2024, Forms.NM02_ECCT, Forms.NM03_01_2024, Forms.NM03_ECCT,
            Forms.NM04_01_2024, Forms.NM04_ECCT, Forms.NM05_01_2024, Forms.NM05_ECCT, Forms.NM06, Forms.LLNM01_01_2024,
            Forms.LLNM01_10_15, Forms.chNM01, Forms.ch14, Forms.ch1010, Forms.ch151, Forms.ch2810
        };

        private readonly BRAROZO _owner;
        private readonly string _id;

        internal Client(BRAROZO owner, string id)
        {
            _owner = owner;
            _id = id;
        }

        internal XElement Element
        {
            // The element is looked up in the current tree on every access, so it follows reloads.
            // First throws InvalidOperationException if the client has left the data.
            get { return _owner.Root.Elements("Client").First(c => (string)c.Attribute("id") == _id); }
        }

        /// <summary>The client's internal id.</summary>
        public int BrarozoId()
        {
            return (int)Element.Attribute("brarozoId");
        }

        /// <summary>The client's record type.</summary>
        public int Type()
        {
            return (int)Element.Attribute("type");
        }

        /// <summary>The client's business type (1: company).</summary>
        public int BusinessType()
        {
            return (int)Element.Attribute("businessType");
        }

        /// <summary>The client's code.</summary>
        public string Identifier()
        {
            return _id;
        }

        /// <summary>The company number.</summary>
        public string CompanyNumber()
        {
            return (string)Element.Attribute("companyNumber") ?? "";
        }

        /// <summary>Where the company is registered.</summary>
        public string RegisteredInAsString()
        {
            return (string)Element.Attribute("registeredIn") ?? "";
        }

        /// <summary>Licence check of the client's Company Secretarial registration: nothing here grants it.</summary>
        public bool CheckRegisteredCoSec()
        {
            return false;
        }

        /// <summary>The company type at the date (4: Ltd by shares, 5: Ltd by guarantee; 0 unknown).</summary>
        public int GetCompanyType(DateTime date)
        {
            // This gives 0 when no CompanyType entry starts on or before the date.
            XElement type = AsAt(Element.Elements("CompanyType"), date);
            return type == null ? 0 : (int)type.Attribute("type");
        }

        /// <summary>The client's current name (full: the full business name where there is one).</summary>
        public string Name(bool full)
        {
            return NameAsAt(DateTime.Today, full);
        }

        /// <summary>The client's name at the date.</summary>
        public string NameAsAt(DateTime date)
        {
            return NameAsAt(date, false);
        }

        /// <summary>The client's name at the date (full: the full business name where there is one).</summary>
        public string NameAsAt(DateTime date, bool full)
        {
            // A date before every Name entry falls back to the first entry in the data, and a
            // client with no Name entries gives "".
            XElement name = AsAt(Element.Elements("Name"), date) ?? Element.Elements("Name").FirstOrDefault();
            if (name == null)
            {
                return "";
            }
            // The full name is used only when it is present and not empty.
            return full && !string.IsNullOrEmpty((string)name.Attribute("full")) ? (string)name.Attribute("full") : (string)name.Attribute("name");
        }

        /// <summary>The full business name at the date, or "".</summary>
        public string FullBusinessNameAsAt(DateTime date)
        {
            XElement name = AsAt(Element.Elements("Name"), date);
            // Unlike NameAsAt, this has no fallback, so a date before every entry gives "".
            return name == null ? "" : (string)name.Attribute("full") ?? "";
        }

        /// <summary>Whether the form is a change of name.</summary>
        public bool IsChangeOfNameForm(Forms formType)
        {
            return _changeOfNameForms.Contains(formType);
        }

        /// <summary>Records the date the next confirmation statement is due.</summary>
        public void SetNextCS01Date(DateTime date)
        {
            string id = _id;
            // The client is found again in the tree being changed, because the update works on a
            // fresh read, not on Element.
            _owner.Update(root => root.Elements("Client").First(c => (string)c.Attribute("id") == id).SetAttributeValue("nextCS01Date", PracticeData.Text(date)));
        }

        private static XElement AsAt(IEnumerable<XElement> history, DateTime date)
        {
            // This gives the latest entry whose from date is on or before the date, so an entry
            // starting on the date already applies. OrderBy is stable, so among entries with equal
            // dates the last in document order wins.
            return history.Where(h => PracticeData.Date(h, "from") <= date).OrderBy(h => PracticeData.Date(h, "from")).LastOrDefault();
        }
    }

    /// <summary>
    /// A member of the practice's staff.
    /// </summary>
    public class Staff
    {
        private readonly int _brarozoId;

        internal Staff(int brarozoId)
        {
            _brarozoId = brarozoId;
        }

        /// <summary>The staff member's internal id.</summary>
        public int BrarozoId()
        {
            return _brarozoId;
        }
    }
}
