/*
 * Queries the Companies House XML gateway for the status of e-filed forms and writes the results
 * back through the shared brarozoObj, which supplies directories, practice details and the
 * database update calls. GetSubmissionStatus picks a poll mode from the submission number, company
 * number or presenter ID, sends a GovTalk status request and passes each response to
 * ProcessResponse. ProcessResponse stores each submission's status, rejection, incorporation and
 * examiner notes, then acknowledges the status message. It then downloads certificates for
 * accepted submissions into the database directory. SubmissionTest sends a single test-gateway
 * request to check presenter details and then disposes brarozoObj, as Clean also does.
 */
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.GovTalkMessage;
using Brarozo.BusinessObjects.CoSec.CHFiling.ElectronicSubmission;
using Brarozo.BusinessObjects.CoSec.CHFiling.XmlGenericValidation;
using System;
using System.IO;
using System.Globalization;
using System.Windows.Forms; 
using System.Xml;
using NLog;


namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
   /// <summary>
   /// Each public operation builds its own GovTalkMessageGenerator and XmlGateway from the
   /// presenter fields, so these fields and the directory and gateway properties must be set before
   /// GetSubmissionStatus or SubmissionTest is called.
   /// </summary>
   public class FormStatusPolling
   {
      /// <summary>
      /// NLog logger used only for the Info traces around the gateway submit and the database
      /// status update.
      /// </summary>
      private static Logger _logger = LogManager.GetCurrentClassLogger();
      private GatewayAccess _gatewayAccess;

      //public information to operate on
      private uint _submissionNumber;
      /// <summary>
      /// The presenter ID, authentication and response address are passed unchanged to every
      /// GovTalkMessageGenerator this class creates, including those for the acknowledgement and
      /// certificate requests.
      /// </summary>
      private string _companyNumber;
      private string _presenterID;
      private string _presenterAuthentication;
      private string _presenterResponseAddr;

      #region Public Methods


      /// <summary>
      /// Copied onto brarozoObj just before each status or test request, so a change here takes
      /// effect on the next call.
      /// </summary>
      public GatewayAccess gatewayAccess
      {
         get { return _gatewayAccess; }
         set { _gatewayAccess = value; }
      }

      /// <summary>
      /// a) For individual polling:-
      /// In the form of a 1 to 6 digit number
      /// b) For bulk polling:-
      /// The str value is not used
      /// </summary>
      public uint SubmissionNumber
      {
         get { return _submissionNumber; }
         set { _submissionNumber = value; }
      }

      /// <summary>
      /// In the form of an 8 digit number.
      /// To be used only for forms 225, 244, 287
      /// </summary>
      public string companyNumber
      {
         get { return _companyNumber; }
         set { _companyNumber = value; }
      }

      public string presenterID
      {
         get { return _presenterID; }
         set { _presenterID = value; }
      }

      public string presenterAuthentication
      {
         get { return _presenterAuthentication; }
         set { _presenterAuthentication = value; }
      }

      public string presenterResponseAddr
      {
         get { return _presenterResponseAddr; }
         set { _presenterResponseAddr = value; }
      }
      #endregion Public Methods
      /// <summary>
      /// Shared object that every method uses for directories, practice details, status messages
      /// and database writes; SubmissionTest and Clean dispose it and set it to null, after which
      /// the other methods can't use this instance.
      /// </summary>
      BRAROZO brarozoObj = null;

      /// <summary>
      /// Value sent with the status request: the hex submission number or the zero-padded company
      /// number, set by SetPollingType; in presenter-ID mode it keeps whatever value it held
      /// before.
      /// </summary>
      private string pollValue;
      /// <summary>
      /// Chosen by SetPollingType for GetSubmissionStatus, or set to PollType.Test by
      /// SubmissionTest.
      /// </summary>
      private PollType pollingType;
      /// <summary>
      /// Set true after each gateway submit that returns true in GetSubmissionStatus, whether or
      /// not any status row was actually changed.
      /// </summary>
      public bool updateOccured;
      /// <summary>
      /// Set true only when the test submission in SubmissionTest returns true from the gateway.
      /// </summary>
      public bool testSucceeded;
      public bool continueOK;

      /// <summary>
      /// Built in ProcessResponse and reused by GetChildNodeValue and createCertificateFile, so any
      /// XPath using the ge prefix needs ProcessResponse to have run first.
      /// </summary>
      XmlNamespaceManager nsmanager;

      /// <summary>
      /// Creates its own brarozoObj; if that throws, the error is shown in a dialog and any partly
      /// created object is disposed, leaving brarozoObj null.
      /// </summary>
      public FormStatusPolling()
      {

          try
          {
              brarozoObj = new BRAROZO("", 0);
              updateOccured = false;
              testSucceeded = false;
              continueOK = true;
          }
          catch (Exception e)
          {
              ExceptionDialog ed = new ExceptionDialog(e);
              ed.ShowDialog();
              if (brarozoObj != null)
              {
                  brarozoObj.FinalDispose();
                  brarozoObj = null;
              }
              GC.Collect();
              GC.WaitForPendingFinalizers();

          }

      }

      /// <summary>
      /// Uses the caller's object, which SubmissionTest and Clean will dispose; the three public
      /// flags keep their default value of false here.
      /// </summary>
      public FormStatusPolling(BRAROZO brarozo)
      {
          brarozoObj = brarozo;
      }

      /// <summary>
      /// Passed with databaseDirectory to brarozoObj.SetDirectoryLocations before each request.
      /// </summary>
      private string _programsDirectory = "";
      public string programsDirectory
      {
          get { return _programsDirectory; }
          set { _programsDirectory = value; }
      }

      /// <summary>
      /// Directory handed to brarozoObj; certificates are later copied into
      /// brarozoObj.databaseDirectory.
      /// </summary>
      private string _databaseDirectory = "";
      public string databaseDirectory
      {
          get { return _databaseDirectory; }
          set { _databaseDirectory = value; }
      }

      /// <summary>
      /// Holds the mapped status of the most recently processed submission node; an
      /// INTERNAL_FAILURE stays eInternalFailure here even though ePARTIAL is what gets stored.
      /// </summary>
      public EfileStatus EFileStatus { get; set; }

      /// <summary>
      /// Sends one status request to the test gateway to confirm the presenter credentials, reports
      /// success in a message box, and in every case disposes brarozoObj in the finally block.
      /// </summary>
      public void SubmissionTest()
      {
         try
         {
            if (brarozoObj != null)
            {
               // Directories and gateway access must be on brarozoObj before the generator and
               // gateway read them.
               brarozoObj.SetDirectoryLocations(this.programsDirectory, this.databaseDirectory);
               brarozoObj.gatewayAccess = this.gatewayAccess;
               GovTalkMessageGenerator gtMessageGen = new GovTalkMessageGenerator(presenterID, presenterAuthentication,
                  presenterResponseAddr);

                // Always use Test Gateway
                pollingType = PollType.Test;
                // UseBetaGateway is read from the environment each time, so changing CH_BETA
                // affects the next call without a restart.
                string govTalkMessage = gtMessageGen.GenerateGetSubmissionStatus(ref brarozoObj, presenterID, pollingType,
                                                                                 pollValue, UseBetaGateway());

                // The same three flag values are used for every XmlGateway in this class.
                XmlGateway xmlgw = new XmlGateway(ref brarozoObj, gtMessageGen.govTalkURL, govTalkMessage, true, true, false);
                // Build a unique name for the delivered file
                PracticeDetails practice = brarozoObj.PracticeDetails( );
                // The log file name joins the log directory, the presenter ID, a tag and the
                // current day, month, year, hour, minute and second as unpadded numbers with no
                // separators.
                string saveFilename = brarozoObj.logDirectory + practice.CHPresenterId() + "_GATEWAYTEST_" +
                   DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() +
                   DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() +
                   DateTime.Now.Second.ToString();
                practice.FinalDispose();
                practice = null;
               // There is no requirement to retain the receipt for the test submit
               bool receipt = false;
               // A false result leaves testSucceeded false and shows nothing; exceptions go to the
               // EfileFailure dialog below.
               if (xmlgw.SubmitToGateway(saveFilename, true, ref receipt))
               {
                  testSucceeded = true;
                  MessageBox.Show("EFile test submission succeeded, Companies House have confirmed\n" +
                     "that the test submission was received successfully and the Presenter\ndetails are valid.", "E-File Test Submission",
                      MessageBoxButtons.OK, MessageBoxIcon.Information);
               }
            }
            else
            {
               throw new ApplicationException("BRAROZO object is null.");
            }
         }
         catch ( Exception genericException )
         {
            // Any failure, including the null-object case above, is reported through the dialog
            // rather than rethrown.
            ExceptionDialog exceptionDisplay = new ExceptionDialog( genericException );
            exceptionDisplay.Mode = ExceptionDialog.eMessageType.EfileFailure;
            exceptionDisplay.ShowDialog();
         }
         finally
         {
             // Runs on success and failure alike, so this instance can't run another request
             // afterwards.
             if (brarozoObj != null)
             {
                 brarozoObj.FinalDispose();
                 brarozoObj = null;
             }
             GC.Collect();
             GC.WaitForPendingFinalizers();
         }
      }

       private void SetTestServiceURLS(ref string govTalkMessage, GovTalkMessageGenerator gtMsgGen)
      {
         govTalkMessage = govTalkMessage.Replace("xmlgw.companieshouse.gov.uk/v2-1/schema/", "xml09gw.companieshouse.gov.uk/v2-1/schema/");
         if(govTalkMessage.Contains("xmlgw.companieshouse.gov.uk/v1-0/schema/"))
         {
            govTalkMessage = govTalkMessage.Replace("xmlgw.companieshouse.gov.uk/v1-0/schema/", "xml09gw.companieshouse.gov.uk/v1-0/schema/");
         }
         
         gtMsgGen.govTalkURL = gtMsgGen.govTalkURL.Replace("xmlgw.companieshouse.gov.uk", "xml09gw.companieshouse.gov.uk");
      }

      /// <summary>
      /// Polls the live gateway for one submission, one company or all of a presenter's
      /// submissions, and repeats the same request while ProcessResponse reports a full batch;
      /// every exception is caught and shown in a message box.
      /// </summary>
      public void GetSubmissionStatus()
      {
         try
         {
            brarozoObj.StatusMessage("");

            // A zero submission number means bulk polling, so updates are tagged as coming from a
            // scan rather than from a user marking a single submission.
            UpdatedByMethod updatedBy = SubmissionNumber == 0 ? UpdatedByMethod.ScanDirectorySubmissionEvent : UpdatedByMethod.IndividualSubmissionMarkedByUser;

            // Must run before the message is generated, because it sets both pollingType and
            // pollValue.
            SetPollingType();
            brarozoObj.RefreshAll();
            if (pollingType == PollType.SubNumber)
            {
               // Submission numbers are shown in hex padded to six digits, so 255 appears as
               // '0000FF'.
               brarozoObj.StatusMessage("Querying status of submission number '" + SubmissionNumber.ToString("X").PadLeft(6, '0') + "'");

            }
            if (pollingType == PollType.PresenterID)
            {
               brarozoObj.StatusMessage("Querying Presenter ID '" + presenterID.ToString() + "'");

            }

            // Directories and gateway access are pushed to brarozoObj before the generator and
            // gateway are built from it.
            brarozoObj.SetDirectoryLocations(this.programsDirectory, this.databaseDirectory);
            brarozoObj.gatewayAccess = this.gatewayAccess;

            GovTalkMessageGenerator gtMessageGen = new GovTalkMessageGenerator(presenterID, presenterAuthentication,
               presenterResponseAddr);
            string govTalkMessage = gtMessageGen.GenerateGetSubmissionStatus(ref brarozoObj, presenterID, pollingType, pollValue,
                UseBetaGateway());
            
            // The gateway is built once, so each pass of the loop below resubmits the same
            // message.
            XmlGateway xmlgw = new XmlGateway(ref brarozoObj, gtMessageGen.govTalkURL, govTalkMessage, true, true, false);

            // The loop runs again only when ProcessResponse returns true, which happens when the
            // response held exactly 20 status entries.
            bool startOver = true;
            while (startOver)
            {
                if (pollingType == PollType.SubNumber)
                {
                    brarozoObj.StatusMessage("Querying status of submission number '" + SubmissionNumber.ToString("X").PadLeft(6, '0')
                        + "' : Submitting query to Companies House Gateway...");

                }

                // Build a unique name for the delivered file
                PracticeDetails practice = brarozoObj.PracticeDetails();
                // A new time-stamped log name is built on each pass, so repeated passes within the
                // same second share a name.
                string saveFilename = brarozoObj.logDirectory + practice.CHPresenterId() + "_SUBMISSIONSTATUS_" +
                   DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() +
                   DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                practice.FinalDispose();
                practice = null;


               // There is no requirement to retain the receipt for the status submit
               bool receipt = false;
               // On success the response is processed and may trigger another pass; on failure the
               // loop ends.
               if (xmlgw.SubmitToGateway(saveFilename, ref receipt))
               {
                  _logger.Info(String.Format("GetSubmissionStatus: After SubmitToGateway: saveFilename {0}, receipt {1}", saveFilename, receipt));
                  // ProcessResponse writes database rows, sends the acknowledgement and fetches
                  // certificates before this returns.
                  startOver = ProcessResponse(xmlgw.gatewayResponse, updatedBy );
                  _logger.Info(String.Format("GetSubmissionStatus: After ProcessResponse: scan {0}, xmlgw.gatewayResponse {1}, updatedBy {2} ",startOver,xmlgw.gatewayResponse,updatedBy));
                  // Set after processing, so it is not set if ProcessResponse throws.
                  updateOccured = true;
                  if (pollingType == PollType.SubNumber)
                  {
                     brarozoObj.StatusMessage("Querying status of submission number '" + SubmissionNumber.ToString("X").PadLeft(6, '0') + "' : Update complete");
                  }
               }
               else
               {
                  // A failed submit ends polling without retrying.
                  startOver = false;
                  // Only single-submission and company polls show the no-record warning;
                  // presenter-ID polls fail silently.
                  if (pollingType == PollType.SubNumber || pollingType == PollType.CompanyNumber)
                  {
                     MessageBox.Show("Efile status update failed: \n\nCompanies House have no record of submission number \n'" +
                        SubmissionNumber.ToString("X").PadLeft(6, '0') + "' for the Presenter ID '" + presenterID +
                        "'.\n\nPlease ensure the presenter details are accurate for\nthis EFile and try again.", "Query EFile Status",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                  }
               }

            }

         }
         catch (Exception e)
         {
            // Catches everything, including an unknown status code thrown by ProcessResponse, a
            // null brarozoObj and XML or date parse errors, so nothing propagates to the caller.
            System.Windows.Forms.MessageBox.Show("BRAROZO Efile Scanner Internal Exception occurred: \n\n" + e.Message + "\n\nThe process that caused the exception has been aborted. For more information please contact BRAROZO support.",
                "Company Secretarial Forms", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);

         }
      }

      /// <summary>
      /// Releases brarozoObj after polling; GetSubmissionStatus does not dispose it itself, so
      /// callers are expected to call this afterwards.
      /// </summary>
      public void Clean()
      {
         if (brarozoObj != null)
         {
            brarozoObj.StatusMessage("");
            brarozoObj.FinalDispose();
            brarozoObj = null;
         }
         GC.Collect();
         GC.WaitForPendingFinalizers();
      }

      /// <summary>
      /// Acknowledges the status message just processed; ProcessResponse calls it after storing
      /// every status entry and before requesting certificates.
      /// </summary>
      private void SendStatusAck()
      {
         GovTalkMessageGenerator gtMessageGen = new GovTalkMessageGenerator(presenterID, presenterAuthentication, presenterResponseAddr);
         // The acknowledgement message is built from brarozoObj alone, with no submission-specific
         // values passed here.
         string govTalkMessage = gtMessageGen.GenerateGetStatusAck(ref brarozoObj);
         XmlGateway xmlgw = new XmlGateway(ref brarozoObj, gtMessageGen.govTalkURL, govTalkMessage, true, true, false);
         PracticeDetails practice = brarozoObj.PracticeDetails( );
         // Build a unique name for the delivered file
         string saveFilename = brarozoObj.logDirectory + practice.CHPresenterId() + "_STATUSACK_" +
            DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() +
            DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
         practice.FinalDispose();
         practice = null;
         try
         {
            // There is no requirement to retain the receipt for the status submit
            bool receipt = false;
            // The result is ignored; only an ApplicationException is caught and rethrown with a
            // clearer prefix.
            xmlgw.SubmitToGateway(saveFilename, ref receipt);
         }
         catch (ApplicationException ex)
         {
            // Other exception types pass through unchanged.
            throw new ApplicationException("Failed to acknowledge reciept of status : " + ex.Message);
         }
      }

      /// <summary>
      /// Parses a status response, stores each submission's status and notes, acknowledges it, then
      /// requests certificates for accepted submissions; returns true only when the response held
      /// exactly 20 status entries.
      /// </summary>
      private bool ProcessResponse(string xmlResp, UpdatedByMethod updatedBy)
      {
         bool hideAccept = false;

         XmlDocument xmlResponse = new XmlDocument();
         // A malformed response throws an XmlException here, before any database write.
         xmlResponse.Load(new StringReader(xmlResp));
         nsmanager = new XmlNamespaceManager(xmlResponse.NameTable);
         nsmanager.AddNamespace("ge", "http://www.govtalk.gov.uk/CM/envelope");
         nsmanager.AddNamespace("mb", "http://xmlgw.companieshouse.gov.uk");
         nsmanager.AddNamespace("fs", "http://xmlgw.companieshouse.gov.uk/Header");
         nsmanager.AddNamespace("", string.Empty);

         //  get submissions
          var submissionsXPath = "/ge:GovTalkMessage/ge:Body/ge:SubmissionStatus/ge:Status";
          // Only Status elements under the GovTalk envelope body are read; an empty list skips all
          // updates, the acknowledgement and certificate requests, and returns false.
          XmlNodeList submissionNodes = xmlResponse.DocumentElement.SelectNodes(submissionsXPath, nsmanager);

          if (submissionNodes.Count > 0)
         {
             // Twenty entries is treated as a full batch: 20 returns true and causes another poll,
             // while 19 returns false.
             hideAccept = submissionNodes.Count == 20;

             foreach (XmlNode submissionNode in submissionNodes)
            {
               uint submissionNumber = 0;
               string statusCode = "";
               // Submission numbers arrive as hex text, so '0000FF' parses to 255; a missing or
               // non-hex value throws and stops processing.
               submissionNumber = uint.Parse(GetChildNodeValue(submissionNode, "./ge:SubmissionNumber"), NumberStyles.AllowHexSpecifier);
               statusCode = GetChildNodeValue(submissionNode, "./ge:StatusCode");
               // Reset before the switch so the value never carries over from the previous node.
               EFileStatus = EfileStatus.ePROCESSED;

               switch (statusCode)
               {
                   case "ACCEPT":
                       EFileStatus = EfileStatus.ePROCESSED;
                       break;

                   case "REJECT":
                       EFileStatus = EfileStatus.eREJECTED;
                       break;

                   case "PENDING":
                       EFileStatus = EfileStatus.ePENDING;
                       break;

                   case "PARKED":
                       EFileStatus = EfileStatus.eParked;
                       break;

                   case "INTERNAL_FAILURE":
                       EFileStatus= EfileStatus.eInternalFailure;
                       break;

                   // An unrecognised code stops processing here; entries already handled keep
                   // their updates, but no acknowledgement is sent.
                   default:
                       throw new ApplicationException("Could not read StatusCode during polling");
               }

               string rejectReference = "";

               // Need to find any rejections nodes and if found then get the reference from this node
               XmlNode rejectionsNode = submissionNode.SelectSingleNode("./ge:Rejections", nsmanager);
               // Only the first RejectReference under Rejections is kept; without a Rejections
               // node the reference stays empty.
               if (rejectionsNode != null)
               {
                   rejectReference = GetChildNodeValue(rejectionsNode, "./ge:RejectReference");
               }

               // An internal failure is stored as ePARTIAL, while the EFileStatus property keeps
               // eInternalFailure for the examiner handling below.
               EfileStatus EFileStatusToStore = this.EFileStatus;
               if (EFileStatusToStore == EfileStatus.eInternalFailure)
               {
                   EFileStatusToStore = EfileStatus.ePARTIAL;
               }

               _logger.Info(String.Format("ProcessResponse: Updating the efile status: submissionNum {0}, RejectReference {1}, EFileStatusToStore:{2}, updatedBy:{3}", submissionNumber, rejectReference,EFileStatusToStore,updatedBy));

               // A failed database update is only logged; the remaining notes for this submission
               // are still written.
               if (!brarozoObj.UpdateEfileStatus(submissionNumber, (short)EFileStatusToStore, rejectReference, (short)updatedBy))
               {
                  LogError("Failed to update database for submission number '" +
                     submissionNumber.ToString("X").PadLeft(6, '0') + "' with efile status '" +
                     statusCode + "'");
               }

               _logger.Info(String.Format("ProcessResponse: Updated the efile status: submissionNum {0}, RejectReference {1}, EFileStatusToStore:{2}, updatedBy:{3}", submissionNumber, rejectReference, EFileStatusToStore, updatedBy));

                // true is passed only with the first note written for this submission in this
                // response, and false with each later one.
                bool firstNote = true;

               // Reject Details

               XmlNodeList rejectNodes = null;

               if (rejectionsNode != null)
                {
                    // Every Reject child becomes a separate note as 'code, description'; entries
                    // with an empty code are skipped and don't clear firstNote.
                    rejectNodes = rejectionsNode.SelectNodes("./ge:Reject", nsmanager);
                    if (rejectNodes != null && rejectNodes.Count > 0)
                   {
                        foreach (XmlNode rejectNode in rejectNodes)
                       {
                            string rejectCode = GetChildNodeValue(rejectNode, "./ge:RejectCode");
                            string rejectDescription = GetChildNodeValue(rejectNode, "./ge:Description");
                        
                            if (!string.IsNullOrEmpty(rejectCode))
                            {
                                if (!brarozoObj.UpdateEfileNotes(submissionNumber, (short)NoteType.eRejectReasonAndDescription, rejectCode + ", " + rejectDescription, firstNote))
                                {
                                    LogError("Failed to update database for submission number '" +
                                        submissionNumber.ToString("X").PadLeft(6, '0') + "' with rejection description '" + 
                                        rejectCode + ", " + rejectDescription + "'");
                                }
                                firstNote = false;
                            }
                       }

                   }
                }

               // Incorporation details are stored only for ACCEPT responses.
               if (EFileStatus == EfileStatus.ePROCESSED)
               {
                  // Incorporation details
                  XmlNode incorporationNode = submissionNode.SelectSingleNode("./ge:IncorporationDetails", nsmanager);
                  if (incorporationNode != null)
                  {
                     // The company number is read from the Status node itself, not from the
                     // IncorporationDetails child.
                     string companyNumber = GetChildNodeValue(submissionNode, "./ge:CompanyNumber");
                     try
                     {
                        // A value that parses as zero, such as '00000000', is blanked; a
                        // non-numeric or empty value throws, is caught, and is kept as it is.
                        if (Convert.ToInt32(companyNumber) == 0)
                        {
                           companyNumber = string.Empty;
                        }
                     }
                     catch { }
                     // Each incorporation field is written as a separate note only when it is
                     // non-empty.
                     if (!string.IsNullOrEmpty(companyNumber))
                     {
                         if (!brarozoObj.UpdateEfileNotes(submissionNumber, (short)NoteType.eCompanyNumber, companyNumber, firstNote))
                        {
                           LogError("Failed to update database for submission number '" +
                              submissionNumber.ToString("X").PadLeft(6, '0') + "' with company number '" +
                              companyNumber + "'");
                        }
                        firstNote = false;
                     }
                     string incorpDate = GetChildNodeValue(incorporationNode, "./ge:IncorporationDate");
                     if (!string.IsNullOrEmpty(incorpDate))
                     {
                        // The date must be exactly yyyy-MM-dd, or a FormatException aborts the
                        // whole response; it is stored in the current culture's short date format.
                        DateTime d = DateTime.ParseExact(incorpDate, "yyyy-MM-dd", null);
                        string incorpDateString = d.ToShortDateString();
                         if (!brarozoObj.UpdateEfileNotes(submissionNumber, (short)NoteType.eIncorporationDate, incorpDateString, firstNote))
                        {
                           LogError("Failed to update database for submission number '" +
                              submissionNumber.ToString("X").PadLeft(6, '0') + "' with incorporation date '" +
                              incorpDateString + "'");
                        }
                        firstNote = false;
                     }
                     string authCode = GetChildNodeValue(incorporationNode, "./ge:AuthenticationCode");
                     if (!string.IsNullOrEmpty(authCode))
                     {
                         if (!brarozoObj.UpdateEfileNotes(submissionNumber, (short)NoteType.eAuthenticationCode, authCode, firstNote))
                        {
                           LogError("Failed to update database for submission number '" +
                              submissionNumber.ToString("X").PadLeft(6, '0') + "' with authentication code '" +
                              authCode + "'");
                        }
                        firstNote = false;
                     }
                     // The combined incorporation record is written only when a date exists, even
                     // if the company number or authentication code is empty.
                     if (!string.IsNullOrEmpty(incorpDate))
                     {
                        DateTime d = DateTime.ParseExact(incorpDate, "yyyy-MM-dd", null);
                        string incorpDateString = d.ToShortDateString();
                        if (!brarozoObj.UpdateEfileIncorpDetails(submissionNumber, companyNumber, authCode, incorpDateString ) )
                        {
                           LogError("Failed to update database for submission number '" +
                              submissionNumber.ToString("X").PadLeft(6, '0') + "' with incorporation details '" +
                              companyNumber + ", " + authCode + ", " + incorpDate + "'");
                        }
                        firstNote = false;
                     }
                  }

               }
               // Examiner Comments
               XmlNode examinerNode = submissionNode.SelectSingleNode("./ge:Examiner", nsmanager);
               // Examiner notes are written only when a telephone number or a comment is present.
               if (examinerNode != null)
               {
                  string examinerTelephone = GetChildNodeValue(examinerNode, "./ge:Telephone");
                  string examinerComment = GetChildNodeValue(examinerNode, "./ge:Comment");
                  if (!string.IsNullOrEmpty(examinerTelephone) ||
                     !string.IsNullOrEmpty(examinerComment))
                  {
                     // For an internal failure the examiner text is wrapped in a generic message
                     // explaining that the status was not updated.
                     if (EFileStatus == EfileStatus.eInternalFailure)
                     {
                        string internalFailureString = "Companies House have reported an INTERNAL FAILURE, the status has not therefore been updated.\r\n\r\n";
                        internalFailureString += "It is recommended that the status is checked at a later time. If problems persist please contact Companies\r\n";
                        internalFailureString += "House for further details.\r\n\r\n";
                        internalFailureString += "Examiner : " + examinerTelephone + ", " + examinerComment;
                        if (!brarozoObj.UpdateEfileNotes(submissionNumber, (short)NoteType.eGenericMessage, internalFailureString, firstNote))
                        {
                           LogError("Failed to update database for submission number '" +
                              submissionNumber.ToString("X").PadLeft(6, '0') + "' with examiner details '" +
                              internalFailureString + "'");
                        }

                     }
                     else
                     {
                        string examinerString = examinerTelephone + ", " + examinerComment;
                         if (!brarozoObj.UpdateEfileNotes(submissionNumber, (short)NoteType.eExaminerDetails, examinerString, firstNote))
                        {
                           LogError("Failed to update database for submission number '" +
                              submissionNumber.ToString("X").PadLeft(6, '0') + "' with examiner details '" +
                              examinerString + "'");
                        }
                     }
                  }
               }
            }
            // Sent once, after every status entry has been stored.
            SendStatusAck();

            // Get Certificates
            foreach (XmlNode submissionNode in submissionNodes)
            {
               // Uses a second pass over the same nodes, so certificate requests start only after
               // the acknowledgement has been sent.
               if (string.Compare(GetChildNodeValue(submissionNode, "./ge:StatusCode"), "ACCEPT") == 0)
               {
                  string certificateType = "Incorporation";
                  XmlNode certificateNode = submissionNode.SelectSingleNode("./ge:IncorporationDetails", nsmanager);
                  // Incorporation details take priority, then change of name, then charge; the
                  // label follows whichever node is found first.
                  if (certificateNode == null)
                  {
                     certificateNode = submissionNode.SelectSingleNode("./ge:ChangeOfNameDetails", nsmanager);
                     certificateType = "Change of Name";
                  }
                  if (certificateNode == null)
                  {
                     certificateNode = submissionNode.SelectSingleNode("./ge:ChargeDetails", nsmanager);
                     certificateType = "Charge";
                  }
                  if (certificateNode != null)
                  {
                     // The same zero-to-empty rule as above is applied, and the result is used
                     // only in the downloaded file's name.
                     string companyNumber = GetChildNodeValue(submissionNode, "./ge:CompanyNumber");
                     try
                     {
                        if (Convert.ToInt32(companyNumber) == 0)
                        {
                           companyNumber = string.Empty;
                        }
                     }
                     catch { }
                     // Parsed again here because the first loop's local value is out of scope.
                     uint submissionNumber = uint.Parse(GetChildNodeValue(submissionNode, "./ge:SubmissionNumber"), NumberStyles.AllowHexSpecifier);
                     string docRequestKey = GetChildNodeValue(certificateNode, "./ge:DocRequestKey");
                     // A failure here throws an ApplicationException, so certificates for later
                     // nodes are not requested.
                     getCertificate(docRequestKey, companyNumber, submissionNumber, certificateType);
                  }
               }
            }
         }
         // Also returned after certificates are fetched, so GetSubmissionStatus loops only once
         // all of this work is done.
         return hideAccept;
      }

      #region Xml Parsing methods

      private string GetNodeAttributeValue(XmlNode node, string attributeName)
      {
         return node.Attributes[attributeName].Value;
      }

      private string GetNodeValue(XmlNode parentNode)
      {
         return GetChildNodeValue(parentNode, null);
      }

      /// <summary>
      /// Returns the inner text of the parent, or of the first child matching the XPath, and an
      /// empty string when that node is missing.
      /// </summary>
      private string GetChildNodeValue(XmlNode parentNode, string childNodeXPath)
      {
         string value = "";
         // A null or empty path reads the parent itself, which may be null.
         if (string.IsNullOrEmpty(childNodeXPath))
         {
            //get value from parent
            if (parentNode != null)
            {
               value = parentNode.InnerText;
            }
         }
         else
         {
            //get value from child
            XmlNode childNode = parentNode.SelectSingleNode(childNodeXPath, nsmanager);
            // The XPath is resolved with nsmanager, so ge-prefixed paths depend on ProcessResponse
            // having built it.
            if (childNode != null)
            {
               value = childNode.InnerText;
            }
         }
         return value;
      }
      #endregion

      /// <summary>
      /// Decides the poll mode by precedence: presenter ID by default, a company number overrides
      /// it, and a non-zero submission number overrides both.
      /// </summary>
      private void SetPollingType()
      {
         pollingType = PollType.PresenterID;
         // The company number is padded to eight digits and written back to the property, so
         // '12345' becomes '00012345'.
         if (!string.IsNullOrEmpty(companyNumber))
         {
            pollingType = PollType.CompanyNumber;
            pollValue = companyNumber = companyNumber.PadLeft(8, '0');
         }
         // A submission number is sent as six-digit hex, so 4096 becomes '001000'.
         if (SubmissionNumber > 0)
         {
            pollingType = PollType.SubNumber;
            pollValue = SubmissionNumber.ToString("X").PadLeft(6, '0');
         }
      }

      #region certificate methods
      /// <summary>
      /// Requests a certificate by its document key, saves it, copies it into the database
      /// directory and records its path against the submission; only an ApplicationException is
      /// caught and rethrown.
      /// </summary>
      private void getCertificate(string docRequestKey, string companyNumber, uint subNum, string certificateType)
      {
         GovTalkMessageGenerator gtMessageGen = new GovTalkMessageGenerator(presenterID, presenterAuthentication, presenterResponseAddr);
         string govTalkMessage = gtMessageGen.GenerateDocumentRequest(ref brarozoObj, docRequestKey);
         XmlGateway xmlgw = new XmlGateway(ref brarozoObj, gtMessageGen.govTalkURL, govTalkMessage, true, true, false);
         try
         {

            PracticeDetails practice = brarozoObj.PracticeDetails( );
            // The company number is cleaned of file-name characters before it is used in the log
            // file name.
            string saveFilename = brarozoObj.logDirectory + practice.CHPresenterId() + "_DocRequest_" + ToFileNamePart(companyNumber);
            practice.FinalDispose();
            practice = null;
            bool receipt = false;
            if (xmlgw.SubmitToGateway(saveFilename, ref receipt))
            {
               // Returns a path even when writing failed, so the existence check below decides
               // whether to copy it.
               string incorporationCertificateName = createCertificateFile(xmlgw.gatewayResponse);
               FileInfo incorporationCertificateFile = new FileInfo(incorporationCertificateName);
               // When the file is missing, the copy step is skipped and the uncopied path is still
               // logged against the submission.
               if (incorporationCertificateFile.Exists)
               {
                  DirectoryInfo incorporationCertificateOutputDirectory = new DirectoryInfo(brarozoObj.databaseDirectory);
                  if (!incorporationCertificateOutputDirectory.Exists)
                  {
                     incorporationCertificateOutputDirectory.Create();
                  }
                  // The GUID prefix keeps copies of certificates with the same name from
                  // colliding, because CopyTo here does not overwrite.
                  string incorporationCertificateOutputName = incorporationCertificateOutputDirectory.FullName + "\\{" + Guid.NewGuid().ToString() + "}_" + incorporationCertificateFile.Name;
                  incorporationCertificateFile.CopyTo(incorporationCertificateOutputName);
                  FileInfo incorporationCertificateOutputFile = new FileInfo(incorporationCertificateOutputName);
                  if (incorporationCertificateOutputFile.Exists)
                  {
                     incorporationCertificateName = incorporationCertificateOutputName;
                  }                  
               }
               // The copy's path is recorded when the copy exists; otherwise the temporary path in
               // the programs directory is recorded.
               if (!brarozoObj.LogIncorporationCertificate(subNum, incorporationCertificateName))
               {
                  LogError("Failed to log " +
                     certificateType + " Certificate '" + incorporationCertificateName + "' for submission number '" +
                     subNum.ToString("X").PadLeft(6, '0') + "'");

               }
               else
               {
                  // Successful logging is also written through LogError, which is the only file
                  // log used here.
                  LogError(certificateType + " certificate logged for Submission number '" + subNum.ToString("X").PadLeft(6, '0') + "' ");

                  // The temporary file is deleted only after the database accepted the record.
                  if (incorporationCertificateFile.Exists)
                  {
                     incorporationCertificateFile.Delete();
                  }
               }
            }

         }
         catch (ApplicationException ex)
         {
            throw new ApplicationException("Failed to get Incorporation Certificate : " + ex.Message);
         }
      }

      /// <summary>
      /// Decodes the base64 DocumentData of the first Document element into a PDF in the programs
      /// directory and returns its path, or an empty string when the response has no Document
      /// element.
      /// </summary>
      private string createCertificateFile(string responseXml)
      {
         string certificateFileName = "";
         XmlDocument xmlResponse = new XmlDocument();
         xmlResponse.Load(new StringReader(responseXml));
         // Uses nsmanager from the earlier status response to resolve the ge prefix in this
         // separate document.
         XmlNode node = xmlResponse.SelectSingleNode("//ge:Document", nsmanager);
         if (node != null)
         {
            string documentData = GetChildNodeValue(node, "./ge:DocumentData");
            string documentId = GetChildNodeValue(node, "./ge:DocumentID");
            // Without a DocumentID the name is built from the company number and document date,
            // joined by an underscore.
            if (string.IsNullOrEmpty(documentId))
            {
               documentId = GetChildNodeValue(node, "./ge:CompanyNumber") + "_" + GetChildNodeValue(node, "./ge:DocumentDate") + ".pdf";
            }
            else
            {
               documentId = documentId + ".pdf";
            }
            // Any character invalid in a file name becomes an underscore.
            documentId = ToFileNamePart(documentId);
            try
            {
               // The programs directory is joined without adding a separator, so it must already
               // end with one.
               certificateFileName = brarozoObj.programsDirectory + documentId;
               byte[] certData = Convert.FromBase64String(documentData);
               // CreateNew throws if the file exists; that and any decode or write error is
               // swallowed, leaving the path returned without a written file.
               FileStream fStream = new FileStream(certificateFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
               fStream.Write(certData, 0, certData.Length);
               fStream.Close();
            }
            catch (Exception)
            {
            }
         }
         return certificateFileName;
      }

      /// <summary>
      /// Replaces each character that Windows forbids in file names with '_', so 'AB/12:3' becomes
      /// 'AB_12_3'; null or empty input is returned unchanged.
      /// </summary>
      private static string ToFileNamePart(string value)
      {
         if (string.IsNullOrEmpty(value))
         {
            return value;
         }
         // The invalid set comes from the running platform.
         char[] invalidChars = Path.GetInvalidFileNameChars();
         char[] chars = value.ToCharArray();
         for (int i = 0; i < chars.Length; i++)
         {
            if (Array.IndexOf(invalidChars, chars[i]) >= 0)
            {
               chars[i] = '_';
            }
         }
         return new string(chars);
      }

      #endregion

      /// <summary>
      /// Appends a time-stamped line to the scanner log in the programs directory; every error is
      /// swallowed so logging never interrupts status processing.
      /// </summary>
      private void LogError(string logMessage)
      {
          // The file is created if missing, but the Logs directory is not, so a missing directory
          // silently drops the entry.
          string logFilename = brarozoObj.programsDirectory + "\\Logs\\CSEfileScanner.log";
          try
          {
              FileInfo f = new FileInfo(logFilename);
              if (!f.Exists)
              {
                  f.Create().Close();
              }
              StreamWriter w = File.AppendText(logFilename);
              if (w != null)
              {
                  // The message is encrypted and base64-encoded before being written.
                  string encryptedMessageForLog = logMessage;
                  try
                  {
                      // encrypt contents of log file
                      encryptedMessageForLog = Convert.ToBase64String(BRAROZO.Portal.IPD.Core.Encryption.Crypto.Encrypt(logMessage, BRAROZO.Portal.IPD.Core.Encryption.Crypto._xmlKey));
                  }
                  catch (Exception)
                  {
                  }
                  w.WriteLine("\r\n{0} - Xml Filing - {1}", DateTime.Now, encryptedMessageForLog);
                  w.Flush();
              }
              w.Close();
          }
          catch (Exception)
          {
          }
      }

       /// <summary>
       /// Reads CH_BETA from the current user's environment; only the exact value 'Y' selects the
       /// beta gateway, so 'y' or 'Yes' return false.
       /// </summary>
       private static bool UseBetaGateway()
       {
           var useBetaGateway = Environment.GetEnvironmentVariable("CH_BETA", EnvironmentVariableTarget.User);
           return useBetaGateway == "Y";
       }
   }
}
