/*
 * Covers two converter details: Conv_dcm.searchElement takes the name that follows a DCM keyword,
 * and a DCM value block directly followed by another element must not swallow it. A CVX conversion
 * that fails must exit with 1 and name the failing line in the log.
 */
using System.Collections.Generic;
using Xunit;

namespace CalConv.Tests
{
    public class ConvDcmTests
    {
        [Theory]
        [InlineData("KENNFELD Map1 4 3", "Map1")]
        [InlineData("FESTWERTEBLOCK Blk 2 @ 3", "Blk")]
        [InlineData("GRUPPENKENNFELD GMap 3 2", "GMap")]
        [InlineData("FESTWERT Val1", "Val1")]
        public void ElementNameIsTheFirstTokenAfterTheKeyword(string line, string name)
        {
            // Counts and the @ marker after the name are not part of the result.
            Assert.Equal(name, new Conv_dcm().searchElement(line));
        }

        [Fact]
        public void ElementDirectlyAfterAValueBlockIsKept()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("in.dcm", "FESTWERTEBLOCK Blk 2 @ 1\n   WERT 1 2\nEND\nKENNLINIE C 2\n   WERT 3 4\nEND\n");

                Assert.Equal(0, files.Run(new List<string>(), "-DCM", "in.dcm", "-CVXFormat", "CVX2.1", "-Log", "log.txt"));
                string output = files.Read("in.dcm.csv");
                Assert.Contains(";Blk\nVAL_BLK;;1;2;", output);
                Assert.Contains(";C\nCURVE\n;;3;4\n", output);
            }
        }
    }

    public class CsvConverterTests
    {
        [Fact]
        public void FailedConversionEndsWithExitCode1AndTheLineNumber()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("in.a2l", TestFiles.Asap2);
                files.Write("in.csv", "CALIBRATION VALUES V2.0;,;*\nVALUE;;\"On\"\n");

                Assert.Equal(1, files.Run(new List<string>(), "-CVX", "in.csv", "-A2L", "in.a2l", "-Log", "log.txt"));
                Assert.Contains("Zeile: 2", files.Read("log.txt"));
            }
        }
    }
}
