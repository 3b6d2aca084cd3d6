// Stand-in for the Companies House XML gateway (https://xmlgw.companieshouse.gov.uk): a small HTTP server on this machine
// (127.0.0.1 only) that answers GovTalk messages from the state file it is given.
//
// Usage: CHXmlGateway.exe --port 18080 --state gateway-state.xml [--process-after SECONDS]
//   --port           the loopback port (else the environment variable CH_GATEWAY_PORT)
//   --state          the XML state file (company register, presenters, submissions, documents); rewritten after each change
//   --process-after  seconds a submission stays PENDING before it is processed (default 0: processed at the first status query)
//
// Requests: POST of a GovTalkMessage (http://www.govtalk.gov.uk/CM/envelope), Header/MessageDetails Class + Qualifier "request"
// + TransactionID + GatewayTest, Header/SenderDetails/IDAuthentication SenderID + Authentication Method/Value
// (CHMD5: SenderID and Value are MD5 hex of presenter ID and authentication code; "clear": the values themselves).
// Body elements of requests are read by local name; every element of a reply is in the envelope namespace.
//
// Classes answered:
//   FormSubmission      Body/FormSubmission/FormHeader (CompanyNumber, CompanyName, CompanyAuthenticationCode, CompanyType,
//                       FormIdentifier, SubmissionNumber). Checked at once (GovTalk error): presenter, submission number
//                       (6 hex digits, unused by this presenter), company number on the register, company authentication code.
//                       Stored as PENDING; reply Qualifier "acknowledgement", Body/SubmissionReceipt.
//                       Processing (at a status query once --process-after has passed), from the state:
//                         form identifier unknown            -> INTERNAL_FAILURE + examiner comment (tried again at each query)
//                         company flagged underExamination    -> PARKED + examiner comment (tried again at each query)
//                         name on the form not the register's -> REJECT 1001
//                         new name (incorporation, ProposedCompanyName) already registered -> REJECT 1002
//                         form named LL... or ...LLP for a company, other Forms-style name for an LLP -> REJECT 1003
//                         incorporation name without the suffix its type needs -> REJECT 1004
//                         company removed from the register   -> REJECT 1005
//                         otherwise ACCEPT; incorporations add the company to the register (new number, authentication code,
//                         incorporation date, certificate); ProposedCompanyName changes the registered name (certificate).
//                       Rejections carry a RejectReference and an examiner comment.
//   GetSubmissionStatus Body SubmissionNumber (any state, unknown -> error 604) or CompanyNumber or neither (all of the presenter);
//                       without SubmissionNumber only statuses not yet acknowledged, at most 20 per reply.
//                       Reply Body/SubmissionStatus/Status (SubmissionNumber, StatusCode, CompanyNumber, Rejections,
//                       IncorporationDetails, ChangeOfNameDetails, Examiner).
//   GetStatusAck        marks the statuses last reported to the presenter as acknowledged.
//   GetDocument         Body DocRequestKey -> Body/Document (DocumentData base64 PDF, DocumentID, CompanyNumber, DocumentDate).
//   CompanyDetails      Body CompanyNumber or CompanyName -> Body/CompanyDetails; presenter optional (public register).
//   GatewayTest=1       presenter and form checks as above, nothing stored or changed; status queries answer no statuses.
// GovTalk errors (Qualifier "error", GovTalkDetails/GovTalkErrors/Error Number + Text): 100 unreadable message, 101 unknown class,
//   502 presenter authentication failure, 601 company not found, 602 wrong company authentication code,
//   603 submission number already used, 604 submission not found, 605 document not found.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CHXmlGateway
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("CH_GATEWAY_PORT");
            string statePath = null;
            int processAfter = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = args[i + 1]; break;
                    case "--state": statePath = args[i + 1]; break;
                    case "--process-after": processAfter = int.Parse(args[i + 1]); break;
                }
            }
            if (string.IsNullOrEmpty(port) || statePath == null)
            {
                Console.Error.WriteLine("usage: CHXmlGateway.exe --port PORT --state STATE.xml [--process-after SECONDS]");
                return 2;
            }

            Gateway gateway = new Gateway(statePath, processAfter);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Companies House XML gateway stand-in listening on http://127.0.0.1:" + port + "/ (state " + Path.GetFullPath(statePath) + ")");
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = reader.ReadToEnd();
                }
                byte[] reply = Encoding.UTF8.GetBytes(gateway.Handle(request));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
