using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmissionV1_1
{
    /// <summary>
    /// The documents sent with a form submission of schema version 1.1: as <see cref="FormSubmissionV2_11.FormSubmission"/>,
    /// except that every document the form names is required.
    /// </summary>
    public static class FormSubmission
    {
        /// <summary>Attaches the documents the form names; a missing one stops the filing.</summary>
        public static string AttachEincDocs(ref BRAROZO brarozo, string formSubmissionXml)
        {
            // Always required: a missing file leaves its Attachment in place, and no warning is
            // logged.
            return FormSubmissionV2_11.FormSubmission.Attach(formSubmissionXml, true);
        }
    }
}
