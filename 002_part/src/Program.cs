/*
 * Runs a single job from an ECU description file over an ENET link to a given host and prints
 * every result as "name: value" lines. The four arguments are the mode, the description file path,
 * the host and the job, and the mode decides which jobs are allowed. The exit code reports the
 * outcome.
 */
using EdiabasLib;
using System;
using System.Text;

internal class DiagnosticHost
{
    private static int Main(string[] args)
    {
        try
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Length != 4) throw new ArgumentException("mode, PRG, host and job required");

            var inspect = args[0] == "inspect";
            if (!inspect && args[0] != "execute") throw new ArgumentException("Invalid mode");

            using var ediabas = new EdiabasNet("RetryComm=0;ApiTrace=0;IfhTrace=0", false);
            ediabas.NoInitForVJobs = inspect;

            var ifh = new EdInterfaceEnet(true)
            {
                IfhName = "ENET",
                ApplicationName = "LanriVoDiagnosticHost",
                RemoteHost = args[2]
            };
            ediabas.EdInterfaceClass = ifh;

            // The file's folder becomes EcuPath and its base name is resolved, so "/data/abc.prg"
            // gives folder "/data" and name "abc".
            ediabas.SetConfigProperty("EcuPath", System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(args[1])));
            ediabas.ResolveSgbdFile(System.IO.Path.GetFileNameWithoutExtension(args[1]));

            // Splits at the first '#' only: "JOB#a#b" runs "JOB" with argument "a#b", and without
            // '#' the argument string is empty.
            var request = args[3].Split(new[] { '#' }, 2);
            if (inspect && !request[0].StartsWith("_")) throw new ArgumentException("Offline inspection accepts metadata jobs only");
            if (!inspect && request[0].StartsWith("_")) throw new ArgumentException("Invalid execution job");
            ediabas.ArgString = request.Length > 1 ? request[1] : "";
            ediabas.ExecuteJob(request[0]);
            // Inspection counts as success once the job returns; execution needs a JOB_STATUS of
            // "OKAY" in some result set.
            var succeeded = inspect;
            foreach (var resultSet in ediabas.ResultSets)
            {
                foreach (var result in resultSet.Values)
                {
                    Console.WriteLine($"{result.Name}: {result.OpData}");
                    if (result.Name.Equals("JOB_STATUS", StringComparison.OrdinalIgnoreCase) &&
                        Convert.ToString(result.OpData) == "OKAY") succeeded = true;
                }
            }
            // Exit code 2 means execution finished without "OKAY"; any exception gives 1.
            return succeeded ? 0 : 2;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            return 1;
        }
    }
}
