/*
 * Owns one lazily opened SQLite connection to the app's database file and wraps it with helpers
 * for row writes, queries, table and column checks and schema setup. Most reads and writes go
 * through Retry.DoWithLock on that shared connection. Most helpers turn failures into false, an
 * empty list or a default value instead of throwing. ValidateSchema creates any missing table with
 * its indexes and then runs the version check. When the stored version code differs from the
 * build, that check adds new columns, stores the new code and vacuums. ResetDatabase drops the
 * tables and rebuilds them through ValidateSchema, carrying the authentication key and device ID
 * across the reset.
 */
using Common = com.bralavel.mobile.shared.AppSharedProperties.Common;
using System;
using System.IO;
using System.Collections.Generic;
using SQLite;
using Xamarin.Essentials;
using System.Net.Sockets;
using com.bralavel.mobile.shared.AppSharedProperties;

namespace com.bralavel.mobile.shared
{
    static class DatabaseHelper
    {
        #region Connection

        /// <summary>
        /// Single handle shared by every helper here; null until the connection getter first opens
        /// it.
        /// </summary>
        private static SQLiteConnection _connection = null;
        /// <summary>
        /// Guards the lazy open in the getter so two threads cannot each create a connection.
        /// </summary>
        private static readonly object connectionLock = new object();

        /// <summary>
        /// Runs VACUUM only when both gates pass: the off-peak check, if requested, and the minimum
        /// time since the stored LastDatabaseClean.
        /// </summary>
        public static void Vacuum(TimeSpan minimumDurationSinceLastVacuum, bool runOffPeakOnly)
        {
            if (runOffPeakOnly)
            {
                // The hour passed is the UTC hour, so scanCounter's peak check is made against UTC
                // hours.
                if (Common.scanCounter.IsPeakTime(DateTime.UtcNow.Hour)) return;
            }

            // Example: with a seven-day minimum and a last clean three days ago, the last clean is
            // later than now minus seven days, so the method returns without vacuuming.
            if (Common.ScannerHelpers.Get.LastDatabaseClean() >= DateTime.UtcNow - minimumDurationSinceLastVacuum) return;

            try
            {
                connection.Execute("VACUUM;", new object[] { });

                // Stamped only after VACUUM returns normally, so a run that throws is not counted
                // and the next call may try again.
                Common.ScannerHelpers.Set.LastDatabaseClean(DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                if (ex.Message == "not an error") // occurs from vacuum ommand
                {
                    return;
                }
                else
                {
                    // Any other exception is logged and swallowed; like the "not an error" case,
                    // it leaves LastDatabaseClean unchanged.
                    ErrorLogging.SendError(ex);
                }
            }

        }

        /// <summary>
        /// Opened lazily on first use, by one thread at a time. FullMutex lets SQLite serialize
        /// calls from several threads on this one handle, and the final true stores DateTime values
        /// as ticks.
        /// </summary>
        internal static SQLiteConnection connection
        {
            get
            {
                lock (connectionLock)
                {
                    if (_connection == null)
                        Retry.Do(() => { _connection = new SQLiteConnection(PathToDatabase, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true); });
                }

                return _connection;
            }

            // Bypasses connectionLock; assigning null makes the next read of the getter open a
            // fresh connection.
            set { _connection = value; }
        }

        internal static string PathToDatabase

        {
            get
            {
                // The connection getter opens or creates the file at this path inside the
                // platform's MyDocuments folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "mtc.db");
            }

        }

        #endregion

        /// <summary>
        /// Calls Clean on five data classes in this order; only JobInstance gets an argument.
        /// Nothing here catches, so an exception from one stops the rest.
        /// </summary>
        internal static void FlushUnsyncedData()
        {
            DataClasses.ActivityCode.Clean();
            DataClasses.ClockEntry.Clean();
            DataClasses.Employee.Clean();
            DataClasses.JobInstance.Clean(true);
            DataClasses.FeaturePermission.Clean();
        }

        /// <summary>
        /// Runs the upgrade only when the stored version code differs from the build.
        /// ValidateSchema calls back into this method after onSuccess; that nested call on the
        /// same thread does nothing, so an upgrade that fails is tried again on the next check.
        /// </summary>
        [ThreadStatic] static bool checkingAppVersion;
        public static void CheckAppVersionAndUpdateDatabaseAccordingly()
        {
            // Both sides are strings, since AppVersionCode is parsed with int.Parse and assigned
            // the build code, so any difference, lower or higher, starts the upgrade.
            if (!checkingAppVersion && ApplicationPreferences.AppVersionCode != DeviceInfo.GetBuildVersionCode())
            {
                checkingAppVersion = true;
                // onSuccess runs inside ValidateSchema's try. An exception within it, such as
                // int.Parse failing on a non-numeric stored code, goes to onError there.
                // AppVersionCode then stays unchanged, so the upgrade is retried on a later check.
                ValidateSchema(
              onSuccess: () =>
              {
                  int oldAppVersionCode = int.Parse(ApplicationPreferences.AppVersionCode);

                  // make column updates as necessary

                 EmployeeUpdateHelper.UpdateColumns();

                  // Written only after UpdateColumns returns; an exception before this point
                  // leaves the old code stored.
                  ApplicationPreferences.AppVersionCode = DeviceInfo.GetBuildVersionCode();

                  // TimeSpan.Zero and runOffPeakOnly false skip both gates unless the stored clean
                  // time is at or after the current instant.
                  Vacuum(TimeSpan.Zero, runOffPeakOnly: false);
              },
              onError: (ex) =>
              {
                  ErrorLogging.SendError(ex);
              });
                // Cleared once ValidateSchema returns, so the next check on this thread can run
                // again.
                checkingAppVersion = false;
            }


        }

        /// <summary>
        /// Drops the twelve tables ValidateSchema creates, then recreates them through it.
        /// onSuccess means every step ran without throwing. The first exception stops the sequence
        /// and goes to onError.
        /// </summary>
        internal static void ResetDatabase(Action<Exception> onError, Action onSuccess)
        {
            try
            {
                // Read before the drops and written back after the rebuild, so these two
                // preferences come through the reset. If a drop or the rebuild throws, the
                // write-back is skipped.
                Guid authenticationKey = ApplicationPreferences.AuthenticationKey;
                string deviceUniqueID = ApplicationPreferences.DeviceUniqueID;

                // DropTableSafely does not catch, so the first failing drop ends the try block
                // with the later tables still in place.
                DropTableSafely<DataClasses.Employee>();
                DropTableSafely<DataClasses.ClockEntry>();
                DropTableSafely<DataClasses.JobContext>();
                DropTableSafely<DataClasses.JobInstance>();
                DropTableSafely<DataClasses.HashTag>();
                DropTableSafely<DataClasses.HashTagEntry>();
                DropTableSafely<DataClasses.SharedProperty>();
                DropTableSafely<DataClasses.ActivityCode>();
                DropTableSafely<DataClasses.DeviceAction>();
                DropTableSafely<DataClasses.Error>();
                DropTableSafely<DataClasses.FeaturePermission>();
                DropTableSafely<DataClasses.HardwarePreference>();

                // Schema errors are thrown on to onError below; this call also runs the version
                // check.
                ValidateSchema(onSuccess: null, onError: ex => throw ex);

                ApplicationPreferences.AuthenticationKey = authenticationKey;
                ApplicationPreferences.DeviceUniqueID = deviceUniqueID;

                onSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }

        /// <summary>
        /// Returns true when the update ran without throwing and false on any exception, which is
        /// swallowed; Insert and Delete below follow the same pattern.
        /// </summary>
        internal static bool Update(object objToUpdate)
        {
            try
            {
                Retry.DoWithLock(() => { connection.Update(objToUpdate); }, connection, 500000, 5);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static bool Insert(object objToInsert)
        {
            try
            {
                Retry.DoWithLock(() => { connection.Insert(objToInsert); }, connection, 500000, 5);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static bool Delete(object objToDelete)
        {
            try
            {
                Retry.DoWithLock(() => { connection.Delete(objToDelete); }, connection, 500000, 5);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On any failure this returns a new empty list, so callers cannot tell an error from a
        /// query that matched no rows. args bind to the ? placeholders in order.
        /// </summary>
        internal static List<T> Query<T>(string query, params object[] args) where T : new()
        {
            try
            {
                return Retry.DoWithLock(() => connection.Query<T>(query, args), connection, 500000, 5);
            }
            catch
            {
                return new List<T>();
            }
        }

        /// <summary>
        /// Failures yield default(T), such as 0 for int, which looks the same as a real zero
        /// result.
        /// </summary>
        internal static T ExecuteScalar<T>(string query, params object[] args) where T : new()
        {
            try
            {
                return Retry.DoWithLock(() => connection.ExecuteScalar<T>(query, args), connection, 500000, 5);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master with a bound parameter. The SqlDbType mapping only
        /// lets the untyped Query run; just the row count is used. Nothing here catches, so a Retry
        /// failure reaches the caller.
        /// </summary>
        internal static bool TableExists(string tableName)
        {
            TableMapping map = new TableMapping(typeof(System.Data.SqlDbType), CreateFlags.None);
            object[] ps = new object[] { tableName };
            int tableCount = 0;

            Retry.DoWithLock(() =>
            {
                string query = "SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?;";
                // sqlite_master.name compares with SQLite's default binary collation, so tableName
                // must match the stored name's letter case.
                tableCount = connection.Query(map, query, ps).Count;
            }, connection, 500000, 3);

            if (tableCount == 0) return false;
            // Zero rows means absent and one means present; any other count throws below.
            if (tableCount == 1) return true;

            throw new Exception("More than one table by the name of " + tableName + " exists in the database.");
        }

        /// <summary>
        /// Probes by selecting the column, so a missing column, a missing table or any other error
        /// all read as false. It does not go through Retry, and the query reads that column for
        /// every row of the table.
        /// </summary>
        internal static bool ColumnExists(string tableName, string columnName)
        {
            TableMapping map = new TableMapping(typeof(System.Data.SqlDbType), CreateFlags.None);
            object[] ps = new object[0];

            try
            {
                // For ("Employee", "_DepartmentCode") the text is SELECT `_DepartmentCode` FROM
                // `Employee`;
                string query = "SELECT " + QuoteIdentifier(columnName) + " FROM " + QuoteIdentifier(tableName) + ";";
                connection.Query(map, query, ps);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false instead of throwing, including when SQLite rejects the column because it
        /// already exists.
        /// </summary>
        internal static bool InsertColumn(string tableName, string columnName, string columnType)
        {
            TableMapping map = new TableMapping(typeof(System.Data.SqlDbType), CreateFlags.None);
            object[] ps = new object[0];

            try
            {
                Retry.DoWithLock(() =>
                {
                    // columnType is appended as raw SQL. InsertColumn("Employee",
                    // "_DepartmentCode", "VARCHAR(255)") runs ALTER TABLE `Employee` ADD COLUMN
                    // `_DepartmentCode` VARCHAR(255).
                    connection.Query(map, "ALTER TABLE " + QuoteIdentifier(tableName) + " ADD COLUMN " + QuoteIdentifier(columnName) + " " + columnType, ps);
                }, connection, 500000, 3);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string QuoteIdentifier(string identifier)
        {
            // Wraps the name in backticks and doubles any backtick inside it, so a`b becomes
            // `a``b`.
            return "`" + (identifier ?? string.Empty).Replace("`", "``") + "`";
        }

        internal static void CreateTableSafely<T>()
        {
            // Creates the table from T's mapping; unlike the write and query helpers, errors are
            // not caught here.
            Retry.DoWithLock(() => { connection.CreateTable<T>(CreateFlags.None); }, connection, 500000, 3);
        }

        internal static void DropTableSafely<T>()
        {
            // Throws on failure; ResetDatabase relies on that to stop and report through onError.
            Retry.DoWithLock(() => { connection.DropTable<T>(); }, connection, 500000, 3);
        }

        /// <summary>
        /// Creates each missing table in a fixed order. Indexes are built only for a table created
        /// in this call, so an existing table gets no new indexes here. The first exception skips
        /// the remaining tables and onSuccess and goes to onError.
        /// </summary>
        internal static void ValidateSchema(Action onSuccess, Action<Exception> onError)
        {
            try
            {
                AddTable<DataClasses.Employee>("Employee", () =>
                {
                    connection.CreateIndex<DataClasses.Employee>(x => x._ID);
                    connection.CreateIndex<DataClasses.Employee>(x => x._Qrl);
                    connection.CreateIndex<DataClasses.Employee>(x => x._GUID);
                    connection.CreateIndex<DataClasses.Employee>(x => x._RecordStatus);
                    // Non-unique composite index on _RecordStatus then _GUID; each typed call
                    // above indexes one column.
                    connection.CreateIndex("Employee", new string[] { "_RecordStatus", "_GUID" }, false);
                });

                AddTable<DataClasses.ClockEntry>("ClockEntry", () =>
                {
                    connection.CreateIndex<DataClasses.ClockEntry>(x => x._ID);
                    connection.CreateIndex<DataClasses.ClockEntry>(x => x._GUID);
                    connection.CreateIndex<DataClasses.ClockEntry>(x => x._EmployeeGUID);
                    connection.CreateIndex("ClockEntry", new string[] { "_ContextEntryGUID" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_ClockAuthority" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_GUID", "_ClockAction" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_ClockDateTimeLocal", "_GUID" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_EmployeeGUID", "_ClockDateTimeLocal" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_EmployeeGUID", "_ClockDateTimeLocal", "_RecordStatus", "_GUID" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_EmployeeGUID", "_ClockDateTimeLocal", "_ClockAuthority", "_RecordStatus", "_GUID" }, false);
                    connection.CreateIndex("ClockEntry", new string[] { "_EmployeeGUID", "_ClockDateTimeLocal", "_ClockAuthority", "_RecordStatus", "_GUID", "_ClockAction" }, false);
                });

                AddTable<DataClasses.JobContext>("JobContext", () =>
                {
                    connection.CreateIndex<DataClasses.JobContext>(x => x._GUID);
                });

                AddTable<DataClasses.JobInstance>("JobInstance", () =>
                {
                    connection.CreateIndex<DataClasses.JobInstance>(x => x._GUID);
                    // SQLite uses a composite index from its leftmost columns, so this one serves
                    // queries that constrain _OwnerGUID first.
                    connection.CreateIndex("JobInstance", new string[] { "_OwnerGUID", "_FinishLocal", "_StartLocal", "_RecordStatus", "_GUID", "_JobName" }, false);
                });

                AddTable<DataClasses.HashTag>("HashTag");
                AddTable<DataClasses.HashTagEntry>("HashTagEntry");

                AddTable<DataClasses.SharedProperty>("SharedProperty", () =>
                {
                    connection.CreateIndex("SharedProperty", new string[] { "_Key" }, false);
                });

                AddTable<DataClasses.ActivityCode>("ActivityCode");
                AddTable<DataClasses.DeviceAction>("DeviceAction");
                AddTable<DataClasses.Error>("Error");
                AddTable<DataClasses.FeaturePermission>("FeaturePermission");
                AddTable<DataClasses.HardwarePreference>("HardwarePreference");

                // Called inside the try, so an exception from the callback itself is also sent to
                // onError.
                onSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }

            try
            {
                // Runs even after a schema failure. When reached from
                // CheckAppVersionAndUpdateDatabaseAccordingly, the flag set there makes it do
                // nothing.
                CheckAppVersionAndUpdateDatabaseAccordingly();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }

        internal static void AddTable<T>(string tableName)
        {
            // Passes an empty callback so the other overload can invoke it without a null check.
            AddTable<T>(tableName, () => { });
        }

        /// <summary>
        /// tableName must be the exact name of the table created for T, because existence is
        /// checked by that string while creation goes by the type. onAdded runs only after a
        /// creation in this call.
        /// </summary>
        internal static void AddTable<T>(string tableName, Action onAdded)
        {
            if (!TableExists(tableName))
            {
                CreateTableSafely<T>();
                onAdded.Invoke();
            }
        }

        internal static class EmployeeUpdateHelper
        {
            /// <summary>
            /// Adds Employee._DepartmentCode and JobInstance._ModifiedUtc, each only when missing,
            /// so repeat runs leave existing columns alone; InsertColumn's result is not checked.
            /// </summary>
            internal static void UpdateColumns()
            {
                if (!ColumnExists("Employee", "_DepartmentCode"))
                {
                    InsertColumn("Employee", "_DepartmentCode", "VARCHAR(255)");
                }
                if (!ColumnExists("JobInstance", "_ModifiedUtc"))
                {
                    InsertColumn("JobInstance", "_ModifiedUtc", "INTEGER");
                }
            }
        }

        internal static class ClockEntryUpdateHelper
        {
            internal static void UpdateColumns()
            {
            }

            /// <summary>
            /// Rewrites each clock entry's four text dates as DateTime tick counts and saves the
            /// row. Each parse has its own try, so a null or unparsable string leaves only that
            /// field unchanged. DateTime.Parse reads the text using the current culture's formats.
            /// </summary>
            internal static void ConvertClockEntryLocalTimeToTicks()
            {
                var clockEntries = DataClasses.ClockEntry.Find.All();

                foreach (DataClasses.ClockEntry ce in clockEntries)
                {
                    try
                    {
                        ce._ClockDateTimeLocal = DateTime.Parse(ce._ClockDateTime).Ticks;
                    }
                    catch
                    {

                    }

                    try
                    {
                        ce._ClockDateTimeUtc = DateTime.Parse(ce._ClockUtcDateTime).Ticks;
                    }
                    catch
                    {

                    }

                    try
                    {
                        ce._CreatedUtc = DateTime.Parse(ce._DateCreated).Ticks;
                    }
                    catch
                    {

                    }

                    try
                    {
                        ce._ModifiedUtc = DateTime.Parse(ce._LastModified).Ticks;
                    }
                    catch
                    {

                    }

                    try
                    {

                        // Update already returns false instead of throwing, so a failed save is
                        // skipped and the loop moves to the next entry.
                        DatabaseHelper.Update(ce);
                    }
                    catch
                    {

                    }



                }
            }
        }

        internal static class ActivityCodeUpdateHelper
        {
            internal static void UpdateColumns()
            {
                // Only _CreatedUtc is probed. Both columns are added and rows converted only when
                // it was missing on entry; if it exists, _ModifiedUtc is not checked.
                if (!ColumnExists("ActivityCode", "_CreatedUtc"))
                {
                    InsertColumn("ActivityCode", "_CreatedUtc", "bigint");
                    InsertColumn("ActivityCode", "_ModifiedUtc", "bigint");

                    ConvertActivityCodeCreatedUtcToTicks();
                }
            }

            /// <summary>
            /// Same per-field pattern as the clock entry conversion: each text date is parsed into
            /// ticks on its own, then the row is saved.
            /// </summary>
            internal static void ConvertActivityCodeCreatedUtcToTicks()
            {
                var activityCodes = DataClasses.ActivityCode.Find.All();

                foreach (DataClasses.ActivityCode ac in activityCodes)
                {

                    try
                    {
                        ac._CreatedUtc = DateTime.Parse(ac._DateCreated).Ticks;
                    }
                    catch
                    {

                    }

                    try
                    {
                        ac._ModifiedUtc = DateTime.Parse(ac._LastModified).Ticks;
                    }
                    catch
                    {

                    }

                    try
                    {
                        DatabaseHelper.Update(ac);
                    }
                    catch
                    {

                    }

                }

            }
        }


        internal static class HashTagEntryUpdateHelper
        {
            internal static void UpdateColumns()
            {
                // Only _DateTimeUtc is probed; both tick columns are added and existing rows
                // converted only when it was missing.
                if (!ColumnExists("HashTagEntry", "_DateTimeUtc"))
                {
                    InsertColumn("HashTagEntry", "_DateTimeUtc", "bigint");
                    InsertColumn("HashTagEntry", "_DateTimeLocal", "bigint");

                    ConvertHashTagEntryDateTimeUtcToTicks();
                }
            }

            internal static void ConvertHashTagEntryDateTimeUtcToTicks()
            {
                var hashtagEntries = DataClasses.HashTagEntry.Find.All();

                foreach (DataClasses.HashTagEntry hte in hashtagEntries)
                {

                    try
                    {
                        hte._DateTimeUtc = DateTime.Parse(hte._DateUtc).Ticks;
                    }
                    catch
                    {
                    }

                    try
                    {
                        hte._DateTimeLocal = DateTime.Parse(hte._DateLocal).Ticks;
                    }
                    catch
                    {
                    }

                    try
                    {
                        DatabaseHelper.Update(hte);
                    }
                    catch
                    {
                    }
                }

            }
        }

        internal static class JobInstanceUpdateHelper
        {
            internal static void UpdateColumns()
            {
                if (!ColumnExists("JobInstance", "_JobCardPublicInfo"))
                {
                    // SQLite accepts any type name. Under its affinity rules, string matches none
                    // of the keywords and gives the column NUMERIC affinity.
                    InsertColumn("JobInstance", "_JobCardPublicInfo", "string");
                }
            }
        }



        public static class Records
        {
            // The availability of a particular record

            // These are universally applied, and are an indicator
            // of whether or not a row is should be counted as active
            // local data

            public enum Status
            {
                /// <summary>
                /// Values step by ten from zero; available is zero, so it is also default(Status).
                /// </summary>
                available = 00, // The entry is considered "active," and should be available to end users
                unavailable = 10, // The entry isn't active, and doesn't need to show up in lists of data unless it needs explicit retrieval
                pending = 20, // The entry may or may not ever be considered "active" based on whether or not the expiration date is consistent with setting the entry as "available"
                cancelled = 30, // This Record was cancelled by an administrator with or without replacement
                suspended = 40, // This Record may be put on temporary hold awaiting further clarification or investigation
                archived = 50, // The record is inactive and is being preserved according to a business's information retention policies
                deleted = 60, // The record is inactive, and may be purged from the system without a trace, and without consequence to a business's information retention policies.
                superceded = 70 // The record is inactive, and is being replaced by a newer record
            }
        }
    }
}
