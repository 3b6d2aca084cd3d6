internal partial class Module1 {
    [System.Runtime.InteropServices.DllImport("TaxModuleNative", EntryPoint = "NLoggerConstruct", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Brarozo.Tools.Interop.NLogger* NLoggerConstruct(Brarozo.Tools.Interop.NLogger* logger, std.NarrowString* name);

    [System.Runtime.InteropServices.DllImport("TaxModuleNative", EntryPoint = "NLoggerWrite", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void NLoggerWrite(Brarozo.Tools.Interop.NLogger* logger, std.NarrowString* message);

    [System.Runtime.InteropServices.DllImport("TaxModuleNative", EntryPoint = "NLoggerDestruct", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void NLoggerDestruct(Brarozo.Tools.Interop.NLogger* logger);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetPivotalCustomerRefFromDB(sbyte* customerRef, int size);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetCustomerRef_Salesforce(sbyte* customerRef, int size);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int IsUsingSalesforceCustomerRef();

    [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetModuleFileNameA", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetModuleFileNameA(HINSTANCE__* module, sbyte* fileName, uint size);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint milliseconds);

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SCON_IsOverDue(sbyte* p_input_date_str, int p_days) {
        bool isOverDue = false;
        // Reads the NUL-terminated native string; a null pointer yields an empty string, which
        // fails to parse and so leaves the result false.
        string inputDateText = new string(p_input_date_str);
        // Parsing follows the current culture, so the same text can give different dates on
        // machines with different regional settings; unparseable text is never overdue.
        if (System.DateTime.TryParse(inputDateText, out System.DateTime inputDate)) {
            // The limit is local midnight p_days ago: if today is the 10th and p_days is 3, the
            // limit is the 7th at 00:00, so any time on the 6th counts as overdue while the 7th at
            // 00:00 itself does not; a negative p_days moves the limit into the future.
            System.DateTime limitDate = System.DateTime.Now.Date.AddDays(-p_days);
            if (System.DateTime.Compare(inputDate, limitDate) < 0) {
                isOverDue = true;
            }
        }

        return isOverDue;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsTelemetryEnabled() {
        // The flag is set before the lookup, so the answer is worked out once per process and a
        // failed lookup is cached as disabled too.
        if (!telemetryChecked) {
            telemetryChecked = true;
            try {
                string directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string telemetryPath = System.IO.Path.Combine(directory, "Brarozo.Telemetry.dll");
                // The telemetry assembly is loaded from the folder this assembly was loaded from,
                // not from the probing path.
                System.Reflection.Assembly telemetryAssembly = System.Reflection.Assembly.LoadFile(telemetryPath);
                System.Type trackType = telemetryAssembly.GetType("Brarozo.Telemetry.API.Track");
                // If the type or property is missing, the null result throws on use and the catch
                // below turns that into disabled.
                telemetryEnabled = (bool)trackType.GetProperty("IsEnabled", System.Reflection.BindingFlags.Static |
                         System.Reflection.BindingFlags.Public).GetValue(null, null);
                // A true IsEnabled is still overridden when IsTelemetryAllowed returns false.
                if (!IsTelemetryAllowed()) {
                    telemetryEnabled = false;
                }
            } catch (System.Exception) {
                telemetryEnabled = false;
            }
        }

        return telemetryEnabled;
    }

    /// <summary>
    /// Starting telemetry depends on IsTelemetryEnabled, which may load the telemetry assembly and
    /// read its switch on the first call.
    /// </summary>
    internal static void SCON_Telemetry_Start() {
        try {
            if (IsTelemetryEnabled()) {
                string directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string telemetryPath = System.IO.Path.Combine(directory, "Brarozo.Telemetry.dll");
                System.Reflection.Assembly telemetryAssembly = System.Reflection.Assembly.LoadFile(telemetryPath);
                object startArgument = CreateTelemetryStartArgument(telemetryAssembly);
                object[] arguments = new object[] { startArgument };
                System.Type trackType = telemetryAssembly.GetType("Brarozo.Telemetry.API.Track");
                // The Start overload is chosen by the exact runtime type of the argument that was
                // built, so its declared parameter type must match that type.
                System.Type[] parameterTypes = new System.Type[] { arguments[0].GetType() };
                System.Reflection.MethodInfo startMethod = trackType.GetMethod("Start", parameterTypes);
                startMethod.Invoke(null, arguments);
            }
        } catch (System.Exception) {
            // A failure to start sets the cached result to disabled, and because the checked flag
            // stays set, later calls, Stop included, skip telemetry.
            telemetryEnabled = false;
        }
    }

    /// <summary>
    /// Stopping repeats the same load and lookup, then calls the public static parameterless Stop.
    /// </summary>
    internal static void SCON_Telemetry_Stop() {
        try {
            if (IsTelemetryEnabled()) {
                string directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string telemetryPath = System.IO.Path.Combine(directory, "Brarozo.Telemetry.dll");
                System.Reflection.Assembly telemetryAssembly = System.Reflection.Assembly.LoadFile(telemetryPath);
                System.Type trackType = telemetryAssembly.GetType("Brarozo.Telemetry.API.Track");
                trackType.GetMethod("Stop", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                 .Invoke(null, null);
            }
        } catch (System.Exception) {
            // A failed stop likewise leaves telemetry disabled for the rest of the process.
            telemetryEnabled = false;
        }
    }
}
