/*
 * Drives the main window for MSS52/54 DMEs over EDIABAS. Each button handler opens its own
 * connection through Functions.StartEdiabas, runs one or more jobs and copies named results into
 * text boxes. Identification fills Globals with the VIN and data-reference fields, and it enables
 * the adaptation and fault buttons only when the flash read returns data. Reset and clear
 * operations close their connection, pause two seconds, then call the matching read methods, and
 * each of those opens a new connection. Fault details are shown in a separate ErrorCodes window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using EdiabasLib;
using System.IO;
using MSS5x_DME_Utility;
using System.Configuration;
using System.Diagnostics;
using System.Threading;



namespace MSS5x_DME_Utility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Wires application shutdown to this window closing, and rewrites the ecuPath setting to
        /// an "ecu" folder beside the running executable.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            this.Closed += new EventHandler(MainWindow_Closed);

            //Opens the "app.config" file for the current .exe
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = "MSS5x_DME_Utility.exe.config" }, ConfigurationUserLevel.None);

            //Grabs the path of the current executing directory/folder so it can be fed into the "ecuPath Parameter"
            config.AppSettings.Settings["ecuPath"].Value = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\ecu";
            // ConfigurationSaveMode.Minimal writes only the properties that changed. The ecuPath
            // key must already exist in the file, because the Settings indexer above gives null
            // for a missing key.
            config.Save(ConfigurationSaveMode.Minimal);
        }


        //Close all windows when the main window is closed
        private void MainWindow_Closed(Object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }


        //Identify MSS52/54 DMEs
        private void IdentifyDME()
        {

            var value = new Dictionary<string, string>();
            List<string> arrayList = new List<string>();

            string DME_type = String.Empty;

            // Uses the 12MSS54.prg job file, and the using block disposes the connection on every
            // return path below.
            using (var ediabas = Functions.StartEdiabas("12MSS54.prg"))
            {
                // If aif_lesen fails, no box is filled and no button is enabled; the VIN comes
                // from this job's AIF_FG_NR result.
                if (Functions.ExecuteJob(ediabas, "aif_lesen", string.Empty) != true)
                {
                    MessageBox.Show("Unable to communicate with vehicle!\n\nCheck you have set your cable to COM1 and the interface is not already in use");
                    return;
                }
                
                Globals.VIN = Functions.GetResult_String("AIF_FG_NR", ediabas.ResultSets);
                

                // The four DATEN_REF_* values come from this job. A failure here only shows a
                // message, and the method carries on with whatever GetResult_String finds, which
                // is an empty string for any missing name.
                if (Functions.ExecuteJob(ediabas, "daten_referenz", string.Empty) != true)
                {
                    MessageBox.Show("Something went wrong!");
                }

                Globals.DATEN_REF_SG_KENNUNG = Functions.GetResult_String("DATEN_REF_SG_KENNUNG", ediabas.ResultSets);
                Globals.DATEN_REF_PROJEKT = Functions.GetResult_String("DATEN_REF_PROJEKT", ediabas.ResultSets);
                Globals.DATEN_REF_PROGRAMM_STAND = Functions.GetResult_String("DATEN_REF_PROGRAMM_STAND", ediabas.ResultSets);
                Globals.DATEN_REF_DATENSATZ = Functions.GetResult_String("DATEN_REF_DATENSATZ", ediabas.ResultSets);


                // The three reference fields are joined directly, then a dash and the data-set
                // field, so fields A, B, C and D give "ABC-D".
                DMEVersionBox.Text = Globals.DATEN_REF_SG_KENNUNG + Globals.DATEN_REF_PROJEKT + Globals.DATEN_REF_PROGRAMM_STAND + "-" + Globals.DATEN_REF_DATENSATZ;


                // Maps the project code to a type name. The four codes differ, so at most one
                // branch sets DME_type, and an unknown code leaves the type box empty.
                if (Globals.DATEN_REF_PROJEKT =="32300")
                {
                    DME_type = ("MSS54HP");
                }

                if (Globals.DATEN_REF_PROJEKT == "32500")
                {
                    DME_type = ("MSS54HP CSL");
                }

                if (Globals.DATEN_REF_PROJEKT == "32200")
                {
                    DME_type = ("MSS54");
                }

                if (Globals.DATEN_REF_PROJEKT == "32100")
                {
                    DME_type = ("MSS52");
                }

                DMETypeBox.Text = DME_type;

                VINBox.Text = Globals.VIN;


                // The argument string is passed unchanged to flash_lesen and its success flag is
                // not checked, so the byte array result decides what follows.
                Functions.ExecuteJob(ediabas, "flash_lesen", "0x800; 120");
                var FlashCount = Functions.GetResult_ByteArray("FLASH_LESEN_WERT", ediabas.ResultSets);

                // When no bytes come back, the method stops here and the four action buttons keep
                // their previous state.
                if (FlashCount == null || FlashCount.Length == 0)
                {
                    return;
                }
                else
                {

                    // Counts down from 31 by 0.25 for each zero byte. For example, 10 bytes of
                    // which 8 are zero give 31 - 8 × 0.25 = 29.
                    double flash_calc = 31;
                    foreach (byte ii in FlashCount)
                    {
                        // ToString() gives "0" only for the byte value 0.
                        if (ii.ToString() == "0")
                        {
                            flash_calc = flash_calc - 0.25;
                        }
                    }

                    FlashCounterBox.Text = flash_calc.ToString();

                    //Enable buttons once all identification is completed
                    ReadAdaptsButton.IsEnabled = true;
                    ReadFaultsButton.IsEnabled = true;
                    ResetAdaptsButton.IsEnabled = true;
                    ClearFaultsButton.IsEnabled = true;
                }
            }

        }

        //Read MSS52/54 DME faults

        private void ReadFaultsQuick()
        {
            List<string> arrayList = new List<string>();

            // Reduces the fs_quick_lesen results on MSS54DS0.prg to the single F_ANZ_NR fault
            // count.
            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {

                if (Functions.ExecuteJob(ediabas, "fs_quick_lesen", "") != true)
                {
                    MessageBox.Show("Unable to read error codes");
                    return;
                }

                // Result names must be unique across all result sets, because
                // GetResult_StringArrayListDict adds each one with Dictionary.Add.
                var value = Functions.GetResult_StringArrayListDict(ediabas.ResultSets);
                
                foreach (string key in value.Keys)
                {
                    if (key.Contains("F_ANZ_NR"))
                    {
                    //Dont add F_ANZ_NR to array for removal
                    }
                    else
                    {
                        arrayList.Add(key);
                    }
                    
                }

                // Keys are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                foreach (string code in arrayList)
                {
                    value.Remove(code);
                }

 
                // The indexer throws KeyNotFoundException if the job returned no F_ANZ_NR. A count
                // of "0" disables ReadFaultsButton; any other string is shown as is and leaves the
                // button enabled.
                if (value["F_ANZ_NR"] == "0")
                {
                    ReadFaultsButton.IsEnabled = false;
                    FaultCodesBox.Text = "0";
                    return;
                }
                else // we have errorcodes
                {
                    ReadFaultsButton.IsEnabled = true;
                    FaultCodesBox.Text = value["F_ANZ_NR"];
                }
            }
        }

        //Read MSS52/54 DME ignition adaptations
        private void ReadIgnAdaptations()
        {

            var value = new Dictionary<string, string>();
            List<string> arrayList = new List<string>();

            // Reads adaptation block 16 and keeps only names containing STAT_KA_ADAP_TZ. TZ0 to
            // TZ7 with the _WERT suffix then map in order to Cyl1 to Cyl8.
            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {

                // A failed job stops here before any box is updated.
                if (Functions.ExecuteJob(ediabas, "STATUS_ADAPTIONSBLOCK_16", string.Empty) != true)
                {
                    MessageBox.Show("Something went wrong!");
                    return;
                }
                Functions.GetResult_StringArrayListDict(ediabas.ResultSets);
                value = Functions.GetResult_StringArrayListDict(ediabas.ResultSets);

                foreach (string key in value.Keys)
                {
                    if (key.Contains("STAT_KA_ADAP_TZ"))
                    {
                        //Continue
                    }
                    else
                    {
                        arrayList.Add(key);
                    }
                }

                foreach (string code in arrayList)
                {
                    value.Remove(code);
                }

                // float.Parse uses the current culture and throws on a missing key or non-numeric
                // text, which leaves earlier boxes already updated. Values show two decimals, so
                // 1.5 becomes "1.50".
                float Cyl1 = float.Parse(value["STAT_KA_ADAP_TZ0_WERT"]);
                Cyl1Box.Text = Cyl1.ToString("0.00");

                float Cyl2 = float.Parse(value["STAT_KA_ADAP_TZ1_WERT"]);
                Cyl2Box.Text = Cyl2.ToString("0.00");

                float Cyl3 = float.Parse(value["STAT_KA_ADAP_TZ2_WERT"]);
                Cyl3Box.Text = Cyl3.ToString("0.00");

                float Cyl4 = float.Parse(value["STAT_KA_ADAP_TZ3_WERT"]);
                Cyl4Box.Text = Cyl4.ToString("0.00");

                float Cyl5 = float.Parse(value["STAT_KA_ADAP_TZ4_WERT"]);
                Cyl5Box.Text = Cyl5.ToString("0.00");

                float Cyl6 = float.Parse(value["STAT_KA_ADAP_TZ5_WERT"]);
                Cyl6Box.Text = Cyl6.ToString("0.00");

                float Cyl7 = float.Parse(value["STAT_KA_ADAP_TZ6_WERT"]);
                Cyl7Box.Text = Cyl7.ToString("0.00");

                float Cyl8 = float.Parse(value["STAT_KA_ADAP_TZ7_WERT"]);
                Cyl8Box.Text = Cyl8.ToString("0.00");
            }

        }

        /// <summary>
        /// Shows six results from adaptation block 06, each with two decimals. Unlike the ignition
        /// read, the dictionary is not filtered, so lookups go to every returned name.
        /// </summary>
        private void ReadOtherAdaptations()
        {
            var value = new Dictionary<string, string>();

            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {

                // A failed job stops here before any box is updated.
                if (Functions.ExecuteJob(ediabas, "STATUS_ADAPTIONSBLOCK_06", string.Empty) != true)
                {
                    MessageBox.Show("Something went wrong!");
                    return;
                }
                else
                {
                    Functions.GetResult_StringArrayListDict(ediabas.ResultSets);
                    value = Functions.GetResult_StringArrayListDict(ediabas.ResultSets);


                    // Each key must be present and parse as a float in the current culture, or the
                    // method throws with the earlier boxes already set.
                    float B1STFT = float.Parse(value["STAT_LAA_OFFSET1_WERT"]);
                    B1STFTBox.Text = B1STFT.ToString("0.00");

                    float B2STFT = float.Parse(value["STAT_LAA_OFFSET2_WERT"]);
                    B2STFTBox.Text = B2STFT.ToString("0.00");

                    float B1LTFT = float.Parse(value["STAT_LAA_F1_WERT"]);
                    B1LTFTBox.Text = B1LTFT.ToString("0.00");

                    float B2LTFT = float.Parse(value["STAT_LAA_F2_WERT"]);
                    B2LTFTBox.Text = B2LTFT.ToString("0.00");


                    float InletVanos = float.Parse(value["STAT_EVAN1_ADAP_WERT"]);
                    InletVanosBox.Text = InletVanos.ToString("0.00");

                    float ExhaustVanos = float.Parse(value["STAT_AVAN1_ADAP_WERT"]);
                    ExhaustVanosBox.Text = ExhaustVanos.ToString("0.00");
                }
            }



        }

        //Clear MSS52/54 DME adaptations
        private void ClearAdaptations()
        {
            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {

                // On failure, the method returns before the confirmation and nothing is re-read.
                if (Functions.ExecuteJob(ediabas, "ADAPT_LOESCHEN", string.Empty) != true)
                {
                    MessageBox.Show("Something went wrong!");
                    return;
                }
            }

            // The re-read opens its own connection, so this one is closed first.
            //Wait 2 Seconds
            Thread.Sleep(2000);
            MessageBox.Show("Adaptations cleared OK");
            // After the confirmation, both adaptation reads refresh the boxes with the values the
            // DME reports after the reset.
            ReadIgnAdaptations();
            ReadOtherAdaptations();

        }




        //Read Faults
        private void ReadFaults()
        {

            // Opens a non-modal ErrorCodes window whose constructor reads the fault texts at once.
            // Each call opens another window.
            ErrorCodes errorCode = new ErrorCodes();
            errorCode.Show();

            return;

        }

        //Clear Faults
        private void ClearFaults()
        {
            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {


                // A failure returns before the success message and before the count refresh.
                if (Functions.ExecuteJob(ediabas, "fs_loeschen", "") != true)
                {
                    MessageBox.Show("Something went wrong!");
                    return;
                }


                Functions.GetResult_StringArray(ediabas.ResultSets);
            }

            MessageBox.Show("Faults cleared OK!");
            // Blocks the UI thread for two seconds, then refreshes only the fault count on its own
            // connection, once this one is closed.
            Thread.Sleep(2000);
            ReadFaultsQuick();
        }

        //Button events

        //Identify
        private void Identify_Click(object sender, RoutedEventArgs e)
        {
            // ReadFaultsQuick runs even when IdentifyDME returned early, and it opens its own
            // connection.
            IdentifyDME();
            ReadFaultsQuick();
        }

        //Read Adaptations
        private void ReadAdaptsButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignition adaptations are read before the others, and each read opens and closes its
            // own connection.
            ReadIgnAdaptations();
            ReadOtherAdaptations();
        }

        //Reset Adaptations
        private void ClearAdapts_Click(object sender, RoutedEventArgs e)
        {
            ClearAdaptations();
        }

        //Read Faults
        private void ReadFaults_Click(object sender, RoutedEventArgs e)
        {
            ReadFaults();
        }

        //Clear Faults
        private void ClearFaults_Click(object sender, RoutedEventArgs e)
        {
            ClearFaults();
        }

        //Click any link
        private void Hyperlink_OnRequestNavigate(Object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Process.Start hands the link URI to the shell's default handler.
            Process.Start(e.Uri.ToString());
        }
    }
}
