using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RectPlacement
{
    using CrtImplementationDetails;

    internal partial class Module1
    {
        /// <summary>
        /// The reason DllMain is running for, or uint.MaxValue outside DllMain. This module is
        /// loaded by the CLR, never through DllMain.
        /// </summary>
        [FixedAddressValueType]
        internal static uint __native_dllmain_reason = uint.MaxValue;

        [FixedAddressValueType]
        internal static uint __native_vcclrit_reason = uint.MaxValue;

        [FixedAddressValueType]
        internal static __enative_startup_state __native_startup_state;

        /// <summary>
        /// NativeExitOwed: the native start-up ran from this module's start, so its exit work
        /// (_cexit) is owed. DefaultDomainEntered: the default domain was entered, so it must be
        /// uninitialized.
        /// </summary>
        [FixedAddressValueType]
        internal static bool PerProcessInitialized;

        [FixedAddressValueType]
        internal static bool NativeInitialized;

        [FixedAddressValueType]
        internal static bool NativeExitOwed;

        [FixedAddressValueType]
        internal static bool DefaultDomainEntered;

        /// <summary>
        /// The domains that have started the module and not yet unloaded it.
        /// </summary>
        [FixedAddressValueType]
        internal static int DomainCount;

        /// <summary>
        /// The per-process exit list: __exit_list_size counts its 4-byte entries, and
        /// __onexitbegin_m and __onexitend_m are its begin and end, stored encoded like those of
        /// the app-domain list.
        /// </summary>
        [FixedAddressValueType]
        internal static uint __exit_list_size;

        [FixedAddressValueType]
        internal static unsafe void** __onexitbegin_m;

        [FixedAddressValueType]
        internal static unsafe void** __onexitend_m;

        /// <summary>
        /// The module's start, run by the CLR when it loads the assembly: the language support
        /// lives for the start-up only.
        /// </summary>
        [ModuleInitializer]
        internal static unsafe void LoadModule()
        {
            LanguageSupport languageSupport;
            ConstructLanguageSupport(&languageSupport);
            try
            {
                InitializeLanguageSupport(&languageSupport);
            }
            finally
            {
                DestroyLanguageSupport(&languageSupport);
            }
        }

        /// <summary>
        /// The start-up phases in order. Each stores its own text in the GC root before it starts
        /// and leaves its state Finished.
        /// </summary>
        internal static unsafe void RunStartupPhases(LanguageSupport* self)
        {
            IsDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();

            // The module has no native vtables to fix up, so the phase only moves its state on.
            SetGcRootTarget((gcroot*)self, "The C++ module failed to load during vtable initialization.\n");
            VtableState = Progress.State.Started;
            VtableState = Progress.State.Finished;

            if (NeedsInitialization())
            {
                InitializeDefaultAppDomain(self);
            }

            // The module has no native constructors; starting the C runtime's part here makes its
            // exit work (_cexit) due when the last domain unloads.
            SetGcRootTarget((gcroot*)self, "The C++ module failed to load during native initialization.\n");
            NativeState = Progress.State.Started;
            if (HasNative() && __native_startup_state == __enative_startup_state.__uninitialized)
            {
                __native_startup_state = __enative_startup_state.__initializing;
                __native_startup_state = __enative_startup_state.__initialized;
                NativeInitialized = true;
                NativeExitOwed = true;
            }

            NativeState = Progress.State.Finished;

            SetGcRootTarget((gcroot*)self, "The C++ module failed to load during process initialization.\n");
            PerProcessState = Progress.State.Started;
            if (HasPerProcess() && !PerProcessInitialized)
            {
                _initatexit_m();
                PerProcessInitialized = true;
            }

            PerProcessState = Progress.State.Finished;

            SetGcRootTarget((gcroot*)self, "The C++ module failed to load during appdomain initialization.\n");
            PerAppDomainState = Progress.State.Started;
            _initatexit_app_domain();
            PerAppDomainState = Progress.State.Finished;

            Initialized = 1;
            InitializeUninitializer(self);
        }

        /// <summary>
        /// The module has per-process work: its per-process exit list.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool HasPerProcess()
        {
            return true;
        }

        /// <summary>
        /// The module has native start-up work: the C runtime it calls.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool HasNative()
        {
            return true;
        }

        /// <summary>
        /// Runs KeepAliveCallback in the default domain, the one domain here, and records that it
        /// was entered.
        /// </summary>
        internal static unsafe void EnterDefaultDomain()
        {
            KeepAliveCallback(null);
            DefaultDomainEntered = true;
        }

        internal static unsafe void LeaveDefaultDomain()
        {
            if (NeedsUninitialization())
            {
                UninitializeDefaultDomain(null);
            }
        }

        internal static unsafe void _app_exit_callback()
        {
            RunExitList(ref __exit_list_size_app_domain, ref __onexitbegin_app_domain, ref __onexitend_app_domain);
        }

        internal static unsafe void _exit_callback()
        {
            RunExitList(ref __exit_list_size, ref __onexitbegin_m, ref __onexitend_m);
        }

        /// <summary>
        /// Calls the list's 4-byte entries from the last registered to the first, then frees the
        /// list and drops the lock reference its _initatexit took. A list of size 0 was never
        /// made or has already run, so nothing happens.
        /// </summary>
        private static unsafe void RunExitList(ref uint size, ref void** begin, ref void** end)
        {
            if (size == 0u)
            {
                return;
            }

            byte* first = (byte*)DecodePointer(begin);
            try
            {
                for (byte* last = (byte*)DecodePointer(end); last > first; last -= 4)
                {
                    ((delegate*<void>)*(uint*)(last - 4))();
                }
            }
            finally
            {
                Marshal.FreeHGlobal(new IntPtr(first));
                size = 0u;
                begin = null;
                end = null;
                ReleaseLockRef();
            }
        }

        /// <summary>
        /// Stores the lock object in a new GCHandle kept in LockHandle.
        /// </summary>
        internal static unsafe void StoreLockObject(object value)
        {
            LockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
        }

        internal static object GetLockObject()
        {
            ValueType handle = GetLockHandle();
            return handle == null ? null : ((GCHandle)handle).Target;
        }

        internal static unsafe void FreeLockHandle()
        {
            ValueType handle = GetLockHandle();
            if (handle != null)
            {
                ((GCHandle)handle).Free();
                LockHandle = null;
            }
        }
    }
}
