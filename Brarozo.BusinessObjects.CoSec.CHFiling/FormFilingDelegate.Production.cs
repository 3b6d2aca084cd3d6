/*
 * Turns a chosen form into an output document (a Word document, an Excel workbook from an HMRC
 * template, an AA02 HTML page or a PDF) and, where the user agrees, goes on to file it
 * electronically. Each Process*Version method shows progress messages, builds and shows its
 * document, and logs it through CommsTrackForm. The Word, HTML and PDF paths end in the same
 * steps: a FileElectronically dialog, then CHOSValidation, then validatePreSubmission, then
 * ProcessElectronicVersion. These methods share the partial class's fields formType, formDesc,
 * formSubmissionXml and printedDocXml, so SetFormType_MG, SetSH03FormType and SetAccessMode must
 * run before the document is built. The two handlers at the end only collect generator errors and
 * form warnings into lists.
 */
using Brarozo.App.Reporting.PDF.API_2;
using Brarozo.App.Reporting.PDF.Generator.Helper_Classes;
using Brarozo.App.Reporting.PDF.Viewer;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.DocumentGenerator;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.NoticeOfNameChange;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    public partial class FormFilingDelegate
    {
        /// <summary>
        /// Maps the lower-cased formDesc to a Forms value, e.g. "MG01" becomes ch2600 and "llmg02s"
        /// becomes ch2706. For any matched code the user is then offered ShowMRFormSelection. The
        /// method returns that dialog's result, and false when nothing matched, in which case
        /// formType is left as it was.
        /// </summary>
        private bool SetFormType_MG()
        {
            bool isMrForm = false;
            bool selectedMR = false;
            // ToLower throws on a null formDesc, so it must be set before this runs; matching is
            // otherwise case-insensitive.
            switch (formDesc.ToLower())
            {
                case "mg01":
                    formType = Forms.ch2600;
                    isMrForm = true;
                    break;
                case "mg02":
                    formType = Forms.ch2601;
                    isMrForm = true;
                    break;
                case "mg04":
                    formType = Forms.ch2602;
                    isMrForm = true;
                    break;
                case "mg06":
                    formType = Forms.ch2603;
                    isMrForm = true;
                    break;
                case "mg09":
                    formType = Forms.ch2604;
                    isMrForm = true;
                    break;
                case "mg01s":
                    formType = Forms.ch2700;
                    isMrForm = true;
                    break;
                case "mg02s":
                    formType = Forms.ch2701;
                    isMrForm = true;
                    break;
                case "mg03s":
                    formType = Forms.ch2702;
                    isMrForm = true;
                    break;
                case "mg04s":
                    formType = Forms.ch2703;
                    isMrForm = true;
                    break;
                case "mg05s":
                    formType = Forms.ch2704;
                    isMrForm = true;
                    break;
                case "mg06s":
                    formType = Forms.ch2705;
                    isMrForm = true;
                    break;
                case "llmg01":
                    formType = Forms.ch2704Scotland;
                    isMrForm = true;
                    break;
                case "llmg02":
                    formType = Forms.ch2605;
                    isMrForm = true;
                    break;
                case "llmg04":
                    formType = Forms.ch2705Scotland;
                    isMrForm = true;
                    break;
                case "llmg06":
                    formType = Forms.ch2706Scotland;
                    isMrForm = true;
                    break;
                case "llmg09":
                    formType = Forms.ch2707Scotland;
                    isMrForm = true;
                    break;
                case "llmg01s":
                    formType = Forms.ch2708Scotland;
                    isMrForm = true;
                    break;
                case "llmg02s":
                    formType = Forms.ch2706;
                    isMrForm = true;
                    break;
                case "llmg03s":
                    formType = Forms.ch2707;
                    isMrForm = true;
                    break;
                case "llmg04s":
                    formType = Forms.ch2709Scotland;
                    isMrForm = true;
                    break;
                case "llmg05s":
                    formType = Forms.ch2710Scotland;
                    isMrForm = true;
                    break;
                case "llmg06s":
                    formType = Forms.ch2708;
                    isMrForm = true;
                    break;
            }

            // Only the mapped codes reach the selection dialog; any other description skips it
            // entirely.
            if (isMrForm)
            {
                Forms newType = formType;
                // The dialog may replace the type through the ref argument, so a copy is passed to
                // allow a comparison with the old type afterwards.
                selectedMR = ShowMRFormSelection(ref newType);

                // formDesc is rebuilt from the enum name only when the user picked another type,
                // with any "CHF" text removed, so later logging uses the chosen form's name.
                if (newType != formType)
                    formDesc = newType.ToString().Replace("CHF", "");
                formType = newType;
            }
            return selectedMR;
        }



        /// <summary>
        /// Select the SH03 form type depending upon the form state, the form id and the event date
        /// </summary>
        private void SetSH03FormType(DateTime feb10, DateTime apr13, DateTime apr22)
        {
            // When not printing, the type comes from formID alone: 170 or 320 gives ch2509, 169 or
            // 229 gives ch2510, 143 gives ch2501 and any other id gives ch2500. When printing, it
            // comes from the client event's date.
            if (this.brarozoObj.CHState != FormState.PRINTING && (formID == 170 || formID == 320))
            {
                formType = Forms.ch2509;
            }
            else if (this.brarozoObj.CHState != FormState.PRINTING && (formID == 169 || formID == 229))
            {
                formType = Forms.ch2510;
            }
            else if (this.brarozoObj.CHState != FormState.PRINTING && formID == 143)
            {
                formType = Forms.ch2501;
            }
            else if (this.brarozoObj.CHState != FormState.PRINTING)
            {
                formType = Forms.ch2500;
            }
            else if (this.brarozoObj.CHState == FormState.PRINTING && this.brarozoObj.ClientEvent.DateOccurred() < feb10)
            {
                // Events dated before feb10 keep ch2500 while printing, whatever the form id.
                formType = Forms.ch2500;
            }
            else if (this.brarozoObj.CHState == FormState.PRINTING && this.brarozoObj.ClientEvent.DateOccurred() >= apr22)
            {
                // The date checks run latest-first. If apr22 is on or after apr13, and apr13 on or
                // after feb10, an event picks the newest band it has reached. For example, a date
                // on or after apr13 but before apr22 falls through to ch2510.
                formType = Forms.ch2509;
            }
            else if (this.brarozoObj.CHState == FormState.PRINTING && this.brarozoObj.ClientEvent.DateOccurred() >= apr13)
            {
                formType = Forms.ch2510;
            }
            else if (this.brarozoObj.CHState == FormState.PRINTING && this.brarozoObj.ClientEvent.DateOccurred() >= feb10)
            {
                formType = Forms.ch2501;
            }
            else
            {
                // Fallback when none of the branches above match.
                formType = Forms.ch2509;
            }
        }

        /// <summary>
        /// Sets BetaGatewayAccess to true only on the LIVE gateway and only when CH_BETA is exactly
        /// "Y". It never sets the flag back to false.
        /// </summary>
        private void SetBetaGatewayAccess()
        {
            if (brarozoObj.gatewayAccess == GatewayAccess.LIVE)
            {
                // The user-scope variable is read first and the process-scope one second, so
                // either can turn beta on; "y" in lower case does not count.
                if (Environment.GetEnvironmentVariable("CH_BETA", EnvironmentVariableTarget.User) == "Y"
                    || Environment.GetEnvironmentVariable("CH_BETA", EnvironmentVariableTarget.Process) == "Y")
                {
                    BetaGatewayAccess = true;
                }
            }
        }

        /// <summary>
        /// ch2900 is the only form type reported as a beta gateway form.
        /// </summary>
        private bool IsBetaGatewayForm(Forms formType)
        {
            if (formType == Forms.ch2900)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// CORPSEC gets the LIVE gateway and every other calling package gets TEST. Because
        /// SetBetaGatewayAccess acts only on LIVE, it can have an effect only after this has set
        /// LIVE.
        /// </summary>
        private void SetAccessMode()
        {
            if (callingApplication == SoftwarePackage.CORPSEC)
            {
                brarozoObj.gatewayAccess = GatewayAccess.LIVE;
            }
            else
            {
                brarozoObj.gatewayAccess = GatewayAccess.TEST;
            }
        }

        /// <summary>
        /// Convert the form xml into a word document
        /// </summary>
        /// <returns></returns>
        private bool ProcessWordVersion()
        {
            // Stays false unless the electronic filing step at the end runs and succeeds.
            bool fileNow = false;

            brarozoObj.DisplayStatusMessage("Populating data to form", 60, false);

            // The seed XML is built before the generator is created and is passed to GenerateForm
            // below.
            string data = GenerateSeedXml();

            MicrosoftWordGenerator gen = new MicrosoftWordGenerator(ref _brarozoObj);

            brarozoObj.DisplayStatusMessage("Complete", 100);

            brarozoObj.stopProgressBar();
            brarozoObj.StatusMessage("");

            // GenerateForm is evaluated first, so the Word document is produced in every state.
            // Logging and e-filing follow only when generation succeeds and the state is PRINTING.
            if (gen.GenerateForm(data, formDesc, formType, true, false) && brarozoObj.CHState == FormState.PRINTING)
            {
                // lodge in coms log
                CommsTrackForm(gen.getTempFileName() + "doc", false);


                // Both flags must hold for any filing prompt to appear.
                if (allowEfileSend && fileElectronically)
                {
                    // Entered unless the form is ch225 in a batch run that has batchPreventEmail
                    // set.
                    if (formType != Forms.ch225 || !brarozoObj.batchProcess || !brarozoObj.batchPreventEmail)
                    {
                        // For ch288a and ch288b, Remove363aAttributes runs before the
                        // FileElectronically dialog is built from formSubmissionXml.
                        if (formType == Forms.ch288a || formType == Forms.ch288b)
                        {
                            Remove363aAttributes();
                        }

                        // Defaults to Yes, so batch runs file without any dialog.
                        DialogResult res = DialogResult.Yes;
                        FileElectronically efileForm = new FileElectronically(formSubmissionXml, false, formType);
                        if (!brarozoObj.batchProcess)
                        {
                            // ch225 shows the EINCWarning dialog instead of the filing dialog, and
                            // its answer is not passed through CHOSValidation.
                            if (formType == Forms.ch225)
                            {
                                EINCWarning warningBox = new EINCWarning();
                                res = warningBox.ShowDialog();
                            }
                            else
                            {
                                res = efileForm.ShowDialog();
                                // A Yes from the dialog is turned into No when CHOSValidation
                                // fails, which stops the filing below.
                                if (res == DialogResult.Yes && !this.CHOSValidation())
                                {
                                    res = DialogResult.No;
                                }
                            }
                        }

                        if (res == DialogResult.Yes)
                        {
                            // The dialog's possibly edited XML replaces formSubmissionXml before
                            // validation, so validation and submission both see the user's edits.
                            formSubmissionXml = efileForm.chXML;
                            if (validatePreSubmission())
                            {
                                // This path always passes false to ProcessElectronicVersion,
                                // unlike the HTML and PDF paths, which pass efileForm.hasChanged.
                                fileNow = ProcessElectronicVersion(false);
                            }

                        }
                        else
                        {
                            // When ch225 filing is declined, its attachment files are deleted.
                            if (formType == Forms.ch225)
                            {
                                DeleteAttachmentFiles();
                            }
                        }
                    }
                }
            }

            // Word is closed only in the PRINTING state; the generator's hold on the shared object
            // is released in every state.
            if (brarozoObj.CHState == FormState.PRINTING) gen.CloseWord();
            gen.ReleaseBrarozoObject();
            gen = null;

            return fileNow;
        }

        /// <summary>
        /// Returns a details object whose client stays null and whose name is left unset when there
        /// is no brarozoObj, no current event or no matching client.
        /// </summary>
        private clientMessageDetails GetClientDetails()
        {
            clientMessageDetails messageDetails = new clientMessageDetails();

            if (brarozoObj != null)
            {
                ClientEvent currentEvent = brarozoObj.ClientEvent;
                if (currentEvent != null)
                {
                    messageDetails.oCHClient = brarozoObj.GetClient(currentEvent.Client());
                    if (messageDetails.oCHClient != null)
                    {
                        // The full business name at the event date is preferred; the plain name at
                        // that date is used only when the full name is null or empty.
                        if (string.IsNullOrEmpty(messageDetails.oCHClient.FullBusinessNameAsAt(currentEvent.DateOccurred())))
                        {
                            messageDetails.CompanyName = messageDetails.oCHClient.NameAsAt(currentEvent.DateOccurred());
                        }
                        else
                        {
                            messageDetails.CompanyName = messageDetails.oCHClient.FullBusinessNameAsAt(currentEvent.DateOccurred());
                        }
                    }
                }
            }

            return messageDetails;
        }

        /// <summary>
        /// With a client and a non-empty name this gives "ERS : &lt;identifier&gt; - &lt;name&gt;".
        /// Otherwise, for yearSuffix 16 it gives "ERS 16 : Blank Forms".
        /// </summary>
        private string GenerateCaption(clientMessageDetails messageDetails, int yearSuffix)
        {
            string caption = "";

            // The blank-forms caption is used both when no client was found and when the company
            // name is empty.
            if (messageDetails.oCHClient != null && (messageDetails.CompanyName != ""))
            {
                caption = string.Format("ERS : {0} - {1}", messageDetails.oCHClient.Identifier(), messageDetails.CompanyName);
            }
            else
            {
                caption = "ERS " + yearSuffix.ToString() + " : Blank Forms";
            }

            return caption;
        }

        /// <summary>
        /// Returns false and warns the user when Excel is not registered. Callers then skip the
        /// whole spreadsheet step.
        /// </summary>
        private bool CheckForExcelInstall(clientMessageDetails messageDetails, int yearSuffix)
        {
            // On Mono the Mono.Runtime type exists, so the COM ProgID lookup is skipped and the
            // check passes. On .NET, GetTypeFromProgID returns null when Excel.Application is not
            // registered.
            if (Type.GetType("Mono.Runtime") == null && Type.GetTypeFromProgID("Excel.Application") == null)
            {
                MessageBox.Show("Form ERS " + yearSuffix.ToString() + " is a Microsoft Excel template provided by HMRC. Please note that you will therefore need Microsoft Excel installed to view this file.", GenerateCaption(messageDetails, yearSuffix), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Process the form into an Excel template version that implements the HMRC rev document
        /// </summary>
        /// <returns></returns>
        private bool ProcessExcelVersion()
        {
            // Returns false on every path, so this method never leads to electronic filing. The
            // year suffix and the template file below both follow formType, through matching
            // switches.
            clientMessageDetails clientDetails = GetClientDetails();
            int yearSuffix = GetYearSuffix();

            if (CheckForExcelInstall(clientDetails, yearSuffix) == true)
            {
                int xlSheetUsed = 0;
                int mappingSheetUsed = 0;
                string printRangeAddress = "";
                string saveRangeAddress = "";

                HMRCInformationForERS templateRefresh = new HMRCInformationForERS(yearSuffix);
                templateRefresh.Text = GenerateCaption(clientDetails, yearSuffix);
                // The HMRC information dialog is modal and is shown before any template work
                // starts.
                templateRefresh.ShowDialog();

                Cursor.Current = Cursors.WaitCursor;
                //__________________________
                //INITALISE TEMPLATE & XML
                string filedData = printedDocXml;
                // Prefers the printed document XML, which carries the latest printed-on
                // attributes, and falls back to the submission XML.
                if (string.IsNullOrEmpty(filedData))
                {
                    filedData = formSubmissionXml;
                }

                string templatePath = brarozoObj.programsDirectory;
                templatePath += "\\Report Templates\\HMRC\\";

                // The template number matches GetYearSuffix for each form type, e.g. ch1400 gives
                // suffix 16 and ERS(16).ods. Only ch1210 uses data sheet base 13 and mapping sheet
                // 3; every other type uses 9 and 1.
                switch (formType)
                {
                    case Forms.ch1210:
                        xlSheetUsed = 13;
                        mappingSheetUsed = 3;
                        // printRangeAddress ends in "$" because a row number is appended when the
                        // populated workbook is previewed or printed. saveRangeAddress is complete
                        // and is used for blank forms.
                        printRangeAddress = "$A$1:$AP$";
                        saveRangeAddress = "$A$1:$AP$50";
                        templatePath += "ERS(15).ods";
                        break;
                    case Forms.ch1400:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$21";
                        templatePath += "ERS(16).ods";
                        break;
                    case Forms.ch1410:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(17).ods";
                        break;
                    case Forms.ch1420:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(18).ods";
                        break;
                    case Forms.ch1430:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(19).ods";
                        break;
                    case Forms.ch1500:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(20).ods";
                        break;
                    case Forms.ch1600:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(21).ods";
                        break;
                    case Forms.ch1610:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(22).ods";
                        break;
                    case Forms.chSH06:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(23).ods";
                        break;
                    case Forms.check:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(24).ods";
                        break;
                    case Forms.chSH09:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(25).ods";
                        break;
                    case Forms.chFW01:
                    // chFW01 and any form type not listed above share this template, matching the
                    // suffix 26 default in GetYearSuffix.
                    default:
                        xlSheetUsed = 9;
                        mappingSheetUsed = 1;
                        printRangeAddress = "$A$1:$AN$";
                        saveRangeAddress = "$A$1:$AN$14";
                        templatePath += "ERS(26).ods";
                        break;
                }

                //Generate the spreadsheet
                ExcelViewer excelSpreadsheet = null;
                bool everythingSorted = true;

                //Could fail here with weird COM exception due to Excel version not being correct
                //e.g. Excel 2013ClickOnce 365
                string tempTemplateName = brarozoObj.MakeTempFileName("ods");
                // Work is done on a temporary copy so the installed template stays untouched.
                // File.Copy without overwrite throws if the template is missing or the temp name
                // already exists, and that exception is not caught here.
                File.Copy(templatePath, tempTemplateName);
                templatePath = tempTemplateName;

                // Only the viewer's construction is guarded; a failure shows the incompatibility
                // message and skips all later spreadsheet steps.
                try
                {
                    excelSpreadsheet = new ExcelViewer(templatePath);
                }
                catch
                {
                    MessageBox.Show("Unable to produce the ERS form as the version of Microsoft Excel detected is not compatible with the current template in BRAROZO as issued by HMRC.", GenerateCaption(clientDetails, yearSuffix), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    everythingSorted = false;
                }

                if (everythingSorted)
                {
                    // BLANK state shows or prints the template with no data mapped into it, using
                    // the fixed save range.
                    if (brarozoObj.CHState == FormState.BLANK)
                    {
                        if (!brarozoObj.batchProcess)
                        {
                            Cursor.Current = Cursors.Default;

                            //lock form, set calc type, save, set print range
                            excelSpreadsheet.ProtectEverything();

                            excelSpreadsheet.DisplayPrintPreview(true, saveRangeAddress);

                            //now set as saved
                            excelSpreadsheet.SetWorkbookSaved(true);

                            //Necessary to show user spreadsheet is done, like other print types
                            excelSpreadsheet.DisplayWorkbook(false);
                        }
                        else
                        {
                            //Print                            
                            excelSpreadsheet.Print(true, saveRangeAddress);

                            excelSpreadsheet.CloseExcelViewer();
                        }
                    }
                    else
                    {
                        //INITALISE VISIBILITY
                        ERSMapping_v1 mapping = new ERSMapping_v1(filedData);

                        // PopulateExcelSheetData returns true while the mapping has data for the
                        // given 1-based index, and each set goes to sheet xlSheetUsed + index.
                        int tempSheetIndex = 1;
                        while (mapping.PopulateExcelSheetData(tempSheetIndex))
                        {
                            excelSpreadsheet.SetSheetData(mapping.Data(), (xlSheetUsed + tempSheetIndex), mappingSheetUsed);
                            tempSheetIndex += 1;
                        }
                        // Steps back to the last index that was populated. For example, three data
                        // sets with xlSheetUsed 9 fill sheets 10 to 12, the loop stops at 4, and
                        // after this step the range becomes "$A$1:$AN$12". With no data it becomes
                        // "$A$1:$AN$9".
                        tempSheetIndex -= 1;

                        if (!brarozoObj.batchProcess)
                        {
                            excelSpreadsheet.ProtectEverything();
                            Cursor.Current = Cursors.Default;

                            //and save populated template 
                            excelSpreadsheet.Save();

                            //And then show popup of preview with range                        
                            excelSpreadsheet.DisplayPrintPreview(true, (printRangeAddress + (xlSheetUsed + tempSheetIndex).ToString()));

                            //now set as saved
                            excelSpreadsheet.SetWorkbookSaved(true);
                            excelSpreadsheet.DisplayWorkbook(true);

                            // In interactive mode the event is marked as printed only if the user
                            // actually printed from the workbook, and the lifetime count is not
                            // changed.
                            if (excelSpreadsheet.Printed())
                            {
                                brarozoObj.ClientEvent.FormHasBeenPrinted(0, formDesc);
                            }

                            excelSpreadsheet.Printed();

                            // The populated temp copy is queued for cleanup and logged; this
                            // happens whether or not it was printed.
                            brarozoObj.AddDocToTidyList(templatePath);

                            //Comms
                            CommsTrackForm(templatePath, false);
                        }
                        else
                        {
                            // Batch runs print directly, then always mark the form as printed.
                            excelSpreadsheet.Print(true, printRangeAddress + (xlSheetUsed + tempSheetIndex).ToString());
                            excelSpreadsheet.CloseExcelViewer();

                            //Mark as printed
                            brarozoObj.ClientEvent.FormHasBeenPrinted(0, formDesc);
                        }
                    }
                }
            }
            // Both the blank and the populated paths finish here without filing.
            return false;
        }

        /// <summary>
        /// Must stay in step with the template switch in ProcessExcelVersion: chFW01 and any
        /// unlisted type give 26.
        /// </summary>
        private int GetYearSuffix()
        {
            int yearSuffix;

            switch (formType)
            {
                case Forms.ch1210:
                    yearSuffix = 15;
                    break;
                case Forms.ch1400:
                    yearSuffix = 16;
                    break;
                case Forms.ch1410:
                    yearSuffix = 17;
                    break;
                case Forms.ch1420:
                    yearSuffix = 18;
                    break;
                case Forms.ch1430:
                    yearSuffix = 19;
                    break;
                case Forms.ch1500:
                    yearSuffix = 20;
                    break;
                case Forms.ch1600:
                    yearSuffix = 21;
                    break;
                case Forms.ch1610:
                    yearSuffix = 22;
                    break;
                case Forms.chSH06:
                    yearSuffix = 23;
                    break;
                case Forms.check:
                    yearSuffix = 24;
                    break;
                case Forms.chSH09:
                    yearSuffix = 25;
                    break;
                case Forms.chFW01:
                default:
                    yearSuffix = 26;
                    break;
            }

            return yearSuffix;
        }


        /// <summary>
        /// convert xml document into HTML page for the AA02 Advertise form
        /// </summary>
        /// <returns></returns>
        private bool ProcessHTMLVersion()
        {
            // Stays false unless the filing step after the dialog runs and
            // ProcessElectronicVersion succeeds.
            bool fileNow = false;
            string docFileName = brarozoObj.MakeTempFileName("htm");

            // Reads brarozoObj.Client directly, so a client must be loaded before this path is
            // used.
            AA02Report htmlform = new AA02Report(docFileName, (byte)brarozoObj.Client.Type(), brarozoObj.Client.BrarozoId(), _printedDocXml);

            brarozoObj.DisplayStatusMessage("Populating form", 60, true);

            brarozoObj.DisplayStatusMessage("Complete", 100, true);

            if (brarozoObj.batchProcess)
            {
                brarozoObj.DisplayStatusMessage("Sending to printer", 100);
            }

            brarozoObj.stopProgressBar();
            brarozoObj.StatusMessage("");

            // The report dialog is modal; the temp file is written only after it closes.
            htmlform.ShowDialog();

            // write xml content to temp file for efiling etc
            File.WriteAllText(docFileName, _printedDocXml);
            // lodge in coms log
            CommsTrackForm(docFileName, true);

            // Unlike the Word and PDF paths, this filing offer does not depend on the form state
            // being PRINTING.
            if (allowEfileSend && fileElectronically)
            {
                FileElectronically efileForm;
                DialogResult res;

                efileForm = new FileElectronically(formSubmissionXml, false, formType);
                // Defaults to Yes so batch runs go straight to validation and filing.
                res = DialogResult.Yes;

                if (!brarozoObj.batchProcess)
                {
                    res = efileForm.ShowDialog();
                    if (res == DialogResult.Yes)
                    {
                        if (!this.CHOSValidation())
                        {
                            res = DialogResult.No;
                        }
                    }
                }

                if (res == DialogResult.Yes)
                {
                    formSubmissionXml = efileForm.chXML;
                    if (validatePreSubmission())
                    {
                        // Passes hasChanged so ProcessElectronicVersion knows whether the user
                        // edited the XML in the dialog.
                        fileNow = ProcessElectronicVersion(efileForm.hasChanged);
                    }
                }
            }

            return fileNow;
        }


        /// <summary>
        /// Depending upon whether Save or Print option has been selected then execute the correct software process
        /// </summary>
        private bool ProcessPDFVersion()
        {
            // Stays false unless electronic filing runs and succeeds; the early returns in the
            // name-change checks also return it as false.
            bool fileNow = false;

            // The viewer gets both the "Staff"-prefixed name and the staff member's numeric id.
            string signedOnStaff = "Staff" + brarozoObj.SignedOnStaff();
            int staffBRAROZOId = brarozoObj.StaffMember(brarozoObj.SignedOnStaff()).BrarozoId();

            string reportName = brarozoObj.MakeTempFileName("pdf");
            // Process the form according to the user preferences
            brarozoObj.DisplayStatusMessage("Populating form", 60);

            // Get the filing logo that is to be placed on the form

            string logoPath = string.Empty;
            // The logo path is filled in through the ref argument and stays empty if nothing is
            // set.
            brarozoObj.GetLogoPath(ref logoPath);

            // Find out the state of the CH logo to be placed on the form
            companiesHouseLogoSource chLogo;
            // CH takes precedence over None, and Filing is used when neither option is set.
            if (brarozoObj.CHLogoCH())
                chLogo = companiesHouseLogoSource.CH;
            else if (brarozoObj.CHLogoNone())
                chLogo = companiesHouseLogoSource.None;
            else
                chLogo = companiesHouseLogoSource.Filing;

            // Work out the CH logo alignment
            horizontalAlignment chLogoAlignment = horizontalAlignment.both;

            // For 2006 forms: both flags give both, only left gives left1, only right gives right,
            // and neither leaves the default both. Other forms use left1 only when the left flag
            // is set.
            if (brarozoObj.Is2006Form(formType))
            {
                if (brarozoObj.CHLogo2006AlignLeft() && brarozoObj.CHLogo2006AlignRight())
                    chLogoAlignment = horizontalAlignment.both;
                else if (brarozoObj.CHLogo2006AlignLeft())
                    chLogoAlignment = horizontalAlignment.left1;
                else if (brarozoObj.CHLogo2006AlignRight())
                    chLogoAlignment = horizontalAlignment.right;
            }
            else
            {
                if (brarozoObj.CHLogoAlignLeft())
                    chLogoAlignment = horizontalAlignment.left1;
            }

            // Get client 
            string clientId = null;
            ClientReference clientRef = null;
            // Without a client, both the identifier and the attachment reference stay null.
            if (brarozoObj.Client != null)
            {
                clientId = brarozoObj.Client.Identifier();

                // Include client reference for READ ATTACHMENTS
                clientRef = new ClientReference((byte)brarozoObj.Client.Type(), brarozoObj.Client.BrarozoId());
            }

            //Decide on reading formSubmission or printed doc which will have latest printed on attributes
            string docXML = printedDocXml;
            PDFViewer pdfViewer = null;
            // Same preference as the Excel path: printed XML first, then the submission XML.
            if (string.IsNullOrEmpty(docXML))
            {
                docXML = formSubmissionXml;
            }

            bool showFieldBoxes = true;
            bool applyFormSpecificFixes = true;
            IncorporationPrintSaveCheck printLicenceCheck = null;
            // print check only applies for incorporation forms

            if (formType == Forms.ch20 || formType == Forms.ch225 || formType == Forms.ch10 || formType == Forms.ch11 || formType == Forms.ch2000 || formType == Forms.ch2001 || formType == Forms.ch2002 || formType == Forms.ch2010)
            {
                // Only for the listed incorporation forms: with a CoForms licence nothing changes.
                bool coFormsLice = brarozoObj.IsCoFormsLicenced();
                bool coSecLice = brarozoObj.IsCoSecLicenced();
                // With neither licence, field boxes and form-specific fixes are switched off. With
                // only a CoSec licence, both stay on and the viewer is given the callback below as
                // its print check.
                if (!coFormsLice)
                {
                    if (!coSecLice)
                    {
                        showFieldBoxes = false;
                        applyFormSpecificFixes = false;
                    }
                    else
                    {
                        // The delegate wraps IncorporationPrintSaveLicenceCheck, so the client's
                        // registration is read when the viewer invokes the check and not here.
                        printLicenceCheck = new IncorporationPrintSaveCheck(IncorporationPrintSaveLicenceCheck);
                    }
                }

            }

            // printLicenceCheck stays null except in the CoSec-only case, and clientRef stays null
            // without a client.
            pdfViewer = new PDFViewer(docXML, formType, brarozoObj.CHState, brarozoObj.programsDirectory, brarozoObj.databaseDirectory, signedOnStaff, staffBRAROZOId, reportName, fontGroups, chLogoAlignment, chLogo, logoPath, brarozoObj.CHLogoNoBorders(), clientId, showFieldBoxes, applyFormSpecificFixes, printLicenceCheck, clientRef, eventDate);

            // The report opens protected.
            pdfViewer.InitialLockState = reportLockingState.protect;

            brarozoObj.DisplayStatusMessage("Complete", 100);

            // if this is a batch process then a print should be sent to the print
            if (brarozoObj.batchProcess)
            {
                brarozoObj.DisplayStatusMessage("Sending to printer", 100);
            }

            brarozoObj.stopProgressBar();
            brarozoObj.StatusMessage("");

            // In print mode - Display the form in the pdf viewer
            pdfViewer.ShowPDF(GetParentWindow(), brarozoObj.batchProcess);

            // The temp PDF is queued for cleanup in every state.
            brarozoObj.AddDocToTidyList(reportName);

            // only log if printing
            if (brarozoObj.CHState == FormState.PRINTING)
            {
                // Check to see if the form has been printed
                if (pdfViewer.wasPrinted())
                {
                    // Lifetime print totals change only for ch363s under the server or plain
                    // production options; every other form passes 0.
                    short lifetimeDelta = 0;

                    // increment the lifetime print total for this form type
                    if (formType == Forms.ch363s)
                    {
                        if (brarozoObj.productionOptions363 == ProductionOptions363.server ||
                            brarozoObj.productionOptions363 == ProductionOptions363.plain)
                        {
                            lifetimeDelta = 1;
                        }
                    }

                    // Runs only when the viewer reports that the form was printed.
                    brarozoObj.ClientEvent.FormHasBeenPrinted(lifetimeDelta, formDesc);
                }

                // Logging passes on whether the viewer uploaded the report.
                CommsTrackForm(reportName, pdfViewer.ReportWasUploaded);

                if (allowEfileSend && fileElectronically)
                {
                    // Because && binds tighter than ||, the block is entered unless all three
                    // hold: the form is one of the listed incorporation forms, the run is a batch,
                    // and batchPreventEmail is set. ch225 is not in this list.
                    if (
                        formType != Forms.ch20
                        && formType != Forms.ch10
                        && formType != Forms.ch11
                        && formType != Forms.ch2000
                        && formType != Forms.ch2001
                        && formType != Forms.ch2002
                        && formType != Forms.ch2010
                        || !brarozoObj.batchProcess
                        || !brarozoObj.batchPreventEmail
	                    )
                    {
                        // Defaults to Yes, so batch runs skip the dialog, the name-change checks
                        // and the company number rewrite.
                        DialogResult res = DialogResult.Yes;

                        FileElectronically efileForm = new FileElectronically(formSubmissionXml, false, formType);

                        if (!brarozoObj.batchProcess)
                        {
                            res = efileForm.ShowDialog();

                            if (res == DialogResult.Yes)
                            {
                                // CHOSValidation runs before the name-change checks, so a failed
                                // validation never shows the name-change dialogs.
                                if (!this.CHOSValidation())
                                {
                                    res = DialogResult.No;
                                }
                                else if (formType == Forms.chNM01 || formType == Forms.ch14 || formType == Forms.ch1010 || formType == Forms.ch151 || formType == Forms.ch2810)
                                {
                                    // Company type codes compared below; the business type check
                                    // also requires the value 1.
                                    const int companyTypeLtdByGuarantee = 5;
                                    const int companyTypeLtdByShares = 4;
                                    bool confirmNameChange = true;

                                    // For business type 1 with company type 5 or 4, the s60
                                    // warning is shown. Any other client goes straight to the
                                    // confirmation dialog.
                                    if (brarozoObj.Client.BusinessType() == 1)
                                    {
                                        if (brarozoObj.Client.GetCompanyType(brarozoObj.ClientEvent.DateOccurred()) == companyTypeLtdByGuarantee || brarozoObj.Client.GetCompanyType(brarozoObj.ClientEvent.DateOccurred()) == companyTypeLtdByShares)
                                        {
                                            string clientName = brarozoObj.Client.NameAsAt(brarozoObj.ClientEvent.DateOccurred());
                                            string exemptStatus = "";
                                            if (brarozoObj.Client.GetCompanyType(brarozoObj.ClientEvent.DateOccurred()) == companyTypeLtdByGuarantee)
                                            {
                                                exemptStatus = "'Ltd by guarantee, s60'";
                                            }
                                            else if (brarozoObj.Client.GetCompanyType(brarozoObj.ClientEvent.DateOccurred()) == companyTypeLtdByShares)
                                            {
                                                exemptStatus = "'Ltd by shares, s60'";
                                            }
                                            else
                                            {
                                                exemptStatus = "?";
                                            }
                                            // The message box offers only OK, so showing it ends
                                            // the method with fileNow still false and nothing
                                            // filed.
                                            if (MessageBox.Show("The client '" + clientName + "' is specified as " + exemptStatus + " exempt\n\nWhere the company is exempt under s60, Companies House require the change of name application to be submitted by paper along with a NE01 form.", "Company Secretarial Forms", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                                            {
                                                return fileNow;
                                            }
                                            confirmNameChange = false;
                                        }
                                    }

                                    // A Cancel in the confirmation dialog also ends the method
                                    // without filing.
                                    if (confirmNameChange)
                                    {
                                        ChangeOfNameConfirmation nameClintConfirmForm = new ChangeOfNameConfirmation(ref _brarozoObj, formType);

                                        if (nameClintConfirmForm.ShowDialog() == DialogResult.Cancel)
                                        {
                                            return fileNow;
                                        }
                                    }

                                    // ch151 skips the company number rewrite; the other
                                    // name-change forms get it.
                                    if (formType != Forms.ch151)
                                    {
                                        // Applies only when the registration text is exactly
                                        // "England and Wales" or "Wales".
                                        if (brarozoObj.Client.RegisteredInAsString() == "England and Wales" || brarozoObj.Client.RegisteredInAsString() == "Wales")
                                        {
                                            // Keeps only the digits, e.g. "AB 12345" becomes
                                            // "12345"; with no digits the XML is left alone.
                                            string companyNumber = new string(brarozoObj.Client.CompanyNumber().Where(char.IsDigit).ToArray());
                                            if (!string.IsNullOrEmpty(companyNumber))
                                            {
                                                // Left-pads to eight characters, so "12345" becomes
                                                // "00012345"; numbers of eight digits or more are
                                                // unchanged.
                                                string paddedCompanyNo = companyNumber.PadLeft(8, '0');
                                                string chXML = FilingCore.Common.UpdateXmlNode(efileForm.chXML, "CompanyNumber", paddedCompanyNo);
                                                // A null or empty result from UpdateXmlNode keeps
                                                // the dialog's XML as it was.
                                                if (!string.IsNullOrEmpty(chXML))
                                                {
                                                    efileForm.chXML = chXML;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (res == DialogResult.Yes)
                        {
                            // Copies the dialog's XML, including any rewritten company number,
                            // into formSubmissionXml before validation.
                            formSubmissionXml = efileForm.chXML;
                            if (validatePreSubmission())
                            {
                                fileNow = ProcessElectronicVersion(efileForm.hasChanged);
                            }

                        }
                    }
                }
            }

            return fileNow;
        }

        /// <summary>
        /// Delegate target for the incorporation print check. It reads brarozoObj.Client each time
        /// it is called, so a client must be loaded.
        /// </summary>
        private void IncorporationPrintSaveLicenceCheck(out bool value)
        {
            value = brarozoObj.Client.CheckRegisteredCoSec();
        }

        private void XmlGenErrHandler(Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore.ErrorSeverity s, string sMsg, string lMsg)
        {
            // Messages with a null or blank short text are dropped. A null long text is stored as
            // empty.
            if (!string.IsNullOrWhiteSpace(sMsg))
            {
                GeneratorError tMsg = new GeneratorError()
                {
                    Severity = s,
                    ShortMsg = sMsg == null ? String.Empty : sMsg,
                    LongMsg = lMsg == null ? String.Empty : lMsg
                };

                // Errors build up in _generatorErrors in the order they are reported and are not
                // shown here.
                _generatorErrors.Add(tMsg);
            }
        }

        /// <summary>
        /// Warnings are kept only when both the message and the caption have non-blank text.
        /// </summary>
        private void FormWarningHandler(string message, string caption)
        {
            if (!string.IsNullOrWhiteSpace(caption) && !string.IsNullOrWhiteSpace(message))
            {
                // Stored as (message, caption), in the order the handler is called.
                _formWarningMsgs.Add(Tuple.Create(message, caption));
            }
        }

    }
}
