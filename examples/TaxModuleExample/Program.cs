// Does the part of the tax module's native half: calls Module1's functions on the command-line input and prints each result.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Brarozo.IsolTypes;
using Brarozo.Tax.OnlineTaxCalc.Wrappers;
using CrtSupport;

internal static unsafe class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 8)
        {
            Console.WriteLine("usage: TaxModuleExample <date> <days> <clientId> <taxYear> <json> <text> <unixTime> <guid>");
            return 1;
        }
        // Parsing uses the invariant culture so the numbers do not depend on the machine's locale.
        // A non-numeric argument throws FormatException before anything is printed.
        int days = int.Parse(args[1], CultureInfo.InvariantCulture);
        int client = int.Parse(args[2], CultureInfo.InvariantCulture);
        int year = int.Parse(args[3], CultureInfo.InvariantCulture);

        IntPtr date = Marshal.StringToHGlobalAnsi(args[0]);
        Console.WriteLine($"overdue: {args[0]} older than {days} days: {Module1.SCON_IsOverDue((sbyte*)date, days)}");
        Marshal.FreeHGlobal(date);

        Console.WriteLine($"telemetry: enabled {Module1.IsTelemetryEnabled()}");
        Module1.SCON_Telemetry_Start();
        Module1.SCON_Telemetry_Stop();
        // If the variable is unset, File.Exists(null) returns false and "nothing" is printed
        // instead of the log contents.
        string log = Environment.GetEnvironmentVariable("BRAROZO_TELEMETRY_LOG");
        Console.WriteLine($"telemetry: after start/stop enabled {Module1.IsTelemetryEnabled()}, recorded: "
            + (File.Exists(log) ? File.ReadAllText(log).Trim().Replace(Environment.NewLine, " | ") : "nothing"));

        Console.WriteLine($"client {client} {year}: residential finance costs {Module1.HasResidentialFinanceCosts(client, year)}, "
            + $"foreign tax credit relief CGT claims {Module1.HasForeignTaxCreditReliefCGTClaims(client, year)}");

        std.NarrowString* json = NewString();
        Module1.MarshalToNativeString(args[4], json);
        Module1.ExportTaxCalcJson(json, client, year);
        // The export path is worked out again from the same client and year. ReadAllText throws if
        // no file was written there.
        string exported = new JSONDebugService(new PMCOIntRef(PMCORef.Client, client), year).FilePath;
        Console.WriteLine($"export: {exported}: {File.ReadAllText(exported)}");

        std.NarrowString* text = NewString();
        Module1.MarshalToNativeString(args[5], text);
        Console.WriteLine($"marshal: \"{Read(text)}\" size {text->_Mysize} capacity {text->_Myres}");
        // Doubling the text forces a longer assignment into the same string, so the size and
        // capacity can be compared with the previous line.
        Module1.MarshalToNativeString(args[5] + args[5], text);
        Console.WriteLine($"marshal twice as long: size {text->_Mysize} capacity {text->_Myres}");
        std.NarrowString* moved = NewString();
        // The source is printed afterwards to show what the move left in it.
        Module1.MoveString(moved, text);
        Console.WriteLine($"move: target size {moved->_Mysize}, source \"{Read(text)}\" capacity {text->_Myres}");
        Module1.MarshalToNativeString(null, moved);
        Console.WriteLine($"null clears: \"{Read(moved)}\" capacity {moved->_Myres}");
        // Each loop value is an IntPtr converted back to a string pointer. TidyString has to run
        // before FreeHGlobal because it works on the block that FreeHGlobal releases.
        foreach (std.NarrowString* s in new[] { (IntPtr)json, (IntPtr)text, (IntPtr)moved })
        {
            Module1.TidyString(s);
            Marshal.FreeHGlobal((IntPtr)s);
        }

        int unixTime = int.Parse(args[6], CultureInfo.InvariantCulture);
        long fileTime = Module1.UnixTimeToFileTime(unixTime);
        // The second conversion turns the file time back into Unix time, so any round-trip
        // mismatch shows on the same line.
        Console.WriteLine($"unix {unixTime} -> file time {fileTime} ({DateTime.FromFileTimeUtc(fileTime):u}) -> unix {Module1.FileTimeToUnixTime(fileTime)}");
        // ToByteArray puts Data1, Data2 and Data3 first in little-endian order, then the eight
        // Data4 bytes. That matches the 16-byte _GUID layout, and fixed keeps the array pinned
        // while it is read through the pointer.
        byte[] guidBytes = Guid.Parse(args[7]).ToByteArray();
        fixed (byte* guid = guidBytes)
        {
            Console.WriteLine($"guid: {Module1.ToManagedGuid((_GUID*)guid)} (safe {Module1.ToManagedGuidSafe((_GUID*)guid)})");
        }
        // The metadata token of the private static NoOpFirst is passed in disguised as a function
        // pointer. The resolved pointer is called to prove it is usable.
        int token = typeof(Module1).GetMethod("NoOpFirst", BindingFlags.NonPublic | BindingFlags.Static).MetadataToken;
        delegate*<void*> method = Module1.ResolveMethodPointer((delegate*<void*>)(void*)token);
        ((delegate*<void>)method)();
        Console.WriteLine($"method token 0x{token:X8} -> function pointer 0x{(long)method:X}, called");

        CrtSupport.LanguageSupport languageSupport;
        // Only ModuleLoadException is caught here, so a failed initialisation is reported and the
        // program goes on to print the counters and destroy the object.
        Module1.ConstructLanguageSupport(&languageSupport);
        try
        {
            Module1.InitializeLanguageSupport(&languageSupport);
            Console.WriteLine("module load: initialised");
        }
        catch (ModuleLoadException e)
        {
            Console.WriteLine($"module load: {e.GetType().Name}: {e.Message.Trim()} ({e.InnerException?.GetType().Name}: {e.InnerException?.Message})");
        }
        Console.WriteLine($"after load: domains {Module1.domainCount}, process entered {Module1.processEntered}, lock references {Module1.lockCount}");
        Module1.DestroyLanguageSupport(&languageSupport);
        int before = Module1.lockCount;
        // After two enters and two exits, the reference count should return to the value in
        // before.
        Module1.EnterLock();
        Module1.EnterLock();
        int held = Module1.lockCount;
        Module1.ExitLock();
        Module1.ExitLock();
        Console.WriteLine($"lock: references {before} -> {held} -> {Module1.lockCount}, lock object {(Module1.IsLockCreated() ? "kept" : "released")}");
        // The native half's atexit registrations: one function in the domain's table, one in the process's.
        Register(ref Module1.__onexitend_app_domain, &DomainExitFunction);
        Register(ref Module1.onExitEnd, &ProcessExitFunction);
        // The handler is called directly, as the unload event would call it, with a null sender.
        Module1.OnDomainUnload(null, EventArgs.Empty);
        Console.WriteLine($"after unload: domains {Module1.domainCount}, tables freed {Module1.__onexitbegin_app_domain == null && Module1.onExitBegin == null}, "
            + $"lock references {Module1.lockCount}, lock object {(Module1.IsLockCreated() ? "kept" : "released")}, default domain initialised {Module1.defaultDomainInitialized}");
        return 0;
    }

    /// <summary>
    /// The table's end pointer is stored encoded. It is decoded to reach the free slot, the encoded
    /// function is written there, and the end is moved on by one pointer-sized slot and encoded
    /// again. The slot at the current end must already be writable.
    /// </summary>
    private static void Register(ref void** encodedEnd, delegate*<void> function)
    {
        void** end = (void**)Module1.DecodePointer(encodedEnd);
        *end = Module1.EncodePointer(function);
        encodedEnd = (void**)Module1.EncodePointer(end + 1);
    }

    private static void DomainExitFunction()
    {
        Console.WriteLine("unload: the domain's atexit function ran");
    }

    private static void ProcessExitFunction()
    {
        Console.WriteLine("unload: the process's atexit function ran");
    }

    private static std.NarrowString* NewString()
    {
        // The string block is allocated and then zeroed, so TidyString never sees uninitialised
        // memory.
        std.NarrowString* value = (std.NarrowString*)Marshal.AllocHGlobal(sizeof(std.NarrowString));
        Module1.memset(value, 0, (uint)sizeof(std.NarrowString));
        Module1.TidyString(value);
        return value;
    }

    private static string Read(std.NarrowString* value)
    {
        // This read depends on NarrowString and NarrowStringData sharing one layout. new
        // string(sbyte*) reads up to the first zero byte.
        return new string(Module1.GetConstStringPointer((std.NarrowStringData*)value));
    }
}
