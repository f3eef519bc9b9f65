/*
 * Pins two exact text formats: the console entries GALogger writes, and the date text
 * S3AvroFormater gives under a culture whose default calendar is not Gregorian. Each test swaps a
 * process-wide setting and restores it in finally, so later tests see the usual console and
 * culture.
 */
using MelraZo.InstallStats.BigData;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace MelraZo.InstallStates.Tests
{
    public class FormatTests
    {
        [Fact]
        public void GALogger_WritesThePaddedHeaderThenMessageAndExceptionEachOnItsOwnLine()
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try
            {
                // Caller info is passed explicitly, and the header keeps only the file name out of
                // the path.
                new GALogger().Warn(new InvalidOperationException("boom"), "hit refused", "/src/GAHitsTracker.cs", "Send", 7);
                new GALogger().Info("", "/src/GAHitsTracker.cs", "Send", 7);
            }
            finally
            {
                Console.SetOut(original);
            }

            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Thread id and line are left-aligned in four columns and the member in twenty; on
            // thread 12 this reads "|T:12  |L:7   |Send" followed by sixteen spaces.
            var header = $"|T:{Thread.CurrentThread.ManagedThreadId,-4}|L:7   |Send                |GAHitsTracker.cs";
            Assert.Equal(5, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d{4}\|WARN \|", lines[0]);
            Assert.EndsWith(header, lines[0]);
            Assert.Equal("hit refused", lines[1]);
            // An exception that was never thrown has no stack trace, so its text is just type and
            // message.
            Assert.Equal("System.InvalidOperationException: boom", lines[2]);
            Assert.EndsWith("|INFO " + header, lines[3]);
            Assert.Equal("", lines[4]);
        }

        [Fact]
        public void FormatDate_KeepsTheGregorianInvariantFormUnderAnotherCulture()
        {
            var original = Thread.CurrentThread.CurrentCulture;
            // th-TH defaults to the Thai Buddhist calendar, where culture-sensitive formatting
            // would write 2026 as 2569; the expected text shows the invariant Gregorian form is
            // used.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.Equal("2026-12-13T10:00:00Z", S3AvroFormater.FormatDate(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = original;
            }
        }
    }
}
