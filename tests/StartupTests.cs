/*
 * Checks the module's startup and shutdown support: the state left by loading, the process and
 * app-domain exit lists, the reference count of the lock that guards registration, how Cleanup
 * wraps failures, the loader-lock rule, GUID conversion and resolution of a method token. Calls
 * records the order in which exit functions run. Tests that unload, release the lock or reset
 * state put it back afterwards, because every test shares the module's static fields.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using CrtImplementationDetails;
using RectPlacement;
using Xunit;

public unsafe class StartupTests
{
    private static readonly StringBuilder Calls = new StringBuilder();

    private static void A() => Calls.Append('a');

    private static void B() => Calls.Append('b');

    private static void P() => Calls.Append('p');

    private static void Fail() => throw new InvalidOperationException("exit function failed");

    /// <summary>
    /// The list fields are pinned because _atexit_helper takes their addresses and updates the
    /// begin, end and size it is given.
    /// </summary>
    private static int RegisterForAppDomain(delegate*<void> func)
    {
        fixed (uint* size = &Module1.__exit_list_size_app_domain)
        fixed (void*** end = &Module1.__onexitend_app_domain)
        fixed (void*** begin = &Module1.__onexitbegin_app_domain)
        {
            return Module1._atexit_helper(func, size, end, begin);
        }
    }

    [Fact]
    public void TheModulesStartLeavesEveryPhaseFinished()
    {
        Assert.Equal(Progress.State.Finished, Module1.VtableState);
        Assert.Equal(Progress.State.Finished, Module1.NativeState);
        Assert.Equal(Progress.State.Finished, Module1.PerProcessState);
        Assert.Equal(Progress.State.Finished, Module1.PerAppDomainState);
        Assert.Equal(1, Module1.Initialized);
        Assert.Equal(1, Module1.DomainCount);
        // The process exit list starts with room for 32 entries.
        Assert.Equal(32u, Module1.__exit_list_size);
        Assert.True(Module1.IsLockInitialized());
    }

    [Fact]
    public void ExitFunctionsRunLastRegisteredFirstAtDomainUnloadAndOnlyOnce()
    {
        Calls.Clear();
        fixed (uint* size = &Module1.__exit_list_size)
        fixed (void*** end = &Module1.__onexitend_m)
        fixed (void*** begin = &Module1.__onexitbegin_m)
        {
            // P goes into the process list, so it should run after every app-domain entry.
            Assert.Equal(0, Module1._atexit_helper(&P, size, end, begin));
        }

        var expected = new StringBuilder("p");
        for (int i = 0; i < 40; i++)
        {
            // Every third registration is A; inserting at the front builds the reverse of the
            // order of registration.
            Assert.Equal(0, i % 3 == 0 ? RegisterForAppDomain(&A) : RegisterForAppDomain(&B));
            expected.Insert(0, i % 3 == 0 ? 'a' : 'b');
        }

        // The app-domain list grew to 64 entries to hold these registrations.
        Assert.Equal(64u, Module1.__exit_list_size_app_domain);
        Module1.DomainUnload(null, EventArgs.Empty);
        // The app-domain entries run newest first, then the process list's P.
        Assert.Equal(expected.ToString(), Calls.ToString());
        Assert.Equal(0, Module1.LockRefCount);

        // A second unload runs nothing more.
        Module1.DomainUnload(null, EventArgs.Empty);
        Assert.Equal(expected.ToString(), Calls.ToString());

        // The module starts again, as in a domain that loads it anew.
        Module1.ResetUninitialized();
        // Loading again after the reset brings the lock count back to 2.
        Module1.LoadModule();
        Assert.Equal(2, Module1.LockRefCount);
    }

    [Fact]
    public void TheLockCountsItsReferencesAndRegistersNothingWithoutIt()
    {
        int count = Module1.LockRefCount;
        // A null function is refused with -1.
        Assert.Equal(-1, RegisterForAppDomain(null));
        Module1.AddLockRef();
        Assert.Equal(count + 1, Module1.LockRefCount);
        // Releasing count + 1 references drops the lock.
        for (int i = 0; i <= count; i++)
        {
            Assert.True(Module1.IsLockInitialized());
            Module1.ReleaseLockRef();
        }

        Assert.False(Module1.IsLockInitialized());
        Assert.False(Module1.TryEnterLock());
        Assert.False(Module1.TryExitLock());
        // Without the lock, registration fails.
        Assert.Equal(-1, RegisterForAppDomain(&A));

        Module1.AddLockRef();
        Assert.Equal(1, Module1.LockRefCount);
        Assert.True(Module1.TryEnterLock());
        Assert.True(Module1.TryExitLock());
        // The old reference count is restored for the tests that follow.
        while (Module1.LockRefCount < count)
        {
            Module1.AddLockRef();
        }
    }

    [Fact]
    public void CleanupKeepsTheLoadFailureWhenTheExitFunctionsFail()
    {
        // Fail throws when the app-domain exit list runs inside Cleanup.
        Assert.Equal(0, RegisterForAppDomain(&Fail));
        LanguageSupport support;
        Module1.ConstructLanguageSupport(&support);
        var load = new Exception("load failed");
        try
        {
            Module1.Cleanup(&support, load);
            Assert.Fail("Cleanup did not throw");
        }
        catch (ModuleLoadExceptionHandlerException e)
        {
            Assert.Same(load, e.InnerException);
            // Cleanup keeps the load failure as the inner exception and the exit function's
            // failure as the nested one.
            Assert.IsType<InvalidOperationException>(e.NestedException);
        }

        // Cleanup took this domain off the count and ran its exit list; both are restored.
        Module1.DestroyLanguageSupport(&support);
        Interlocked.Increment(ref Module1.DomainCount);
        // The app-domain exit list is initialized again so later registrations work.
        Module1._initatexit_app_domain();
    }

    [Theory]
    [InlineData(uint.MaxValue, uint.MaxValue, true)]
    [InlineData(1u, 5u, true)]
    [InlineData(0u, uint.MaxValue, false)]
    [InlineData(2u, uint.MaxValue, true)]
    public void TheLoaderLockIsUnsafeOnlyInDllMainsAttachAndDetach(uint dllMainReason, uint vcclritReason, bool safe)
    {
        // In these rows, a first reason of 0 alone is unsafe, while 1 is safe once the second
        // reason is set; uint.MaxValue means unset.
        Module1.__native_dllmain_reason = dllMainReason;
        Module1.__native_vcclrit_reason = vcclritReason;
        try
        {
            Assert.Equal(safe, Module1.IsLoaderLockSafe());
        }
        finally
        {
            // Both reasons go back to unset so that other tests see the loaded state.
            Module1.__native_dllmain_reason = uint.MaxValue;
            Module1.__native_vcclrit_reason = uint.MaxValue;
        }
    }

    [Fact]
    public void FromGUIDReadsTheWindowsLayout()
    {
        Guid expected = new Guid("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");
        // Guid.ToByteArray writes the first three fields little-endian, which is the layout
        // FromGUID must read back.
        fixed (byte* bytes = expected.ToByteArray())
        {
            Assert.Equal(expected, Module1.FromGUID((_GUID*)bytes));
        }
    }

    [Fact]
    public void ResolveMethodFindsTheEntryPointOfAMethodToken()
    {
        MethodInfo method = typeof(Module1).GetMethod("KeepAliveCallback", BindingFlags.NonPublic | BindingFlags.Static);
        // The metadata token is passed as the pointer, and the result must match the runtime's
        // entry point for that method.
        delegate*<void*> entry = Module1.ResolveMethod((delegate*<void*>)(void*)method.MetadataToken);
        Assert.Equal(method.MethodHandle.GetFunctionPointer(), (IntPtr)entry);
    }
}
