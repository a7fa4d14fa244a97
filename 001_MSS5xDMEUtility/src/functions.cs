/*
 * Wraps EdiabasLib for the windows. StartEdiabas builds a connection bound to the configured COM
 * port and ECU folder. ExecuteJob runs a named job with a string or byte argument and reports
 * success from the JOB_STATUS result. The GetResult_* helpers read values out of the ResultSets
 * left on that same EdiabasNet instance, so callers run a job and then read its results from the
 * instance they passed in. Each helper walks all result sets and, within each set, visits the keys
 * in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EdiabasLib;

namespace MSS5x_DME_Utility
{
    class Functions
    {
        //Setup EDIABAS
        public static EdiabasNet StartEdiabas(string jobfile)
        {

            // The caller owns the returned instance and disposes it in a using block.
            var ediabas = new EdiabasNet();

            //Set EDIABAS interface and COM port
            var edInterfaceObd = new EdInterfaceObd();

            ediabas.EdInterfaceClass = edInterfaceObd;
            ediabas.ProgressJobFunc = ProgressJobFunc;
            ediabas.ErrorRaisedFunc = ErrorRaisedFunc;

            // Globals.Port holds the Port app setting, which is read once when Globals is first
            // used.
            edInterfaceObd.ComPort = Globals.Port;

            ediabas.ArgBinary = null;
            ediabas.ArgBinaryStd = null;
            ediabas.ResultsRequests = String.Empty;
            // EcuPath is the folder where EDIABAS looks for the job file named by jobfile.
            ediabas.SetConfigProperty("EcuPath", Globals.ecuPath);
            ediabas.ResultsRequests = String.Empty;

            try
            {
                // An exception while resolving the job file is swallowed, so the caller still gets
                // an instance and learns of trouble only through ExecuteJob's result.
                ediabas.ResolveSgbdFile(jobfile);
            }
            catch (Exception)
            {
            }

            return ediabas;
        }

        public static void ProgressJobFunc(EdiabasNet ediabas)
        {
            string infoProgressText = ediabas.InfoProgressText;
            int infoProgressPercent = ediabas.InfoProgressPercent;
            string displayText = string.Empty;


            // A negative percent is left out. {0,3} right-aligns the percent in three characters,
            // so 45 and "Reading" give " 45% 'Reading'".
            if (infoProgressPercent >= 0)
            {
                displayText += string.Format("{0,3}% ", infoProgressPercent);
            }
            if (infoProgressText.Length > 0)
            {
                displayText += string.Format("'{0}'", infoProgressText);
            }

            if (displayText.Length == 0)
            {
                return;
            }
        }

        public static void ErrorRaisedFunc(EdiabasNet.ErrorCodes error)
        {
            string errorDescription = EdiabasNet.GetErrorDescription(error);
        }


        //EDIABAS Results

        ///////////////////////

        // results generic functions

        //////////////////////

        // get a string result from generic object containing a single string

        public static string GetResult_String(string resultName, List<Dictionary<string, EdiabasNet.ResultData>> resultSets)
        {
            string resultString = String.Empty;

            if (resultSets != null)
            {
                foreach (Dictionary<string, EdiabasNet.ResultData> resultDict in resultSets)
                {
                    // The LINQ orderby fixes the visit order within each set, which decides which
                    // match counts as the last one.
                    foreach (string resultKey in 
                        from x in resultDict.Keys
                        orderby x
                        select x)
                    {
                        EdiabasNet.ResultData resultData = resultDict[resultKey];

                        // The result stays empty when no entry has the name or its data is not a
                        // string. If several sets hold the name, the last one visited wins.
                        if (resultData.Name == resultName)
                        {
                            if (resultData.OpData is string)
                            {
                                resultString = (string)resultData.OpData;
                            }

                        }
                    }
                }
            }

            return resultString;
        }


        // get a string list from generic object containing a list of strings

        public static List<string> GetResult_StringArrayList(List<Dictionary<string, EdiabasNet.ResultData>> resultSets)
        {
            List < string > resultList = new List<string>();

            if (resultSets != null)
            {
                foreach (Dictionary<string, EdiabasNet.ResultData> resultDict in resultSets)
                {
                    foreach (string resultKey in
                        from x in resultDict.Keys
                        orderby x
                        select x)
                    {
                        EdiabasNet.ResultData resultData = resultDict[resultKey];
                        // Each entry becomes "Name:value", for example "JOB_STATUS:OKAY", with
                        // OpData converted through ToString.
                        resultList.Add(resultData.Name + ":" + resultData.OpData.ToString());

                    }
                }
            }

            return resultList;
        }

        // get a string dictionary from generic object containing a dictionary of strings for each key

        public static Dictionary<string, string> GetResult_StringArrayListDict(List<Dictionary<string, EdiabasNet.ResultData>> resultSets)
        {
            Dictionary<string,string> resultList = new Dictionary<string, string>();

            if (resultSets != null)
            {
                foreach (Dictionary<string, EdiabasNet.ResultData> resultDict in resultSets)
                {
                    foreach (string resultKey in
                        from x in resultDict.Keys
                        orderby x
                        select x)
                    {
                        EdiabasNet.ResultData resultData = resultDict[resultKey];
                        // Dictionary.Add throws ArgumentException when the same name appears in
                        // more than one set, so this helper fits jobs whose names are unique
                        // across sets.
                        resultList.Add(resultData.Name, resultData.OpData.ToString());


                    }
                }
            }

            return resultList;
        }


        // get a string dictionary from generic object containing a dictionary of strings for each key
        public static Dictionary<string, string> GetResult_StringArrayListDictCustom(List<Dictionary<string, EdiabasNet.ResultData>> resultSets)
        {
            Dictionary<string, string> resultList = new Dictionary<string, string>();
            int counter = 0;

            if (resultSets != null)
            {
                foreach (Dictionary<string, EdiabasNet.ResultData> resultDict in resultSets)
                {
                    foreach (string resultKey in
                        from x in resultDict.Keys
                        orderby x
                        select x)
                    {
                        EdiabasNet.ResultData resultData = resultDict[resultKey];
                        // The running counter spans all sets, so keys become "0NAME", "1NAME" and
                        // so on, and repeated names no longer collide. Callers therefore match
                        // keys with Contains, not exact names.
                        resultList.Add(counter + resultData.Name, resultData.OpData.ToString());
                        counter = counter + 1;

                    }
                }
            }

            return resultList;
        }

        // get a bytearray from generic object containing a bytearray

        public static byte[] GetResult_ByteArray(string resultName, List<Dictionary<string, EdiabasNet.ResultData>> resultSets)
        {
            // Stays null when no byte[] result has the name, and IdentifyDME treats that like an
            // empty array.
            byte[] resultArray = null;

            if (resultSets != null)
            {
                foreach (Dictionary<string, EdiabasNet.ResultData> resultDict in resultSets)
                {
                    foreach (string resultKey in
                        from x in resultDict.Keys
                        orderby x
                        select x)
                    {
                        EdiabasNet.ResultData resultData = resultDict[resultKey];

                        if (resultData.Name == resultName)
                        {
                            // An exact type check, so only a byte[] payload is taken.
                            if (resultData.OpData.GetType() == typeof(byte[]))
                            {
                                resultArray = (byte[])resultData.OpData;
                            }

                        }
                    }
                }
            }

            return resultArray;
        }


        // get list of some things
        public static List<string> GetResult_StringArray(List<Dictionary<string, EdiabasNet.ResultData>> resultSets)
        {
            List<string> resultList = new List<string>();

            if (resultSets != null)
            {
                foreach (Dictionary<string, EdiabasNet.ResultData> resultDict in resultSets)
                {
                    foreach (string resultKey in
                        from x in resultDict.Keys
                        orderby x
                        select x)
                    {
                        EdiabasNet.ResultData resultData = resultDict[resultKey];

                    }



                }
            }

            return resultList;
        }

        /// 
        /// Jobs
        /// 

        // execute generic EDIABAS job
        // returns false if job fails or job status is not ok

        public static bool ExecuteJob(EdiabasNet ediabas, String Job, string Arg)
        {
            ediabas.ArgString = Arg;

            try
            {
                // Any exception thrown here becomes false, so callers only branch on the return
                // value.
                ediabas.ExecuteJob(Job);
            }
            catch (Exception)
            {
                int err = ediabas.ErrorCodeLast;
                return false;
            }

            // Success needs JOB_STATUS to equal "OKAY" exactly. A missing status gives an empty
            // string and therefore false.
            return (GetResult_String("JOB_STATUS", ediabas.ResultSets) == "OKAY");
        }

        public static bool ExecuteJob(EdiabasNet ediabas, String Job, byte[] Arg)
        {
            // Same as the string overload, except the argument is passed through ArgBinary.
            ediabas.ArgBinary = Arg;

            try
            {
                ediabas.ExecuteJob(Job);
            }
            catch (Exception)
            {
                int err = ediabas.ErrorCodeLast;
                return false;
            }

            return (GetResult_String("JOB_STATUS", ediabas.ResultSets) == "OKAY");
        }
    }
}
