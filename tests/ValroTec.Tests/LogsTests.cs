using System;
using System.IO;
using LogsSpace;
using Xunit;

namespace ValroTec.Tests
{
    public class LogsTests
    {
        [Fact]
        public void LogAppendsTheMessageAsATimeStampedLineOfItsFile()
        {
            string name = "ValroTecTest" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(Path.GetTempPath(), name + ".log");
            try
            {
                logs log = new logs(name, false);
                log.log("first message");
                log.leave();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} first message$", lines[0]);
                Assert.EndsWith(" leave", lines[1]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
