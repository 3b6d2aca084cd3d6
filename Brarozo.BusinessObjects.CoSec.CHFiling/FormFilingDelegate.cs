/*
 * Generates one company filing form for a client event and returns whether it was sent or
 * produced. The constructor creates the BRAROZO object that holds the shared state. Callers then
 * set properties such as form type, document format and calling application, and call ProcessForm.
 * ProcessForm may ask the user about attachments, prepares the BRAROZO object, can generate
 * submission XML through FormSubmissionGenerator, and then branches on docFormat to produce a
 * Word, PDF or HTML, electronic or Excel output. The finally block of ProcessForm always disposes
 * the BRAROZO object and sets it to null, so a second call only reports an error and returns
 * false.
 */
using System;
using System.Collections.Generic;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Forms;

    using Brarozo.DocManagement;
    using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
    using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
    using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;

    public partial class FormFilingDelegate
    {
        private const string DEFAULT_TEMPLATES_FOLDER = "Report Templates";
        private const string HMRC_TEMPLATE_FOLDER = "HMRC";

        /// <summary>
        /// Native export declared with the C calling convention and ANSI string marshalling. The
        /// bool parameter has no MarshalAs, so it is marshalled as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("isolpaeh.dll", EntryPoint = "paeh_simple_event_ex2", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int paeh_simple_event_ex2(int event_type, byte cl_record_type, int cl_internal_id, int event_curr, bool anonymous);

        /// <summary>
        /// Created empty by the constructor, but only after BRAROZO creation succeeds, so it stays
        /// null if that step throws.
        /// </summary>
        public List<string> fontGroups;

        #region Public Properties
        //Form Type
        private Forms _formType = 0;
        /// <summary>
        /// ShowMRFormSelection takes a ref parameter of the same name that hides this property
        /// inside that method.
        /// </summary>
        public Forms formType
        {
            get { return _formType; }
            set { _formType = value; }
        }

        //Program Directory
        private string _programsDirectory = "";
        public string programsDirectory
        {
            get { return _programsDirectory; }
            set { _programsDirectory = value; }
        }

        //Database Directory
        private string _databaseDirectory = "";
        public string databaseDirectory
        {
            get { return _databaseDirectory; }
            set { _databaseDirectory = value; }
        }

        //BRAROZO Object
        private BRAROZO _brarozoObj;
        public BRAROZO brarozoObj
        {
            get { return _brarozoObj; }
            set { _brarozoObj = value; }
        }

        //CompaniesHouseState
        private FormState _formState;
        /// <summary>
        /// The setter writes straight through to brarozoObj.CHState, so it throws
        /// NullReferenceException once brarozoObj is null, whether after a failed constructor or
        /// after ProcessForm. The getter returns the cached field, which can differ from CHState,
        /// because ProcessForm and ShowMRFormSelection change CHState directly.
        /// </summary>
        public FormState formState
        {
            get { return _formState; }
            set
            {
                _formState = value;
                brarozoObj.CHState = _formState;
            }
        }

        //CompanyHouseFormXml
        private string _formSubmissionXml = "";
        /// <summary>
        /// GenerateForm fills this during ProcessForm, and the attachments dialog in the submission
        /// branch may replace it with its chXML. If it is still empty while the state is
        /// FLRecordForFiling, all output is skipped.
        /// </summary>
        public string formSubmissionXml
        {
            get { return _formSubmissionXml; }
            set { _formSubmissionXml = value; }
        }

        /// <summary>
        /// ProcessForm passes the backing field by ref to GenerateForm so that the generator can
        /// fill it.
        /// </summary>
        private string _printedDocXml = "";
        public string printedDocXml
        {
            get { return _printedDocXml; }
            set { _printedDocXml = value; }
        }

        private string _clientID = "";
        public string clientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }

        private int _eventID = 0;
        public int eventID
        {
            get { return _eventID; }
            set { _eventID = value; }
        }

        private short _formID = 0;
        public short formID
        {
            get { return _formID; }
            set { _formID = value; }
        }

        private string _formDesc = "";
        public string formDesc
        {
            get { return _formDesc; }
            set { _formDesc = value; }
        }

        /// <summary>
        /// ProcessForm copies this to brarozoObj and to the generator only when XML generation
        /// runs. The HTML branch reads the copy on brarozoObj, not this property.
        /// </summary>
        private bool _fileElectronically = false;
        public bool fileElectronically
        {
            get { return _fileElectronically; }
            set { _fileElectronically = value; }
        }

        /// <summary>
        /// Like formState, the setter writes through to brarozoObj and needs it to be non-null. The
        /// value selects the output branch in ProcessForm.
        /// </summary>
        private Format _docFormat = 0;
        public FilingCore.Format docFormat
        {
            get { return _docFormat; }
            set
            {
                _docFormat = value;
                brarozoObj.DocFormat = _docFormat;
            }
        }

        private AuditEventStatus _auditEventStatus = 0;
        public AuditEventStatus auditEventStatus
        {
            get { return _auditEventStatus; }
            set { _auditEventStatus = value; }
        }

        public FilingCore.EfileStatus EFileStatus { get; set; }

        /// <summary>
        /// ProcessForm copies this to brarozoObj and uses it to pick the progress bar title.
        /// </summary>
        private SoftwarePackage _callingApplication = 0;
        public SoftwarePackage callingApplication
        {
            get { return _callingApplication; }
            set { _callingApplication = value; }
        }

        public string formSubmissionNumber { get; private set; }

        private uint _submissionNumber = 0;
        #endregion

        private nint _parentWindowHandle = 0;
        public nint parentWindowHandle
        {
            get { return _parentWindowHandle; }
            set { _parentWindowHandle = value; }
        }

        private bool BetaGatewayAccess { get; set; }

        // Internal doc description.. in case anyone needs to access this post printing, for internal logging activ. This should be only used in cases where
        // the form type has been overiden by the MR processing, as minor errors such as missing incorp date will korrupt the pdf doc name otherwise..
        private string _formDescription = "";

        /// <summary>
        /// Set to true only when the constructor gets past BRAROZO creation, so callers can test it
        /// before calling ProcessForm.
        /// </summary>
        public bool continueOK = false;

        private DateTime checkDate = BRAROZO.ZeroDate;

        private DateTime _eventDate = BRAROZO.ZeroDate;
        public DateTime eventDate
        {
            get { return _eventDate; }
            set { _eventDate = value; }
        }

        /// <summary>
        /// Both start as true and are passed by ref to GenerateForm, which may clear them. They
        /// then decide whether each output branch runs. When generation is skipped, for example in
        /// preview, they keep their starting values.
        /// </summary>
        bool allowEfileSend = true;
        bool allowFormProduction = true;

        List<GeneratorError> _generatorErrors = new List<GeneratorError>();
        /// <summary>
        /// Each pair is the text and the caption of one warning, shown by ShowDelegatedWarnings as
        /// the message box body and title.
        /// </summary>
        List<Tuple<string, string>> _formWarningMsgs = new List<Tuple<string, string>>();

        /// <summary>
        /// The clientID argument only goes to the BRAROZO constructor; the clientID property keeps
        /// its empty default.
        /// </summary>
        public FormFilingDelegate(string clientID, int eventID)
        {
            try
            {
                // Assigned before BRAROZO creation, so the event ID is kept even if that step
                // throws.
                this.eventID = eventID;
                //Initialise BRAROZO
                brarozoObj = new BRAROZO(clientID, eventID);
                fontGroups = new List<string>();
                //Declarations
                continueOK = true;
            }
            catch (Exception e)
            {
                // On failure the error is shown modally and continueOK stays false.
                ExceptionDialog exDlg = new ExceptionDialog(e);
                exDlg.ShowDialog();

                //Clean up BRAROZO object.
                if (brarozoObj != null)
                {
                    // brarozoObj is non-null here only if the failure came after it was assigned.
                    brarozoObj.FinalDispose();
                    brarozoObj = null;
                }

                //Clean up any other COM interfaces
                System.GC.Collect();
                // Waiting for finalizers after the collection makes unreferenced wrappers release
                // before the constructor returns, not at some later collection.
                System.GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Processes the form.
        /// </summary>
        public bool ProcessForm()
        {
            // The return value stays false unless one of the Process*Version calls returns true.
            // An exception raised after such a call keeps the true result, because the catch does
            // not reset it.
            bool isSendingForm = false;

            // Cleared only when electronic submission is declined or fails CHOSValidation. It then
            // skips all generation and output.
            bool ok = true;
            try
            {
                // brarozoObj is null here after a failed constructor or after an earlier
                // ProcessForm call. The throw below is caught by this method's own handler.
                if (brarozoObj != null)
                {
                    // A true result from SetFormType_MG skips all generation and output, and the
                    // method returns false after the cleanup in finally.
                    if (!SetFormType_MG())
                    {
                        // Stays empty for calling applications other than the three checked. It is
                        // used only as the progress bar title.
                        string progTitle = "";
                        if (callingApplication == SoftwarePackage.CoSec || callingApplication == SoftwarePackage.AuthCodes)
                            progTitle = "Company Secretarial Forms";
                        else if (callingApplication == SoftwarePackage.formations)
                            progTitle = "Company Formations";

                        brarozoObj.CallingApplication = callingApplication;
                        brarozoObj.StatusMessage("Generating form " + formDesc.ToUpper());
                        // The progress bar starts only for simple text in the FLRecordForFiling
                        // state, but the finally block stops it in every case.
                        if (docFormat == FilingCore.Format.CHFormSimpleText && brarozoObj.CHState == FormState.FLRecordForFiling)
                            brarozoObj.startProgressBar(progTitle, formDesc.ToUpper());

                        // Get Status Message Setting from Configuration Files.
                        brarozoObj.DisplayStatusMessage((int)BRAROZO.StatusMessages.fmInitialCheck);

                        // Carries the user's first choice down to the submission branch. It stays
                        // None for all other formats.
                        DialogResult showFileElectronically = DialogResult.None;

                        // Defaults to Yes so that batch runs skip the dialog and go on.
                        // CHOSValidation runs unless the answer is No, and a failure turns the
                        // answer into No. For example, a batch run whose validation fails ends
                        // with ok false, nothing is generated, and the method returns false.
                        if (docFormat == FilingCore.Format.CHFormSubmsn)
                        {
                            showFileElectronically = DialogResult.Yes;
                            FileElectronically atts = new FileElectronically(formType);
                            if (!brarozoObj.batchProcess)
                            {
                                showFileElectronically = atts.ShowDialog();
                            }
                            // This instance is disposed at once; the later attachments dialog is a
                            // new instance built with the generated XML.
                            atts.Dispose();
                            if (showFileElectronically != DialogResult.No && !CHOSValidation())
                            {
                                showFileElectronically = DialogResult.No;
                            }
                            if (showFileElectronically == DialogResult.No)
                            {
                                ok = false;
                            }
                        }

                        if (ok)
                        {
                            // Refresh all data the very first time BRAROZO generates a form - clear cached lists.
                            brarozoObj.RefreshAll();

                            brarozoObj.SetDirectoryLocations(programsDirectory, databaseDirectory);

                            // Setting access mode triggers the refresh of some of the access tables (for example sys_cetype)
                            // If this is done from Formations, it can cause lock down of these tables. It should therefore only be set from
                            // CoSec
                            SetAccessMode();

                            SetFormType();

                            SetBetaGatewayAccess();

                            // XML is generated only when production is still allowed, the state is
                            // FLRecordForFiling or the form is a 2006 form, and the state is not
                            // FLPreview.
                            if (allowFormProduction)
                            {
                                //Set up the categorization list
                                if (brarozoObj.CHState == FormState.FLRecordForFiling || brarozoObj.Is2006Form(formType))
                                {
                                    if (brarozoObj.CHState != FormState.FLPreview)
                                    {
                                        brarozoObj.DisplayStatusMessage("Collating data", 10, false);

                                        brarozoObj.fileElectronically = fileElectronically;
                                        FormSubmissionGenerator fileGenerator = new FormSubmissionGenerator(fileElectronically);
                                        GeneratorErrorDelegate errorMessageDelegate = new GeneratorErrorDelegate(XmlGenErrHandler);
                                        // FormWarningDelegate is static on FilingHelper, so
                                        // generation warnings go to whichever instance set it
                                        // last. GenerateForm gets ref access to the BRAROZO
                                        // backing field, both permission flags and the printed
                                        // document XML, so it can change all of them.
                                        FilingCore.FilingHelper.FormWarningDelegate = new GeneratorFormWarningDelegate(FormWarningHandler);

                                        // Generate the XML and ask the generator if we are allowed to send it or
                                        // allowed to produce it.
                                        this.formSubmissionXml = fileGenerator.GenerateForm(
                                                                            formType,
                                                                            ref _brarozoObj,
                                                                            docFormat,
                                                                            callingApplication,
                                                                            ref allowEfileSend,
                                                                            ref allowFormProduction,
                                                                            ref _printedDocXml,
                                                                            errorMessageDelegate);
                                    }
                                }
                            }

                            // Now we produce the XML or whatever, depending on the situation - we still do this even if 
                            // the form is not OK to be submitted or produced, because this then objects to the situations
                            // as outlined in the switch statement below
                            if ((brarozoObj.CHState == FormState.FLRecordForFiling && !string.IsNullOrEmpty(formSubmissionXml))
                                    || brarozoObj.CHState != FormState.FLRecordForFiling)
                            {
                                // Output runs whenever the state is not FLRecordForFiling, or when
                                // it is and XML was generated. For example, FLRecordForFiling with
                                // an empty formSubmissionXml skips the switch and returns false.
                                // docManager is disposed when the switch ends or throws.
                                using (DocManager3WI docManager = new DocManager3WI())
                                {
                                    // A format not listed in the cases produces no output and
                                    // leaves the result false.
                                    switch (docFormat)
                                    {
                                        case FilingCore.Format.CHFormWordDoc:
                                            {
                                                // The form processing logic should ensure that we are only allowed here, if the application
                                                // wants to produce the form. So just set the variable
                                                if (allowFormProduction)
                                                {
                                                    // Warnings collected during generation are shown
                                                    // before the output starts. The list is empty if
                                                    // generation did not run.
                                                    ShowDelegatedWarnings();

                                                    brarozoObj.DisplayStatusMessage("Starting Microsoft Word", 55, false);
                                                    isSendingForm = ProcessWordVersion();
                                                }
                                                break;
                                            }
                                        case FilingCore.Format.CHFormSimpleText:
                                            {
                                                // The form processing logic should ensure that we are only allowed here, if the application
                                                // wants to produce the form. So just set the variable
                                                if (allowFormProduction)
                                                {
                                                    ShowDelegatedWarnings();

                                                    // Only form r40, when filed electronically, goes to
                                                    // the HTML viewer; every other simple text form goes
                                                    // to the PDF viewer. _brarozoObj is the field behind
                                                    // brarozoObj, so both refer to the same object.
                                                    if (_brarozoObj.fileElectronically && (formType == Forms.CH_FormID_r40))
                                                    {
                                                        brarozoObj.DisplayStatusMessage("Starting BRAROZO HTML Viewer", 55, false);
                                                        isSendingForm = ProcessHTMLVersion();
                                                    }
                                                    else
                                                    {
                                                        brarozoObj.DisplayStatusMessage("Starting BRAROZO PDF Viewer", 55, false);
                                                        isSendingForm = ProcessPDFVersion();
                                                    }
                                                }
                                                break;
                                            }
                                        case FilingCore.Format.CHFormSubmsn:
                                            {
                                                // The form processing logic will tell us whether we are allowed to submit or not, so we
                                                // only do it if this variable is set
                                                if (brarozoObj.CHState == FormState.FLRecordForFiling && allowEfileSend)
                                                {
                                                    // Skipped only for form 104 in a batch run that
                                                    // prevents email. For example, formType 104 with
                                                    // batchProcess true and batchPreventEmail true makes
                                                    // all three terms false.
                                                    if ((formType != Forms.CH_FormID_104) ||
                                                        (!brarozoObj.batchProcess) || (!brarozoObj.batchPreventEmail))
                                                    {
                                                        if ((formType == Forms.CH_FormID_363a) ||
                                                             (formType == Forms.CH_FormID_363s))
                                                        {
                                                            // The 363a and 363s forms have their attributes
                                                            // removed before any path below sends them.
                                                            Remove363aAttributes();
                                                        }

                                                        // Yes means no attachments, so the form is validated
                                                        // and sent directly.
                                                        if (showFileElectronically == DialogResult.Yes)    // Has the "No Attachments" option been chosen.. no option to attach if so.. :(
                                                        {
                                                            if (validatePreSubmission())
                                                            {
                                                                isSendingForm = ProcessElectronicVersion(false);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // OK opens a second dialog over the generated XML.
                                                            // Its chXML is copied back even when the user
                                                            // declines. A Yes answer must then pass
                                                            // CHOSValidation and validatePreSubmission before
                                                            // the form is sent.
                                                            if (showFileElectronically == DialogResult.OK)
                                                            {
                                                                FileElectronically atts = new FileElectronically(formSubmissionXml, true, formType);
                                                                showFileElectronically = atts.ShowDialog();
                                                                if (showFileElectronically == DialogResult.Yes && !CHOSValidation())
                                                                {
                                                                    showFileElectronically = DialogResult.No;
                                                                }
                                                                formSubmissionXml = atts.chXML;
                                                                atts.Dispose();
                                                                if (showFileElectronically == DialogResult.Yes)
                                                                {
                                                                    if (validatePreSubmission())
                                                                    {
                                                                        isSendingForm = ProcessElectronicVersion(false);
                                                                    }
                                                                }
                                                            }
                                                            // For form 104 the attachment files are deleted on
                                                            // this path whether or not the form was sent.
                                                            if (formType == Forms.CH_FormID_104)
                                                            {
                                                                DeleteAttachmentFiles();
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        case FilingCore.Format.CHFormExcel:
                                            {
                                                // The form processing logic should ensure that we are only allowed here, if the application
                                                // wants to produce the form. So just set the variable
                                                if (allowFormProduction)
                                                {
                                                    ShowDelegatedWarnings();

                                                    brarozoObj.DisplayStatusMessage("Starting Excel", 55, false);
                                                    isSendingForm = ProcessExcelVersion();
                                                }
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new ApplicationException("Failed to create BRAROZO object, value is null.");
                }
            }
            catch (Exception e)
            {
                // Any failure above, including the null BRAROZO case, is shown in a dialog and
                // then as a status message if brarozoObj still exists.
                ExceptionDialog exDlg = new ExceptionDialog(e);
                exDlg.ShowDialog();
                string msg = "An error occurred whilst processing the ";
                msg += formDesc;
                msg += " form.";
                if (brarozoObj != null)
                    brarozoObj.DisplayStatusMessage(msg);
            }
            finally
            {
                // Runs after success and after failure, releasing BRAROZO and leaving this
                // instance unable to process another form.
                if (brarozoObj != null)
                {
                    brarozoObj.stopProgressBar();
                    brarozoObj.StatusMessage("");

                    brarozoObj.FinalDispose();
                    brarozoObj = null;
                }
                //Clean up any other COM interfaces
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            return isSendingForm;
        }

        /// <summary>
        /// Shows one modal box per collected warning, in the order collected. The list is never
        /// cleared, so calling this twice shows every warning again.
        /// </summary>
        private void ShowDelegatedWarnings()
        {
            foreach (Tuple<string, string> msg in _formWarningMsgs)
            {
                MessageBox.Show(msg.Item1, msg.Item2, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Sets batchProcess to true every time it is called. It must be called before ProcessForm,
        /// which disposes brarozoObj. In batch mode the first attachments dialog is skipped, and
        /// with preventEmail a form 104 is not submitted.
        /// </summary>
        public void SetBatchOptions(short flags, bool printPaper, bool preventEmail, bool logComms)
        {
            brarozoObj.batchFlags = flags;
            brarozoObj.batchProcess = true;
            brarozoObj.batchPrintPaper = printPaper;
            brarozoObj.batchPreventEmail = preventEmail;
            brarozoObj.batchLogComms = logComms;
        }

        /// <summary>
        /// Returns true only when the user cancels the selection dialog. It also returns false when
        /// ClientEvent is null. The ref formType is replaced by the dialog's substitute on any
        /// result other than Yes or Cancel.
        /// </summary>
        private bool ShowMRFormSelection(ref Forms formType)
        {
            bool cancelProcessForm = false;
            // A cut-off that is both compared with the charge's creation date and passed to the
            // dialog.
            DateTime newFormsStartDate = new DateTime(2013, 4, 6);

            if (brarozoObj.ClientEvent != null)
            {
                // The dialog appears for charges created on or after the cut-off, or when the form
                // is already one of the listed MR types.
                if ((brarozoObj.ClientEvent.CSCharge().CreationDate() >= newFormsStartDate) ||
                    (formType == Forms.MR01) ||
                    (formType == Forms.MR02) ||
                    (formType == Forms.MR03) ||
                    (formType == Forms.MR04) ||
                    (formType == Forms.MR04_NI) ||
                    (formType == Forms.MR04_W19) ||
                    (formType == Forms.MR05) ||
                    (formType == Forms.MR06) ||
                    (formType == Forms.MR06_NI) ||
                    (formType == Forms.MR06_W19) ||
                    (formType == Forms.MR07) ||
                    (formType == Forms.MR08))
                {
                    MRFormSelection mrForm = new MRFormSelection(formType, brarozoObj.ClientEvent.DateOccurred(), newFormsStartDate);
                    DialogResult result = mrForm.ShowDialog();

                    if (result == DialogResult.Cancel)
                    {
                        cancelProcessForm = true;
                    }
                    else if (result != DialogResult.Yes)
                    {
                        formType = mrForm.SubstituteFormType;
                        // valid entry was made.. we will continue
                        brarozoObj.CHState = FormState.FLRecordForPreview;  // Needs to be set to display messages..
                    }
                }
            }

            return cancelProcessForm;
        }
    }
}
