/*
 * Keeps clock-in/out records for employees in a local SQLite table and moves them between the
 * device and a web service. Server records enter through ProcessApiGetResponse, which passes each
 * one to InsertOrUpdate in modified-time order and advances a stored sync-down watermark, then
 * calls Clean to delete old synced rows. Local changes are flagged by setting _IsSynced to
 * "False". SyncClockEntriesUp sends those rows in pages, marks them synced unless
 * IsWaitingForBetterLocation holds them back, and calls itself again while rows remain, capped by
 * a 15-minute attempt window. UpdateGpsOnEntriesWaitingForReading fills in coordinates on unsynced
 * rows on a background thread. Times are stored as DateTime ticks, and text columns are parsed
 * into Guid, bool and decimal by wrapper properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SQLite;

namespace com.bralavel.mobile.shared.DataClasses
{
    /// <summary>
    /// Represents a clock in/out Entry for an Employee, and records at what time they did so as well as when in reality the actual record was created in the database inorder to timestamp synchronization.
    /// </summary>
    public class ClockEntry : TableBase
    {
        /// <summary>
        /// Local auto-increment key; `new` hides an inherited member with the same name so the
        /// SQLite attributes apply to this declaration. Lookups and sync go by _GUID, not by this
        /// value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public new Int32 _ID { get; set; }
        /// <summary>
        /// Record identity used by Find.ByGUID, IdAlreadyExistsWithinDatabase, the sync loop and
        /// Clean.
        /// </summary>
        public String _GUID { get; set; }
        /// <summary>
        /// Stored as text and compared literally: the queries match 'False', and Purge matches
        /// bool.TrueString ("True"). Write it with bool.ToString() or the same casing, or rows will
        /// fall out of both sets.
        /// </summary>
        public string _IsSynced { get; set; }
        /// <summary>
        /// InsertOrUpdate inserts a new row from the server only when this is 0. Existing rows are
        /// updated whatever the status.
        /// </summary>
        public Int16 _RecordStatus { get; set; }
        [Obsolete("Replaced with _CreatedUtc")]
        public string _DateCreated { get; set; }
        [Obsolete("Replaced with _ModifiedUtc")]
        public string _LastModified { get; set; }
        public string _ModifiedBy { get; set; }
        /// <summary>
        /// Holds ClockAction enum values as an int. InsertOrUpdate never overwrites a stored row
        /// whose value is 60.
        /// </summary>
        public int _ClockAction { get; set; }
        [Obsolete("Replaced with _ClockDateTimeLocal")]
        public string _ClockDateTime { get; set; }
        /// <summary>
        /// Filled from CreatedById in InsertOrUpdate.
        /// </summary>
        public string _ClockAuthority { get; set; }
        public string _EmployeeGUID { get; set; }
        /// <summary>
        /// Decimal text read back by the longitude and latitude properties with decimal.Parse,
        /// which uses the current culture.
        /// </summary>
        public string _Longitude { get; set; }
        public string _Latitude { get; set; }
        [Obsolete("Replaced with _ClockDateTimeUtc")]
        public string _ClockUtcDateTime { get; set; }
        /// <summary>
        /// Accuracy in meters. 0 means no fix has been applied yet, and negative values are never
        /// replaced by the GPS update. IsWaitingForBetterLocation treats -1 and 1 to 10 as final.
        /// </summary>
        public Int32 _GpsAccuracy { get; set; }
        public String _ContextEntryGUID { get; set; } //GUID reference to a row of JobInstance
        public String _JobCodeGUID { get; set; }
        /// <summary>
        /// Decimal text read back by unitsCompleted.
        /// </summary>
        public String _UnitsCompleted { get; set; }
        // These new fields replace the deprecated _ClockDateTime, _ClockUtcDateTime, _DateCreated, _LastModified, and they are stored as ticks (universal and local ticks based on dateTime.ticks)
        public Int64 _ClockDateTimeLocal { get; set; } /// Replaces _ClockDateTime -- dateTime.Ticks of the local / original time that the user performed their clock action in the system.
        /// <summary>
        /// Sort key for paged sync-up, for MostRecentEntry and for GetLastSyncUp.
        /// </summary>
        public Int64 _ClockDateTimeUtc { get; set; } /// Replaces _ClockUtcDateTime -- this dateTime as universalized as likely can be estimated based on device's knowledge (uses IP Geolocation as best effort)
        public Int64 _CreatedUtc { get; set; } /// Replaces _DateCreated - dateTime.Ticks in the Universal timezone when this clock entry record was created within the database.
        /// <summary>
        /// Compared with incoming LastModified ticks in InsertOrUpdate to decide whether a server
        /// copy wins.
        /// </summary>
        public Int64 _ModifiedUtc { get; set; } /// Replaces _LastModified - dateTime.Ticks in the Universal timezone when this clock entry record was last updated in the database.

        /// <summary>
        /// Retention window used by Clean, counted back from AccountSettings.AccountDateTime.
        /// </summary>
        private const short daysToKeepLocalRecords = 14;

        //Property
        public Guid GUID
        {
            // A null or malformed _GUID makes the Guid constructor throw. The catch logs it and
            // returns Guid.Empty, so callers must treat Guid.Empty as "unknown".
            get
            {
                try
                {
                    return new Guid(this._GUID);
                }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ClockEntry", nameof(_GUID), this._GUID);
                    return Guid.Empty;
                }
            }
        }
        /// <summary>
        /// Datetime object representing the clock action as recorded in the device's local timezone. Replaces use of _ClockDateTime and (NEW FIELD) _ClockDateTimeLocal of how clocking in and out is represented.
        /// (This is the best chance we have at this datetime matching the original time the user was actually in geographically at the time of the clock action within the app.)
        /// </summary>
        public DateTime LocalTime
        {
            get
            {
                // Kind is Unspecified. A row with 0 ticks yields DateTime.MinValue.
                return new DateTime(this._ClockDateTimeLocal);
            }
        }
        /// <summary>
        /// Datetime object representing the clock action as recorded in the Universal timezone (UTC). Replaces use of _ClockDateTime and (NEW FIELD) _ClockDateTimeUtc of how clocking in and out is represented.
        /// (This is accurate for comparison with all other datetimes, as 0:00 in UTC represents the traditional basis for UTC offsets).
        /// </summary>
        public DateTime UtcTime
        {
            get
            {
                // Kind is Unspecified here too. Comparisons with DateTime.UtcNow use raw ticks and
                // ignore Kind.
                return new DateTime(this._ClockDateTimeUtc);
            }
        }
        public Guid EmployeeGUID
        {
            get
            {
                try
                {
                    return new Guid(this._EmployeeGUID);
                }
                catch
                {
                    // Same fallback as GUID: the error is logged and Guid.Empty is returned.
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ClockEntry", nameof(_EmployeeGUID), this._EmployeeGUID);
                    return Guid.Empty;
                }
            }
        }
        /// <summary>
        /// bool.Parse accepts "True"/"true" with any casing. Any other value, including null, is
        /// rewritten to "False" and saved. Reading this property can therefore write to the
        /// database and queue the row for sync-up.
        /// </summary>
        public bool isSynced
        {
            get
            {
                try
                {
                    return bool.Parse(this._IsSynced);

                } catch
                {
                    this._IsSynced = false.ToString();
                    DatabaseHelper.Update(this);
                    return false;
                }
            }
        }
        public enum ClockAction
        {
            /// <summary>
            /// Stored numerically in _ClockAction. InsertOrUpdate casts incoming longs straight
            /// into that column without checking against these members.
            /// </summary>
            In = 10,
            Out = 20,
        }
        public decimal longitude
        {
            get
            {
                // Unlike the Guid properties, this has no catch. A null or unparseable _Longitude
                // throws out to the caller.
                return decimal.Parse(this._Longitude);
            }
        }
        public decimal latitude
        {
            get
            {
                // Throws on null or unparseable text in the same way as longitude.
                return decimal.Parse(this._Latitude);
            }
        }
        public Guid jobInstanceGUID
        {
            get
            {
                try
                {
                    // _ContextEntryGUID points at a JobInstance row. A bad value is logged and
                    // becomes Guid.Empty.
                    return new Guid(this._ContextEntryGUID);
                }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ClockEntry", nameof(_ContextEntryGUID), this._ContextEntryGUID);
                    return Guid.Empty;
                }
            }
        }
        public Guid activityCodeGUID
        {
            get
            {
                try
                {
                    // Reads _JobCodeGUID despite the property name. A bad value is logged and
                    // becomes Guid.Empty.
                    return new Guid(this._JobCodeGUID);
                }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ClockEntry", nameof(_JobCodeGUID), this._JobCodeGUID);
                    return Guid.Empty;
                }
            }
        }
        public decimal unitsCompleted
        {
            get
            {
                // No catch: a null or unparseable _UnitsCompleted throws to the caller.
                return decimal.Parse(this._UnitsCompleted);
            }
        }

        /// <summary>
        /// Updates a Unit Count for a Clock Entry by retrying on database failures/locks.
        /// </summary>
        /// <param name="_Guid"></param>
        /// <param name="_UnitValue"></param>
        /// <returns></returns>
        public static bool UpdateUnitCount(string _Guid, decimal _UnitValue)
        {
            // The whole read-modify-write runs inside Retry.DoWithLock on the shared connection,
            // so the lookup and update happen together under that helper's lock.
            try
            {
                return Retry.DoWithLock(() =>
                {
                    // A GUID with no matching row is not treated as an error. The lambda still
                    // returns true.
                    ClockEntry _ce = ClockEntry.Find.ByGUID(_Guid);
                    if (_ce != null)
                    {
                        // ToString uses the current culture, matching the decimal.Parse in
                        // unitsCompleted on the same device.
                        _ce._UnitsCompleted = _UnitValue.ToString();
                        _ce._IsSynced = "False"; // You do this to trigger the re-syncing of the changes again through your ClockEntry.SyncClockEntriesUp () method and handle it again elsewhere

                        DatabaseHelper.Update(_ce);
                        ThreadStart ts = new ThreadStart(delegate
                        {
                            // The upload sends the already-saved entry with updateIfAlreadyExists
                            // and a 15-second timeout. Its result is ignored, so the row stays
                            // "False" until SyncClockEntriesUp marks it synced.
                            com.mobile.api.ServerSync.Insert.ClockEntry(ApplicationPreferences.AuthenticationKey, _ce, updateIfAlreadyExists: true, connectionTimeout: System.TimeSpan.FromSeconds(15));
                        });
                        // The thread is not awaited. This method returns before the upload
                        // finishes.
                        new System.Threading.Thread(ts).Start();
                    }

                    return true;
                }, DatabaseHelper.connection);
            } catch(System.Exception _e)
            {
                // Anything thrown by the retry helper or the lambda is logged with the arguments
                // and reported as false.
                ErrorLogging.SendError(_e, string.Format("com.bralavel.mobile.shared : ClockEntry.cs : UpdateUnitCount ({0},{1})", _Guid.ToString(), _UnitValue.ToString()), false);
                return false;
            }
        }

        /// <summary>
        /// Insert a ClockEntry TO THE LOCAL DATABASE ONLY within the scope of the user's session.
        /// </summary>
        /// <param name="clockentry">Entry to add when they "punch in"</param>
        /// <returns>App-securing success condition</returns>
        public static bool Insert(ClockEntry clockentry)
        {
            // A null argument throws rather than returning false.
            if (clockentry == null)
            {
                throw new ArgumentNullException(nameof(clockentry));
            }

            bool _Result = false;
            // A GUID already in the table makes this return false without writing, so repeated
            // inserts of one entry are ignored.
            if (!ClockEntry.Find.IdAlreadyExistsWithinDatabase(clockentry._GUID))
            {
                _Result = DatabaseHelper.Insert(clockentry);
                if (_Result == true)
                {
                    // Listeners are notified only after a successful insert.
                    TableBase.OnTableDataChanged(null);
                    return _Result;
                }
            }
            return _Result;
        }

        public static void InsertOrUpdate(Guid Id, long RecordStatus, long ClockAction, DateTime ClockDateTime, DateTime ClockDateTimeUtc, Guid EmployeeId, Guid JobInstanceId, Guid ActivityCodeId, Guid CreatedById, Guid ModifiedById, DateTime LastModified, DateTime DateCreated, decimal Longitude, decimal Latitude, long GpsAccuracyInMeters, decimal CountOfUnitsCompleted)
        {
            // Merges one server-side record into the local table. The GUID decides between insert
            // and update.
            ClockEntry c = ClockEntry.Find.ByGUID(Id.ToString());
            bool _Found = (c != null);
            if (c == null)
            {
                _Found = false;
                c = new ClockEntry();
                // New rows from the server start marked "True" so the sync-up loop does not send
                // them back.
                c._IsSynced = true.ToString();
                // Coordinates and accuracy are copied only for new rows. Existing rows keep their
                // local GPS values, including any filled in by
                // UpdateGpsOnEntriesWaitingForReading.
                c._Longitude = Longitude.ToString();
                c._Latitude = Latitude.ToString();
                c._GpsAccuracy = (int)GpsAccuracyInMeters;
            }
            else
            {
                // Raw ticks are compared. Stored 100 with incoming 90 is ignored, while incoming
                // 100 or more overwrites, so equal timestamps let the server copy win.
                if (LastModified.Ticks < c._ModifiedUtc) // If the local server table existing data is more up to date than the incoming data, then ignore the incoming data.
                {
                    return;
                }
                // Stored rows with action 60 are never overwritten by the server, whatever their
                // modified time.
                if (c._ClockAction == 60)
                {
                    return;
                }
            }
            // Every remaining field is overwritten. _IsSynced is left alone for existing rows, so
            // a locally pending row stays "False" and is sent again.
            c._GUID = Id.ToString();
            c._RecordStatus = (short)RecordStatus;
            c._ClockAction = (int)ClockAction;
            c._ClockAuthority = CreatedById.ToString();
            c._EmployeeGUID = EmployeeId.ToString();
            c._ContextEntryGUID = JobInstanceId.ToString();
            c._JobCodeGUID = ActivityCodeId.ToString();
            c._ModifiedBy = ModifiedById.ToString();
            c._UnitsCompleted = CountOfUnitsCompleted.ToString();

            // Universal Datetime - current iteration date/times
            c._ClockDateTimeLocal = ClockDateTime.Ticks;
            c._ClockDateTimeUtc = ClockDateTimeUtc.Ticks;
            c._CreatedUtc = DateCreated.Ticks;
            c._ModifiedUtc = LastModified.Ticks;

            // A record not found locally with a non-zero RecordStatus is dropped without any write
            // or notification.
            if (_Found == false)
            {
                if (RecordStatus == 0)
                {
                    if (DatabaseHelper.Insert(c))
                    {
                        TableBase.OnTableDataChanged(null);
                    }
                }
            }
            else
            {
                // Listeners are notified only when the update reports success.
                if (DatabaseHelper.Update(c))
                {
                    TableBase.OnTableDataChanged(null);
                }
            }
        }

        #region Find Existing Class Instances
        /// <summary>
        /// Static lookups over the ClockEntry table through DatabaseHelper with positional ?
        /// parameters.
        /// </summary>
        public class Find
        {
            public static ClockEntry ByGUID(string _Guid)
            {
                // If several rows share a GUID, the first row the query yields is returned. The
                // query has no ORDER BY, so which row that is stays unspecified.
                List<ClockEntry> _ClockEntries = DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _GUID=?", _Guid);
                if (_ClockEntries != null && _ClockEntries.Count > 0)
                {
                    return _ClockEntries[0];
                }
                return null;
            }
            public static bool IdAlreadyExistsWithinDatabase(string _Guid)
            {
                // Counts instead of loading rows. Any count above zero, including duplicates,
                // means the GUID exists.
                int _Count = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM ClockEntry WHERE _GUID=?", _Guid);
                return _Count != 0;
            }
            public static List<ClockEntry> All()
            {
                return DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry");
            }
            /// <summary>
            /// Gather all ClockEntries that have a local value of False for sync
            /// </summary>
            /// <returns></returns>
            public static List<ClockEntry> AllWaitingSync()
            {
                // SQLite's = is case-sensitive for text here, so only the exact string "False"
                // matches.
                return DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _IsSynced='False'");
            }
            /// <summary>
            ///     Returns all records waiting to be synced on a page of a specified size, listing from the oldest clock entries to newest entries.
            /// </summary>
            /// <param name="pageSize">The number of records to fetch on the page. Only the oldest # of records up to this page size will be returned. Sync them down, then iterate to get new pages of records until all are synced.</param>
            /// <returns></returns>
            public static List<ClockEntry> AllWaitingSync(long pageSize)
            {
                // The full unsynced set is loaded and ordered oldest-first by _ClockDateTimeUtc,
                // then trimmed in memory. A pageSize of 0 gives an empty list, and a pageSize
                // above int.MaxValue overflows in the cast.
                return DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _IsSynced='False' ORDER BY _ClockDateTimeUtc").Take((int)pageSize).ToList();
            }
            public static List<ClockEntry> ByEmployeeGUID(string _employeeGUID)
            {
                return DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _EmployeeGUID=?", _employeeGUID);
            }
            /// <summary>
            /// Sorts all entries by UTC time. No common knowledge of local timezones (only tied to A logged in employee based on device preferences), so UTC is best to return the "most recent" entry
            /// </summary>
            /// <param name="_employeeGUID"></param>
            /// <returns></returns>
            public static ClockEntry MostRecentEntry(string _employeeGUID)
            {
                // Newest by UTC ticks first. Returns null when the employee has no rows.
                return DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _EmployeeGUID=? ORDER BY _ClockDateTimeUtc DESC", _employeeGUID).FirstOrDefault();
            }
        }
        #endregion // Finding Existing Records

        /// <summary>
        /// Helps track results of repeated attempts at syncing up to the server so that UI events that are spammed don't cause hundredsof threads to spawn.
        /// </summary>
        private static List<DateTime> SyncUpAttempts = new List<DateTime>();
        /// <summary>
        /// SyncUpAttempts holds a timestamp per call. Entries older than this period are dropped on
        /// each call.
        /// </summary>
        private static TimeSpan SyncUpAttemptsResetPeriod = new TimeSpan(0, 15, 0);
        /// <summary>
        /// The recursive follow-up is allowed only while the count within the period is at most
        /// this value. The 16th call inside 15 minutes stops the chain.
        /// </summary>
        private static int SyncUpMaxIterationsUntilReset = 15;
        /// <summary>
        /// Sends one page of unsynced rows through the delegate and then chains further pages.
        /// serverUtcOffsetInTicks is only passed on to the recursive call.
        /// </summary>
        public static bool SyncClockEntriesUp(long serverUtcOffsetInTicks, Func<Guid, List<BralaVel.secure.bralavel.com.v2.ClockentryPublicInfo>, bool, System.TimeSpan, bool> sendClockEntriesToWebService, Guid apiAuthenticationKey, long pageSize, bool spawnNewThreading, System.TimeSpan connectionTimeout)
        {
            bool _Result = true;

            try
            {
                List<ClockEntry> _clockEntries = (ClockEntry.Find.AllWaitingSync(pageSize).ToList());
                if (_clockEntries != null && _clockEntries.Count > 0)
                {
                    // The delegate receives the auth key, the page converted to public-info
                    // objects, true and the timeout. Its true result is the only signal that the
                    // server accepted the page.
                    if (sendClockEntriesToWebService(apiAuthenticationKey, com.mobile.api.ToPublicInfoExtensionMethods.ToPublicInfoList(_clockEntries), true, connectionTimeout))
                    {
                        foreach (ClockEntry _c in _clockEntries.ToList())
                        {
                            // Each row is reloaded by GUID so the copy saved is the current stored
                            // state and not the snapshot that was sent.
                            ClockEntry c = ClockEntry.Find.ByGUID(_c._GUID);
                            if (c != null)
                            {
                                // A row still waiting for a better GPS fix stays "False" and goes
                                // out again on a later pass with its improved location.
                                if (!c.IsWaitingForBetterLocation())
                                {
                                    c._IsSynced = true.ToString();
                                }
                                // The row is saved even when its flag did not change.
                                DatabaseHelper.Update(c);
                            }
                        }
                    }
                    else
                    { _Result = false; }
                }
            }
            catch (Exception e)
            {
                ErrorLogging.SendError(e, false);
                _Result = false;
            }

            // Every call is recorded, whether it succeeded or not.
            SyncUpAttempts.Add(System.DateTime.UtcNow);
            SyncUpAttempts.RemoveAll((System.DateTime item) =>
            {
                // Sliding window: only calls within the last 15 minutes of UtcNow remain.
                return item < System.DateTime.UtcNow.Add(-SyncUpAttemptsResetPeriod);
            });
            // The chain continues only if this page succeeded, some row anywhere is still unsynced
            // and the window is not exhausted. Rows held back for GPS keep the count above zero,
            // so the chain repeats until the window cap stops it.
            if (_Result == true && ClockEntry.Find.AllWaitingSync().Count > 0 && SyncUpAttempts.Count <= SyncUpMaxIterationsUntilReset)
            {
                // The follow-up goes through ExecutionHelpers.DoWork with the same
                // spawnNewThreading flag and identical arguments.
                com.bralavel.mobile.shared.ExecutionHelpers.DoWork(spawnNewThreading,
                    () =>
                    {
                        SyncClockEntriesUp(serverUtcOffsetInTicks, sendClockEntriesToWebService, apiAuthenticationKey, pageSize, spawnNewThreading, connectionTimeout);
                    });
            }
            // Reports only this page's outcome, not the outcome of chained calls.
            return _Result;
        }

        public static void ProcessApiGetResponse(com.mobile.api.ClockEntriesResponse response, System.Action<Exception> onErrorCallback)
        {
            // A null response returns without touching the watermark or running Clean.
            if (response == null)
            {
                return;
            }

            com.bralavel.mobile.shared.AppSharedProperties.Sync.SyncProperties.Set.ConsoleOutput("Getting clock entries");
            try
            {
                List<ClockEntry> _ClockEntries = response.ClockEntries();
                if (_ClockEntries != null)
                {
                    // Applying entries in ascending modified order lets the per-entry watermark
                    // move forward one step at a time. If processing stops partway, the watermark
                    // stays at the last entry applied.
                    foreach (ClockEntry _ClockEntry in _ClockEntries.OrderBy((x) => x._ModifiedUtc).ToList())
                    {
                        // The raw-string Guid constructors and the decimal properties throw on bad
                        // data. That aborts the loop into the catch and leaves earlier entries
                        // applied.
                        ClockEntry.InsertOrUpdate(
                            _ClockEntry.GUID,
                            _ClockEntry._RecordStatus,
                            _ClockEntry._ClockAction,
                            _ClockEntry.LocalTime,
                            _ClockEntry.UtcTime,
                            new Guid(_ClockEntry._EmployeeGUID),
                            _ClockEntry.jobInstanceGUID,
                            _ClockEntry.activityCodeGUID,
                            new Guid(_ClockEntry._ClockAuthority),
                            new Guid(_ClockEntry._ModifiedBy),
                            new DateTime(_ClockEntry._ModifiedUtc),
                            new DateTime(_ClockEntry._CreatedUtc),
                            _ClockEntry.longitude,
                            _ClockEntry.latitude,
                            _ClockEntry._GpsAccuracy,
                            _ClockEntry.unitsCompleted
                            );


                        // The per-entry watermark is the smallest of the entry's modified time,
                        // UtcNow and the header's most recent time. For example, entry 10:05, now
                        // 10:00 and header 09:58 give 09:58.
                        DateTime entryModifiedDateUtc = new DateTime(_ClockEntry._ModifiedUtc);
                        if (entryModifiedDateUtc > System.DateTime.UtcNow)
                            entryModifiedDateUtc = DateTime.UtcNow;
                        if (entryModifiedDateUtc > response.header.MostRecentResultModifiedUtc)
                            entryModifiedDateUtc = response.header.MostRecentResultModifiedUtc;
                        ClockEntry.SetLastSyncDown(entryModifiedDateUtc);
                    }
                }

                // After a full pass, the watermark is moved to the header time, capped at UtcNow.
                // This happens even when the entry list is null.
                DateTime lastSyncUtcDateTime = response.header.MostRecentResultModifiedUtc;
                if (lastSyncUtcDateTime > DateTime.UtcNow)
                    lastSyncUtcDateTime = DateTime.UtcNow;
                ClockEntry.SetLastSyncDown(lastSyncUtcDateTime);
            }
            catch (Exception e)
            {
                // Errors go to the caller's callback instead of propagating.
                onErrorCallback(e);
            }

            // Runs after both success and failure, pruning old synced rows once the merge has
            // finished.
            ClockEntry.Clean();
        }

        /// <summary>
        /// Deletes rows whose UtcTime is before the cutoff and whose flag is exactly "True". All
        /// rows are loaded and filtered in memory. It returns true whenever it completes, and
        /// exceptions propagate.
        /// </summary>
        public static bool Purge(DateTime _olderThanUtc)
        {
            List<ClockEntry> _Entries = ClockEntry.Find.All().Where((a) =>
                a.UtcTime < _olderThanUtc && a._IsSynced == bool.TrueString
            ).ToList();

            if (_Entries?.Count > 0)
            {
                foreach (ClockEntry _Entry in _Entries.ToList())
                {
                    DatabaseHelper.Delete(_Entry);
                }
            }
            return true;
        }
        public static void PurgeAllEntries()
        {
            // A DELETE is issued through Query and the returned list is discarded. Every row is
            // removed, unsynced ones included.
            DatabaseHelper.Query<ClockEntry>("DELETE FROM ClockEntry");
        }
        /// <summary>
        /// Deletes synced entries whose local clock time is more than daysToKeepLocalRecords before
        /// AccountDateTime. Entries that are some employee's most recent on the device are
        /// protected.
        /// </summary>
        public static bool Clean()
        {
            // The cutoff is based on the account's time, not the device clock. For example, at day
            // 20 the cutoff is day 6, and a synced entry from day 5 that is nobody's latest is
            // deleted.
            System.DateTime localTime = AccountSettings.AccountDateTime;

            try
            {
                List<ClockEntry> _ClockEntries = ClockEntry.Find.All();
                if (_ClockEntries == null || _ClockEntries.Count == 0) { return true; }
                // Loads every employee so that each one's latest entry can be kept.
                List<Employee> _Employees = Employee.Find.All();
                if (_Employees.Count > 0)
                {
                    foreach (Employee _e in _Employees.ToList())
                    {
                        ClockEntry mostRecentEntry = _e.MostRecentClockEntryOnDevice(localTime);
                        if (mostRecentEntry != null)
                        {
                            // Removes protected entries from the deletion candidates: the
                            // employee's latest entry, unsynced entries and entries newer than the
                            // cutoff. Calling isSynced here can also rewrite malformed flags to
                            // "False".
                            _ClockEntries.RemoveAll((ClockEntry x) =>
                            {
                                return x._GUID == mostRecentEntry._GUID || x.isSynced == false || x._ClockDateTimeLocal > localTime.AddDays(-daysToKeepLocalRecords).Ticks;
                            });
                        }
                    }
                }

                // If no employee has a latest entry, this filter never runs. The second pass still
                // enforces the synced and age checks on every row.
                if (_ClockEntries.Count > 0)
                {
                    foreach (ClockEntry _ce in _ClockEntries.ToList())
                    {
                        // Reloads by GUID and rechecks synced and age against stored state just
                        // before deleting.
                        ClockEntry _storedClockEntry = ClockEntry.Find.ByGUID(_ce._GUID);
                        if (_storedClockEntry != null)
                        {
                            if (_storedClockEntry.isSynced == true && _storedClockEntry._ClockDateTimeLocal < localTime.AddDays(-daysToKeepLocalRecords).Ticks)
                            {
                                DatabaseHelper.Delete(_storedClockEntry);
                            }
                        }
                    }
                    // Fires whenever candidates remained, even if nothing was actually deleted.
                    TableBase.OnTableDataChanged(null);
                }
                return true;
            }
            catch (System.Exception e)
            {
                ErrorLogging.SendError(e, "com.bralavel.mobile.shared : ClockEntry.cs : Clean ()", false);
                return false;
            }
        }

        public static System.DateTime GetLastSyncDown()
        {
            System.DateTime _result;
            try
            {
                // The fallback is formatted with the current culture but parsed with the invariant
                // culture. Any parse or lookup failure lands in the catch, which returns the same
                // fallback.
                string key = "LastSync-ClockEntries";
                _result = new DateTime(2000, 1, 1, 0, 0, 0);
                _result = System.Convert.ToDateTime(SharedProperty.GetValue(key, _result.ToString()), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            { _result = new DateTime(2000, 1, 1, 0, 0, 0); }
            return _result;
        }
        public static void SetLastSyncDown(System.DateTime value)
        {
            // Written with the invariant culture to match the parse in GetLastSyncDown. Kind is
            // not kept in the text.
            SharedProperty.Set("LastSync-ClockEntries", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static System.DateTime GetLastSyncUp()
        {
            // Finds the oldest unsynced entry by UTC clock time.
            ClockEntry _entry = ClockEntry.Find.AllWaitingSync(1).FirstOrDefault();
            if (_entry != null)
            {
                // One second is subtracted so that a server range starting from this value
                // includes that entry.
                return _entry.UtcTime.AddSeconds(-1);
            }

            // With nothing pending, the current server-aligned UTC time is returned.
            return DateTimeExtensionMethods.alignWithServerUtc(System.DateTime.UtcNow);
        }
        /// <summary>
        /// Finds the oldest UTC 
        /// </summary>
        /// <returns></returns>
        public static System.DateTime LastFullSync()
        {
            DateTime LastDownSync = ClockEntry.GetLastSyncDown();
            DateTime LastUpSync = ClockEntry.GetLastSyncUp();
            // Returns the earlier of the two marks. For example, a down-sync at 09:00 and a
            // pending up-sync at 08:30 give 08:30.
            if (LastDownSync < LastUpSync)
            {
                return LastDownSync;
            }
            else
            {
                return LastUpSync;
            }
        }

        public JobInstance jobInstance()
        {
            // Looks up the JobInstance by the raw _ContextEntryGUID string. Returns whatever
            // Find.ByGUID returns when no row matches.
            return JobInstance.Find.ByGUID(this._ContextEntryGUID);
        }

        public bool IsWaitingForBetterLocation()
        {
            // The account's offset from server UTC is used to build the server-aligned current
            // time.
            long _serverUtcOffsetInTicks =  AccountSettings.localDateTimeOffsetFromServerUtc.Ticks;
            TimeSpan _gpsDelay = TimeSpan.FromMinutes(3);
            // Entries clocked more than three minutes before the server-aligned now are past the
            // GPS wait.
            DateTime _lowerLimitOfSubmissionTime = (DateTimeExtensionMethods.alignWithServerUtc(System.DateTime.UtcNow, _serverUtcOffsetInTicks) - _gpsDelay);

            if (UtcTime < _lowerLimitOfSubmissionTime)
            {
                return false;
            }
            // -1 is treated as final and never waits.
            if (_GpsAccuracy == -1)
            {
                return false;
            }
            // An accuracy of 1 to 10 meters counts as good enough. For example, 0 or 25 within the
            // three minutes keeps the row waiting, and IsWaitingForBetterLocation returns true.
            if (_GpsAccuracy >0 && _GpsAccuracy <= 10)     
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates GPS data on entries still showing accuracy value of 0, meaning no GPS coordinates have been applied.
        /// </summary>
        /// <param name="onSuccessCallback"></param>
        public static void UpdateGpsOnEntriesWaitingForReading(Action onSuccessCallback)
        {
            // Passed to BestKnownLocation and DecayedAccuracy, which use it to widen a fix's
            // accuracy over the time gap.
            short _maxSpeed = 28; // meters per second - average commuting vehicle speed that could have triggered a place change.
            short _maxRadius = 5000; // meters - max distance from previous matching coordinates to be considered an accurate reading for this ClockEntry's current decayed accuracy
            // All work runs on a new thread. The method returns immediately, and the callback runs
            // later on that thread.
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                try
                {
                    List<ClockEntry> _waitingEntries =
                        ClockEntry.Find.AllWaitingSync();
                    if (_waitingEntries != null)
                    {
                        foreach (ClockEntry c in _waitingEntries)
                        {
                            // Reading isSynced here repairs malformed flags. Rows the query
                            // returned as "False" parse to false and are processed.
                            if (c.isSynced)
                            {
                                continue;
                            }
                            else
                            {
                                // Looks up the best fix near the entry's UTC clock time with a
                                // three-minute window, the radius and the speed.
                                LocationUnit location = com.bralavel.mobile.shared.LocationProvider.BestKnownLocation(c.UtcTime, System.TimeSpan.FromMinutes(3), _maxRadius, _maxSpeed);
                                // Negative accuracies, such as -1, are never replaced.
                                if (location != null && c._GpsAccuracy >= 0)
                                {
                                    // Debug logging of the current and candidate values. It calls
                                    // DecayedAccuracy once more just for the log.
                                    com.bralavel.mobile.shared.Extensions_and_Helpers.Debugging.Log(String.Format("{0} -> {1}.longitude: {2}, {3}.latitude: {4}, {5}.accuracy: {6}", "UpdateGpsOnEntriesWaitingForReading", "c", c._Longitude, "c", c._Latitude, "c", c._GpsAccuracy));
                                    com.bralavel.mobile.shared.Extensions_and_Helpers.Debugging.Log(String.Format("{0} -> {1}.longitude: {2}, {3}.latitude: {4}, {5}.accuracy: {6}, {7}.delayedAccuracy: {8}",
                                        "UpdateGpsOnEntriesWaitingForReading",
                                        "location", location.longitude,
                                        "location", location.latitude,
                                        "location", location.accuracy,
                                        "location", location.DecayedAccuracy(c.UtcTime - location.utc, _maxSpeed)
                                        ));

                                    try
                                    {
                                        // Accuracy is decayed over the gap between the entry time
                                        // and the fix time.
                                        int _delayedAccuracy = location?.DecayedAccuracy(c.UtcTime - location.utc, _maxSpeed) ?? 0;
                                        // The fix is applied when it is tighter or when none
                                        // exists yet. For example, stored 0 is always replaced,
                                        // stored 30 with decayed 12 is replaced, and stored 30
                                        // with decayed 40 is kept. _IsSynced is not changed.
                                        if (_delayedAccuracy < c._GpsAccuracy || c._GpsAccuracy == 0)
                                        {
                                            com.bralavel.mobile.shared.Extensions_and_Helpers.Debugging.Log("TRUE -> (delayedAccuracy < c._GpsAccuracy || c._GpsAccuracy == 0)");
                                            c._GpsAccuracy = _delayedAccuracy;
                                            c._Longitude = location.longitude.ToString();
                                            c._Latitude = location.latitude.ToString();
                                            DatabaseHelper.Update(c);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        ErrorLogging.SendError(e, false);
                                    }
                                }
                            }
                        }
                    }


                    // Same pass for unsynced hashtag entries, using the shared radius and speed
                    // limits.
                    List<HashTagEntry> _waitingHashTagEntries = HashTagEntry.Find.AllWaitingSync();
                    if (_waitingHashTagEntries != null)
                    {
                        foreach (HashTagEntry c in _waitingHashTagEntries)
                        {
                            if (c.isSynced)
                            {
                                continue;
                            }
                            else
                            {
                                LocationUnit location = com.bralavel.mobile.shared.LocationProvider.BestKnownLocation(c.dateUtc, System.TimeSpan.FromMinutes(3), _maxRadius, _maxSpeed);
                                if (location != null && c._GpsAccuracy >= 0)
                                {
                                    try
                                    {
                                        // Here decay is measured from the hashtag's time to now,
                                        // not from the fix's time.
                                        int _delayedAccuracy = location?.DecayedAccuracy(System.DateTime.UtcNow - c.dateUtc, _maxSpeed) ?? 0;
                                        
                                        if (_delayedAccuracy < c._GpsAccuracy || c._GpsAccuracy == 0)
                                        {
                                            c._GpsAccuracy = _delayedAccuracy;
                                            c._Longitude = location.longitude.ToString();
                                            c._Latitude = location.latitude.ToString();
                                            DatabaseHelper.Update(c);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        ErrorLogging.SendError(e, false);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Errors are logged, and the callback below still runs.
                    ErrorLogging.SendError(e, false);
                }
                // Invoked whether or not an exception was logged, so callers cannot tell success
                // from failure through it.
                onSuccessCallback?.Invoke();
            })).Start();
        }
    }
}
