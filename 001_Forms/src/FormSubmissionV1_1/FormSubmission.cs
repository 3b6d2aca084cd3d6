using System;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmissionV1_1
{
    public static class FormSubmission
    {
        public static string AttachEincDocs(ref BRAROZO brarozo, string formSubmissionXml) { throw new NotImplementedException(); }
    }
}
