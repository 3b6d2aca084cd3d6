using System;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator
{
    public class MicrosoftWordGenerator
    {
        public MicrosoftWordGenerator(ref BRAROZO brarozo) { }
        public bool GenerateForm(string seedXml, string formDesc, Forms formType, bool a, bool b) { throw new NotImplementedException(); }
        public string getTempFileName() { throw new NotImplementedException(); }
        public void CloseWord() { throw new NotImplementedException(); }
        public void ReleaseBrarozoObject() { throw new NotImplementedException(); }
    }
}
