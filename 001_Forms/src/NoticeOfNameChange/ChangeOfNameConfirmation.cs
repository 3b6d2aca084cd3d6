using System;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.NoticeOfNameChange
{
    public class ChangeOfNameConfirmation : Form
    {
        public ChangeOfNameConfirmation(ref BRAROZO brarozo, Forms formType) { }
    }
}
