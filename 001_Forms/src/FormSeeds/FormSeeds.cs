using System;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSeeds
{
    public class FormSeeds
    {
        public string GetFormSeed(string xml, Forms formType, ref BRAROZO brarozo, SoftwarePackage package) { throw new NotImplementedException(); }
    }
}
