/*
 * Gives each test its own temporary folder for input files, then runs the program's entry point
 * with that folder as the working directory. Message boxes the program shows are closed from a
 * timer, and their texts are collected for the test to check. The constructor can switch the
 * thread culture, and Dispose restores it and deletes the folder. Parallel test runs are turned
 * off because the working directory and open forms are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalConv.Tests
{
    /// <summary>
    /// A folder of small input files for one test, and the ways the program is started on them.
    /// </summary>
    public class TestFiles : IDisposable
    {
        /// <summary>
        /// Sample input that includes block comments containing /begin, line comments, a one-line
        /// nested IF_DATA block, plain and range verbal tables, a table whose declared count of 3
        /// has only two pairs, and curves with standard and shared axes.
        /// </summary>
        public const string Asap2 = @"ASAP2_VERSION 1 61
/* comment with /begin inside */
/begin PROJECT Proj ""project""
  /begin MODULE Mod ""module"" // comment
    /begin IF_DATA XCP /begin SEGMENT 1 /end SEGMENT /end IF_DATA
    /begin CHARACTERISTIC Switch """" VALUE 0x1000 RL 0 CM_OnOff 0 1 /end CHARACTERISTIC
    /begin CHARACTERISTIC Mode """" VALUE 0x1001 RL 0 CM_Mode 0 10 /end CHARACTERISTIC
    /begin CHARACTERISTIC Bad """" VALUE 0x1002 RL 0 CM_Bad 0 1 /end CHARACTERISTIC
    /begin CHARACTERISTIC Curve1 """" CURVE 0x1003 RL 0 CM_Ident 0 255
      /begin AXIS_DESCR STD_AXIS NO_INPUT_QUANTITY CM_OnOff 2 0 1 /end AXIS_DESCR
    /end CHARACTERISTIC
    /begin CHARACTERISTIC Curve2 """" CURVE 0x1004 RL 0 CM_Ident 0 255
      /begin AXIS_DESCR COM_AXIS NO_INPUT_QUANTITY CM_Ident 2 0 10 AXIS_PTS_REF Ax_Mode /end AXIS_DESCR
    /end CHARACTERISTIC
    /begin AXIS_PTS Ax_Mode """" 0x2000 NO_INPUT_QUANTITY RL 0 CM_Mode 2 0 10 /end AXIS_PTS
    /begin COMPU_METHOD CM_OnOff """" TAB_VERB ""%3.0"" """" COMPU_TAB_REF VT_OnOff /end COMPU_METHOD
    /begin COMPU_METHOD CM_Mode """" TAB_VERB ""%3.0"" """" COMPU_TAB_REF VTR_Mode /end COMPU_METHOD
    /begin COMPU_METHOD CM_Bad """" TAB_VERB ""%3.0"" """" COMPU_TAB_REF VT_Bad /end COMPU_METHOD
    /begin COMPU_METHOD CM_Ident """" IDENTICAL ""%3.0"" """" /end COMPU_METHOD
    /begin COMPU_VTAB VT_OnOff """" TAB_VERB 2 0 ""Off"" 1 ""On"" DEFAULT_VALUE ""?"" /end COMPU_VTAB
    /begin COMPU_VTAB VT_Bad """" TAB_VERB 3 0 ""A"" 1 ""B"" /end COMPU_VTAB
    /begin COMPU_VTAB_RANGE VTR_Mode """" 2 0 4 ""Low"" 5 10 ""High"" /end COMPU_VTAB_RANGE
  /end MODULE
/end PROJECT
";

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every instance gets a distinct
        /// folder name that is safe to use as a path.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "calconv-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Field initializers run before the constructor body, so this captures the culture before
        /// any switch.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// With a culture name, the test runs in that culture until Dispose.
        /// </summary>
        public TestFiles(string cultureName = null)
        {
            Directory.CreateDirectory(Dir);
            // With null, the test keeps whatever culture the thread already has.
            if (cultureName != null)
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(cultureName);
        }

        public string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            // Overwrites any file of the same name; the full path is returned so it can be passed
            // as a program argument.
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The file's text with "\n" ending every line.
        /// </summary>
        public string Read(string name)
        {
            // Normalizing line endings lets tests compare against literals with "\n" whatever line
            // ending the program wrote.
            return File.ReadAllText(Path.Combine(Dir, name)).Replace("\r\n", "\n");
        }

        /// <summary>
        /// Starts CalConv.exe's entry point with the arguments a user would type, in the test's
        /// folder; the message boxes it shows are answered and their texts returned.
        /// </summary>
        public int Run(List<string> boxes, params string[] args)
        {
            // Invoke passes args inside an object array because the entry point takes one string[]
            // parameter.
            MethodInfo main = typeof(CalConv.Conv_dcm).Assembly.EntryPoint;
            string cwd = Environment.CurrentDirectory;
            // Relative file names in args then resolve inside Dir.
            Environment.CurrentDirectory = Dir;
            try
            {
                int result = 0;
                boxes.AddRange(AnswerBoxes(DialogResult.OK, () => result = (int)main.Invoke(null, new object[] { args })));
                return result;
            }
            finally
            {
                // Restored even if the entry point throws, so later tests start in the original
                // directory.
                Environment.CurrentDirectory = cwd;
            }
        }

        /// <summary>
        /// Runs action; a timer answers each message box it shows. Returns the boxes' texts.
        /// </summary>
        public static List<string> AnswerBoxes(DialogResult answer, Action action)
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks through the message loop, which a modal box keeps
            // pumping, so ticks run while the box waits on this thread.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot first, because closing a box removes it from
                    // OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        // Setting DialogResult closes the modal box and makes its Show call return
                        // this answer.
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            // The recursive delete also removes files the program wrote into the folder.
            Directory.Delete(Dir, true);
        }
    }
}
