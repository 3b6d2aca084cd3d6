// Stand-in for the Brarozo CHOS product (Companies House Online Services): the XML generator of its Companies House requests.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Brarozo.App.CHOS.XMLGenerator
{
    /// <summary>A CompanyDetails GovTalk request to the Companies House gateway (the public register: no presenter details).</summary>
    public static class CompanyDetailsRequest
    {
        private static readonly XNamespace Ge = "http://www.govtalk.gov.uk/CM/envelope";
        private static readonly XNamespace Ch = "http://xmlgw.companieshouse.gov.uk";

        /// <summary>
        /// Asks the gateway named by the setting CH_GATEWAY_URL for the register entry of a company number (or, without one, a name).
        /// Returns the CompanyDetails element, or null with the gateway's reason when it has no such company.
        /// Throws ApplicationException when the gateway cannot be asked or refuses the request otherwise.
        /// </summary>
        public static XElement Send(string companyNumber, string companyName, out string notFoundReason)
        {
            string url = Environment.GetEnvironmentVariable("CH_GATEWAY_URL");
            if (string.IsNullOrEmpty(url))
            {
                throw new ApplicationException("The Companies House gateway address (setting CH_GATEWAY_URL) is not set.");
            }
            XElement request = new XElement(Ge + "GovTalkMessage", new XElement(Ge + "EnvelopeVersion", "1.0"),
                new XElement(Ge + "Header", new XElement(Ge + "MessageDetails", new XElement(Ge + "Class", "CompanyDetails"),
                    new XElement(Ge + "Qualifier", "request"), new XElement(Ge + "TransactionID", DateTime.Now.Ticks.ToString("X")), new XElement(Ge + "GatewayTest", "0"))),
                new XElement(Ge + "GovTalkDetails", new XElement(Ge + "Keys")),
                new XElement(Ge + "Body", new XElement(Ch + "CompanyDetailsRequest",
                    string.IsNullOrEmpty(companyNumber) ? new XElement(Ch + "CompanyName", companyName) : new XElement(Ch + "CompanyNumber", companyNumber))));
            XDocument response;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    client.Encoding = System.Text.Encoding.UTF8;
                    response = XDocument.Parse(client.UploadString(url, request.ToString()));
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is System.Xml.XmlException)
            {
                throw new ApplicationException("Companies House could not be asked (" + url + "): " + e.Message, e);
            }
            XElement error = response.Descendants(Ge + "Error").FirstOrDefault();
            notFoundReason = null;
            if (error != null)
            {
                string text = (string)error.Element(Ge + "Text");
                if ((string)error.Element(Ge + "Number") != "601")
                {
                    throw new ApplicationException("Companies House refused the company check: " + text);
                }
                notFoundReason = text;
                return null;
            }
            return response.Descendants(Ge + "CompanyDetails").First();
        }
    }
}
