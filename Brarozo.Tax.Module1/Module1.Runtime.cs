// Module1's runtime support: the telemetry gate, native memory and strings, the lock object, and the module's start-up and exit.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using CrtSupport;

internal partial class Module1
{
    #region Telemetry

    /// <summary>Telemetry has been looked up in this process (set once, never reset).</summary>
    internal static bool telemetryChecked;

    /// <summary>The looked-up telemetry state; false for the rest of the process once a call into telemetry fails.</summary>
    internal static bool telemetryEnabled;

    /// <summary>The module's own gate after Track.IsEnabled: false when the BRAROZO_TELEMETRY_OPTOUT setting is 1 or true.</summary>
    internal static bool IsTelemetryAllowed()
    {
        // An unset variable reads as null, so telemetry stays allowed unless the value is exactly
        // "1" or "true" in any case. Values such as " 1" or "yes" do not opt out.
        string optOut = Environment.GetEnvironmentVariable("BRAROZO_TELEMETRY_OPTOUT");
        return optOut != "1" && !string.Equals(optOut, "true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The argument of Track.Start: the telemetry API's product record for this module, or null when the telemetry assembly has no such type.</summary>
    internal static object CreateTelemetryStartArgument(Assembly telemetryAssembly)
    {
        Type productType = telemetryAssembly.GetType("Brarozo.Telemetry.API.ProductInfo");
        AssemblyName module = typeof(Module1).Assembly.GetName();
        // Activator.CreateInstance needs a ProductInfo constructor that takes two strings, the
        // module's name and its version text.
        return productType == null ? null : Activator.CreateInstance(productType, module.Name, module.Version.ToString());
    }

    #endregion

    #region Native memory and strings

    /// <summary>Frees a block from AllocateBytes; blocks of 4096 bytes or more were over-aligned.</summary>
    internal static unsafe void DeallocateBytes(void* block, uint bytes)
    {
        // The 4096 threshold must match the one in AllocateBytes. Otherwise an over-aligned block
        // would be freed from its aligned address instead of its raw one.
        if (bytes >= 4096u)
        {
            // Rewrites block to the raw allocation and grows bytes by the 35 bytes of padding.
            AdjustAlignedPointer(&block, &bytes);
        }
        delete(block, bytes);
    }

    /// <summary>Raised when the size of an aligned block overflows (std::bad_array_new_length).</summary>
    internal static void ThrowArrayLengthError()
    {
        throw new OverflowException("bad array new length");
    }

    /// <summary>The grow path of std::string::assign: a new buffer of at least 1.5 times the old capacity, filled from source.</summary>
    internal static unsafe std.NarrowString* ReallocateForAssign(std.NarrowString* value, uint newSize, std.AssignCopyLambda copier, sbyte* source)
    {
        const uint maxSize = 0x7FFFFFFFu;
        if (newSize > maxSize)
        {
            ThrowLengthError();
        }
        uint oldCapacity = value->_Myres;
        // Setting the low four bits rounds the request up to 16n - 1, so the buffer of capacity +
        // 1 is a multiple of 16. Example: old capacity 47 and newSize 50 gives 63, which the 1.5x
        // rule below raises to 70.
        uint capacity = newSize | 15u;
        // Tests whether oldCapacity * 1.5 would pass maxSize without computing the sum, which
        // could overflow.
        if (capacity > maxSize || oldCapacity > maxSize - oldCapacity / 2u)
        {
            capacity = maxSize;
        }
        else if (capacity < oldCapacity + oldCapacity / 2u)
        {
            capacity = oldCapacity + oldCapacity / 2u;
        }
        // The extra byte holds the terminator. capacity is at most 0x7FFFFFFF, so the + 1 cannot
        // wrap.
        sbyte* buffer = (sbyte*)AllocateBytes(capacity + 1u);
        value->_Mysize = newSize;
        value->_Myres = capacity;
        // The copy happens before the old buffer is freed, so a source pointing into this string's
        // own text is still readable.
        CopyIntoNewBuffer(&copier, buffer, newSize, source);
        // A capacity of 15 or less is the inline buffer, which has nothing to free.
        if (oldCapacity > 15u)
        {
            // With a heap buffer, the string's first word is the buffer pointer.
            DeallocateBytes(*(sbyte**)value, oldCapacity + 1u);
        }
        *(sbyte**)value = buffer;
        return value;
    }

    /// <summary>The std::map destructor: frees every node from the root down, then the head node.</summary>
    internal static unsafe void DestroyPropertyTree(std.PropertyListMap* map)
    {
        std.PropertyTreeNode* head = map->_Myhead;
        if (head != null)
        {
            // The head's parent is the root. In an empty tree the root is the head itself, and its
            // nil flag ends the erase at once.
            EraseTreeNodes(head->_Parent);
            // The head goes last because every leaf's nil links point at it.
            DeallocateBytes(head, (uint)sizeof(std.PropertyTreeNode));
            map->_Myhead = null;
            map->_Mysize = 0u;
        }
    }

    private static unsafe void EraseTreeNodes(std.PropertyTreeNode* node)
    {
        // The right subtree is handled by recursion and the left by the loop. Recursion depth is
        // therefore the number of right steps on a path, not the node count.
        while (node->_Isnil == 0)
        {
            EraseTreeNodes(node->_Right);
            std.PropertyTreeNode* left = node->_Left;
            DeallocateBytes(node, (uint)sizeof(std.PropertyTreeNode));
            node = left;
        }
    }

    #endregion

    #region Lock object

    /// <summary>Keeps the lock object alive through a GC handle stored in lockHandle.</summary>
    internal static unsafe void StoreLockObject(object value)
    {
        // A normal handle keeps the object alive until ReleaseLockObject frees it.
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    /// <summary>The lock object, or null when none is stored.</summary>
    internal static object GetLockObject()
    {
        ValueType handle = GetLockHandle();
        return handle == null ? null : ((GCHandle)handle).Target;
    }

    /// <summary>Frees the lock object's GC handle.</summary>
    internal static unsafe void ReleaseLockObject()
    {
        ValueType handle = GetLockHandle();
        if (handle != null)
        {
            ((GCHandle)handle).Free();
            // Clearing the pointer makes GetLockHandle return null, so the next AddLockReference
            // builds a fresh object.
            lockHandle = null;
        }
    }

    #endregion

    #region Start-up and exit

    /// <summary>Number of domains in which the module has started.</summary>
    internal static int domainCount;

    /// <summary>The last start-up was the module's first in this process.</summary>
    internal static bool firstDomain;

    /// <summary>The default domain's per-process start-up is done.</summary>
    internal static bool defaultDomainInitialized;

    /// <summary>The module's native start-up is done.</summary>
    internal static bool nativeInitialized;

    /// <summary>This module started the native C runtime, so it calls _cexit at teardown.</summary>
    internal static bool ownsNativeStartup;

    /// <summary>Reason code of the native DllMain being run (0 detach, 1 attach), or none.</summary>
    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    /// <summary>Process-wide state of the native C runtime start-up.</summary>
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    /// <summary>Encoded first entry and next free slot of the process atexit table.</summary>
    internal static unsafe void** onExitBegin;

    /// <summary>See <see cref="onExitBegin"/>.</summary>
    internal static unsafe void** onExitEnd;

    /// <summary>Capacity of the process atexit table in entries.</summary>
    internal static uint exitListSize;

    /// <summary>The module runs in the process's default application domain.</summary>
    internal static bool IsDefaultDomain()
    {
        return AppDomain.CurrentDomain.IsDefaultAppDomain();
    }

    /// <summary>The image holds native code whose C runtime must start, i.e. it is not IL-only.</summary>
    internal static bool HasNativeStartup()
    {
        typeof(ThisModule).Module.GetPEKind(out PortableExecutableKinds kind, out ImageFileMachine _);
        return (kind & PortableExecutableKinds.ILOnly) == 0;
    }

    /// <summary>Starts the module in the current domain stage by stage; each stage names itself in the error message first.</summary>
    internal static unsafe void InitializeCore(LanguageSupport* languageSupport)
    {
        RootedString* message = (RootedString*)languageSupport;
        // domainCount was already incremented by InitializeLanguageSupport, so 1 means this is the
        // only started domain.
        firstDomain = domainCount == 1;
        processEntered = processEntered || IsDefaultDomain();
        // Every stage stores its message before it runs. A failure then reports the last stage
        // entered.
        SetRootedString(message, "The C++ module failed to load during vtable initialization.\n");
        vtableProgress = Progress.Started;
        // The CLR loader applies a mixed image's vtable fix-ups; an IL-only image has none.
        vtableProgress = Progress.Finished;
        if (NeedsStartup())
        {
            InitializeDefaultDomain(languageSupport);
        }
        SetRootedString(message, "The C++ module failed to load during appdomain initialization.\n");
        appDomainProgress = Progress.Started;
        // This takes a lock reference, which _app_exit_callback drops again.
        _initatexit_app_domain();
        appDomainProgress = Progress.Finished;
        // OnDomainUnload does nothing until this is set. A domain that failed earlier is cleaned
        // up by CleanupAfterLoadFailure instead.
        domainInitialized = 1;
        SetRootedString(message, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(OnDomainUnload);
    }

    /// <summary>The default domain's part: native C runtime start-up when the image needs it, then the process atexit table.</summary>
    internal static void InitializeDefaultDomainCore()
    {
        // Only the first module to find the runtime uninitialized starts it. Only that module sets
        // ownsNativeStartup and later calls _cexit.
        if (HasNativeStartup() && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)
        {
            // Managed start-up must not run while a native DllMain attach or detach is in
            // progress.
            if (!__scrt_is_safe_for_managed_code())
            {
                abort();
            }
            nativeProgress = Progress.Started;
            __scrt_current_native_startup_state = __scrt_native_startup_state.initializing;
            __security_init_cookie();
            ownsNativeStartup = true;
            __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
            nativeProgress = Progress.Finished;
        }
        // Set even when native start-up was skipped, so NeedsStartup does not ask for it again.
        nativeInitialized = true;
        processProgress = Progress.Started;
        _initatexit_m();
        processProgress = Progress.Finished;
        defaultDomainInitialized = true;
    }

    /// <summary>Runs and frees the domain's atexit table and drops its lock reference.</summary>
    internal static unsafe void _app_exit_callback()
    {
        if (__onexitbegin_app_domain != null)
        {
            RunExitTable(__onexitbegin_app_domain, __onexitend_app_domain);
            __onexitbegin_app_domain = null;
            __onexitend_app_domain = null;
            __exit_list_size_app_domain = 0u;
            // The null test above ensures the table runs, and its lock reference is dropped, only
            // once.
            ExitLock();
        }
    }

    /// <summary>Runs and frees the process atexit table and drops its lock reference.</summary>
    internal static unsafe void _exit_callback()
    {
        if (onExitBegin != null)
        {
            RunExitTable(onExitBegin, onExitEnd);
            onExitBegin = null;
            onExitEnd = null;
            exitListSize = 0u;
            ExitLock();
        }
    }

    private static unsafe void RunExitTable(void** encodedBegin, void** encodedEnd)
    {
        void** begin = (void**)DecodePointer(encodedBegin);
        void** end = (void**)DecodePointer(encodedEnd);
        // Entries run from the last registered to the first. An empty table, where end equals
        // begin, runs nothing.
        while (--end >= begin)
        {
            ((delegate*<void>)DecodePointer(*end))();
        }
        // The block came from Marshal.AllocHGlobal in _initatexit_m or _initatexit_app_domain.
        Marshal.FreeHGlobal(new IntPtr(begin));
    }

    /// <summary>Teardown of the last domain: the default domain's exit work, where the process was entered.</summary>
    internal static unsafe void CleanupProcess()
    {
        // Statics are per domain, so processEntered is only ever set in the default domain.
        if (processEntered)
        {
            // DomainExitCallback ignores its cookie, so null is enough.
            DomainExitCallback(null);
        }
    }

    #endregion
}
