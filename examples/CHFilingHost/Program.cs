/*
 * Drives the filing component's form and polling objects from the command line, as the practice
 * application would. It reads `--name value` options after a command word and points the
 * BRAROZO_PRACTICE_DATA environment variable at the practice data file. It then dispatches to form
 * production, status polling or a gateway test. Each path builds one component object, checks its
 * continueOK flag before setting any fields, copies the options into public fields, makes one call
 * and prints the outcome. Main turns the result into an exit code: 0 for success, 1 for failure, 2
 * for an unknown command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace CHFilingHost
{
    /// <summary>
    /// Does the practice application's part for the Companies House filing component, and no more:
    ///   form --data FILE --client ID --event N --desc ad01 [--id N] [--state PRINTING] [--format pdf|word|excel|submission]
    ///        [--app CoSec] [--programs DIR] [--database DIR] [--efile] [--event-date yyyy-MM-dd] [--audit PENDING_CH]
    ///        [--batch FLAGS,PRINT,NOEMAIL,LOGCOMMS]
    ///   poll --data FILE [--submission N | --company NUMBER] [--programs DIR] [--database DIR]
    ///   gatewaytest --data FILE [--programs DIR] [--database DIR]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Dictionary<string, string> options = Options(args);
            // The variable is set before any component object is built; without --data the current
            // value is written back, so a variable that was never set stays unset.
            Environment.SetEnvironmentVariable("BRAROZO_PRACTICE_DATA", Option(options, "data", Environment.GetEnvironmentVariable("BRAROZO_PRACTICE_DATA")));
            string programs = Option(options, "programs", AppDomain.CurrentDomain.BaseDirectory);
            // With no options at all, both directories are the executable's own folder, because
            // the database default follows the programs value.
            string database = Option(options, "database", programs);
            // args[0] is only the command word; Options starts reading at index 1, so the command
            // is never taken as an option.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "form":
                    return ProduceForm(options, programs, database) ? 0 : 1;
                case "poll":
                case "gatewaytest":
                    // Both commands share the presenter setup; Poll branches on the command name
                    // after that setup.
                    return Poll(args[0], options, programs, database) ? 0 : 1;
                default:
                    Console.Error.WriteLine("usage: CHFilingHost form|poll|gatewaytest --data practice.xml ... (see Program.cs)");
                    return 2;
            }
        }

        private static bool ProduceForm(Dictionary<string, string> options, string programs, string database)
        {
            // A missing --client gives an empty string and a missing --event gives 0; int.Parse
            // throws on non-numeric text, and nothing here catches it.
            FormFilingDelegate filing = new FormFilingDelegate(Option(options, "client", ""), int.Parse(Option(options, "event", "0")));
            // If the constructor reports that it cannot continue, no fields are set and Main
            // returns 1.
            if (!filing.continueOK)
            {
                return false;
            }
            filing.formDesc = Option(options, "desc", "");
            filing.formID = short.Parse(Option(options, "id", "0"));
            filing.formState = (FormState)Enum.Parse(typeof(FormState), Option(options, "state", "PRINTING"));
            // A --format word outside the four keys of Formats throws KeyNotFoundException; "pdf"
            // selects CHFormSimpleText.
            filing.docFormat = Formats[Option(options, "format", "pdf")];
            filing.callingApplication = (SoftwarePackage)Enum.Parse(typeof(SoftwarePackage), Option(options, "app", "CoSec"));
            filing.programsDirectory = programs;
            filing.databaseDirectory = database;
            filing.fileElectronically = options.ContainsKey("efile");
            // Without --event-date, the date is read from the client event the filing object
            // already holds.
            filing.eventDate = options.ContainsKey("event-date") ? DateTime.Parse(options["event-date"]) : filing.brarozoObj.ClientEvent.DateOccurred();
            if (options.ContainsKey("audit"))
            {
                filing.auditEventStatus = (AuditEventStatus)Enum.Parse(typeof(AuditEventStatus), options["audit"]);
            }
            if (options.ContainsKey("batch"))
            {
                // --batch must hold four comma-separated parts, a short then three booleans, for
                // example "3,true,false,true"; fewer parts throw IndexOutOfRangeException.
                string[] batch = options["batch"].Split(',');
                filing.SetBatchOptions(short.Parse(batch[0]), bool.Parse(batch[1]), bool.Parse(batch[2]), bool.Parse(batch[3]));
            }
            // The form path succeeds whenever ProcessForm returns, whether or not it reports the
            // form as sent; the submission number is printed only when one was set.
            bool sent = filing.ProcessForm();
            Console.WriteLine("ProcessForm: form {0} ({1}), e-filed: {2}{3}", filing.formDesc, filing.formType, sent,
                string.IsNullOrEmpty(filing.formSubmissionNumber) ? "" : ", submission number " + filing.formSubmissionNumber);
            return true;
        }

        private static bool Poll(string command, Dictionary<string, string> options, string programs, string database)
        {
            FormStatusPolling polling = new FormStatusPolling();
            if (!polling.continueOK)
            {
                return false;
            }
            // Presenter ID, authentication code and response address all come from the practice
            // details, not from options.
            PracticeDetails practice = new BRAROZO("", 0).PracticeDetails();
            polling.presenterID = practice.CHPresenterId();
            polling.presenterAuthentication = practice.CHPresenterAuthentication();
            polling.presenterResponseAddr = practice.CHPresenterEmail();
            // Polling always uses the LIVE gateway; no option changes this.
            polling.gatewayAccess = GatewayAccess.LIVE;
            polling.programsDirectory = programs;
            polling.databaseDirectory = database;
            if (command == "gatewaytest")
            {
                // The test returns before --submission and --company are read, so those options
                // have no effect here.
                polling.SubmissionTest();
                Console.WriteLine("Gateway test: " + (polling.testSucceeded ? "succeeded" : "failed"));
                return polling.testSucceeded;
            }
            // --submission is read as hexadecimal, so "1A" gives 26; without it the number is 0.
            polling.SubmissionNumber = options.ContainsKey("submission") ? Convert.ToUInt32(options["submission"], 16) : 0;
            polling.companyNumber = Option(options, "company", "");
            polling.GetSubmissionStatus();
            Console.WriteLine("Status update: {0}, last status: {1}", polling.updateOccured, polling.EFileStatus);
            polling.Clean();
            // Clean runs before returning, and the exit code is 0 only when the poll reported an
            // update.
            return polling.updateOccured;
        }

        /// <summary>
        /// Keys are matched case-sensitively, so "PDF" is not found.
        /// </summary>
        private static readonly Dictionary<string, Format> Formats = new Dictionary<string, Format>
        {
            { "pdf", Format.CHFormSimpleText },
            { "word", Format.CHFormWordDoc },
            { "excel", Format.CHFormExcel },
            { "submission", Format.CHFormSubmsn }
        };

        /// <summary>
        /// A token starting with "--" takes the next token as its value, unless that token also
        /// starts with "--" or there is none; "--efile --client 7" gives efile="" and client="7".
        /// Tokens that follow no option are skipped, and a repeated option keeps its last value.
        /// </summary>
        private static Dictionary<string, string> Options(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("--"))
                {
                    bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
                    options[args[i].Substring(2)] = hasValue ? args[++i] : "";
                }
            }
            return options;
        }

        private static string Option(Dictionary<string, string> options, string name, string fallback)
        {
            // The fallback applies only when the option is absent; "--event" given with no value
            // yields "", which int.Parse then rejects.
            return options.TryGetValue(name, out string value) ? value : fallback;
        }
    }
}
