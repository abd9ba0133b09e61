/*
 * Runs scripted steps on Phone objects against a TestServer and checks the app's background work,
 * which the "work" step starts after "home". The first test clocks five people out while the
 * server is offline, plants an error row and an overdue clean date, then expects one round of work
 * to send the clock-outs and the error and to renew the date. The second expects clock-outs sent
 * by another phone to reach this phone's roll call. The third expects the work to do nothing while
 * the app is in the foreground.
 */
using System;
using System.Linq;
using Xunit;

namespace BralaVel.Tests
{
    public class BackgroundTests
    {
        /// <summary>
        /// Opens the list of clocked-in people from the roll-call count and clocks them all out,
        /// then waits a second; the tests expect five clock-outs from this sequence.
        /// </summary>
        const string ClockAllOut = "tap textScannerInOutLabel1;tap parentLayoutListEmployeesClockedInActivity;tap buttonListActiveEmployeesClockAllOut;wait 1";

        [Fact]
        public void InTheBackgroundWorkSendsWhatWaitsOnTheDeviceAndErrorsAndTheWeeklyCleanRuns()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                phone.Run(Phone.ToScanner + ";hint finish");
                server.Offline(() => phone.Run(ClockAllOut));
                // A count of still only 3 shows that none of the phone's clock-outs reached the
                // server while it was offline, so they are left waiting on the device.
                Assert.Equal(3, server.ClockEntries.Count(c => c.Action == "ClockedOut"));
                phone.Scalar<int>("INSERT INTO Error (_StackTrace, _Message) VALUES ('at Somewhere()', 'Something failed')");
                // The last clean time is stored as tick text; setting it eight days back makes it
                // due, and the final assert checks that the work renewed it.
                phone.Scalar<int>("UPDATE SharedProperty SET _Value = ? WHERE _Key = 'Common.ScannerHelpers.LastDatabaseClean'", DateTime.UtcNow.AddDays(-8).Ticks.ToString());

                var output = phone.Run("home;work");
                Assert.Contains("work BackgroundDataRefreshWorker: success", output);
                // The five waiting clock-outs arrive on top of the three the server already held.
                Assert.Equal(3 + 5, server.ClockEntries.Count(c => c.Action == "ClockedOut"));
                // The planted error row is gone once the work has sent it.
                Assert.Equal(0, phone.Scalar<int>("SELECT COUNT(*) FROM Error"));
                Assert.NotNull(phone.Property("LastQueried : ApiDefaultValues"));
                Assert.True(new DateTime(long.Parse(phone.Property("Common.ScannerHelpers.LastDatabaseClean"))) > DateTime.UtcNow.AddDays(-1));
            }
        }

        [Fact]
        public void ClockOutsAnotherDeviceSentReachTheRollCallOnTheNextWork()
        {
            using (var server = new TestServer())
            using (var first = new Phone(server))
            using (var second = new Phone(server))
            {
                first.Run(Phone.ToScanner + ";hint finish");
                second.Run(Phone.ToScanner + ";hint finish;" + ClockAllOut);
                // Before its own work runs, the first phone still counts the 5 people the second
                // phone clocked out.
                Assert.Contains("TextView textScannerInOutLabel1 \"5\"", first.Run("screen"));
                first.Run("home;work");
                // After the work and a one-second wait, the first phone's count has turned from 5
                // to the tick.
                Assert.Contains("TextView textScannerInOutLabel1 \"✓\"", Phone.Last(first.Run("wait 1")));
            }
        }

        [Fact]
        public void InTheForegroundTheSyncWorkerDoesNothing()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                var output = phone.Run(Phone.ToScanner + ";hint finish;wait 6;work");
                Assert.Contains("APPLICATION IS IN FOREGROUND: True", output);
                // No API defaults were queried, so the worker returned before syncing.
                Assert.Null(phone.Property("LastQueried : ApiDefaultValues"));
            }
        }
    }
}
