/*
 * Checks that PrintJobMonitor, once tracking starts, reports every print job on each poll through
 * its PrintJobChange event, stops after StopListening, and skips polls inside the delay window.
 * WaitFor is the polling helper that the enumeration tests use as well.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management;
using System.Threading;
using NorreMex.App.HPTools;
using Xunit;

namespace HPTools.Tests
{
    public class PrintJobMonitorTests
    {
        private static ArrayList Watch(PrintJobMonitor monitor)
        {
            // The list is synchronized because the handler may add to it while the test reads it.
            ArrayList documents = ArrayList.Synchronized(new ArrayList());
            monitor.PrintJobChange += delegate(object sender, ManagementObject job) { documents.Add(job["Document"]); };
            monitor.StartTracking();
            return documents;
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            // Checks the condition every 50 ms until it holds or the limit has passed, then
            // returns either way, and callers assert afterwards. With the 10000 ms default that is
            // at most about 200 checks.
            for (int waited = 0; !condition() && waited < milliseconds; waited += 50)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void EveryPollReportsEachPrintJobUntilListeningStops()
        {
            using (TestRoot root = new TestRoot())
            {
                root.AddInstance("Win32_PrintJob", "1", "Document=report.txt", "JobId=1");
                root.AddInstance("Win32_PrintJob", "2", "Document=letter.txt", "JobId=2");
                root.Load();
                PrintJobMonitor monitor = new PrintJobMonitor();
                ArrayList documents = Watch(monitor);
                // Four reports means two polls over the two jobs; sorting ignores the order within
                // and between polls.
                WaitFor(() => documents.Count >= 4);
                monitor.StopListening();
                Assert.Equal(new object[] { "letter.txt", "letter.txt", "report.txt", "report.txt" },
                    documents.Cast<object>().Take(4).OrderBy(d => d));
                // A short pause lets a poll already running finish; after it, the count must not
                // grow for 1.5 seconds.
                Thread.Sleep(200);
                int reported = documents.Count;
                Thread.Sleep(1500);
                Assert.Equal(reported, documents.Count);
            }
        }

        [Fact]
        public void PollsInsideTheDelayWindowAreSkipped()
        {
            using (TestRoot root = new TestRoot("DebugStdOut", 1, "WMIDelayTimes=string:" + TestRoot.QuietHours(true),
                "WMIDelayMinutes=integer:0", "WMIDelayLength=integer:60"))
            {
                root.AddInstance("Win32_PrintJob", "1", "Document=report.txt");
                root.Load();
                PrintJobMonitor monitor = new PrintJobMonitor();
                ArrayList documents = Watch(monitor);
                // Across these 1.5 seconds every poll falls inside the delay window, so no job is
                // reported.
                Thread.Sleep(1500);
                monitor.StopListening();
                Assert.Empty(documents);
            }
        }
    }
}
