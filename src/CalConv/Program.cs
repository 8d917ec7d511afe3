/*
 * Runs CalConv either as a dialog or as a batch converter, chosen by whether any command-line
 * arguments are given. In batch mode, Main reads option/value pairs into local settings, requires
 * a log file, and then hands off to CsvConverter for a CVX/CSV input or to Conv_dcm for a DCM
 * input. Either converter's Result becomes the process exit code, 0 for success and 1 for failure.
 * Every argument error shows the usage text through writeUsage and exits with 1.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Conv_csv;


namespace CalConv
{
    class Program
    {

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, for both the dialog
        /// and the message boxes.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // An empty string means the option was not given; the checks after the argument loop
            // rely on this.
            string CvxFileName = "";
            string DCMFileName = "";
            string Asap2FileName = "";
            string OutputFile = "";
            string LogFile = "";
            bool Version2_1 = false;
            bool hexvalues = false;

            // Stays 0 in dialog mode, so closing the form always ends the process with exit code
            // 0.
            int result = 0;

            if (args.Length == 0)
            {
                // Finds the console window by its title and passes 0 to ShowWindow, which is
                // SW_HIDE, so only the form is visible.
                IntPtr winHandle = FindWindow(null, Console.Title);
                ShowWindow(winHandle, 0);

                Application.EnableVisualStyles();
                Application.Run(new Form1());
            }
            else
            {
                // The smallest useful call is one input option and -Log, each with a value, which
                // is four arguments, for example "-CVX a.csv -Log l.txt".
                if (args.Length < 4)
                {
                    writeUsage("");
                    return 1;
                }

                for (int i = 0; i < args.Length; i++)
                {
                    // Options are matched without regard to case; if an option is repeated, the
                    // later value overwrites the earlier one.
                    switch (args[i].ToUpper())
                    {
                        case "-CVX":
                            // The value is read with ++i, so the loop skips it as an option. If no
                            // argument follows, the check short-circuits before i moves and usage
                            // is shown. Files ending in .CVX or .CSV are both accepted.
                            if (i + 1 < args.Length && (args[++i].ToUpper().EndsWith(".CVX") || (args[i].ToUpper().EndsWith(".CSV"))) && args[i] != "" && args[i] != null)
                            {
                                CvxFileName = args[i];
                                break;
                            }
                            else
                            {
                                writeUsage("");
                                return 1;
                            }

                        case "-DCM":
                            if (i + 1 < args.Length && args[++i].ToUpper().EndsWith(".DCM") && args[i] != null && args[i] != "")
                            {
                                DCMFileName = args[i];
                                break;
                            }
                            else
                            {
                                writeUsage("");
                                return 1;
                            }
                        case "-CDF":
                            MessageBox.Show("CDF converter not supported.", "CalConv");
                            return 1;
                        case "-A2L":
                            if (i + 1 < args.Length && args[++i].ToUpper().EndsWith(".A2L") && args[i] != null && args[i] != "")
                            {
                                Asap2FileName = args[i];
                                break;
                            }
                            else
                            {
                                writeUsage("");
                                return 1;
                            }
                        case "-OUT":
                            // -OUT and -LOG take any non-empty value, with no extension check.
                            if (i + 1 < args.Length && args[++i] != null && args[i] != "")
                            {
                                OutputFile = args[i];
                                break;
                            }
                            else
                            {
                                writeUsage("");
                                return 1;
                            }
                        case "-LOG":
                            if (i + 1 < args.Length && args[++i] != null && args[i] != "")
                            {
                                LogFile = args[i];
                                break;
                            }
                            else
                            {
                                writeUsage("");
                                return 1;
                            }
                        case "-CVXFORMAT":
                            // Only "CVX2.1" sets Version2_1. Any other non-empty value, such as
                            // "CVX1.0", is consumed and leaves the default, and the break below
                            // ends the case.
                            if (i + 1 < args.Length && args[++i] != null && args[i] != "")
                            {
                                //CVX1.0 is just a dummy parameter
                                if (args[i].ToUpper() == "CVX2.1")
                                {
                                    Version2_1 = true;
                                    break;
                                }
                            }
                            else
                            {
                                writeUsage("");
                                return 1;
                            }
                            break;
                        // A flag with no value, so i is not advanced.
                        case "/HEXVALUES":
                            hexvalues = true;
                            break;
                        default:
                            MessageBox.Show(string.Format("Unknown argument [{0}]", args[i]), "CalConv");
                            writeUsage("");
                            return 1;
                    }
                }

                // The log file is checked only after all arguments are read, so -Log may appear
                // anywhere on the line.
                if (LogFile == "")
                {
                    MessageBox.Show("Please specify a Log-File.", "CalConv");
                    writeUsage("");
                    return 1;
                }

                // If both -CVX and -DCM are given, the CVX input is used and the DCM file is
                // ignored.
                if (CvxFileName != "")
                {
                    if (OutputFile == "")
                    {
                        // The default output appends ".csv" to the whole input name, so
                        // "myProject.csv" becomes "myProject.csv.csv".
                        OutputFile = CvxFileName + ".csv";
                    }
                    // The constructor itself performs the conversion. Version2_1 is not passed, so
                    // -CVXFormat affects only the DCM path.
                    CsvConverter convert = new CsvConverter(CvxFileName, OutputFile, Asap2FileName, LogFile, hexvalues);
                    result = convert.Result ? 0 : 1;
                }
                else if (DCMFileName != "")
                {
                    if (OutputFile == "")
                    {
                        OutputFile = DCMFileName + ".csv";
                    }
                    // Unlike CsvConverter, Conv_dcm needs Version2_1 set before Conv_dcmRun is
                    // called, because the conversion runs in that call.
                    Conv_dcm convert = new Conv_dcm();
                    convert.Version2_1 = Version2_1;
                    convert.Conv_dcmRun(DCMFileName, OutputFile, Asap2FileName, LogFile, "eingabe", hexvalues);
                    result = convert.Result ? 0 : 1;
                }
                else
                {
                    MessageBox.Show("Please specify a CVX- or DCM-File.", "CalConv");
                    writeUsage("");
                    return 1;
                }
            }
            // Reached only on success or a converter result; every argument error has already
            // returned 1.
            return result;
        }

        //------------------------------------------------
        // Write out Usages for batch program
        //------------------------------------------------
        public static void writeUsage(string s)
        {
            // The prefix s is placed before the fixed text, but every caller in Main passes an
            // empty string, so only the usage, options and examples are shown.
            MessageBox.Show(s + "Usage:\r\n\n CalConv.exe [-CVX CVXFile] [-DCM DCMFile] [-CDF CDFFile] [-A2L Asap2File] [-CVXFormat] [-Out OutputFile] [/HexValues] -Log LogFile\r\n\r\n-CVX CVXFile\t\t\tCVX V1.x or V2.x file which has to be converted\r\n-DCM DCMFile\t\t\tDCM file which has to be converted\r\n-CDF CDFFile\t\t\tCDF file which has to be converted\r\n-A2L Asap2File\t\t\tRelated Asap2 file (needed to resolve 'string'-conversions)\r\n-CVXFormat CVXFormat\t\tOutput format of CVX file. Possible values are CVX1.0 and CVX2.1.\r\n\t\t\t\t(It works only with DCM->CVX conversion). CVX1.0 is the default value.\r\n-Out OutputFile\t\t\tResulting CVX 1.0/CVX 2.1 output file (default is '<INPUT-File>.csv')\r\n/HexValues Hex instead of Int notation (default is Int)\r\n-Log LogFile\t\t\tError and log file\r\n\r\nExamples:\r\n\r\na) \"CalConv.exe\"\r\n    -> Without option, start Dialog\r\n\r\nb) \"CalConv.exe -CVX myProject.csv -A2L myProject.a2l -Log log.txt\"\r\n    -> Convert the CVX file 'myProject.csv' into the CVX V1.0 file 'myProject.csv.csv'.\r\n\r\nc) \"CalConv.exe -DCM myProject.dcm -CVXFormat CVX2.1 -OUT myProject.csv -Log log.txt \"\r\n    -> Convert the DCM file 'myProject.dcm' into the CVX V2.1 file 'myProject.csv'.\r\n", "CalConv");
        }

        /// <summary>
        /// Win32 imports used only to hide the console window when the dialog starts.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    }
}
