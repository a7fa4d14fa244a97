// Stand-in for Ediabas.ApiInternal, the EDIABAS API session class that 004_part keeps behind its
// handles. It holds only the members that 004_part calls; a session's log is the console.
using System;
using System.Threading;

namespace Ediabas
{
    public class ApiInternal
    {
        public enum ApiLogLevel
        {
            Normal
        }

        private static int sessionCount;
        private readonly int session;

        public ApiInternal()
        {
            session = Interlocked.Increment(ref sessionCount);
        }

        public void apiEnd()
        {
            Console.WriteLine("session " + session + ": ended");
        }

        public void logString(ApiLogLevel level, string info)
        {
            Console.WriteLine("session " + session + " [" + level + "]: " + info);
        }

        // The stand-in opens no interface, so nothing is held across sessions to release.
        public static void InterfaceDisconnect()
        {
        }
    }
}
