/*
 * Runs CalConv's command-line jobs against files in a scratch folder. Each test writes its inputs
 * and calls Run with the arguments. It then checks the exit code, the output written next to the
 * input with .csv appended, the log file and the message-box texts gathered in the list. The same
 * DCM sample is converted to CVX 1.0 with texts resolved through the .a2l, and to CVX 2.1 with
 * texts kept quoted.
 */
using System.Collections.Generic;
using Xunit;

namespace CalConv.Tests
{
    /// <summary>
    /// The command-line jobs, started through CalConv.exe's own entry point.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// One FESTWERT holding the text On, and one three-point KENNLINIE whose X axis is 1 2 3
        /// and whose values include 20.5 to show the decimal separator.
        /// </summary>
        const string Dcm = "KONSERVIERUNG_FORMAT 2.0\n\nFESTWERT Switch\n   TEXT \"On\"\nEND\n\n"
            + "KENNLINIE Curve1 3\n   ST/X   1 2 3\n   WERT   10 20.5 30\nEND\n";

        [Fact]
        public void CvxIsConvertedToVersion1WithTextsResolved()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("in.a2l", TestFiles.Asap2);
                files.Write("in.csv", "CALIBRATION VALUES V2.0;,;*;\"\"\n\nSwitch\nVALUE;;\"On\"\n\nPlain\nVALUE;;42\n"
                    + "\nSwitch\nMAP\n;;0;1\n;0;\"On\";\"Off\"\n");
                List<string> boxes = new List<string>();

                Assert.Equal(0, files.Run(boxes, "-CVX", "in.csv", "-A2L", "in.a2l", "-Log", "log.txt"));
                string[] lines = files.Read("in.csv.csv").Split('\n');
                Assert.StartsWith("CALIBRATION VALUES V1.0;,;*", lines[0]);
                Assert.Equal("VALUE;;1", lines[3].TrimEnd());
                Assert.Equal("VALUE;;42", lines[7].TrimEnd());
                // The source MAP row ;0;"On";"Off" is expected back as numbers, with On as 1 and
                // Off as 0.
                Assert.Equal(";;1;0", lines[13].TrimEnd());   // a MAP row with texts as the file's last line
                Assert.Contains("converted successfully", files.Read("log.txt"));
                Assert.Empty(boxes);
            }
        }

        [Fact]
        public void DcmIsConvertedToVersion1WithTextsResolved()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("in.a2l", TestFiles.Asap2);
                files.Write("in.dcm", Dcm);

                Assert.Equal(0, files.Run(new List<string>(), "-DCM", "in.dcm", "-A2L", "in.a2l", "-Log", "log.txt"));
                string output = files.Read("in.dcm.csv");
                Assert.StartsWith("CALIBRATION VALUES V1.0", output);
                Assert.Contains(";Switch\nVALUE;;1\n", output);
                // Version 1.0 output writes 20.5 as 20,5 and puts the curve's axis into a separate
                // AXIS_PTS object named Curve1_X.
                Assert.Contains(";Curve1\nCURVE\n;;10;20,5;30\n", output);
                Assert.Contains(";Curve1_X\nAXIS_PTS;;1;2;3", output);
            }
        }

        [Fact]
        public void DcmIsConvertedToVersion21WithTextsQuoted()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("in.dcm", Dcm);

                Assert.Equal(0, files.Run(new List<string>(), "-DCM", "in.dcm", "-CVXFormat", "CVX2.1", "-Log", "log.txt"));
                string output = files.Read("in.dcm.csv");
                Assert.StartsWith("CALIBRATION VALUES V2.1", output);
                Assert.Contains(";Switch\nVALUE;;\"On\"\n", output);
                // In 2.1 the axis stays inside the curve as X_AXIS_PTS, so no _X object may
                // appear.
                Assert.Contains(";Curve1\nX_AXIS_PTS;;1;2;3", output);
                Assert.DoesNotContain("_X", output);
            }
        }

        [Fact]
        public void HexValuesWriteWholeNumbersAsHexAndKeepDecimalCommas()
        {
            // With the culture set to en-US the fraction still comes out as 1,5, so the comma does
            // not follow the culture; 12 becomes 0xC and 255 becomes 0xFF.
            using (TestFiles files = new TestFiles("en-US"))
            {
                files.Write("in.dcm", "FESTWERT Num\n   WERT 12\nEND\nKENNLINIE C 2\n   WERT 1.5 255\nEND\n");

                Assert.Equal(0, files.Run(new List<string>(), "-DCM", "in.dcm", "-CVXFormat", "CVX2.1", "-Log", "log.txt", "/HexValues"));
                string output = files.Read("in.dcm.csv");
                Assert.Contains("VALUE;;0xC\n", output);
                Assert.Contains(";;1,5;0xFF\n", output);
            }
        }

        [Fact]
        public void MissingAsap2FileStopsTheDcmConversion()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("in.dcm", Dcm);

                Assert.Equal(1, files.Run(new List<string>(), "-DCM", "in.dcm", "-A2L", "missing.a2l", "-Log", "log.txt"));
                Assert.Contains("File 'missing.a2l' does not exist.", files.Read("log.txt"));
            }
        }

        /// <summary>
        /// Each wrong command line must end with exit code 1 and a message box containing the given
        /// text. A DCM input not ending in .dcm gets the usage text, and -CDF is refused on the
        /// command line.
        /// </summary>
        [Theory]
        [InlineData(1, "into the CVX V2.1 file 'myProject.csv'.", "-DCM", "in.dcm")]
        [InlineData(1, "Unknown argument [-XYZ]", "-DCM", "in.dcm", "-XYZ", "-Log", "log.txt")]
        [InlineData(1, "Please specify a Log-File.", "-DCM", "in.dcm", "-A2L", "in.a2l")]
        [InlineData(1, "Please specify a CVX- or DCM-File.", "-A2L", "in.a2l", "-Log", "log.txt")]
        [InlineData(1, "Usage:", "-DCM", "in.txt", "-Log", "log.txt")]
        [InlineData(1, "CDF converter not supported.", "-CDF", "in.cdf", "-Log", "log.txt")]
        public void CommandLineMistakesAreAnswered(int exitCode, string message, params string[] args)
        {
            using (TestFiles files = new TestFiles())
            {
                List<string> boxes = new List<string>();

                Assert.Equal(exitCode, files.Run(boxes, args));
                Assert.Contains(boxes, text => text.Contains(message));
            }
        }
    }
}
