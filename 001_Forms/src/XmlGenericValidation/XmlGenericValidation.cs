using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation
{
    public static class XmlGenericValidation
    {
        public static BRAROZO brarozoDao { get; set; }
        public static List<ValidationResult> ValidationResults { get; } = new List<ValidationResult>();
        public static void AddExternalValidationResult(ValidationResult result) { throw new NotImplementedException(); }
        public static void DoValidation(ref string govTalkMessage, string formName, Forms formType) { throw new NotImplementedException(); }
        public static DialogResult OutputToLog(Forms formType) { throw new NotImplementedException(); }
        public static DialogResult ShowDialog(Forms formType) { throw new NotImplementedException(); }
    }

    public class ValidationResult
    {
        public enum ResultCategory { Success = 1, Fail }
        public enum Category { Schema = 1, Rule0, Rule1 }
        public ResultCategory Result { get; set; }
        public Category ValidationCategory { get; set; }
        public string ValidationLongResultText { get; set; }
        public string ValidationShortResultText { get; set; }
    }
}
