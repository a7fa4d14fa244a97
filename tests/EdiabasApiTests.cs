/*
 * Drives GlobalObjects' handle table and log queue directly, and reaches GlobalInit's private
 * resolver through reflection. Each test first calls OnExit to reset the shared static state.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public class EdiabasApiTests
{
    [Fact]
    public void HandlesReuseTheLowestFreedSlotAndIgnoreUnknownOnes()
    {
        GlobalObjects.OnExit();
        Assert.Equal(1, GlobalObjects.GetNewApiInstance());
        Assert.Equal(2, GlobalObjects.GetNewApiInstance());
        Assert.Equal(3, GlobalObjects.GetNewApiInstance());
        // Handles 0, -1 and 99 were never given out; deleting them must not throw, and looking
        // them up gives null.
        foreach (int handle in new[] { 2, 0, -1, 99 })
        {
            GlobalObjects.DeleteApiInstance(handle);
            Assert.Null(GlobalObjects.GetApiInstance(handle));
        }
        Assert.NotNull(GlobalObjects.GetApiInstance(3));
        // Slots 1, 2 and 3 were taken, and slot 2 was freed, so the next handle is 2 and the one
        // after it is 4.
        Assert.Equal(2, GlobalObjects.GetNewApiInstance());
        Assert.Equal(4, GlobalObjects.GetNewApiInstance());
    }

    [Fact]
    public void QueuedLinesReachTheNextSessionAndOnExitEndsEverySession()
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            GlobalObjects.OnExit();
            int first = GlobalObjects.GetNewApiInstance();
            GlobalObjects.GetNewApiInstance();
            lock (GlobalObjects.logLock)
            {
                GlobalObjects.logQueue.Enqueue("queued line");
            }
            // Handle 0 names no session, so the queued line stays in the queue.
            GlobalObjects.GetApiInstance(0);
            Assert.Single(GlobalObjects.logQueue);
            GlobalObjects.GetApiInstance(first);
            Assert.Empty(GlobalObjects.logQueue);
            Assert.Contains("[Normal]: queued line", log.ToString());

            log.GetStringBuilder().Clear();
            GlobalObjects.OnExit();
            // Counts occurrences of ": ended"; two open sessions give two apiEnd lines.
            Assert.Equal(2, log.ToString().Split(new[] { ": ended" }, StringSplitOptions.None).Length - 1);
            Assert.All(GlobalObjects.handles, Assert.Null);
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void ResolverServesTheEmbeddedAssemblyThenTheLibraryFolder()
    {
        var resolve = typeof(GlobalInit).GetMethod("OnAssemblyResolve", BindingFlags.NonPublic | BindingFlags.Static);
        string name = typeof(Ediabas.ApiInternal).Assembly.FullName;
        // An assembly loaded from bytes has an empty Location, which marks this one as the
        // embedded copy.
        var embedded = (Assembly)resolve.Invoke(null, new object[] { null, new ResolveEventArgs(name) });
        Assert.Equal(name, embedded.FullName);
        Assert.Equal("", embedded.Location);
        // The version does not match, so the resolver falls back to EdiabasLib.dll in the library
        // folder.
        Assert.NotNull(resolve.Invoke(null, new object[] { null, new ResolveEventArgs("EdiabasLib, Version=9.9.9.9") }));
        Assert.Null(resolve.Invoke(null, new object[] { null, new ResolveEventArgs("Unknown, Version=1.0.0.0") }));
    }
}
