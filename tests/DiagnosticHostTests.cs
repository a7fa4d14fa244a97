/*
 * Starts the built DiagnosticHost.exe under mono with a shipped job file, an interface host and a
 * job request, then checks its exit code and standard output. The tests expect 0 on success, 2
 * when a job ends with a status other than OKAY, and 1 for a wrong request or a library error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class DiagnosticHostTests
{
    static readonly string Sgbd = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ecu", "MSS54DS0.prg");

    // Runs the built host under mono as a user does; gives its exit code and standard output.
    static (int code, string output) Run(params string[] args)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiagnosticHost.exe");
        // Each argument is put in quotes so that an empty host string still reaches the program as
        // its own argument.
        var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (var host = Process.Start(start))
        {
            // Standard output is read to the end before waiting, so a full pipe cannot stall the
            // child while the test waits for it to exit.
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return (host.ExitCode, output);
        }
    }

    [Fact]
    public void InspectListsJobsAndResultsOffline()
    {
        var jobs = Run("inspect", Sgbd, "127.0.0.1", "_JOBS");
        Assert.Equal(0, jobs.code);
        Assert.Contains("JOBNAME: fs_lesen_text", jobs.output);
        // An empty host is passed here, and a metadata request is still expected to succeed; the
        // job name follows '#'.
        var results = Run("inspect", Sgbd, "", "_RESULTS#fs_lesen_text");
        Assert.Equal(0, results.code);
        Assert.Contains("RESULT: F_ORT_TEXT", results.output);
    }

    [Fact]
    public void ExecuteExitsByJobStatus()
    {
        var okay = Run("execute", Sgbd, "127.0.0.1", "fs_quick_lesen");
        Assert.Equal(0, okay.code);
        Assert.Contains("F_ANZ_NR: 2", okay.output);
        // The job file from WriteFailingSgbd ends its only job with a non-OKAY status, which the
        // test maps to exit code 2.
        Assert.Equal(2, Run("execute", FunctionsTests.WriteFailingSgbd(), "127.0.0.1", "status").code);
    }

    [Fact]
    public void WrongRequestsAndLibraryErrorsExitOne()
    {
        Assert.Equal(1, Run("execute", Sgbd, "127.0.0.1").code);
        Assert.Equal(1, Run("run", Sgbd, "127.0.0.1", "fs_quick_lesen").code);
        // A metadata job sent through execute, and a plain job sent through inspect, are both
        // expected to give 1.
        Assert.Equal(1, Run("execute", Sgbd, "127.0.0.1", "_JOBS").code);
        Assert.Equal(1, Run("inspect", Sgbd, "127.0.0.1", "fs_quick_lesen").code);
        Assert.Equal(1, Run("execute", Sgbd, "127.0.0.1", "ident").code);
    }
}
