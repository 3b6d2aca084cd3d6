/*
 * PracticeFixture gives each test a temp folder with programs and database folders and a copy of
 * the embedded practice data. It points the component at them through environment variables and
 * builds filing delegates the way the host does. GatewayStandIn runs CHXmlGateway.exe under mono
 * on a free loopback port with its own state file, and points CH_GATEWAY_URL at it. These settings
 * are process-wide, so the assembly attribute turns off parallel test runs; otherwise fixtures
 * would overwrite each other's settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarozo.Tests
{
    /// <summary>
    /// A copy of the example practice data in a folder of its own, with the settings that point the component at it.
    /// </summary>
    internal sealed class PracticeFixture : IDisposable
    {
        public PracticeFixture()
        {
            // A new GUID per fixture keeps each test's files apart.
            Folder = Path.Combine(Path.GetTempPath(), "brarozo-tests-" + Guid.NewGuid().ToString("N"));
            Programs = Directory.CreateDirectory(Path.Combine(Folder, "programs")).FullName;
            Database = Directory.CreateDirectory(Path.Combine(Folder, "database")).FullName;
            DataFile = Resource("practice.xml", Folder);
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            Environment.SetEnvironmentVariable("BRAROZO_PRACTICE_DATA", DataFile);
            // The spool folder is named but not created, so tests can use its existence as a sign
            // that something was produced.
            Environment.SetEnvironmentVariable("BRAROZO_PRINTER_SPOOL", Path.Combine(Folder, "spool"));
            Environment.SetEnvironmentVariable("ISOLPAEH_LOG", Path.Combine(Folder, "events.log"));
        }

        public string Folder { get; }
        public string Programs { get; }
        public string Database { get; }
        public string DataFile { get; }

        /// <summary>The practice data as the component left it.</summary>
        public XElement Data
        {
            // Reloads the file on each read, so it shows what the component has written since.
            // Edits to the returned element are not saved.
            get { return XDocument.Load(DataFile).Root; }
        }

        /// <summary>The event's element in the practice data.</summary>
        public XElement Event(string client, int id)
        {
            // Single throws when the client or event id is absent or appears more than once.
            return Data.Elements("Client").Single(c => (string)c.Attribute("id") == client).Elements("Event").Single(e => (int)e.Attribute("id") == id);
        }

        /// <summary>Copies an example data file (embedded in the tests) into the folder.</summary>
        public static string Resource(string name, string folder)
        {
            // The resource is looked up by the bare file name. File.Create overwrites a file of
            // that name already in the folder.
            string path = Path.Combine(folder, name);
            using (Stream stream = typeof(PracticeFixture).Assembly.GetManifestResourceStream(name))
            using (FileStream file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return path;
        }

        /// <summary>A filing delegate set up as the host sets it; batch runs show no dialogs.</summary>
        public FormFilingDelegate Filing(string client, int eventId, string desc, short formId, FormState state, Format format, bool batch = true)
        {
            FormFilingDelegate filing = new FormFilingDelegate(client, eventId);
            filing.formDesc = desc;
            filing.formID = formId;
            filing.formState = state;
            filing.docFormat = format;
            filing.callingApplication = SoftwarePackage.CoSec;
            filing.programsDirectory = Programs;
            filing.databaseDirectory = Database;
            // The event date comes from the delegate's loaded event, so edits to the data file
            // must be saved before this is called.
            filing.eventDate = filing.brarozoObj.ClientEvent.DateOccurred();
            if (batch)
            {
                // Interactive runs skip these batch options so the viewer and dialogs can show.
                filing.SetBatchOptions(0, true, false, true);
            }
            return filing;
        }

        /// <summary>Runs the action on the first open window of type T once it shows (for dialogs a job opens).</summary>
        public static void WhenShown<T>(Action<T> action) where T : Form
        {
            // Works like the viewer wait in FormFilingTests but matches on type, taking the first
            // open form of T.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form != null && form.Visible)
                {
                    timer.Dispose();
                    action(form);
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            try
            {
                // An IOException is ignored, leaving the folder behind, so a file still in use
                // cannot fail a finished test.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>The gateway stand-in on a free loopback port, with a copy of the example state; CH_GATEWAY_URL points at it.</summary>
    internal sealed class GatewayStandIn : IDisposable
    {
        private readonly Process _process;

        public GatewayStandIn(string folder, params XElement[] submissions)
        {
            // The state file is copied into the given folder, and any extra submissions are added
            // under Submissions before the gateway starts reading it.
            StatePath = PracticeFixture.Resource("gateway-state.xml", folder);
            XDocument state = XDocument.Load(StatePath);
            state.Root.Element("Submissions").Add(submissions);
            state.Save(StatePath);
            // Port 0 lets the system pick a free port; the listener is stopped to free it for the
            // gateway.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CHXmlGateway.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --state \"" + StatePath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            System.Threading.ManualResetEvent listening = new System.Threading.ManualResetEvent(false);
            // The handler is attached before BeginOutputReadLine so the listening line cannot be
            // missed.
            _process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.Contains("listening"))
                {
                    listening.Set();
                }
            };
            _process.BeginOutputReadLine();
            // Waits up to 20 seconds for the gateway to print a line containing listening.
            Assert.True(listening.WaitOne(20000), "the gateway stand-in did not start");
            // The URL is set only once the gateway is ready.
            Environment.SetEnvironmentVariable("CH_GATEWAY_URL", "http://127.0.0.1:" + port + "/v1-0/xmlgw/Gateway");
        }

        public string StatePath { get; }

        public IEnumerable<XElement> Submissions
        {
            // Reads the state file afresh each time, so it lists what the gateway has stored since
            // it started.
            get { return XDocument.Load(StatePath).Root.Element("Submissions").Elements("Submission"); }
        }

        public void Dispose()
        {
            // Waiting for exit after Kill makes sure the process has ended before the fixture
            // folder is deleted.
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
