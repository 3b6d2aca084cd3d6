using System;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSeeds.FormClasses
{
    public class CHF288a
    {
        public static string CheckForUnsetCorporateRep(ref BRAROZO brarozo, string formSubmissionXml) { throw new NotImplementedException(); }
    }
}
