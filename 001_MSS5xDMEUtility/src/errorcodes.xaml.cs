/*
 * Lists the current fault location texts in a separate window and lets the user clear them. The
 * constructor reads the codes immediately. Clearing runs fs_loeschen on its own connection, then
 * waits two seconds after the confirmation and reads again, so the list shows what remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using EdiabasLib;
using MSS5x_DME_Utility;
using System.Threading;



namespace MSS5x_DME_Utility
{
    /// <summary>
    /// Interaction logic for ErrorCodes.xaml
    /// </summary>
    public partial class ErrorCodes : Window
    {
        public ErrorCodes()
        {
            InitializeComponent();

            ReadCodes();

        }


        //Delete fault codes
        private void ClearCodes()
        {

            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {
                if (Functions.ExecuteJob(ediabas, "fs_loeschen", "") != true)
                {
                    MessageBox.Show("Something went wrong!");
                    return;
                }
                Functions.GetResult_StringArray(ediabas.ResultSets);
            }
            MessageBox.Show("Faults cleared OK!\nClick 'OK' to refresh the fault list.");
            Thread.Sleep(2000);
            ReadCodes();

        }


        //Read fault codes
        private void ReadCodes()
        {

            // Cleared first, so a refresh replaces the list instead of appending to it.
            ErrorWindowBox.Text = String.Empty;

            List<string> arrayList = new List<string>();

            using (var ediabas = Functions.StartEdiabas("MSS54DS0.prg"))
            {
                if (Functions.ExecuteJob(ediabas, "fs_lesen_text", "") != true)
                {
                    MessageBox.Show("Unable to read error codes");
                    return;
                }
                // The counter-prefixed keys, such as "3F_ORT_TEXT", keep repeated result names
                // apart, so every location text survives the filter on F_ORT_TEXT below.
                var value = Functions.GetResult_StringArrayListDictCustom(ediabas.ResultSets);
                foreach (string key in value.Keys)
                {
                    if (key.Contains("F_ORT_TEXT"))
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
                
                foreach (string code in value.Values)
                {
                    // Substring(7) drops the first seven characters of each text and throws
                    // ArgumentOutOfRangeException for shorter ones. Each code gets its own line.
                    ErrorWindowBox.Text = ErrorWindowBox.Text + "Error Code: " + code.Substring(7) + "\n";
                }
            }
           
        }

        //Clear Faults
        private void ClearFaults_Click(object sender, RoutedEventArgs e)
        {
            ClearCodes();
        }
    }
}
