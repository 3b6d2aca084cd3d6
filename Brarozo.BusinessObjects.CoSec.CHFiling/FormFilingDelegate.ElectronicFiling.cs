/*
 * Prepares, validates, submits and tracks an electronic company filing held in formSubmissionXml.
 * ProcessElectronicVersion drives the main path: it attaches documents by form type, stamps a new
 * submission number and package reference into the XML, wraps it in a GovTalk envelope, validates
 * it by one of two routes, and submits through XmlGateway unless validation produced Cancel.
 * validatePreSubmission and CHOSValidation are gate checks driven by auditEventStatus and
 * EFileStatus, and UpdateSubmissionStatus polls a prior submission and may overwrite EFileStatus.
 * All methods share fields of this partial class, so SetSessionNumber must run before
 * SetSessionNumberInXML and GenerateXmlSaveFullFilepath read formSubmissionNumber.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Brarozo.App.CHOS.XMLGenerator;
using Brarozo.App.Reporting.PDF.Generator.Helper_Classes;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.ElectronicSubmission;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSeeds.FormClasses;
using Brarozo.BusinessObjects.CoSec.CHFiling.GovTalkMessage;
using Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation;
using Brarozo.BusinessObjects.CoSec.CHFiling.XmlValidation;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Class used to outout forms
    /// </summary>
    public partial class FormFilingDelegate
    {
        /// <summary>
        /// Turns a GeneratorError into a ValidationResult so it can sit in the same results list as
        /// rule and schema findings. Result is set to Fail whatever the severity, and both message
        /// texts are copied across unchanged.
        /// </summary>
        private XmlGenericValidation.ValidationResult GeneratorErrorConverter(GeneratorError genErr)
        {
            ValidationResult res = new ValidationResult()
            {
                Result = ValidationResult.ResultCategory.Fail,
                ValidationLongResultText = genErr.LongMsg,
                ValidationShortResultText = genErr.ShortMsg
            };

            // CHECK_REQD maps to Rule1 and ERROR maps to Rule0. Any other severity leaves
            // ValidationCategory at its default value.
            switch (genErr.Severity)
            {
                case ErrorSeverity.CHECK_REQD:
                    res.ValidationCategory = ValidationResult.Category.Rule1;
                    break;
                case ErrorSeverity.ERROR:
                    res.ValidationCategory = ValidationResult.Category.Rule0;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Polls the gateway for the status of the submission numbered _submissionNumber.
        /// EFileStatus is overwritten only when the poll reports an update, and the returned flag
        /// tells the caller whether EFileStatus now holds a fresh value.
        /// </summary>
        private bool UpdateSubmissionStatus()
        {
            GovTalkMessageGenerator gtMsgGen = new GovTalkMessageGenerator(callingApplication == SoftwarePackage.CompS);
            // initCHInfo runs before the presenter ID, authentication and email are read from the
            // generator and copied into the poller below.
            gtMsgGen.initCHInfo(ref _brarozoObj);

            FormStatusPolling statusPolling = new FormStatusPolling(brarozoObj);
            statusPolling.presenterID = gtMsgGen.presenterID;
            statusPolling.presenterAuthentication = gtMsgGen.presenterAuthentication;
            statusPolling.presenterResponseAddr = gtMsgGen.presenterEmail;
            statusPolling.SubmissionNumber = _submissionNumber;
            statusPolling.gatewayAccess = brarozoObj.gatewayAccess;
            statusPolling.programsDirectory = brarozoObj.programsDirectory;
            statusPolling.databaseDirectory = brarozoObj.databaseDirectory;

            _logger.Info(string.Format("UpdateSubmissionStatus: Before GetSubmissionStatus: SubmissionNumber {0}, programsDirectory {1}, databaseDirectory {2}", statusPolling.SubmissionNumber, statusPolling.programsDirectory, statusPolling.databaseDirectory));
            statusPolling.GetSubmissionStatus();
            _logger.Info(string.Format("UpdateSubmissionStatus: After GetSubmissionStatus: updateOccured {0}", statusPolling.updateOccured));

            if (statusPolling.updateOccured)
            {
                EFileStatus = statusPolling.EFileStatus;
            }

            return statusPolling.updateOccured;
        }


        #region EFile V1.1

        /// <summary>
        /// Returns OKClicked, which only SubmitToGateway sets through its ref argument. It stays
        /// false when validation cancels the submission. submissionManuallyEdited matters only on
        /// the Forms2006 validation route, where it discards generator errors.
        /// </summary>
        private bool ProcessElectronicVersion(bool submissionManuallyEdited = false)
        {
            bool OKClicked = false;
            brarozoObj.DisplayStatusMessage("Processing Efile");
            brarozoObj.stopProgressBar();
            brarozoObj.StatusMessage("");

            // Attachments are merged into formSubmissionXml first, so the envelope built below
            // already carries them.
            PreSubmissionProcessing();

            GovTalkMessageGenerator gtMsgGen = new GovTalkMessageGenerator(callingApplication == SoftwarePackage.CompS);
            gtMsgGen.initCHInfo(ref _brarozoObj);
            gtMsgGen.InitTransactionID(_brarozoObj);
            // The order matters here. The new number is stored, then written into the
            // SubmissionNumber node, then the package reference is set, and only after that is
            // formSubmissionXml wrapped at the next step. Reordering would send stale values.
            uint newSubmissionNumber = brarozoObj.GetNewSubmissionNumber();
            SetSessionNumber(newSubmissionNumber);
            SetSessionNumberInXML();
            SetSoftwarePackageReference();

            string govTalkMessage = gtMsgGen.GenerateGovTalkMessage(formSubmissionXml, brarozoObj.gatewayAccess, BetaGatewayAccess);

            // On the Testing gateway the envelope is also written to the working directory. The
            // delete attempt at the end of the method runs on every path.
            if (brarozoObj.gatewayAccess == GatewayAccess.Testing)
            {
                File.WriteAllText("govTalkMsg.xml", govTalkMessage);
            }
            brarozoObj.DisplayStatusMessage("Validating Efile");

            // The gateway object starts with the unvalidated message. Each validation branch below
            // may replace xmlGen.govTalkMessage with an amended text.
            XmlGateway xmlGen = new XmlGateway(ref _brarozoObj, gtMsgGen.govTalkURL, govTalkMessage, true, true, true);

            //IND-139355
            string saveFilepath = GenerateXmlSaveFullFilepath(gtMsgGen.presenterID);

            // result stays None unless validation sets it. Any value other than Cancel lets the
            // submission go ahead.
            DialogResult result = DialogResult.None;
            bool isV2_5_6 = false;
            // The flag becomes true when formType's name also parses as a Forms2006 member.
            // Enum.Parse throws otherwise, the catch swallows it, and the older XmlValidator route
            // is used instead.
            try
            {
                Forms2006 tmpFormType =
                    (Forms2006)Enum.Parse(typeof(Forms2006), formType.ToString());
                isV2_5_6 = true;
            }
            catch (Exception)
            {
            }

            if (!isV2_5_6)
            {
                // On this route the generator errors are handed to the validator. A failed
                // Validate cancels the submission, and any edits the validator made are passed on
                // to the gateway.
                XmlValidator validator = new XmlValidator(ref _brarozoObj, govTalkMessage, callingApplication == SoftwarePackage.BRAROZO);
                validator.PopulateGeneratorErrors(_generatorErrors);
                if (!validator.Validate(formType))
                {
                    result = DialogResult.Cancel;
                }
                if (validator.changesOccured)
                    xmlGen.govTalkMessage = validator.govTalkMessage;
            }
            else
            {
                // decl-22286 - Even it the unit is not part of resource file, because it is using the new schema, 
                //              Email format cannot be checked by schema now
                XmlValidator validator = new XmlValidator(ref _brarozoObj, govTalkMessage, false);
                // Both ValidateFormHeader and DoValidation can rewrite govTalkMessage through ref.
                // The gateway therefore receives the text only after both have run.
                validator.ValidateFormHeader(formType, ref govTalkMessage);

                // The static data access object is set for this validation block and reset to null
                // once the dialog or log step has finished.
                XmlGenericValidation.XmlGenericValidation.brarozoDao = brarozoObj;
                XmlGenericValidation.XmlGenericValidation.DoValidation(ref govTalkMessage, formType.ToString(), formType);
                xmlGen.govTalkMessage = govTalkMessage;

                // decl-16546
                if (formType != Forms.ANNUAL_RETURN_EXEMPT_FROM_APPOINTING_AUDITORS)
                {
                    validator.ValidateFormSchemaOnly(formType);
                }

                // The flag is raised by the first Fail among results gathered so far. Schema and
                // generator results are added after this scan, so they are handled separately in
                // the check further down.
                bool RaiseValidationMessage = false;
                foreach (var vr in XmlGenericValidation.XmlGenericValidation.ValidationResults)
                {
                    if (vr.Result == XmlGenericValidation.ValidationResult.ResultCategory.Fail)
                    {
                        RaiseValidationMessage = true;
                        break;
                    }
                }

                //CaseId - 2805
                foreach (ValidationError schemaError in validator.schemaErrorList)
                {
                    // Each schema error becomes one result. ERROR severity gives Fail in the
                    // Schema category, and any other severity gives Success in the Rule1 category.
                    XmlGenericValidation.ValidationResult result2;
                    result2 = new XmlGenericValidation.ValidationResult();
                    if (schemaError.severity == ValidationError.Severity.ERROR)
                    {
                        result2.Result = XmlGenericValidation.ValidationResult.ResultCategory.Fail;
                        result2.ValidationCategory = Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation.ValidationResult.Category.Schema;
                    }
                    else
                    {
                        result2.Result = XmlGenericValidation.ValidationResult.ResultCategory.Success;
                        result2.ValidationCategory = Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation.ValidationResult.Category.Rule1;
                    }

                    foreach (ValidationErrorDetail detail in schemaError.errorDetailslist)
                    {
                        result2.ValidationLongResultText = result2.ValidationLongResultText +
                                                           "Line " + detail.LineNo + ": " + detail.errorMessage + "\r\n";
                    }

                    result2.ValidationShortResultText = schemaError.shortDesc;

                    XmlGenericValidation.XmlGenericValidation.AddExternalValidationResult(result2);
                }

                // After a manual edit, generator errors are dropped. They are then neither
                // reported nor counted toward raising the dialog.
                if (submissionManuallyEdited)
                {
                    _generatorErrors.Clear();
                }
                RaiseValidationMessage |= _generatorErrors.Count > 0;
                foreach (GeneratorError gme in _generatorErrors)
                {
                    XmlGenericValidation.XmlGenericValidation.AddExternalValidationResult(GeneratorErrorConverter(gme));
                }


                // Any schema entry, including non-error severities, or any failure shows the
                // results. Interactive runs show a dialog and batch runs write to the log, and the
                // returned value decides submission, where only Cancel stops it.
                if (validator.schemaErrorList.Count > 0 | RaiseValidationMessage)
                {
                    if (!brarozoObj.batchProcess)
                    {
                        result = XmlGenericValidation.XmlGenericValidation.ShowDialog(formType);
                    }
                    else
                    {
                        result = XmlGenericValidation.XmlGenericValidation.OutputToLog(formType);
                    }
                }

                XmlGenericValidation.XmlGenericValidation.brarozoDao = null;
            }

            if (result != DialogResult.Cancel)
            {
                if (brarozoObj.batchProcess)
                {
                    brarozoObj.StatusMessage("Submitting form to Companies House Gateway");
                }
                else
                {
                    brarozoObj.StatusMessage("Generating Efile for Companies House form " + formDesc.ToUpper() + " : Submitting form to Companies House Gateway...");
                }

                // On a successful submit, the event is marked as e-filed under
                // newSubmissionNumber, with both paper-only reason flags false.
                if (xmlGen.SubmitToGateway(saveFilepath, ref OKClicked))
                {
                    bool isXMLEFilingForPaperOnlyReasonChangeOfName = false;

                    bool isXMLEFilingForPaperOnlyReasonProofOfDeath = false;

                    brarozoObj.ClientEvent.FormHasBeenEFiled(newSubmissionNumber, isXMLEFilingForPaperOnlyReasonChangeOfName, isXMLEFilingForPaperOnlyReasonProofOfDeath, true);

                    ClientReference clientRef = null;
                    // clientRef is built only when a client is loaded.
                    if (brarozoObj.Client != null)
                    {
                        clientRef = new ClientReference((byte)brarozoObj.Client.Type(), brarozoObj.Client.BrarozoId());
                    }

                    // For CS01 forms, the next CS01 date is the event date plus one year plus 14
                    // days. For example, an event on day 10 of a month gives day 24 of that month
                    // a year later.
                    if (CS01FormNumbers.Contains(formType))
                    {
                        if (clientRef != null)
                        {
                            // The event is recorded only when clientRef exists.
                            paeh_simple_event_ex2(3006, clientRef.ClientType, clientRef.InternalClientId, eventID, false);
                        }

                        brarozoObj.Client.SetNextCS01Date(brarozoObj.ClientEvent.DateOccurred().AddYears(1).AddDays(14));
                    }
                }
            }

            try
            {
                // File.Delete raises no error when the file is absent, and any other failure is
                // swallowed, so cleanup never stops the method from returning.
                File.Delete("govTalkMsg.xml");
            }
            catch (Exception)
            {
            }

            return OKClicked;
        }
        #endregion EFile V1.1

        /// <summary>
        /// For Act2006 forms only, swaps the gateway host name in both the schema locations inside
        /// the message and the generator's URL for the alternate host. Other form versions are left
        /// unchanged.
        /// </summary>
        private void SetTestServiceURLS(ref string govTalkMessage, GovTalkMessageGenerator gtMsgGen)
        {
            if (brarozoObj.GetFormVersion() == FormsAct.Act2006)
            {
                govTalkMessage = govTalkMessage.Replace("xmlgw.companieshouse.gov.uk/v2-1/schema/", "xml09gw.companieshouse.gov.uk/v2-1/schema/");
                gtMsgGen.govTalkURL = gtMsgGen.govTalkURL.Replace("xmlgw.companieshouse.gov.uk", "xml09gw.companieshouse.gov.uk");
            }
        }

        #region EFile V2.8

        private void PreSubmissionProcessing()
        {

            // Chooses the helper that rewrites formSubmissionXml before submission. SH01 uses the
            // V1_1 attachment helper, the AD01 to AD04 variants and the
            // SH08/SH09/SH14/PUC3/PUC4/CH26 group use the V2_11 helper with differing flags, AD05
            // checks corporate representatives, and PSC forms and AM07 attach charges documents.
            // Any other form passes through unchanged.
            switch (formType)
            {
                case Forms.SH01:
                    formSubmissionXml = FormSubmissionV1_1.FormSubmission.AttachEincDocs(ref _brarozoObj, formSubmissionXml);
                    break;
                case Forms.AD01:
                case Forms.AD01_2020:
                case Forms.AD02:
                case Forms.AD02_2018:
                case Forms.AD03:
                case Forms.AD03_2018:
                case Forms.AD04:
                case Forms.AD04_2018:
                    formSubmissionXml = FormSubmissionV2_11.FormSubmission.AttachEincDocs(ref _brarozoObj, formSubmissionXml, false);
                    break;
                case Forms.SH08:
                case Forms.SH09:
                case Forms.SH14:
                case Forms.PUC3:
                case Forms.PUC4:
                case Forms.CH26:
                    formSubmissionXml = FormSubmissionV2_11.FormSubmission.AttachEincDocs(ref _brarozoObj, formSubmissionXml, true);
                    break;
                case Forms.AD05:
                    formSubmissionXml = CHF288a.CheckForUnsetCorporateRep(ref _brarozoObj, formSubmissionXml);
                    break;
                case Forms.PSC01_2016:
                case Forms.PSC02_2016:
                case Forms.PSC03_2016:
                case Forms.PSC04_2016:
                case Forms.PSC05_2016:
                case Forms.PSC07_2016:
                case Forms.PSC08_2016:
                case Forms.AM07:
                    formSubmissionXml = FormSubmissionV2_11.FormSubmission.AttachChargesDocs(ref _brarozoObj, formSubmissionXml, false);
                    break;

            }
        }

        #endregion


        /// <summary>
        /// Builds the seed from printedDocXml when it is non-empty, and from formSubmissionXml
        /// otherwise.
        /// </summary>
        private string GenerateSeedXml()
        {
            string saveXml = "";
            FormSeeds.FormSeeds formSeed = new FormSeeds.FormSeeds();

            if (!string.IsNullOrEmpty(printedDocXml))
            {
                saveXml = formSeed.GetFormSeed(printedDocXml, formType, ref _brarozoObj, callingApplication);
            }
            else
            {
                saveXml = formSeed.GetFormSeed(formSubmissionXml, formType, ref _brarozoObj, callingApplication);
            }

            return saveXml;
        }

        /// <summary>
        /// User responses to messages that require replies are processed here (the user responses are stored in member attributes which must not be altered before the required use)
        /// </summary>
        private bool validatePreSubmission()
        {
            // A non-zero checkDate that PreventOldFormEfile rejects stops the process before any
            // prompt appears.
            if (checkDate != BRAROZO.ZeroDate && brarozoObj.PreventOldFormEfile(_formDescription, checkDate)) return false;

            bool EfilingApproved = true;
            string promptMessage = "";
            // Statuses other than the three listed leave promptMessage empty. A pending form whose
            // event is on paper returns true at once, without prompting or polling.
            switch (this.auditEventStatus)
            {
                case AuditEventStatus.CH_ACCEPTED:
                    promptMessage = "The document for {0} dated {1} has already been filed to Companies House and is marked as accepted.";
                    break;
                case AuditEventStatus.PENDING_CH:
                case AuditEventStatus.PENDING_RETRY:
                    if (!brarozoObj.ClientEvent.PaperStatus())
                        promptMessage = "The document for {0} dated {1} has already been filed to Companies House and is currently being processed.\n\nResubmitting the document at this time may result in a rejection from Companies House therefore it is recommended that the latest status is obtained from Companies House.\n\nPoll for latest status of form?";
                    else
                        return true;
                    break;
            }

            string title = "Company Secretarial Forms";
            MessageBoxButtons currentButtons = MessageBoxButtons.YesNo;
            // The response defaults to Yes, so an empty prompt or batch mode leaves approval true.
            // In batch mode no polling happens at all.
            DialogResult msgResponse = DialogResult.Yes;

            if (!brarozoObj.batchProcess)
            {
                /// Message 1
                /// if *EFilingStatus* is VALUE(Accepted)
                /// else
                /// if *EFilingStatus* is VALUE(Pending CH) OR VALUE(Pending retry)
                if (promptMessage.Length > 0)
                {
                    promptMessage = string.Format(promptMessage, brarozoObj.Client.Name(true), brarozoObj.ClientEvent.DateOccurred().ToShortDateString());

                    // The accepted case shows only an OK button, so the response is OK rather than
                    // Yes and approval ends false. Pending cases ask Yes/No with No as the
                    // default.
                    if (auditEventStatus == AuditEventStatus.CH_ACCEPTED)
                        msgResponse = MessageBox.Show(promptMessage, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    else
                        msgResponse = MessageBox.Show(promptMessage, title, currentButtons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                }

                EfilingApproved = (msgResponse == DialogResult.Yes);
                if (EfilingApproved)
                {
                    /// Message 2
                    /// *MessageDateAndTime*
                    if (auditEventStatus == AuditEventStatus.PENDING_RETRY || auditEventStatus == AuditEventStatus.PENDING_CH)
                    {
                        if (UpdateSubmissionStatus())
                        {
                            switch (EFileStatus)
                            {
                                case EfileStatus.ACCEPTED:
                                    promptMessage = "The status of the document for {0} dated {1} is marked as accepted.\n\nProcessing electronic submission is abandoned.";
                                    if (formType == Forms.ANNUAL_RETURN_EXEMPT_FROM_APPOINTING_AUDITORS)
                                        promptMessage += "\n\nNB: Companies House do not permit amendments to accounts to be filed electronically.";
                                    break;

                                // >>>> Reset the client event # to force resubmission to Companies House
                                case EfileStatus.REJECTED:
                                    brarozoObj.InputEfileResponse(formSubmissionNumber, '1');
                                    promptMessage = "The status of the document for {0} dated {1} is marked as rejected.\n\nContinue processing electronic document submission?";
                                    break;

                                case EfileStatus.AWAITING_PROCESSING:
                                case EfileStatus.BEING_PROCESSED:
                                    promptMessage = "The status of the document for {0} dated {1} remains unchanged and shows the document is still being processed.\n\nResubmitting the document at this time may result in a duplicate document rejection from Companies House therefore it is recommended the status is checked at a later time.\n\nProcessing electronic submission is abandoned";
                                    break;

                                // Both of these cases keep the prompt text set before polling,
                                // which is shown again below with an OK button.
                                case EfileStatus.CH_SERVICE_UNAVAILABLE:
                                    break;

                                case EfileStatus.NO_UPDATE:
                                    break;
                            }

                            if (EFileStatus != EfileStatus.NO_UPDATE)
                            {
                                promptMessage = string.Format(promptMessage, brarozoObj.Client.Name(true), brarozoObj.ClientEvent.DateOccurred().ToShortDateString());
                            }
                        }
                        else
                        {
                            /// Message 3
                            promptMessage = "The status of the last submission of this document cannot be determined at this time. It is recommended that the status is checked at a later time.\n\nProcessing electronic submission is abandoned";
                        }

                        // Only REJECTED offers Yes/No, so every other outcome ends with OK and
                        // approval false. A rejected form proceeds only if the user answers Yes.
                        if (promptMessage.Length > 0)
                        {
                            if (EFileStatus == EfileStatus.REJECTED)
                            {
                                msgResponse = MessageBox.Show(promptMessage, title, currentButtons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                            }
                            else
                            {
                                msgResponse = MessageBox.Show(promptMessage, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            }
                        }

                        EfilingApproved = (msgResponse == DialogResult.Yes);
                    }
                }
            }
            return EfilingApproved;
        }

        /// <summary>
        /// Stores the number as given and also as uppercase hex left-padded with zeros to 6
        /// characters. For example, 255 gives "0000FF". Values above 0xFFFFFF yield longer strings,
        /// because PadLeft never truncates.
        /// </summary>
        public void SetSessionNumber(uint submissionNum)
        {
            _submissionNumber = submissionNum;
            formSubmissionNumber = submissionNum.ToString("X").PadLeft(6, '0');
        }

        /// <summary>
        /// The updated XML is kept only when UpdateXmlNode returns a non-empty string. Otherwise
        /// formSubmissionXml stays as it was.
        /// </summary>
        private void SetSessionNumberInXML()
        {
            string updatedFormSubmissionXml = "";
            updatedFormSubmissionXml = FilingCore.Common.UpdateXmlNode(formSubmissionXml, "SubmissionNumber", formSubmissionNumber);
            if (!String.IsNullOrEmpty(updatedFormSubmissionXml))
                formSubmissionXml = updatedFormSubmissionXml;
        }

        /// <summary>
        /// Writes the calling application's package code into the PackageReference node. PDC and
        /// any unlisted caller get an empty value, and the same non-empty guard as the submission
        /// number applies.
        /// </summary>
        private void SetSoftwarePackageReference()
        {
            string SoftwarePackReference = "";
            switch (callingApplication)
            {
                case SoftwarePackage.BRAROZO:
                {
                    SoftwarePackReference = "0012";
                    break;
                }
                case SoftwarePackage.IRISAS:
                {
                    SoftwarePackReference = "0951";
                    break;
                }
                case SoftwarePackage.CompS:
                {
                    SoftwarePackReference = "1081";
                    break;
                }
                case SoftwarePackage.PDC:
                {
                    SoftwarePackReference = "";
                    break;
                }
            }

            string updatedFormSubmissionXml = FilingCore.Common.UpdateXmlNode(formSubmissionXml, "PackageReference", SoftwarePackReference);
            if (!String.IsNullOrEmpty(updatedFormSubmissionXml))
                formSubmissionXml = updatedFormSubmissionXml;
        }

        /// <summary>
        /// Both patterns are literal and include the leading space, so removing an attribute leaves
        /// no double space behind. Other attributes are untouched.
        /// </summary>
        private void Remove363aAttributes()
        {
            Regex patternShcFalse = new Regex(" shc=\"false\"");
            Regex patternShcTrue = new Regex(" shc=\"true\"");

            formSubmissionXml = patternShcFalse.Replace(formSubmissionXml, "");
            formSubmissionXml = patternShcTrue.Replace(formSubmissionXml, "");
        }

        /// <summary>
        /// Plain concatenation, so logDirectory must end with a path separator. For example,
        /// "logs\" with presenter "P1" and number "0000FF" gives "logs\P1_FORMSUBMISSION_0000FF".
        /// </summary>
        private string GenerateXmlSaveFullFilepath(string presenterID)
        {
            return brarozoObj.logDirectory + presenterID + "_FORMSUBMISSION_" + formSubmissionNumber;
        }

        /// <summary>
        /// Creates a validator over the current formSubmissionXml only to call its attachment
        /// deletion.
        /// </summary>
        private void DeleteAttachmentFiles()
        {
            XmlValidator validator = new XmlValidator(ref _brarozoObj, formSubmissionXml, false);
            validator.DeleteAttchmentFiles();
        }

        /// <summary>
        /// Logs the file for document tracking only when the form type requires logging and the
        /// file exists. Both tracking objects are then released through FinalDispose, even when
        /// nothing was logged.
        /// </summary>
        public void CommsTrackForm(string filename, bool bOSUpload = false)
        {
            CompanySecretarial cs = brarozoObj.CompanySecretarial();
            DocumentTracking iDocumentTracking = cs.DocumentTracking();
            if (iDocumentTracking.RequireLogging(formDesc))
            {
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists)
                {
                    string auditReference = "1," + brarozoObj.ClientEvent.BrarozoId() + "," + fi.DirectoryName + "," + fi.Name + "," + formDesc;
                    string doctype = GetOrganisationForForm() + formDesc + " for " + brarozoObj.ClientEvent.DateOccurred().ToLongDateString();
                    // doctypeId is 0 for interactive runs, 1 for batch runs, and 2 for batch runs
                    // with comms logging enabled.
                    short doctypeId = 0;
                    if (brarozoObj.batchProcess)
                    {
                        if (brarozoObj.batchLogComms) doctypeId = 2;
                        else doctypeId = 1;
                    }

                    iDocumentTracking.LogDocuments(brarozoObj.Client.Identifier(), auditReference, doctype, fi.FullName, doctypeId, bOSUpload);
                }
            }
            if (cs != null)
            {
                cs.FinalDispose();
                cs = null;
            }

            if (iDocumentTracking != null)
            {
                iDocumentTracking.FinalDispose();
                iDocumentTracking = null;
            }
        }

        /// <summary>
        /// The returned prefix ends in a space because it is placed directly before formDesc. This
        /// gives strings such as "Companies House Form CS01 for ...".
        /// </summary>
        private string GetOrganisationForForm()
        {
            if (formType.ToString().StartsWith(HMRC_TEMPLATE_FOLDER))
            {
                return "HMRC ";
            }

            return "Companies House Form ";
        }

        /// <summary>
        /// Wraps the stored handle as an owner window, or returns null when no handle was set.
        /// </summary>
        private IWin32Window GetParentWindow()
        {
            if (_parentWindowHandle != IntPtr.Zero)
            {
                return new FormFilingDelegate.ParentWindowRef(_parentWindowHandle);
            }
            else
                return null;
        }

        /// <summary>
        /// Submissions already pending or accepted skip every check and pass. AA01 forms first have
        /// their period-end date verified, and any failure there also clears allowEfileSend. Name
        /// and number checks follow for most forms.
        /// </summary>
        private bool CHOSValidation()
        {
            if (EFileStatus == EfileStatus.AWAITING_PROCESSING || EFileStatus == EfileStatus.BEING_PROCESSED || EFileStatus == EfileStatus.ACCEPTED)
            {
                return true;
            }

            if (AA01FormNumbers.Contains(formType))
            {
                DateTime dtEff = _brarozoObj.ClientEvent.AccountingPeriodChange().EndDateBefore();
                if (UnsafeNativeMethods.VerifyPeriodEndDateDetailsForEfileSubmission(_brarozoObj.Client.CompanyNumber(), dtEff.ToShortDateString()) == false)
                {
                    allowEfileSend = false;
                    return false;
                }
                else
                {
                    // AddMonths clamps to the month's last day. For example, a 31 May period end
                    // gives a deadline of 28 or 29 February, and a warning appears once that
                    // deadline is before today.
                    DateTime filingDeadline = dtEff.AddMonths(9);

                    if (filingDeadline < DateTime.Today)
                    {
                        string warningMessage = "The previous/expected period end date is more than 9 months in the past. If the filing deadline is also in the past, this form will be rejected.\n\nContinue?";

                        if (MessageBox.Show(warningMessage, "CHOS Account Reference Date", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                        {
                            allowEfileSend = false;
                            return false;
                        }
                    }
                }
            }

            // The company name is the full business name at the event date, or the old name for
            // change-of-name forms, with NameAsAt as a fallback when empty. IN01 forms that are
            // also AD01 forms skip these checks and pass.
            if (!IN01FormNumbers.Contains(formType))
            {
                string chosName = _brarozoObj.Client.FullBusinessNameAsAt(_brarozoObj.ClientEvent.DateOccurred());
                if (_brarozoObj.Client.IsChangeOfNameForm(formType))
                {
                    chosName = _brarozoObj.ClientEvent.GetOldNameFromEvent();
                }
                string chosNumber = _brarozoObj.Client.CompanyNumber();

                if (string.IsNullOrEmpty(chosName))
                {
                    chosName = _brarozoObj.Client.NameAsAt(_brarozoObj.ClientEvent.DateOccurred(), true);
                }

                if (!string.IsNullOrEmpty(chosNumber))
                {
                    // With a company number, the details check runs only after the number check
                    // succeeds. Without a number, only the details check decides the result.
                    return (
                        UnsafeNativeMethods.VerifyCompanyNumberForEFileSubmission(chosNumber) && 
                        UnsafeNativeMethods.VerifyCompanyDetailsForEfileSubmission(chosNumber, chosName));
                }

                return UnsafeNativeMethods.VerifyCompanyDetailsForEfileSubmission(chosNumber, chosName);
            }
            else
            {
                if (!AD01FormNumbers.Contains(formType))
                {
                    string chosName = _brarozoObj.Client.FullBusinessNameAsAt(_brarozoObj.ClientEvent.DateOccurred());
                    if (_brarozoObj.Client.IsChangeOfNameForm(formType))
                    {
                        chosName = _brarozoObj.ClientEvent.GetOldNameFromEvent();
                    }

                    string chosNumber = _brarozoObj.Client.CompanyNumber();

                    if (string.IsNullOrEmpty(chosName))
                    {
                        chosName = _brarozoObj.Client.NameAsAt(_brarozoObj.ClientEvent.DateOccurred(), true);
                    }

                    if (!string.IsNullOrEmpty(chosNumber))
                    {
                        return (
                            UnsafeNativeMethods.VerifyCompanyNumberForEFileSubmission(chosNumber) && 
                            UnsafeNativeMethods.VerifyCompanyDetailsForEfileSubmission(chosNumber, chosName));
                    }

                    return UnsafeNativeMethods.VerifyCompanyDetailsForEfileSubmission(chosNumber, chosName);

                }
                return true;
            }
        }

        /// <summary>
        /// Change the gateway access setting for alpha 
        /// </summary>
        /// <param name="govTalkMessage"></param>
        /// <param name="gtmGen"></param>
        private void SetAlphaSchemaGatewayAccess(string govTalkMessage, ref GovTalkMessageGenerator gtmGen)
        {
            // Switches the generator URL from the beta gateway to the alpha gateway when the
            // message references the alpha schema namespace. Otherwise the URL is left unchanged.
            if (govTalkMessage.Contains("http://xmlalpha.companieshouse.gov.uk"))
            {
                gtmGen.govTalkURL = gtmGen.govTalkURL.Replace("xmlbeta", "xmlalpha");
            }
        }

    }
}
