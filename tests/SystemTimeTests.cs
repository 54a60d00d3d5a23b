/*
 * Checks that SystemTime's fields and its padded database text round-trip, and that text without
 * milliseconds is refused.
 */
using System.Windows.Forms;
using WinAPISpace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pocket_SharpMT.Tests
{
    public class SystemTimeTests
    {
        [Fact]
        public void ToDBStringPadsAndDBParseReadsItBack()
        {
            SystemTime t = new SystemTime();
            t.Year = 2024; t.Month = 3; t.Day = 7; t.Hour = 9; t.Minute = 5; t.Second = 0; t.MilliSecond = 42;
            Assert.Equal("2024-03-07 09:05:00.042", t.ToDBString());

            SystemTime u = new SystemTime();
            Assert.True(u.DBParse("2025-12-31 23:59:58.007"));
            Assert.Equal("2025-12-31 23:59:58.007", u.ToDBString());
        }

        [Fact]
        public void DBParseWithoutMillisecondsShowsAMessageAndFails()
        {
            // DBParse shows a modal message box; a timer on this thread closes it from inside its loop.
            Timer closer = new Timer();
            closer.Interval = 200;
            bool shown = false;
            closer.Tick += delegate
            {
                // The forms are copied first because closing one changes OpenForms while it is
                // being walked.
                foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                {
                    shown = true;
                    f.Close();
                }
            };
            closer.Start();
            // DBParse stays in the message box until the timer closes it, then returns false.
            bool ok = new SystemTime().DBParse("2024-03-07 09:05:00");
            closer.Stop();
            Assert.False(ok);
            Assert.True(shown);
        }
    }
}
