using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.GovTalkMessage
{
    /// <summary>What a status query asks about.</summary>
    public enum PollType
    {
        PresenterID = 0,
        SubNumber,
        CompanyNumber,
        Test
    }

    /// <summary>
    /// Builds the GovTalk messages sent to the Companies House XML gateway: the envelope (message class, transaction ID,
    /// test flag, presenter ID and authentication code as CHMD5 hashes) around the form submission, status query,
    /// status acknowledgement or document request. The gateway address comes from the setting CH_GATEWAY_URL
    /// (CH_GATEWAY_BETA_URL for the beta gateway).
    /// </summary>
    public class GovTalkMessageGenerator
    {
        private static readonly XNamespace Ge = "http://www.govtalk.gov.uk/CM/envelope";
        private static readonly XNamespace Ch = "http://xmlgw.companieshouse.gov.uk";

        private readonly bool _compS;
        private string _transactionID;

        /// <summary>A generator for a form submission; the presenter details come from initCHInfo.</summary>
        /// <param name="compS">The message is sent by the CompS package (named as the channel's product).</param>
        public GovTalkMessageGenerator(bool compS)
        {
            _compS = compS;
            // GetEnvironmentVariable returns null when the setting is absent, so govTalkURL can be
            // null.
            govTalkURL = GatewayURL(false);
        }

        /// <summary>A generator for the given presenter's queries.</summary>
        public GovTalkMessageGenerator(string presenterID, string presenterAuthentication, string presenterEmail)
        {
            // Null becomes an empty string so the hashes and the email element always get a value.
            this.presenterID = presenterID ?? "";
            this.presenterAuthentication = presenterAuthentication ?? "";
            this.presenterEmail = presenterEmail ?? "";
            govTalkURL = GatewayURL(false);
        }

        /// <summary>The gateway address the message is sent to.</summary>
        public string govTalkURL { get; set; }

        /// <summary>The presenter ID.</summary>
        public string presenterID { get; private set; } = "";

        /// <summary>The presenter authentication code.</summary>
        public string presenterAuthentication { get; private set; } = "";

        /// <summary>The presenter's email address.</summary>
        public string presenterEmail { get; private set; } = "";

        /// <summary>Reads the presenter details from the practice data.</summary>
        public void initCHInfo(ref BRAROZO brarozo)
        {
            PracticeDetails practice = brarozo.PracticeDetails();
            presenterID = practice.CHPresenterId();
            presenterAuthentication = practice.CHPresenterAuthentication();
            presenterEmail = practice.CHPresenterEmail();
            practice.FinalDispose();
        }

        /// <summary>Starts a new transaction: the messages generated from now on carry a new transaction ID.</summary>
        public void InitTransactionID(BRAROZO brarozo)
        {
            // The ID is the UTC tick count in uppercase hex, for example 255 ticks gives "FF". Two
            // calls within one tick give the same ID.
            _transactionID = DateTime.UtcNow.Ticks.ToString("X");
        }

        /// <summary>The FormSubmission message for the form XML; a test message (GatewayTest) unless the access is LIVE.</summary>
        public string GenerateGovTalkMessage(string formSubmissionXml, GatewayAccess access, bool beta)
        {
            XElement form;
            try
            {
                form = XElement.Parse(formSubmissionXml);
            }
            catch (XmlException e)
            {
                throw new ApplicationException("The form XML cannot be sent to Companies House: " + e.Message, e);
            }
            // Generating changes govTalkURL, so the address must be read after this call.
            govTalkURL = GatewayURL(beta);
            // Any access other than LIVE sets GatewayTest to 1.
            return Envelope("FormSubmission", access != GatewayAccess.LIVE, form);
        }

        /// <summary>
        /// The GetSubmissionStatus message: by submission number or company number (pollValue), or every status not yet
        /// acknowledged for the presenter; PollType.Test sends it to the test gateway (the presenter details check).
        /// </summary>
        public string GenerateGetSubmissionStatus(ref BRAROZO brarozo, string presenterID, PollType pollType, string pollValue, bool beta)
        {
            // This uses the presenterID parameter, which hides the property; the envelope's
            // SenderID still hashes the property.
            XElement query = new XElement(Ch + "GetSubmissionStatus", new XElement(Ch + "PresenterID", presenterID));
            // PresenterID and Test add no selector, so the query covers every status not yet
            // acknowledged.
            if (pollType == PollType.SubNumber)
            {
                query.Add(new XElement(Ch + "SubmissionNumber", pollValue));
            }
            else if (pollType == PollType.CompanyNumber)
            {
                query.Add(new XElement(Ch + "CompanyNumber", pollValue));
            }
            govTalkURL = GatewayURL(beta);
            return Envelope("GetSubmissionStatus", pollType == PollType.Test, query);
        }

        /// <summary>The GetStatusAck message: the statuses last received are acknowledged, so they are not sent again.</summary>
        public string GenerateGetStatusAck(ref BRAROZO brarozo)
        {
            // GetStatusAck and GetDocument leave govTalkURL as the last generated message set it.
            // A null body gives an empty Body element.
            return Envelope("GetStatusAck", false, null);
        }

        /// <summary>The GetDocument message for a document (certificate) named by its DocRequestKey.</summary>
        public string GenerateDocumentRequest(ref BRAROZO brarozo, string docRequestKey)
        {
            return Envelope("GetDocument", false, new XElement(Ch + "GetDocument", new XElement(Ch + "DocRequestKey", docRequestKey)));
        }

        private static string GatewayURL(bool beta)
        {
            return Environment.GetEnvironmentVariable(beta ? "CH_GATEWAY_BETA_URL" : "CH_GATEWAY_URL");
        }

        private string Envelope(string messageClass, bool test, XElement body)
        {
            XElement message = new XElement(Ge + "GovTalkMessage", new XElement(Ge + "EnvelopeVersion", "1.0"),
                new XElement(Ge + "Header",
                    new XElement(Ge + "MessageDetails", new XElement(Ge + "Class", messageClass), new XElement(Ge + "Qualifier", "request"),
                        new XElement(Ge + "TransactionID", _transactionID ?? DateTime.UtcNow.Ticks.ToString("X")), new XElement(Ge + "GatewayTest", test ? "1" : "0")),
                    new XElement(Ge + "SenderDetails",
                        new XElement(Ge + "IDAuthentication", new XElement(Ge + "SenderID", Md5(presenterID)),
                            new XElement(Ge + "Authentication", new XElement(Ge + "Method", "CHMD5"), new XElement(Ge + "Value", Md5(presenterAuthentication)))),
                        new XElement(Ge + "EmailAddress", presenterEmail))),
                new XElement(Ge + "GovTalkDetails", new XElement(Ge + "Keys"),
                    new XElement(Ge + "ChannelRouting", new XElement(Ge + "Channel", new XElement(Ge + "Product", _compS ? "CompS" : "Brarozo")))),
                new XElement(Ge + "Body", body));
            // XElement.ToString writes no declaration, so one is prepended. The string must then
            // be encoded as UTF-8 when sent, to match what it declares.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + message;
        }

        private static string Md5(string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? "")).Select(b => b.ToString("x2")));
            }
        }
    }
}
