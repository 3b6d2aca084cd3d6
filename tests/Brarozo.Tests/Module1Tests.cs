/*
 * These tests call Module1's managed entry points the way its native half does, covering
 * marshalled narrow strings, overdue dates, telemetry start-up, tax-data checks, GUID, token and
 * file-time conversions, a reference-counted lock, and domain start-up and unload. Much of the
 * state is held in Module1's static fields and in environment variables, so tests reset what they
 * depend on before acting. The telemetry tests load a separate copy of the module assembly from a
 * new folder through reflection. That copy has static state of its own and sees only the telemetry
 * assembly placed beside it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Brarozo.Model;
using CrtSupport;
using Xunit;

namespace Brarozo.Tests
{
    /// <summary>The tax module's managed part, run as its native half calls it.</summary>
    public unsafe class Module1Tests
    {
        private static string NewFolder()
        {
            // Each call makes a uniquely named folder under the temp path so tests never share
            // files.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "m1-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Writes the XML as the tax data store and points BRAROZO_TAX_DATA at it. Reset then drops
        /// whatever the data model had loaded, so the next query reads this file.
        /// </summary>
        private static void UseStore(string xml)
        {
            string store = Path.Combine(NewFolder(), "taxdata.xml");
            File.WriteAllText(store, xml);
            Environment.SetEnvironmentVariable("BRAROZO_TAX_DATA", store);
            BrarozoDataModel.Reset();
        }

        /// <summary>
        /// Allocates unmanaged memory the size of a NarrowString and zeroes it. TidyString then
        /// puts it into its empty state before any text is copied in.
        /// </summary>
        private static std.NarrowString* NewString(string text)
        {
            std.NarrowString* value = (std.NarrowString*)Marshal.AllocHGlobal(sizeof(std.NarrowString));
            *value = default;
            Module1.TidyString(value);
            Module1.MarshalToNativeString(text, value);
            return value;
        }

        private static string Read(std.NarrowString* value)
        {
            // GetConstStringPointer reads through the NarrowStringData layout; new string over an
            // sbyte pointer copies bytes up to the first zero.
            return new string(Module1.GetConstStringPointer((std.NarrowStringData*)value));
        }

        private static bool IsOverDue(DateTime date, int days)
        {
            // The date is passed as yyyy-MM-dd ANSI text, and the unmanaged copy is freed once the
            // call returns.
            IntPtr text = Marshal.StringToHGlobalAnsi(date.ToString("yyyy-MM-dd"));
            bool overdue = Module1.SCON_IsOverDue((sbyte*)text, days);
            Marshal.FreeHGlobal(text);
            return overdue;
        }

        [Fact]
        public void OverdueOnlyBeforeTheLimitDay()
        {
            // With a limit of 30 days, a date exactly 30 days ago is not overdue, and one 31 days
            // ago is.
            DateTime limit = DateTime.Today.AddDays(-30);
            Assert.False(IsOverDue(limit, 30));
            Assert.True(IsOverDue(limit.AddDays(-1), 30));
        }

        [Fact]
        public void TelemetryBesideTheModuleIsStartedAndStopped()
        {
            string folder = NewFolder();
            string log = Path.Combine(folder, "telemetry.log");
            Environment.SetEnvironmentVariable("BRAROZO_TELEMETRY_LOG", log);
            // Places the real telemetry assembly under the name the module copy looks for beside
            // itself.
            File.Copy(typeof(Brarozo.Telemetry.API.Track).Assembly.Location, Path.Combine(folder, "Brarozo.Telemetry.dll"));
            CallModuleCopy(folder, "SCON_Telemetry_Start");
            CallModuleCopy(folder, "SCON_Telemetry_Stop");
            Assert.True(CallModuleCopy(folder, "IsTelemetryEnabled"));
            // The log must hold exactly two lines, start with the module name and the module
            // assembly's version, then stop; the IsTelemetryEnabled check writes nothing.
            Assert.Equal(new[] { "start Brarozo.Tax.Module1 " + typeof(Module1).Assembly.GetName().Version, "stop" }, File.ReadAllLines(log));
        }

        [Fact]
        public void TelemetryStaysOffWithoutTheAssemblyOrWhenFbFails()
        {
            Environment.SetEnvironmentVariable("BRAROZO_TELEMETRY_LOG", Path.Combine(NewFolder(), "telemetry.log"));
            // A folder holding only the module copy has no telemetry assembly, so telemetry
            // reports disabled.
            Assert.False(CallModuleCopy(NewFolder(), "IsTelemetryEnabled"));

            string folder = NewFolder();
            // Save access with a directory makes the builder write the generated assembly into
            // that folder.
            AssemblyBuilder telemetry = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("OlderTelemetry"), AssemblyBuilderAccess.Save, folder);
            // The generated Track type has only a static IsEnabled property returning true. Before
            // start the module reports it enabled; after SCON_Telemetry_Start has run against it,
            // the same copy reports disabled.
            TypeBuilder track = telemetry.DefineDynamicModule("OlderTelemetry", "Brarozo.Telemetry.dll").DefineType("Brarozo.Telemetry.API.Track", TypeAttributes.Public);
            MethodBuilder isEnabled = track.DefineMethod("get_IsEnabled", MethodAttributes.Public | MethodAttributes.Static, typeof(bool), Type.EmptyTypes);
            isEnabled.GetILGenerator().Emit(OpCodes.Ldc_I4_1);
            isEnabled.GetILGenerator().Emit(OpCodes.Ret);
            track.DefineProperty("IsEnabled", PropertyAttributes.None, typeof(bool), null).SetGetMethod(isEnabled);
            track.CreateType();
            telemetry.Save("Brarozo.Telemetry.dll");
            Assert.True(CallModuleCopy(folder, "IsTelemetryEnabled"));
            CallModuleCopy(folder, "SCON_Telemetry_Start");
            Assert.False(CallModuleCopy(folder, "IsTelemetryEnabled"));
        }

        // Calls a copy of the module loaded from the folder given, where it looks for telemetry
        // (the test runner may shadow-copy each assembly to a folder of its own).
        private static bool CallModuleCopy(string folder, string method)
        {
            // The copy is made once per folder. Assembly.LoadFile returns the already loaded
            // assembly for the same path, so later calls share the first call's static state.
            string path = Path.Combine(folder, "Brarozo.Tax.Module1.dll");
            if (!File.Exists(path))
            {
                File.Copy(typeof(Module1).Assembly.Location, path);
            }
            Type module = Assembly.LoadFile(path).GetType("Module1", true);
            // The methods are non-public static and take no arguments; a void method's null result
            // becomes false.
            return module.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null) as bool? ?? false;
        }

        [Fact]
        public void TaxDataChecksAnswerFromTheClientsTaxYear()
        {
            // Client 7 has residential finance data only in 2023. That check is true for 2023 and
            // false for 2024, and the foreign tax credit check finds nothing in 2023.
            UseStore("<TaxData><Client id='7'><TaxYear year='2023'><ResidentialIncomeAndCostsData>900</ResidentialIncomeAndCostsData></TaxYear></Client></TaxData>");
            Assert.True(Module1.HasResidentialFinanceCosts(7, 2023));
            Assert.False(Module1.HasForeignTaxCreditReliefCGTClaims(7, 2023));
            Assert.False(Module1.HasResidentialFinanceCosts(7, 2024));
        }

        [Fact]
        public void ExportSavesTheNativeJsonForClientAndYear()
        {
            UseStore("<TaxData />");
            string folder = NewFolder();
            Environment.SetEnvironmentVariable("BRAROZO_TAX_DEBUG_DIR", folder);
            // The native JSON is written unchanged to TaxCalc_<client>_<year>.json in
            // BRAROZO_TAX_DEBUG_DIR, here TaxCalc_7_2023.json.
            Module1.ExportTaxCalcJson(NewString("{\"tax\":12.5}"), 7, 2023);
            Assert.Equal("{\"tax\":12.5}", File.ReadAllText(Path.Combine(folder, "TaxCalc_7_2023.json")));
        }

        [Fact]
        public void ShortStringIsCopiedInPlaceAndMoved()
        {
            std.NarrowString* source = NewString("ABC Ltd");
            std.NarrowString* target = NewString(null);
            // A 7-character text leaves the capacity at 15, the same value TidyString gives an
            // empty string, so the text sits in the in-place buffer.
            Assert.Equal(15u, source->_Myres);
            Module1.MoveString(target, source);
            Assert.Equal("ABC Ltd", Read(target));
            // After the move the source reads as an empty string.
            Assert.Equal("", Read(source));
        }

        [Fact]
        public void LongStringGrowsTheNativeBuffer()
        {
            string text = new string('x', 5000);
            std.NarrowString* value = NewString("short");
            Module1.MarshalToNativeString(text, value);
            // 5000 characters exceed the in-place capacity, so the buffer grows to at least that
            // size. Tidying returns the capacity to 15.
            Assert.Equal(5000u, value->_Mysize);
            Assert.True(value->_Myres >= 5000u);
            Assert.Equal(text, Read(value));
            Module1.TidyString(value);
            Assert.Equal(15u, value->_Myres);
        }

        [Fact]
        public void GuidAndMethodTokenConvert()
        {
            Guid guid = Guid.NewGuid();
            fixed (byte* native = guid.ToByteArray())
            {
                // The Guid's byte layout, reinterpreted as _GUID, converts back to the same Guid.
                Assert.Equal(guid, Module1.ToManagedGuid((_GUID*)native));
            }
            MethodInfo noOp = typeof(Module1).GetMethod("NoOpFirst", BindingFlags.NonPublic | BindingFlags.Static);
            // A metadata token passed where a function pointer is expected resolves to the same
            // entry point that the runtime reports for that method.
            Assert.Equal(noOp.MethodHandle.GetFunctionPointer(), (IntPtr)Module1.ResolveMethodPointer((delegate*<void*>)(void*)noOp.MetadataToken));
        }

        [Fact]
        public void FileTimeRoundTrip()
        {
            // 1712275200 Unix seconds convert to a file time for that day's UTC midnight, and
            // converting back gives the same seconds.
            Assert.Equal(new DateTime(2024, 4, 5, 0, 0, 0, DateTimeKind.Utc), DateTime.FromFileTimeUtc(Module1.UnixTimeToFileTime(1712275200)));
            Assert.Equal(1712275200, Module1.FileTimeToUnixTime(Module1.UnixTimeToFileTime(1712275200)));
        }

        [Fact]
        public void LockIsReleasedWhenTheLastReferenceGoes()
        {
            // Releasing the lock and zeroing the count first makes the test independent of earlier
            // calls.
            Module1.ReleaseLockObject();
            Module1.lockCount = 0;
            Assert.True(Module1.EnterLock());
            Assert.True(Module1.EnterLock());
            // After two enters and one exit a reference remains, so the lock still exists; the
            // second exit takes the count to zero and releases it.
            Module1.ExitLock();
            Assert.True(Module1.IsLockCreated());
            Module1.ExitLock();
            Assert.False(Module1.IsLockCreated());
        }

        /// <summary>
        /// Counts how many times the domain's exit table calls DomainExitFunction across the two
        /// unloads below.
        /// </summary>
        private static int domainExitRuns;

        private static void DomainExitFunction()
        {
            domainExitRuns++;
        }

        [Fact]
        public void StartUpCompletesAndUnloadRunsTheDomainAtexitTableOnce()
        {
            // xunit runs the tests in a domain of its own, so the default domain's part (the process table) is not started here.
            Module1.ReleaseLockObject();
            // Clearing these counters and flags lets start-up run as if for the first time in this
            // domain.
            Module1.lockCount = 0;
            Module1.domainCount = 0;
            Module1.domainInitialized = 0;
            Module1.exitStarted = 0;
            // ConstructLanguageSupport builds the object in place in raw unmanaged memory.
            LanguageSupport* languageSupport = Module1.ConstructLanguageSupport((LanguageSupport*)Marshal.AllocHGlobal(sizeof(LanguageSupport)));
            Module1.InitializeLanguageSupport(languageSupport);
            Module1.DestroyLanguageSupport(languageSupport);
            // A completed start-up leaves one domain counted and one lock reference held.
            Assert.Equal(1, Module1.domainCount);
            Assert.Equal(1, Module1.lockCount);

            // The native half's atexit registration: one function in the domain's table.
            void** end = (void**)Module1.DecodePointer(Module1.__onexitend_app_domain);
            *end = Module1.EncodePointer((delegate*<void>)&DomainExitFunction);
            // Entries and the table's end pointer are stored encoded, so the end is decoded,
            // written and then re-encoded one slot further on.
            Module1.__onexitend_app_domain = (void**)Module1.EncodePointer(end + 1);
            Module1.OnDomainUnload(null, EventArgs.Empty);
            // The second unload finds nothing left to run, so the exit function's count stays at
            // one.
            Module1.OnDomainUnload(null, EventArgs.Empty);
            Assert.Equal(1, domainExitRuns);
            Assert.Equal(0, Module1.domainCount);
            Assert.True(Module1.__onexitbegin_app_domain == null);
            // Unload empties the table, uncounts the domain and releases the lock reference that
            // start-up took.
            Assert.False(Module1.IsLockCreated());
        }
    }
}
