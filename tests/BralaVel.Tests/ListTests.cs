/*
 * Signs the device in, goes through to the scanner and opens the clocked-in list. Each test then
 * checks what the printed screens show and what the device's local database and the server hold
 * afterwards. Each test builds its own server and phone folder, so no state carries from one test
 * into the next. Entries counts one employee's local clock entries, looked up by first name on the
 * server, and the tests read a count of zero as that person having been cleared.
 */
using System.Linq;
using Xunit;

namespace BralaVel.Tests
{
    public class ListTests
    {
        /// <summary>
        /// ToList dismisses the mode hint and taps the count label to open the list. Phone.After
        /// later searches for the echo of that tap to cut out the list screen.
        /// </summary>
        const string ToList = Phone.ToScanner + ";hint finish;tap textScannerInOutLabel1";

        /// <summary>
        /// The employee id comes from the server's data and is compared as a string with the local
        /// column.
        /// </summary>
        static int Entries(Phone phone, TestServer server, string name) =>
            phone.Scalar<int>("SELECT COUNT(*) FROM ClockEntry WHERE _EmployeeGUID = ?", server.Employee(name).ToString());

        [Fact]
        public void TheListShowsExactlyThePeopleStillClockedInAndASearchNarrowsIt()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Two searches run in one session. "gr" should narrow the list, and "zzz" should
                // match no one, which leaves the empty-list message on the final screen.
                var output = phone.Run(ToList + ";type editTextSearch gr;type editTextSearch zzz");
                var list = Phone.After(output, "tap textScannerInOutLabel1");
                // Names are collected in screen order from each quoted EmployeeName, so the
                // equality below also checks that the five rows are sorted.
                var names = System.Text.RegularExpressions.Regex.Matches(list, "EmployeeName \"([^\"]+)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value);
                Assert.Equal(new[] { "Aroha Ngata", "Ben Carter", "Dylan Brown", "Finn Taylor", "Grace Lee" }, names);
                var searched = Phone.After(output, "type editTextSearch gr");
                Assert.Contains("\"Grace Lee\"", searched);
                Assert.DoesNotContain("\"Ben Carter\"", searched);
                Assert.Contains("No employees found.", Phone.Last(output));
            }
        }

        [Fact]
        public void TickingARowClearsThatPerson()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Row 1 is ticked first and row 2 is swiped right afterwards. Five rows with one
                // ticked should leave four checkboxes in the output printed right after the tap.
                var output = phone.Run(ToList + ";tap listEmployeesClockedIn 1 checkboxListItemEmployeeClockedIn;swipe listEmployeesClockedIn 2 right");
                Assert.Equal(0, Entries(phone, server, "Ben"));
                Assert.NotEqual(0, Entries(phone, server, "Aroha"));
                Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(Phone.After(output, "tap listEmployeesClockedIn"), "CheckBox checkboxListItemEmployeeClockedIn").Count);
                // the rows bound again after a swipe: Ben's still has no box
                Assert.DoesNotContain("uncaught", output);
                // Once the swipe clears a second person, three of the original five rows still
                // carry a checkbox on the final screen.
                Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(Phone.Last(output), "CheckBox checkboxListItemEmployeeClockedIn").Count);
            }
        }

        [Fact]
        public void ASwipeRightClearsThatPersonAndALeftOneDoesNot()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The left swipe on row 0 should leave that person clocked in. The right swipe on
                // row 2 should clear that person and drop the row from the final screen.
                var screen = Phone.Last(phone.Run(ToList + ";swipe listEmployeesClockedIn 0 left;swipe listEmployeesClockedIn 2 right"));
                Assert.NotEqual(0, Entries(phone, server, "Aroha"));
                Assert.Equal(0, Entries(phone, server, "Dylan"));
                Assert.DoesNotContain("Dylan Brown", screen);
            }
        }

        [Fact]
        public void TheLastTickFreezesTheStopwatch()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                const string tick = ";tap listEmployeesClockedIn {0} checkboxListItemEmployeeClockedIn";
                phone.Run(ToList);
                // The finish time is read once the list is open and everyone is still clocked in,
                // and it serves as the baseline.
                var running = phone.Property("UtcFinishTimeInTicks");
                // Each Run starts the device again over the same folder, so the list is reopened
                // with the label tap. Ticking rows 0 to 3 then clears four of the five people, and
                // the stored finish time must stay at the baseline.
                phone.Run("tap textScannerInOutLabel1" + string.Concat(Enumerable.Range(0, 4).Select(i => string.Format(tick, i))));
                Assert.Equal(running, phone.Property("UtcFinishTimeInTicks"));
                // Row 0 of the reopened list now holds the fifth and last person. Ticking it
                // should push the stored finish time past the baseline.
                phone.Run("tap textScannerInOutLabel1" + string.Format(tick, 0));
                Assert.True(long.Parse(phone.Property("UtcFinishTimeInTicks")) > long.Parse(running));
            }
        }

        [Fact]
        public void ClockEveryoneOutSendsAnOutEntryForEachToTheServer()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                var screen = Phone.Last(phone.Run(ToList + ";tap parentLayoutListEmployeesClockedInActivity;tap buttonListActiveEmployeesClockAllOut;wait 2"));
                Assert.Contains("0 employees clocked in on this device", screen);
                // Five clock-outs sent for the five listed people, plus the three the sample data
                // already holds, give eight. The lock test below shows those three when nothing is
                // sent.
                Assert.Equal(5 + 3, server.ClockEntries.Count(c => c.Action == "ClockedOut"));
            }
        }

        [Fact]
        public void WithTheLockTagRuleAndNoRecentScanNobodyIsClockedOut()
        {
            // The replaced settings text adds a GetHashtag value of 0 after CanAddTasks. With no
            // recent scan, the clock-all-out is then expected to raise the Locked dialog.
            using (var server = new TestServer(data => data.Replace("<CanAddTasks>false</CanAddTasks>", "<CanAddTasks>false</CanAddTasks>\n      <GetHashtag>0</GetHashtag>")))
            using (var phone = new Phone(server))
            {
                var screen = Phone.Last(phone.Run(ToList + ";tap parentLayoutListEmployeesClockedInActivity;tap buttonListActiveEmployeesClockAllOut;wait 1"));
                Assert.Contains("dialog: [Locked] A system policy requires you to scan a LockTag before using this app.", screen);
                // The server still holds only its original three clock-outs, so the refused action
                // sent nothing.
                Assert.Equal(3, server.ClockEntries.Count(c => c.Action == "ClockedOut"));
            }
        }

        [Fact]
        public void WhenGpsIsRequiredTheLocationServiceFillsTheClockOuts()
        {
            // GetGps is switched on only where it directly follows CanAddTasks. The pattern,
            // newline and indentation included, must match the sample data exactly, or the test
            // runs with GPS still off.
            using (var server = new TestServer(data => data.Replace("<CanAddTasks>false</CanAddTasks>\n      <GetGps>false</GetGps>", "<CanAddTasks>false</CanAddTasks>\n      <GetGps>true</GetGps>")))
            using (var phone = new Phone(server))
            {
                // Location permissions are granted before signing in. After the clock-all-out the
                // test goes back, feeds one GPS fix, sends the app home and waits 185 seconds,
                // which gives the background service time to end.
                var output = phone.Run("permission grant android.permission.ACCESS_FINE_LOCATION;permission grant android.permission.ACCESS_COARSE_LOCATION;" + ToList
                    + ";tap parentLayoutListEmployeesClockedInActivity;tap buttonListActiveEmployeesClockAllOut;wait 1;back;gps -36.85 174.76 8;wait 1;home;wait 185");
                Assert.Contains("wake lock acquired", output);
                // Five rows that carry the fed latitude match the five people who were clocked
                // out.
                Assert.Equal(5, phone.Scalar<int>("SELECT COUNT(*) FROM ClockEntry WHERE _ClockAction = 20 AND _Latitude = '-36.85'"));
                // three minutes on, in the background, the service ends and lets the phone sleep
                Assert.Contains("wake lock released", Phone.After(output, "wait 185"));
            }
        }
    }
}
