// Stand-in for EdiabasLib, the diagnostic library that talks to the car, and for the car's
// control unit behind it. It holds only the members that this project calls. A job file (SGBD,
// *.prg) is read as plain text instead of the real binary format:
//   [job]         starts a job and its first result set
//   -             starts the job's next result set
//   NAME=value    a text result; NAME=bytes:00 1A FF is a byte-array result
//   ; text        a comment
// A job gives back its result sets as the file writes them. Metadata jobs are computed from the
// file: _JOBS gives one set per job (JOBNAME), _RESULTS with a job name in ArgString one set per
// result name of that job (RESULT).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EdiabasLib
{
    public class EdInterfaceObd
    {
        public string ComPort { get; set; }
    }

    public class EdInterfaceEnet
    {
        public EdInterfaceEnet(bool enabled)
        {
        }

        public string IfhName { get; set; }
        public string ApplicationName { get; set; }
        public string RemoteHost { get; set; }
    }

    public class EdiabasNet : IDisposable
    {
        public enum ErrorCodes
        {
            None,
            SgbdNotFound,
            JobNotFound,
            InterfaceNotSet
        }

        public class ResultData
        {
            public ResultData(string name, object opData)
            {
                Name = name;
                OpData = opData;
            }

            public string Name { get; }
            public object OpData { get; }
        }

        public delegate void ProgressJobDelegate(EdiabasNet ediabas);
        public delegate void ErrorRaisedDelegate(ErrorCodes error);

        private readonly Dictionary<string, string> config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, List<Dictionary<string, ResultData>>> jobs;

        public EdiabasNet() : this(string.Empty, false)
        {
        }

        // config is "Name=Value;Name=Value".
        public EdiabasNet(string config, bool ignoreInvalid)
        {
            foreach (var entry in config.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split(new[] { '=' }, 2);
                SetConfigProperty(pair[0].Trim(), pair.Length > 1 ? pair[1].Trim() : string.Empty);
            }
        }

        // An EdInterfaceObd (ComPort) or EdInterfaceEnet (RemoteHost).
        public object EdInterfaceClass { get; set; }
        public ProgressJobDelegate ProgressJobFunc { get; set; }
        public ErrorRaisedDelegate ErrorRaisedFunc { get; set; }
        public string ArgString { get; set; } = string.Empty;
        public byte[] ArgBinary { get; set; }
        public byte[] ArgBinaryStd { get; set; }
        public string ResultsRequests { get; set; } = string.Empty;
        public bool NoInitForVJobs { get; set; }
        public List<Dictionary<string, ResultData>> ResultSets { get; private set; } = new List<Dictionary<string, ResultData>>();
        public string InfoProgressText { get; private set; } = string.Empty;
        public int InfoProgressPercent { get; private set; } = -1;
        public int ErrorCodeLast { get; private set; }

        public static string GetErrorDescription(ErrorCodes error)
        {
            switch (error)
            {
                case ErrorCodes.SgbdNotFound: return "SGBD not found";
                case ErrorCodes.JobNotFound: return "Job not found";
                case ErrorCodes.InterfaceNotSet: return "Interface not set";
                default: return "No error";
            }
        }

        public void SetConfigProperty(string name, string value)
        {
            config[name] = value;
        }

        // Finds <EcuPath>/<name>.prg, with or without the extension in name.
        public void ResolveSgbdFile(string name)
        {
            jobs = null;
            config.TryGetValue("EcuPath", out var ecuPath);
            var file = Path.Combine(ecuPath ?? string.Empty, name.EndsWith(".prg", StringComparison.OrdinalIgnoreCase) ? name : name + ".prg");
            if (!File.Exists(file))
            {
                Fail(ErrorCodes.SgbdNotFound);
            }
            jobs = Parse(File.ReadAllLines(file));
        }

        public void ExecuteJob(string jobName)
        {
            ResultSets = new List<Dictionary<string, ResultData>>();
            if (jobs == null)
            {
                Fail(ErrorCodes.SgbdNotFound);
            }
            var metadata = jobName.StartsWith("_");
            if (!metadata || !NoInitForVJobs)
            {
                var target = EdInterfaceClass is EdInterfaceObd obd ? obd.ComPort : (EdInterfaceClass as EdInterfaceEnet)?.RemoteHost;
                if (string.IsNullOrEmpty(target))
                {
                    Fail(ErrorCodes.InterfaceNotSet);
                }
            }
            InfoProgressText = jobName;
            InfoProgressPercent = 0;
            ProgressJobFunc?.Invoke(this);

            if (jobName.Equals("_JOBS", StringComparison.OrdinalIgnoreCase))
            {
                ResultSets = jobs.Keys.Select(job => Set("JOBNAME", job)).ToList();
            }
            else if (jobName.Equals("_RESULTS", StringComparison.OrdinalIgnoreCase) && jobs.TryGetValue(ArgString ?? string.Empty, out var sets))
            {
                ResultSets = sets.SelectMany(set => set.Keys).Distinct().Select(result => Set("RESULT", result)).ToList();
            }
            else if (!metadata && jobs.TryGetValue(jobName, out sets))
            {
                ResultSets = sets.Select(set => new Dictionary<string, ResultData>(set)).ToList();
            }
            else
            {
                Fail(ErrorCodes.JobNotFound);
            }
            InfoProgressPercent = 100;
            ProgressJobFunc?.Invoke(this);
        }

        public void Dispose()
        {
            jobs = null;
        }

        private static Dictionary<string, ResultData> Set(string name, object value)
        {
            return new Dictionary<string, ResultData> { { name, new ResultData(name, value) } };
        }

        private void Fail(ErrorCodes error)
        {
            ErrorCodeLast = (int)error;
            ErrorRaisedFunc?.Invoke(error);
            throw new InvalidOperationException(GetErrorDescription(error));
        }

        private static Dictionary<string, List<Dictionary<string, ResultData>>> Parse(string[] lines)
        {
            var parsed = new Dictionary<string, List<Dictionary<string, ResultData>>>(StringComparer.OrdinalIgnoreCase);
            List<Dictionary<string, ResultData>> sets = null;
            foreach (var line in lines.Select(text => text.Trim()))
            {
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    parsed[line.Substring(1, line.Length - 2)] = sets = new List<Dictionary<string, ResultData>> { new Dictionary<string, ResultData>() };
                }
                else if (line == "-")
                {
                    sets.Add(new Dictionary<string, ResultData>());
                }
                else
                {
                    var pair = line.Split(new[] { '=' }, 2);
                    object value = pair[1];
                    if (pair[1].StartsWith("bytes:"))
                    {
                        value = pair[1].Substring(6).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
                    }
                    sets[sets.Count - 1][pair[0]] = new ResultData(pair[0], value);
                }
            }
            return parsed;
        }
    }
}
