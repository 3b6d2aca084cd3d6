using System;
using System.Collections.Generic;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.XmlValidation
{
    public class XmlValidator
    {
        public XmlValidator(ref BRAROZO brarozo, string govTalkMessage, bool checkEmail) { }
        public bool changesOccured { get; private set; }
        public string govTalkMessage { get; private set; }
        public List<ValidationError> schemaErrorList { get; } = new List<ValidationError>();
        public void DeleteAttchmentFiles() { throw new NotImplementedException(); }
        public void PopulateGeneratorErrors(List<GeneratorError> errors) { throw new NotImplementedException(); }
        public bool Validate(Forms formType) { throw new NotImplementedException(); }
        public void ValidateFormHeader(Forms formType, ref string govTalkMessage) { throw new NotImplementedException(); }
        public void ValidateFormSchemaOnly(Forms formType) { throw new NotImplementedException(); }
    }

    public class ValidationError
    {
        public enum Severity { ERROR = 1, WARNING }
        public Severity severity { get; set; }
        public string shortDesc { get; set; }
        public List<ValidationErrorDetail> errorDetailslist { get; } = new List<ValidationErrorDetail>();
    }

    public class ValidationErrorDetail
    {
        public int LineNo { get; set; }
        public string errorMessage { get; set; }
    }
}
