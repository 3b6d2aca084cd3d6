using System;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator
{
    public class WaitForExcel : Form
    {
        public bool Printed() { throw new NotImplementedException(); }
    }
}
