/*
 * Calls the app's ServerSync methods and data classes inside the test process against a server
 * built on fresh data. It then reads the app's SQLite database through DatabaseHelper to check
 * what a download stored, what an insert changed on the server, and how pushed or older records
 * are merged. InProcess.FreshData supplies the server for each test's using block, and its counts
 * and clock entries are compared with the database. A few tests only touch InProcess.App and take
 * no server. Download hands the app's own per-type response handlers to GetLatestData and fails
 * the test if its error callback receives anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVel.secure.bralavel.com.v2;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.DataClasses;
using com.mobile.api;
using Xunit;

namespace BralaVel.Tests
{
    /// <summary>The app's own ServerSync code against the web service stand-in, inside the test process.</summary>
    public class SyncTests
    {
        /// <summary>
        /// Start is an early date passed as the "since" value for each data type, so a download
        /// from Start asks for everything.
        /// </summary>
        static readonly DateTime Start = new DateTime(2000, 1, 1);

        /// <summary>
        /// ClientAuthenticationKey returns the key; a wrong password gives Guid.Empty, as the first
        /// test shows.
        /// </summary>
        static Guid SignIn(string password = "drill-2026") => ServerSync.Get.ClientAuthenticationKey(ServerSync._ApiKey, "warden@example.com", password);

        static void Download(Guid key, DateTime clocksSince)
        {
            Exception error = null;
            // Clock entries are requested since clocksSince, while every other since date is
            // Start. The handler arguments store each type's response in the database, and null is
            // passed in the slots that take no handler here.
            ServerSync.Get.GetLatestData(key, TimeSpan.FromSeconds(30), false, false, true, Start, clocksSince, Start, Start, Start, Start, Start,
                SQLiteDataController.User.UpdateLocal, ClockEntry.ProcessApiGetResponse, Employee.ProcessApiGetResponse, null, null,
                JobContext.ProcessApiGetResponse, JobInstance.ProcessApiGetResponse, null, e => error = e, false);
            // An error handed to the callback fails the test at this point.
            Assert.Null(error);
        }

        /// <summary>
        /// The table name is concatenated into the SQL, and only fixed table names are passed in.
        /// </summary>
        static int Count(string table) => DatabaseHelper.connection.ExecuteScalar<int>("SELECT COUNT(*) FROM " + table);

        [Fact]
        public void AWrongPasswordGivesAnEmptyKey()
        {
            using (InProcess.FreshData())
            {
                Assert.Equal(Guid.Empty, SignIn("guess"));
                Assert.NotEqual(Guid.Empty, SignIn());
            }
        }

        [Fact]
        public void ADownloadSinceADateBringsEveryPageOfTheDataIntoTheDatabase()
        {
            using (var server = InProcess.FreshData())
            {
                Download(SignIn(), Start);
                // the sample's result limit is five a call: the employees and clock entries come in pages
                Assert.Equal(server.Employees, Count("Employee"));
                Assert.Equal(server.Jobcards, Count("JobContext"));
                Assert.Equal(server.Jobinstances, Count("JobInstance"));
                Assert.Equal(server.ClockEntries.Count, Count("ClockEntry"));
                // Five people are still clocked in at the account's current time after the full
                // download.
                Assert.Equal(5, Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count);
            }
        }

        [Fact]
        public void AClockEntryInsertedComesBackInALaterDownload()
        {
            using (var server = InProcess.FreshData())
            {
                var key = SignIn();
                Download(key, Start);
                var aroha = server.Employee("Aroha");
                // A clock-out for this person with a new id, dated one minute ago in both local
                // and UTC time.
                var entry = new ClockentryPublicInfo { Id = Guid.NewGuid(), Status = RecordStatus.available, Action = ClockingAction.ClockedOut, PersonId = aroha, LocalTime = AccountSettings.AccountDateTime.AddMinutes(-1), UtcTime = DateTime.UtcNow.AddMinutes(-1), OwnerId = Guid.NewGuid() };

                Assert.True(ServerSync.Insert.ClockEntries(key, new List<ClockentryPublicInfo> { entry }, false, TimeSpan.FromSeconds(30)));
                // The second download asks only for clock entries since the last sync time
                // recorded by the first one.
                Download(key, ClockEntry.GetLastSyncDown());

                Assert.NotNull(ClockEntry.Find.ByGUID(entry.Id.ToString()));
                // The newer clock-out has arrived, so the person is no longer among those clocked
                // in.
                Assert.DoesNotContain(Employee.Find.AllClockedIn(AccountSettings.AccountDateTime), e => e._GUID == aroha.ToString());
            }
        }

        [Fact]
        public void AnInsertNeverOverwritesARecordUnlessAllowed()
        {
            using (var server = InProcess.FreshData())
            {
                var key = SignIn();
                var existing = server.ClockEntries.First(c => c.Action == "ClockedIn");
                // Uses the id of an existing clock-in but changes the action to ClockedOut. The
                // boolean passed to Insert below decides whether the server may overwrite the
                // stored record.
                var changed = new ClockentryPublicInfo { Id = existing.Id, Status = RecordStatus.available, Action = ClockingAction.ClockedOut, PersonId = existing.Person, LocalTime = DateTime.Now, UtcTime = DateTime.UtcNow };

                ServerSync.Insert.ClockEntries(key, new List<ClockentryPublicInfo> { changed }, false, TimeSpan.FromSeconds(30));
                // With false, the server keeps its ClockedIn record.
                Assert.Equal("ClockedIn", server.ClockEntries.First(c => c.Id == existing.Id).Action);

                ServerSync.Insert.ClockEntries(key, new List<ClockentryPublicInfo> { changed }, true, TimeSpan.FromSeconds(30));
                // With true, the same record is replaced and now reads ClockedOut.
                Assert.Equal("ClockedOut", server.ClockEntries.First(c => c.Id == existing.Id).Action);
            }
        }

        [Fact]
        public void AnUnknownKeyIsRefused()
        {
            using (InProcess.FreshData())
                Assert.Null(ServerSync.Get.ApiDefaultValues(Guid.NewGuid(), TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void AfterADownloadEachPersonsMostRecentEntryIsTheirLatest()
        {
            using (var server = InProcess.FreshData())
            {
                Download(SignIn(), Start);
                // Chloe clocked in, then out
                Assert.Equal((int)ClockEntry.ClockAction.Out, ClockEntry.Find.MostRecentEntry(server.Employee("Chloe").ToString())._ClockAction);
            }
        }

        [Fact]
        public void ADailyRuleWithNoDateComesDownWithTheUser()
        {
            // A Daily Contactless rule with a nil SpecificDate, spliced in just before the closing
            // AppPrefs element.
            const string rule = "<InterfaceOptions><FeaturePermissions><FeaturePermission><Id>5a3e0000-0000-4000-8000-0000000000f1</Id><Status>available</Status><Feature>Contactless</Feature><Permission>FullAccess</Permission><DayOfWeek>Daily</DayOfWeek><SpecificDate xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /><MinutesFromMidnight>0</MinutesFromMidnight></FeaturePermission></FeaturePermissions></InterfaceOptions>";
            using (InProcess.FreshData(data => data.Replace("</AppPrefs>", rule + "</AppPrefs>")))
            {
                // Clearing local feature permissions first means the flag can only come from this
                // download.
                DatabaseHelper.connection.Execute("DELETE FROM FeaturePermission");
                Download(SignIn(), Start);
                Assert.True(AccountSettings.ForceContactlessProjectAndActivityTagging);
            }
        }

        [Fact]
        public void AJobCardsStatusGoesBackUpAsItCameDown()
        {
            // The status changes only where it directly precedes JobJobCardType. The newline and
            // indentation must match the sample data for the replacement to happen.
            using (InProcess.FreshData(data => data.Replace("<Status>available</Status>\n      <JobJobCardType>", "<Status>suspended</Status>\n      <JobJobCardType>")))
            {
                Download(SignIn(), Start);
                // ToPublicInfo turns the local record back into the shape sent to the server, so
                // this checks that the suspended status survives the trip down and back up.
                Assert.Equal(RecordStatus.suspended, JobContext.Find.ByGUID("5a3e0000-0000-4000-8000-0000000000c8").ToPublicInfo().Status);
            }
        }

        [Fact]
        public void AnOlderPushedClockEntryLeavesTheSyncedOne()
        {
            using (var server = InProcess.FreshData())
            {
                Download(SignIn(), Start);
                var entry = ClockEntry.Find.MostRecentEntry(server.Employee("Aroha").ToString());
                // Has the same id and person as the latest local entry, but as a clock-out whose
                // modified time is one minute earlier.
                var older = new PushNotificationsHelper.PnClockEntryData { GUID = entry.GUID, ClockAction = ClockEntry.ClockAction.Out, ClockDateTime = entry.LocalTime, EmployeeGUID = entry.EmployeeGUID, LastModifiedUtc = new DateTime(entry._ModifiedUtc).AddMinutes(-1) };
                PushNotificationsHelper.pushNotificationData.Push(new PushNotificationsHelper.pushNotificationData(older, PushNotificationsHelper.DataTypeFlags.pnClockEntry));
                // The local entry is still a clock-in because the pushed copy is older.
                Assert.Equal((int)ClockEntry.ClockAction.In, ClockEntry.Find.ByGUID(entry._GUID)._ClockAction);
            }
        }

        [Fact]
        public void AnOlderCopyOfAnActivityCodeLeavesTheNewerOne()
        {
            // App is read only for its side effect, and the value is discarded.
            var _ = InProcess.App;
            var id = Guid.NewGuid();
            // The second call passes 100 instead of 200 in the last argument, and its name must
            // not replace "Newer".
            ActivityCode.InsertOrUpdate(id, Guid.Empty, 0, "A1", "Newer", "", "False", "", 200);
            ActivityCode.InsertOrUpdate(id, Guid.Empty, 0, "A1", "Older", "", "False", "", 100);
            Assert.Equal("Newer", ActivityCode.Find.ByGUID(id.ToString())._Name);
        }

        [Fact]
        public void DeviceActionsCountOnlyWithinTheGivenTime()
        {
            var _ = InProcess.App;
            var action = Guid.NewGuid().ToString();
            // One action is stored 60 minutes ago and one 1 minute ago. Only the second falls
            // inside the five-minute window, so the count is 1.
            foreach (var minutesAgo in new[] { 60, 1 })
                DatabaseHelper.Insert(new DeviceAction { _GUID = Guid.NewGuid().ToString(), _IsSynced = "True", _Action = action, _DateTimeUtc = DateTime.UtcNow.AddMinutes(-minutesAgo).Ticks });
            Assert.Equal(1, DeviceAction.Find.CountByMessageIdWithinTimespan(action, TimeSpan.FromMinutes(5)));
        }

        [Fact]
        public void SamoaTimeIsThirteenHoursAheadOfUtc()
        {
            // Maps the Windows zone id to its Olson zone, and the UTC offset at the date given is
            // expected to be thirteen hours.
            Assert.Equal(TimeSpan.FromHours(13), TimeZoneInfoHelper.WindowsTimeZoneInfoIDToOlsonTimeZone("Samoa Standard Time").GetUtcOffset(new DateTime(2026, 7, 1)));
        }

        [Fact]
        public void AfterADownloadOldSyncedEntriesGoUnlessTheyAreSomeonesLatest()
        {
            const string old = "5a3e0000-0000-4000-8000-00000000ffff";
            // a clock-in of Aroha's three weeks before her latest one
            var entry = "<ClockentryPublicInfo><Id>{0}</Id><Status>available</Status><Action>{1}</Action><LocalTime>2025-12-15T07:00:00</LocalTime><UtcTime>2025-12-14T18:00:00Z</UtcTime><OwnerId>00000000-0000-0000-0000-000000000000</OwnerId><PersonId>{2}</PersonId><JobId>00000000-0000-0000-0000-000000000000</JobId><ActivityId>00000000-0000-0000-0000-000000000000</ActivityId><Longitude>0</Longitude><Latitude>0</Latitude><GpsAccuracy>-1</GpsAccuracy><Units>0</Units><LastModifiedUtc>2025-12-14T18:00:00Z</LastModifiedUtc></ClockentryPublicInfo>";
            // The extra entry is inserted first inside Clockentries, with format arguments for its
            // id, action and person.
            using (var server = InProcess.FreshData(data => data.Replace("<Clockentries>", "<Clockentries>" + string.Format(entry, old, "ClockedIn", "5a3e0000-0000-4000-8000-000000000064"))))
            {
                Download(SignIn(), Start);
                // The old synced entry is removed locally after the download, so the database ends
                // up with one entry fewer than the server.
                Assert.Null(ClockEntry.Find.ByGUID(old));
                Assert.Equal(server.ClockEntries.Count - 1, Count("ClockEntry"));
            }
        }
    }
}
