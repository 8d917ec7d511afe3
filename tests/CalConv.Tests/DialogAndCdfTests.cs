/*
 * Drives Form1 as a user would, by filling its boxes, choosing a format and clicking Convert, then
 * checks the converted files and the message boxes. The CDF map and hex cases call ConvCdf
 * directly instead. Expected CDF output writes decimals with commas.
 */
using System.Windows.Forms;
using Xunit;

namespace CalConv.Tests
{
    /// <summary>
    /// The dialog Form1 and the CDF conversion that only the dialog starts.
    /// </summary>
    public class DialogAndCdfTests
    {
        /// <summary>
        /// Val2 has line breaks and spaces around its number, expected trimmed to 2,5. Curve1 names
        /// Load_Axis, whose points are repeated in its CURVE line. Last checks that the final entry
        /// is written at the end of the output.
        /// </summary>
        const string Cdf = "<CDF>\n<I><NAME>Val1</NAME><VALUE>1.5</VALUE></I>\n"
            + "<I><NAME>Val2</NAME><VALUE>\n 2.5 \n</VALUE></I>\n"
            + "<I><NAME>Load_Axis</NAME><VALUE>10 50</VALUE></I>\n"
            + "<I><NAME>Curve1</NAME><VALUE>1 2</VALUE><AXIS>Load_Axis</AXIS></I>\n"
            + "<I><NAME>Last</NAME><VALUE>7</VALUE></I>\n</CDF>\n";

        /// <summary>
        /// Fills the dialog's boxes, picks the input format and clicks Convert; returns the
        /// texts of the message boxes answered on the way.
        /// </summary>
        static System.Collections.Generic.List<string> Convert(string input, string asap, string format)
        {
            // The form is shown so its controls exist. Controls.Find with false looks only at
            // direct children, which works because Form1 adds every control to itself. The output
            // box stays empty, so the output is the input path plus .csv.
            using (Form1 form = new Form1())
            {
                form.Show();
                form.Controls.Find("textBoxInput", false)[0].Text = input;
                form.Controls.Find("textBoxAsap", false)[0].Text = asap;
                ((RadioButton)form.Controls.Find(format, false)[0]).Checked = true;
                return TestFiles.AnswerBoxes(DialogResult.OK, ((Button)form.Controls.Find("buttonConvert", false)[0]).PerformClick);
            }
        }

        [Fact]
        public void DialogConvertsDcmWithTextsResolved()
        {
            using (TestFiles files = new TestFiles())
            {
                string asap = files.Write("in.a2l", TestFiles.Asap2);
                string input = files.Write("in.dcm", "FESTWERT Switch\n   TEXT \"On\"\nEND\n");

                Assert.Equal(new[] { "The file was converted successfully." }, Convert(input, asap, "radioDcm"));
                Assert.Contains(";Switch\nVALUE;;1\n", files.Read("in.dcm.csv"));
                // The log is expected at the output path plus .log.
                Assert.True(System.IO.File.Exists(input + ".csv.log"));
            }
        }

        [Fact]
        public void DialogConvertsCdfValueAxisPointsAndCurve()
        {
            using (TestFiles files = new TestFiles())
            {
                string input = files.Write("in.xml", Cdf);

                Assert.Equal(new[] { "The file was converted successfully." }, Convert(input, "", "radioCdf"));
                string output = files.Read("in.xml.csv");
                Assert.Contains(";Val1\nVALUE;1,5;\n", output);
                Assert.Contains(";Val2\nVALUE;2,5;\n", output);
                Assert.EndsWith(";Last\nVALUE;7;\n", output);
                Assert.Contains(";Load_Axis\nAXIS_PTS;10;50;\n", output);
                Assert.Contains(";Curve1\nCURVE;Load_Axis;10;50;;\n::;;1;2;\n", output);
            }
        }

        const string CdfMap = "<CDF>\n<I><NAME>X_Axis</NAME><VALUE>1 2 3 4</VALUE></I>\n"
            + "<I><NAME>Y_Axis</NAME><VALUE>10 20</VALUE></I>\n"
            + "<I><NAME>Map1</NAME><VALUE>1 2 3 4 5 6 7 8</VALUE><AXIS>X_Axis</AXIS><AXIS>Y_Axis</AXIS></I>\n"
            + "<I><NAME>Curve1</NAME><VALUE>1.5 1.0 0.9 2</VALUE><AXIS>X_Axis</AXIS></I>\n"
            + "<I><NAME>Curve2</NAME><VALUE>5 6</VALUE><AXIS>Y_Axis</AXIS></I>\n"
            + "<I><NAME>Last</NAME><VALUE>7</VALUE></I>\n</CDF>\n";

        /// <summary>
        /// Calls ConvCdf directly, since the Convert helper above never sets the dialog's hex check
        /// box.
        /// </summary>
        static string ConvertCdf(TestFiles files, bool hexValues)
        {
            string input = files.Write("in.xml", CdfMap);
            TestFiles.AnswerBoxes(DialogResult.OK, () => new Conv_cdf.ConvCdf(input, input + ".csv", "", hexValues));
            return files.Read("in.xml.csv");
        }

        [Fact]
        public void CdfMapRowsFollowBothAxesAndEachCurveKeepsOnlyItsAxis()
        {
            using (TestFiles files = new TestFiles())
            {
                string output = ConvertCdf(files, false);
                // X_Axis gives four columns and Y_Axis two rows, so the eight values fill row by
                // row: 10 takes 1 to 4 and 20 takes 5 to 8.
                Assert.Contains(";Map1\nMAP;X_Axis\n;Y_Axis;1;2;3;4;\n;10;1;2;3;4;\n;20;5;6;7;8;\n", output);
                Assert.Contains(";Curve2\nCURVE;Y_Axis;10;20;;\n::;;5;6;\n", output);
            }
        }

        [Fact]
        public void CdfHexValuesWriteWholeNumbersAsHexAndKeepDecimalCommas()
        {
            using (TestFiles files = new TestFiles("en-US"))
            {
                // 1.0 and 2 are whole numbers and become 0x1 and 0x2, as do the axis points, while
                // 1.5 and 0.9 keep their fractions with commas.
                Assert.Contains(";Curve1\nCURVE;X_Axis;0x1;0x2;0x3;0x4;;\n::;;1,5;0x1;0,9;0x2;\n", ConvertCdf(files, true));
            }
        }
    }
}
