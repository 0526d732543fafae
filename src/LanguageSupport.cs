using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this attribute. The compiler looks it up by name and turns the method that
    /// carries it into the module initializer, which the CLR runs when it loads the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

// The C++ runtime's details of the module's start-up and unload.
namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State
        {
            NotStarted,
            Started,
            Finished,
        }
    }

    internal enum __enative_startup_state
    {
        __uninitialized,
        __initializing,
        __initialized,
    }

    /// <summary>
    /// Its gcroot, the GC root that holds the current error text, sits at offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct LanguageSupport
    {
    }

    /// <summary>
    /// A GCHandle value in 4 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct gcroot
    {
    }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message)
            : base(message)
        {
        }

        internal ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A failure while cleaning up after a failed load: InnerException is the load failure and
    /// NestedException the failure during cleanup.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        internal Exception NestedException { get; }
    }

    /// <summary>
    /// Runs the handlers given to AddHandler once each, last added first, when the domain unloads
    /// or the process exits, whichever comes first.
    /// </summary>
    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.DomainUnload += Uninitialize;
            AppDomain.CurrentDomain.ProcessExit += Uninitialize;
        }

        internal void AddHandler(EventHandler handler)
        {
            lock (handlers)
            {
                handlers.Push(handler);
            }
        }

        private void Uninitialize(object source, EventArgs arguments)
        {
            while (true)
            {
                EventHandler handler;
                lock (handlers)
                {
                    if (handlers.Count == 0)
                    {
                        return;
                    }

                    handler = handlers.Pop();
                }

                handler(source, arguments);
            }
        }
    }

    /// <summary>
    /// A class of this module, so that typeof(ThisModule).Module is the module itself.
    /// </summary>
    internal sealed class ThisModule
    {
    }
}
