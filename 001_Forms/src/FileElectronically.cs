using System;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    public class FileElectronically : Form
    {
        public FileElectronically(Forms formType) { }
        public FileElectronically(string xml, bool attachments, Forms formType) { chXML = xml; }
        public string chXML { get; set; }
        public bool hasChanged { get; private set; }
    }
}
