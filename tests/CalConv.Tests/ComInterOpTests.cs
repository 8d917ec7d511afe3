/*
 * Checks how a text value is turned into its number through ASAP2 data. A small .a2l file is
 * parsed with A2ML and IF_DATA blocks skipped, and the result is handed to ComInterOp. The
 * returned number and the lookup's log are then compared. One test runs the parser alone on a
 * broken file to see its first error reach the status object.
 */
using A2COMPARSERLib;
using Asap2Converter;
using System.Windows.Forms;
using Xunit;

namespace CalConv.Tests
{
    /// <summary>
    /// The ASAP2 look-up of a text's number, through the parser on a small .a2l file.
    /// </summary>
    public class ComInterOpTests
    {
        /// <summary>
        /// An axis of -1 looks in the characteristic's own conversion and 0 in its first axis, as
        /// the cases below show. The lookup must raise no message box, and the parse must leave no
        /// status message.
        /// </summary>
        static string Lookup(string name, string text, int axis, out string log)
        {
            using (TestFiles files = new TestFiles())
            {
                Asap2ParserClass parser = new Asap2ParserClass();
                parser.SkipA2MLBlock(1);
                parser.SkipIfDataBlocks(1);
                PStatus status = new PStatus();
                ComInterOp lookup = new ComInterOp { IsAxis = axis, Status = status };
                lookup.dataAccess = parser.ParseFile(files.Write("in.a2l", TestFiles.Asap2), status);
                string result = null;
                Assert.Empty(TestFiles.AnswerBoxes(DialogResult.OK, () => result = lookup.ReplaceString(name, text)));
                Assert.Equal("", status.m_sMsg);
                log = lookup.Log;
                return result;
            }
        }

        [Theory]
        [InlineData("Switch", "On", -1, "1")]     // COMPU_VTAB
        [InlineData("Mode", "High", -1, "5")]     // COMPU_VTAB_RANGE: lower bound
        [InlineData("Curve1", "On", 0, "1")]      // STD_AXIS: the axis's own conversion
        [InlineData("Curve2", "High", 0, "5")]    // AXIS_PTS_REF: the AXIS_PTS object's conversion
        public void TextIsResolvedThroughItsConversion(string name, string text, int axis, string expected)
        {
            string log;
            Assert.Equal(expected, Lookup(name, text, axis, out log));
            Assert.Equal("", log);
        }

        [Theory]
        [InlineData("Bad", "A", "There is a false number of Pairs in the COMPU_VTAB. Data obejct: Bad.")]
        [InlineData("Nobody", "On", "The value: 'On' in the definition <Nobody> was not found in the CHARACTERISTIC")]
        public void UnresolvedTextIsLogged(string name, string text, string message)
        {
            string log;
            Assert.Equal("", Lookup(name, text, -1, out log));
            Assert.Contains(message, log);
        }

        [Fact]
        public void WithoutAsap2DataTheNumberIsZero()
        {
            // No dataAccess is set here, so the lookup has no ASAP2 data at all.
            ComInterOp lookup = new ComInterOp();
            Assert.Equal("0", lookup.ReplaceString("Switch", "On"));
            Assert.Contains("'On'", lookup.Log);
        }

        [Fact]
        public void ParserMessagesAreCollected()
        {
            using (TestFiles files = new TestFiles())
            {
                string path = files.Write("bad.a2l", "ASAP2_VERSION 1 61\n/begin PROJECT P \"\"\n  /begin MODULE M \"\"\n  /end PROJECT\n");
                PStatus status = new PStatus();
                new Asap2ParserClass().ParseFile(path, status);
                Assert.StartsWith("Error: '" + path + "', line: 4, col: 3: 1 - ", status.m_sMsg);
            }
        }
    }
}
