/*
 * Runs the Functions helpers against the shipped job files in the ecu folder and against a
 * temporary failing one. Globals.ecuPath and Globals.Port are set before each StartEdiabas call.
 * Test parallelism is switched off for the whole assembly because the tests share static fields,
 * the console and environment variables.
 */
using System;
using System.IO;
using System.Linq;
using MSS5x_DME_Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FunctionsTests
{
    // A job file whose only job, "status", ends with a status other than OKAY.
    internal static string WriteFailingSgbd()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        // In the text job format, [status] opens the job and its single result set, and that set
        // holds only JOB_STATUS.
        File.WriteAllText(Path.Combine(dir, "FAILING.prg"), "[status]\nJOB_STATUS=ERROR_ECU_REJECTED\n");
        return Path.Combine(dir, "FAILING.prg");
    }

    [Fact]
    public void ShippedJobsReadBackThroughTheResultHelpers()
    {
        Globals.ecuPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ecu");
        Globals.Port = "COM1";
        using (var ediabas = Functions.StartEdiabas("12MSS54.prg"))
        {
            Assert.True(Functions.ExecuteJob(ediabas, "aif_lesen", string.Empty));
            Assert.Equal("WBSBL93400JR00001", Functions.GetResult_String("AIF_FG_NR", ediabas.ResultSets));
            // The argument string holds two values separated by a semicolon.
            Assert.True(Functions.ExecuteJob(ediabas, "flash_lesen", "0x800; 120"));
            // Only the count of zero bytes in the returned array is checked.
            Assert.Equal(8, Functions.GetResult_ByteArray("FLASH_LESEN_WERT", ediabas.ResultSets).Count(b => b == 0));
        }
        using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
        {
            Assert.True(Functions.ExecuteJob(ediabas, "fs_quick_lesen", ""));
            Assert.Equal("2", Functions.GetResult_StringArrayListDict(ediabas.ResultSets)["F_ANZ_NR"]);
            Assert.True(Functions.ExecuteJob(ediabas, "fs_lesen_text", ""));
            var faults = Functions.GetResult_StringArrayListDictCustom(ediabas.ResultSets);
            // Each key carries a running number before its result name. This keeps F_ORT_NR and
            // F_ORT_TEXT distinct when they occur in more than one set.
            Assert.Equal(new[] { "0F_ORT_NR", "1F_ORT_TEXT", "2F_ORT_NR", "3F_ORT_TEXT", "4JOB_STATUS" }, faults.Keys);
            // The test skips the first seven characters of the value and compares the rest.
            Assert.Equal("Lambda probe bank 2", faults["3F_ORT_TEXT"].Substring(7));
        }
    }

    [Fact]
    public void FailedJobsGiveFalseAndAbsentResultsGiveNothing()
    {
        string failing = WriteFailingSgbd();
        Globals.ecuPath = Path.GetDirectoryName(failing);
        Globals.Port = "COM1";
        using (var ediabas = Functions.StartEdiabas("FAILING"))
        {
            Assert.False(Functions.ExecuteJob(ediabas, "status", ""));
            // A result that is absent gives an empty string from the string helper and null from
            // the byte-array helper.
            Assert.Equal("", Functions.GetResult_String("AIF_FG_NR", ediabas.ResultSets));
            Assert.Null(Functions.GetResult_ByteArray("FLASH_LESEN_WERT", ediabas.ResultSets));
        }
        using (var ediabas = Functions.StartEdiabas("12MSS54.prg"))
        {
            // ecuPath still points at the temporary folder, which holds no 12MSS54.prg; the test
            // expects ExecuteJob to give false.
            Assert.False(Functions.ExecuteJob(ediabas, "aif_lesen", ""));
        }
    }
}
