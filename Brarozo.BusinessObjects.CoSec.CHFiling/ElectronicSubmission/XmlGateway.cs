using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.ElectronicSubmission
{
    /// <summary>
    /// Sends a GovTalk message to the Companies House XML gateway and keeps the exchange: the request and the response are
    /// written under the save file name (_REQUEST.xml / _RESPONSE.xml). A gateway that cannot be reached or answers something
    /// unreadable throws ApplicationException; a GovTalk error answer returns false (for a test submission it throws, with the
    /// gateway's reason).
    /// </summary>
    public class XmlGateway
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly XNamespace Ge = "http://www.govtalk.gov.uk/CM/envelope";

        private readonly BRAROZO _brarozo;
        private readonly string _url;
        private readonly bool _keepRequest;
        private readonly bool _keepResponse;
        private readonly bool _showReply;

        /// <summary>A gateway exchange for the message.</summary>
        /// <param name="brarozo">The practice session (batch runs show no dialogs).</param>
        /// <param name="url">The gateway address.</param>
        /// <param name="govTalkMessage">The GovTalk message to send.</param>
        /// <param name="keepRequest">Keep the request under the save file name.</param>
        /// <param name="keepResponse">Keep the response under the save file name.</param>
        /// <param name="showReply">Show the gateway's receipt or refusal to the user (written to the log in batch runs).</param>
        public XmlGateway(ref BRAROZO brarozo, string url, string govTalkMessage, bool keepRequest, bool keepResponse, bool showReply)
        {
            _brarozo = brarozo;
            _url = url;
            this.govTalkMessage = govTalkMessage;
            _keepRequest = keepRequest;
            _keepResponse = keepResponse;
            _showReply = showReply;
        }

        /// <summary>The GovTalk message to send.</summary>
        public string govTalkMessage { private get; set; }

        /// <summary>The gateway's answer to the last message sent.</summary>
        public string gatewayResponse { get; private set; }

        /// <summary>Sends the message; true when the gateway accepted it. receipt: the receipt was confirmed (by the user when shown).</summary>
        public bool SubmitToGateway(string saveFilename, ref bool receipt)
        {
            return SubmitToGateway(saveFilename, false, ref receipt);
        }

        /// <summary>Sends the message; true when the gateway accepted it. A test submission refused by the gateway throws with its reason.</summary>
        public bool SubmitToGateway(string saveFilename, bool test, ref bool receipt)
        {
            // The address is checked before the request is kept, so a missing setting leaves no
            // request file behind.
            if (string.IsNullOrEmpty(_url))
            {
                throw new ApplicationException("The Companies House gateway address is not set (setting CH_GATEWAY_URL, or CH_GATEWAY_BETA_URL for the beta gateway).");
            }
            // The request is kept before sending, so it is on disk even when the gateway cannot be
            // reached.
            Keep(_keepRequest, saveFilename + "_REQUEST.xml", govTalkMessage);
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    gatewayResponse = client.UploadString(_url, govTalkMessage);
                }
            }
            catch (WebException e)
            {
                throw new ApplicationException("The Companies House gateway at " + _url + " could not be reached: " + e.Message, e);
            }
            // The response is kept before it is parsed, so an unreadable answer can still be
            // looked at.
            Keep(_keepResponse, saveFilename + "_RESPONSE.xml", gatewayResponse);

            XElement root;
            try
            {
                root = XDocument.Parse(gatewayResponse).Root;
            }
            catch (XmlException e)
            {
                throw new ApplicationException("The Companies House gateway's answer could not be read: " + e.Message, e);
            }
            // Every lookup uses the GovTalk envelope namespace. An answer without Header or
            // MessageDetails has no "error" qualifier, so it counts as accepted.
            XElement details = root.Element(Ge + "Header")?.Element(Ge + "MessageDetails");
            string messageClass = (string)details?.Element(Ge + "Class");
            if ((string)details?.Element(Ge + "Qualifier") == "error")
            {
                // Each Error gives one line "Number: Text". A missing Number or Text adds nothing,
                // so a line can read ": Text".
                string reason = string.Join("\n", root.Descendants(Ge + "Error").Select(e => (string)e.Element(Ge + "Number") + ": " + (string)e.Element(Ge + "Text")));
                string message = "Companies House refused the " + messageClass + " message.\n\n" + reason;
                // Newlines are replaced so that the log entry stays on one line.
                _logger.Warn(message.Replace("\n", " "));
                // A test submission throws before receipt is set, so the caller's value is left as
                // it was.
                if (test)
                {
                    throw new ApplicationException(message);
                }
                if (_showReply && !_brarozo.batchProcess)
                {
                    MessageBox.Show(message, "Companies House Gateway", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                receipt = false;
                return false;
            }

            // When nothing is shown, receipt stays true. Only the dialog's result can clear it.
            receipt = true;
            XElement submission = root.Element(Ge + "Body")?.Element(Ge + "SubmissionReceipt");
            // A receipt is logged in batch runs too. Only the message box is left out there.
            if (_showReply && submission != null)
            {
                // The company part is left out when CompanyNumber is missing or empty, e.g.
                // "(CS01) at ...".
                string text = "Companies House have received submission " + (string)submission.Element(Ge + "SubmissionNumber") + " (" + (string)submission.Element(Ge + "FormIdentifier")
                    + (string.IsNullOrEmpty((string)submission.Element(Ge + "CompanyNumber")) ? "" : ", company " + (string)submission.Element(Ge + "CompanyNumber"))
                    + ") at " + (string)submission.Element(Ge + "DateReceived") + ".\n\nIts status is " + (string)submission.Element(Ge + "StatusCode") + ": poll for the result later.";
                _logger.Info(text.Replace("\n", " "));
                if (!_brarozo.batchProcess)
                {
                    receipt = MessageBox.Show(text, "Companies House Gateway", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK;
                }
            }
            return true;
        }

        private static void Keep(bool keep, string fileName, string text)
        {
            // An empty file name keeps nothing.
            if (keep && !string.IsNullOrEmpty(fileName))
            {
                string directory = Path.GetDirectoryName(fileName);
                // A bare file name has no directory part and is written to the working directory.
                if (!string.IsNullOrEmpty(directory))
                {
                    // The directory is created first because File.WriteAllText does not create
                    // missing directories.
                    Directory.CreateDirectory(directory);
                }
                // A null text is written as an empty file.
                File.WriteAllText(fileName, text ?? "");
            }
        }
    }
}
