using System;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmissionV2_11
{
    public static class FormSubmission
    {
        public static string AttachEincDocs(ref BRAROZO brarozo, string formSubmissionXml, bool a) { throw new NotImplementedException(); }
        public static string AttachChargesDocs(ref BRAROZO brarozo, string formSubmissionXml, bool a) { throw new NotImplementedException(); }
    }
}
