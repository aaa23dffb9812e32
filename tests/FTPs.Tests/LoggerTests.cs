/*
 * Checks that Logger writes Standard lines with a === prefix, skips lines above its LogLevel and
 * throws LogException once disposed.
 */
using System;
using System.IO;
using Xunit;

namespace FTPs.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void StandardLinesArePrefixedDetailedLinesDroppedAndLogAfterDisposeThrows()
        {
            // Pointing the static log path at a new temp file leaves only this test's line in it.
            Program.FTPsLogFile = Path.GetTempFileName();
            Logger logger = new Logger();
            logger.LogLevel = LogLevels.Standard;

            logger.Log("kept", LogLevels.Standard);
            logger.Log("dropped", LogLevels.Detailed);
            logger.Dispose();

            Assert.Equal("===kept" + Environment.NewLine, File.ReadAllText(Program.FTPsLogFile));
            Assert.Throws<LogException>(() => logger.Log("late", LogLevels.Standard));
        }
    }
}
