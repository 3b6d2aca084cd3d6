// The C++ runtime's managed start-up support that a mixed-mode module carries
// (<CrtImplementationDetails> in the original image).
using System;
using System.Collections.Generic;

namespace CrtSupport
{
    /// <summary>Raised when the module fails to initialise in an application domain.</summary>
    [Serializable]
    public class ModuleLoadException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public ModuleLoadException(string message)
            : base(message)
        {
        }

        /// <summary>Creates the exception with a message and the exception that caused it.</summary>
        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>Raised when cleaning up after a failed load fails as well.</summary>
    [Serializable]
    public class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>Creates the exception with the load failure and the failure of its cleanup.</summary>
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        /// <summary>The exception raised while cleaning up.</summary>
        public Exception NestedException { get; }
    }

    /// <summary>Runs the module's uninitialisers, last registered first, when the domain unloads or the process exits.</summary>
    internal sealed class ModuleUninitializer
    {
        /// <summary>
        /// Created on first use of the class, and its constructor subscribes to both events then.
        /// </summary>
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// A stack, so uninitialisers run in reverse order of registration.
        /// </summary>
        private readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

        private ModuleUninitializer()
        {
            // DomainUnload is not raised for the default domain, so ProcessExit covers that case.
            AppDomain.CurrentDomain.DomainUnload += Uninitialize;
            AppDomain.CurrentDomain.ProcessExit += Uninitialize;
        }

        internal void AddHandler(EventHandler handler)
        {
            // Registration may come from any thread.
            lock (handlers)
            {
                handlers.Push(handler);
            }
        }

        private void Uninitialize(object sender, EventArgs e)
        {
            lock (handlers)
            {
                // Each handler is popped before it runs, so when both events fire it still runs
                // only once.
                while (handlers.Count > 0)
                {
                    handlers.Pop()(sender, e);
                }
            }
        }
    }

    /// <summary>A managed string kept alive from native memory through a GC handle at +0.</summary>
    internal struct RootedString
    {
        /// <summary>
        /// Must stay at offset 0, where native code looks for it.
        /// </summary>
        internal IntPtr Handle;
    }

    /// <summary>The start-up state of one module load; it begins with the error message.</summary>
    internal struct LanguageSupport
    {
        /// <summary>
        /// Must stay the first field, since the state begins with it.
        /// </summary>
        internal RootedString ErrorMessage;
    }

    /// <summary>Progress of one start-up stage.</summary>
    internal enum Progress
    {
        /// <summary>
        /// NotStarted is 0, the default of a new value.
        /// </summary>
        NotStarted,
        Started,
        Finished
    }

    /// <summary>Marks this module, so metadata tokens resolve in it.</summary>
    internal static class ThisModule
    {
    }
}
