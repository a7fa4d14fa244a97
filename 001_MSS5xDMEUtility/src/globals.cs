/*
 * Holds state shared by all windows: the ECU folder and COM port read from app settings when the
 * class is first used, and identification fields that IdentifyDME fills.
 */
using System.Configuration;

namespace MSS5x_DME_Utility 
{ 
    public class Globals
    {
        //Global Variables
        public static string ecuPath = ConfigurationManager.AppSettings["ecuPath"];
        public static string Port = ConfigurationManager.AppSettings["Port"];

        public static string VIN;
        public static string DATEN_REF_SG_KENNUNG;
        public static string DATEN_REF_PROJEKT;
        public static string DATEN_REF_PROGRAMM_STAND;
        public static string DATEN_REF_DATENSATZ;
    }
}
