/*
 * Stores job instances, key-value settings and device-event records as SQLite rows, and moves job
 * instances and device events between the local database and the server. JobInstance rows keep
 * times as DateTime ticks and flags as the text bool.ToString() produces. A row whose local finish
 * is earlier than its local start counts as running, and most Find queries filter on that. Local
 * edits mark a row unsynced; SyncJobInstancesUp pushes those rows in pages and flips them to
 * synced, ProcessApiGetResponse merges downloaded rows by last-modified stamp, and Clean then
 * deletes synced rows that are finished or deleted. Many inserts and updates raise the single
 * static TableBase.TableDataChanged event on a new thread.
 */
using Android.Content;
using Newtonsoft.Json;
using com.mobile.api;
using BralaVel.secure.bralavel.com.v2;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;

namespace com.bralavel.mobile.shared.DataClasses
{
    /// <summary>
    /// A stored job-instance row plus static persistence and sync helpers. The underscore
    /// properties hold the stored values, while the lower-case wrappers convert them to Guid, bool
    /// and DateTime on each read.
    /// </summary>
    public class JobInstance : TableBase
    {
        /// <summary>
        /// Auto-incremented local key; everywhere else in this class rows are matched by _GUID
        /// instead.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int _ID { get; set; }

        public string _GUID { get; set; }
        /// <summary>
        /// Holds bool.ToString() output, "True" or "False". The AllWaitingSync queries compare
        /// against that exact text, and isSynced throws if it holds null or anything else
        /// bool.Parse rejects.
        /// </summary>
        public string _IsSynced { get; set; }
        /// <summary>
        /// Cast of DatabaseHelper.Records.Status; the queries treat 0 as the active value, and
        /// Clean and FinishJobInstance use the deleted value.
        /// </summary>
        public short _RecordStatus { get; set; }
        public string _OwnerGUID { get; set; }

        public string _ContextGUID { get; set; }
        public string _jobName { get; set; }
        public short _employeesWorking { get; set; }
        /// <summary>
        /// The four time columns hold DateTime.Ticks. A finish earlier than its start marks a
        /// running job; ReOpen sets finish to start minus one tick for exactly that.
        /// </summary>
        public Int64 _StartLocal { get; set; }
        public Int64 _StartUtc { get; set; }
        public Int64 _FinishLocal { get; set; }
        public Int64 _FinishUtc { get; set; }

        /// <summary>
        /// JSON text of a JobcardPublicInfo, read and written through jobCard.
        /// </summary>
        public string _JobCardPublicInfo { get; set; }
        /// <summary>
        /// Stamp compared by the field-by-field Update: an incoming value lower than this one is
        /// ignored.
        /// </summary>
        public Int64 _ModifiedUtc { get; set; }

        /// <summary>
        /// Parses _GUID on every read; a malformed or null value is logged through ErrorLogging and
        /// yields Guid.Empty instead of throwing.
        /// </summary>
        public Guid GUID
        {
            get
            {
                try { return new Guid(_GUID); }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.JobInstance", "_GUID", _GUID);
                    return System.Guid.Empty;
                }
            }
        }
        /// <summary>
        /// Setting stores "True" or "False"; getting parses the text, so a row whose _IsSynced is
        /// null or other text throws here.
        /// </summary>
        public bool isSynced { get { return bool.Parse(_IsSynced); } set { _IsSynced = value.ToString(); } }
        /// <summary>
        /// Plain cast with no range check, so an unknown number passes through as an unnamed enum
        /// value.
        /// </summary>
        internal DatabaseHelper.Records.Status recordStatus { get { return (DatabaseHelper.Records.Status)_RecordStatus; } }
        /// <summary>
        /// Same parse-or-log-and-return-Guid.Empty pattern as GUID, here for the owner; contextGuid
        /// below repeats it for the parent context.
        /// </summary>
        public Guid ownerGuid
        {
            get
            {
                try { return new Guid(_OwnerGUID); }
                catch { ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.JobInstance", "_OwnerGUID", _OwnerGUID); return System.Guid.Empty; }
            }
        }
        public Guid contextGuid
        {
            get
            {
                try { return new Guid(_ContextGUID); }
                catch { ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.JobInstance", "_ContextGUID", _ContextGUID); return System.Guid.Empty; }
            }
        }

        /// <summary>
        /// new DateTime(ticks) gives Kind Unspecified, so the local and UTC pairs differ only in
        /// which column they read.
        /// </summary>
        public DateTime localStart { get { return new DateTime(_StartLocal); } }
        public DateTime localFinish { get { return new DateTime(_FinishLocal); } }

        public DateTime utcStart { get { return new DateTime(_StartUtc); } }
        public DateTime utcFinish { get { return new DateTime(_FinishUtc); } }

        /// <summary>
        /// Lazily fills a missing name. When _jobName is null or empty and the parent JobContext
        /// has a non-empty _Name, the name is copied onto this object and into the stored row, so
        /// later reads skip the lookup. If no context is found, "" is returned and nothing is
        /// written.
        /// </summary>
        public string jobName
        {
            get
            {
                if (_jobName == null || _jobName == "")
                {
                    var jobContext = JobContext.Find.ByGUID(_ContextGUID);
                    if (jobContext != null && jobContext._Name != "")
                    {
                        _jobName = jobContext?._Name;
                        // Re-reads the row rather than saving this object, and passes the row's
                        // own sync flag so filling in the name does not mark it unsynced. The
                        // stamp passed is the stored one, which is not lower than itself, so
                        // Update does write.
                        var stored = JobInstance.Find.ByGUID(_GUID);
                        if (stored != null)
                        {
                            stored._jobName = _jobName;
                            Update(stored, stored.isSynced);
                        }
                    }
                }
                return _jobName ?? "";
            }
        }

        /// <summary>
        /// Not a column. Each get deserializes the JSON again, so edits to the returned object are
        /// lost unless it is assigned back. Null or empty text gives null.
        /// </summary>
        [SQLite.Ignore]
        public JobcardPublicInfo jobCard
        {
            get
            {
                return _JobCardPublicInfo != null && _JobCardPublicInfo != string.Empty ? JsonConvert.DeserializeObject<JobcardPublicInfo>(_JobCardPublicInfo) : null;
            }
            // Assigning null stores the JSON literal null, which the getter reads back as null.
            set
            {
                _JobCardPublicInfo = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Inserts the object only when no row has its _GUID; a duplicate returns false and changes
        /// nothing. The object's _IsSynced is stored as the caller set it.
        /// </summary>
        public static bool Insert(JobInstance _jobInstance)
        {
            var existing = Find.ByGUID(_jobInstance._GUID);
            if (existing == null)
            {
                bool successful = DatabaseHelper.Insert(_jobInstance);
                if (successful) OnTableDataChanged(null);
                return successful;
            }
            return false;
        }

        /// <summary>
        /// Builds a row from separate values and inserts it, marked synced, without checking for an
        /// existing _GUID. _RecordStatus is narrowed to short by a cast.
        /// </summary>
        public static bool Insert(string _GUID,
            Int64 _RecordStatus,
            string _OwnerGUID,

            string _ContextGUID,
            DateTime _LocalStart,
            DateTime _LocalFinish,
            DateTime _UtcStart,
            DateTime _UtcFinish,
            string _JobName,
            string _JobCardPublicInfo,

            long _LastModifiedUtc)
        {
            JobInstance _jobInstance = new JobInstance();
            _jobInstance._GUID = _GUID;
            _jobInstance._RecordStatus = (short)_RecordStatus;
            _jobInstance._OwnerGUID = _OwnerGUID;

            _jobInstance._ContextGUID = _ContextGUID;
            // Parameters come as local start, local finish, UTC start, UTC finish, which is not
            // the order the columns are assigned in.
            _jobInstance._StartLocal = _LocalStart.Ticks;
            _jobInstance._StartUtc = _UtcStart.Ticks;
            _jobInstance._FinishLocal = _LocalFinish.Ticks;
            _jobInstance._FinishUtc = _UtcFinish.Ticks;
            _jobInstance._jobName = _JobName;
            _jobInstance._IsSynced = true.ToString();
            _jobInstance._JobCardPublicInfo = _JobCardPublicInfo;

            _jobInstance._ModifiedUtc = _LastModifiedUtc;

            // Only an empty string triggers the lookup; a null name is stored as null and filled
            // later by the jobName getter.
            if (_JobName == "") //If no value is provided, get it from the parent 
                _jobInstance._jobName = JobContext.Find.JobName(_ContextGUID);

            bool successful = DatabaseHelper.Insert(_jobInstance);
            if (successful) OnTableDataChanged(null);
            return successful;
        }

        /// <summary>
        /// Forwards every field, including the object's _ModifiedUtc, to the field-by-field Update,
        /// so the object wins only if its stamp is not lower than the stored row's.
        /// </summary>
        public static bool Update(JobInstance jobInstance, bool? isSyncedOverride)
        {
            return Update(jobInstance._GUID, jobInstance._RecordStatus, jobInstance._OwnerGUID, jobInstance._ContextGUID, jobInstance.localStart, jobInstance.localFinish, jobInstance.utcStart, jobInstance.utcFinish, jobInstance._jobName, jobInstance._JobCardPublicInfo, jobInstance._ModifiedUtc, isSyncedOverride);
        }

        /// <summary>
        /// Chooses the field-by-field Update or Insert depending on whether a row with _GUID
        /// exists. On the insert path the sync override is not used, and the row is stored as
        /// synced.
        /// </summary>
        public static bool InsertOrUpdate(
            string _GUID,
            Int64 _RecordStatus,
            string _OwnerGUID,

            string _ContextGUID,
            DateTime _LocalStart,
            DateTime _LocalFinish,
            DateTime _UtcStart,
            DateTime _UtcFinish,
            string _JobName,
            string _JobCardPublicInfo,

            Int64 _LastModifiedUtc,
            bool? _IsSyncedOverride)
        {
            var existing = Find.ByGUID(_GUID);
            if (existing != null)
            {
                Update(_GUID, _RecordStatus, _OwnerGUID, _ContextGUID, _LocalStart, _LocalFinish, _UtcStart, _UtcFinish, _JobName, _JobCardPublicInfo, _LastModifiedUtc, _IsSyncedOverride);
            }
            else
            {
                Insert(_GUID, _RecordStatus, _OwnerGUID, _ContextGUID, _LocalStart, _LocalFinish, _UtcStart, _UtcFinish, _JobName, _JobCardPublicInfo, _LastModifiedUtc);
            }
            return false;
        }

        /// <summary>
        /// Merges incoming values into the stored row, last stamp wins. If _LastModifiedUtc is
        /// lower than the stored stamp, nothing is written and true is returned; an equal or higher
        /// stamp overwrites. For example, with a stored stamp of 500, incoming 400 returns true
        /// with the row unchanged, while 500 or 600 replaces the fields. If no row exists, false is
        /// returned.
        /// </summary>
        public static bool Update(
            string _GUID,
            Int64 _RecordStatus,
            string _OwnerGUID,

            string _ContextGUID,
            DateTime _LocalStart,
            DateTime _LocalFinish,
            DateTime _UtcStart,
            DateTime _UtcFinish,
            string _jobName,
            string _JobCardPublicInfo,

            Int64 _LastModifiedUtc,
            bool? isSyncedOverride)
        {
            var existing = Find.ByGUID(_GUID);
            if (existing != null)
            {
                if (_LastModifiedUtc < existing._ModifiedUtc) return true;

                existing._RecordStatus = (short)_RecordStatus;
                existing._OwnerGUID = _OwnerGUID;

                existing._ContextGUID = _ContextGUID;
                existing._StartLocal = _LocalStart.Ticks;
                existing._StartUtc = _UtcStart.Ticks;
                existing._FinishLocal = _LocalFinish.Ticks;
                existing._FinishUtc = _UtcFinish.Ticks;

                // Keeps a null name as null and an empty one as empty; the empty case is refilled
                // from the parent context below.
                existing._jobName = _jobName != "" ? _jobName : "";

                // An empty string keeps the stored job card, while null replaces it with null.
                existing._JobCardPublicInfo = _JobCardPublicInfo != string.Empty ? _JobCardPublicInfo : existing._JobCardPublicInfo;

                //In the case where another device has updated the record somewhere else sometime after our update call to the server.
                //We don't want to say it's ok to not tell the server about this device's udpate.
                existing._IsSynced = !isSyncedOverride.HasValue ? false.ToString() : isSyncedOverride.ToString();

                // Without an override, the row has just been marked unsynced; with one, the
                // override's value is stored. The incoming stamp then becomes the stored stamp, so
                // a later call with a lower one is ignored.
                existing._ModifiedUtc = _LastModifiedUtc;

                if (existing._jobName == "") //If no value is provided, get it from the parent 
                    existing._jobName = JobContext.Find.JobName(_ContextGUID);

                // TableDataChanged is raised only when the database reports success.
                bool successful = DatabaseHelper.Update(existing);
                if (successful) OnTableDataChanged(null);
                return successful;
            }
            return false;
        }

        /// <summary>
        /// Object form of the upsert. Existing rows go through Update(jobInstance, ...) with its
        /// stamp check; new rows go through Insert(jobInstance), which keeps the object's own
        /// _IsSynced and ignores isSyncedOverride.
        /// </summary>
        public static bool InsertOrUpdate(JobInstance jobInstance, bool? isSyncedOverride = null)
        {
            var existing = Find.ByGUID(jobInstance._GUID);
            if (existing != null)
            {
                return Update(jobInstance, isSyncedOverride);
            }
            else
            {
                return Insert(jobInstance);
            }
        }

        /// <summary>
        /// Deletes every row one at a time, unsynced ones included, and returns true whatever the
        /// deletes report. No TableDataChanged is raised.
        /// </summary>
        public static bool PurgeAll()
        {
            var current = Find.All().ToList();
            foreach (var item in current)
            {
                DatabaseHelper.Delete(item);
            }
            return true;
        }

        /// <summary>
        /// Creates a new project-type JobContext and a first entry for it. The same new Guid
        /// becomes the context's _GUID and is passed to InsertEntry. The entry's finish times are
        /// one second before its start, the finish-before-start pattern this class treats as
        /// running. onSuccess receives that Guid; a failure calls onFailed with null rather than an
        /// exception.
        /// </summary>
        public static void AddNewTaskWithNewParentContext(Guid accountId, string taskName, string taskDescription, Guid userAuthorityId, DateTime localDeviceTime, DateTime localUtc, Action<Guid> onSuccess, Action<Exception> onFailed)
        {
            Guid newInstanceGuid = Guid.NewGuid();
            JobContext newContext = new JobContext();
            newContext._GUID = newInstanceGuid.ToString();
            newContext._AccountGuid = accountId.ToString();
            newContext._RecordStatus = (short)DatabaseHelper.Records.Status.pending;
            newContext._ContextType = (short)JobContext.JobCardType.Project;
            newContext._Reference = "";
            newContext._Name = taskName;
            newContext._Description = taskDescription;
            newContext._EnforceGps = "False";
            newContext._PromptJobCodes = "True";
            newContext._MeasureKpiData = "False";
            newContext._DefaultKpiGUID = Guid.Empty.ToString();
            newContext._DefaultKpiTargetScore = "0";
            newContext._DefaultKpiTargetTolerance = "0";
            newContext._RequestCompletedUnits = "False";
            newContext._StartQrl = "";
            newContext._StopQrl = "";
            newContext._ParentContextGUID = Guid.Empty.ToString();

            // && short-circuits, so InsertEntry is not tried when the context insert fails. If the
            // context inserts but the entry does not, the context row stays and onFailed is still
            // called.
            if (JobContext.Insert(newContext) && newContext.InsertEntry(newInstanceGuid, 0, userAuthorityId, localDeviceTime, localDeviceTime.AddSeconds(-1), localUtc, localUtc.AddSeconds(-1), newContext._Name))
            {
                onSuccess(newInstanceGuid);
                return;
            }
            onFailed(null);
        }

        /// <summary>
        /// Same fallback chain as jobName, but read-only: own name, then the parent context's name,
        /// then the literal "Unknown Job". Nothing is written back.
        /// </summary>
        public string contextName()
        {
            if (_jobName != null && _jobName.Length > 0)
            {
                return _jobName;
            }
            string jobName = JobContext.Find.JobName(_ContextGUID);
            if (jobName != null && jobName.Length > 0)
            {
                return jobName;
            }
            return "Unknown Job";
        }

        /// <summary>
        /// Query helpers. The running-job filters use _FinishLocal &lt; _StartLocal, so a row whose
        /// local finish equals its start counts as neither running nor, in Clean, finished.
        /// </summary>
        public class Find
        {
            public static List<JobInstance> All()
            {
                return DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance");
            }
            /// <summary>
            /// Rows with status 0, finished or not.
            /// </summary>
            public static List<JobInstance> AllAvailable()
            {
                return DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance WHERE _RecordStatus=0");
            }
            /// <summary>
            /// Matches the exact text "False" written by bool.ToString(); a row with a null or
            /// other value is never returned.
            /// </summary>
            public static List<JobInstance> AllWaitingSync()
            {
                return DatabaseHelper.Query<JobInstance>($"SELECT * FROM JobInstance WHERE _IsSynced='{false.ToString()}'");
            }
            /// <summary>
            /// Orders by UTC start, loads every unsynced row, then Take trims the list in memory.
            /// For example, pageSize 50 with 120 rows waiting returns the 50 earliest.
            /// </summary>
            public static List<JobInstance> AllWaitingSync(long pageSize)
            {
                return DatabaseHelper.Query<JobInstance>($"SELECT * FROM JobInstance WHERE _IsSynced='{false.ToString()}' ORDER BY _StartUtc").Take((int)pageSize).ToList();
            }
            /// <summary>
            /// Running, active rows owned by the given authority id string.
            /// </summary>
            public static List<JobInstance> AllLocalRunningJobs(string userAuthority)
            {
                return DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance WHERE _OwnerGUID=? AND _FinishLocal < _StartLocal AND _RecordStatus=0", userAuthority).ToList();
            }

            /// <summary>
            /// Same filter as AllLocalRunningJobs with LIMIT 1, so at most one row is loaded to
            /// answer the check.
            /// </summary>
            public static bool OneOrMoreAvailable(string userAuthority)
            {
                return DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance WHERE _OwnerGUID=? AND _FinishLocal < _StartLocal AND _RecordStatus=0 LIMIT 1", userAuthority).ToList().Count > 0;
            }

            /// <summary>
            /// Counts in SQL instead of loading rows; same filter as AllLocalRunningJobs.
            /// </summary>
            public static int CountAllLocalRunningJobs(string userAuthority)
            {
                return DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM JobInstance WHERE _RecordStatus = 0 AND _FinishLocal < _StartLocal AND _OwnerGUID = ?", userAuthority);
            }

            /// <summary>
            /// Returns the first match or null; if GUIDs are duplicated, the database decides which
            /// row comes first.
            /// </summary>
            public static JobInstance ByGUID(string _Guid)
            {
                var items = DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance WHERE _GUID=?", _Guid);
                return items != null && items.Count > 0 ? items[0] : null;
            }

            public static List<JobInstance> ByContextGUID(string _contextGUID)
            {
                return DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance WHERE _RecordStatus=0 AND _FinishLocal < _StartLocal AND _ContextGUID=?", _contextGUID).ToList();
            }

            /// <summary>
            /// Running rows for a context regardless of _RecordStatus, deleted ones included.
            /// </summary>
            public static List<JobInstance> ByContextGUIDAnyStatus(string _contextGUID)
            {
                return DatabaseHelper.Query<JobInstance>("SELECT * FROM JobInstance WHERE _FinishLocal < _StartLocal AND _ContextGUID=?", _contextGUID).ToList();
            }
        }

        #region Web Service Sync

        /// <summary>
        /// Timestamps of recent SyncJobInstancesUp calls, shared by every caller in the process.
        /// Together with the two values below, they cap how often the method schedules itself
        /// again.
        /// </summary>
        static List<DateTime> SyncUpAttempts = new List<DateTime>();
        static TimeSpan SyncUpAttemptsResetPeriod = new TimeSpan(0, 15, 0);
        /// <summary>
        /// Recursion continues only while the window holds at most this many attempts, so the call
        /// that makes 16 attempts within 15 minutes schedules no further call.
        /// </summary>
        static int SyncUpMaxIterationsUntilReset = 15;

        /// <summary>
        /// Attempts to sync all of the clocking events up. If clocking events are found to exist, it will call itself recursively until no results are returned or thredCap iterations have occurred. Iterations are reset after 15 minutes - but only if it needs to sync and it doesn't succeed. 
        /// </summary>
        public static bool SyncJobInstancesUp(long serverUtcOffsetInTicks, Func<Guid, List<JobinstancePublicInfo>, bool, TimeSpan, bool> sendJobInstancesToWebService, Guid apiAuthenticationKey, long pageSize, bool spawnNewThreading, TimeSpan connectionTimeout)
        {
            // Sends one page of the earliest unsynced rows. Only when the web service call returns
            // true are those rows re-read and set to "True". They are written with
            // DatabaseHelper.Update directly, so _ModifiedUtc stays the same and no
            // TableDataChanged fires. A false return or any exception sets success to false.
            bool success = true;
            try
            {
                var results = JobInstance.Find.AllWaitingSync(pageSize);
                if (results != null && results.Count > 0)
                {
                    if (sendJobInstancesToWebService(apiAuthenticationKey, results.ToPublicInfoList(), true, connectionTimeout))
                    {
                        foreach (var item in results.ToList())
                        {
                            var stored = JobInstance.Find.ByGUID(item._GUID);
                            if (stored != null)
                            {
                                stored._IsSynced = true.ToString();
                                DatabaseHelper.Update(stored);
                            }
                        }
                    }
                    else success = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex, false);
                success = false;
            }
            // Every call is recorded, whether it succeeded or not, before old entries are pruned,
            // so failed calls also count toward the cap.
            SyncUpAttempts.Add(DateTime.UtcNow);
            //Remove all attempts that are too old to be considered
            SyncUpAttempts.RemoveAll(item => item < DateTime.UtcNow.Add(-SyncUpAttemptsResetPeriod));

            // The next page is scheduled only when this page succeeded, rows are still waiting and
            // the cap is not reached. The return value describes this page alone, not the later
            // calls run through ExecutionHelpers.DoWork.
            if (success && JobInstance.Find.AllWaitingSync().Count() > 0 && SyncUpAttempts.Count <= SyncUpMaxIterationsUntilReset)
            {
                ExecutionHelpers.DoWork(spawnNewThreading, () =>
                {
                    SyncJobInstancesUp(serverUtcOffsetInTicks, sendJobInstancesToWebService, apiAuthenticationKey, pageSize, spawnNewThreading, connectionTimeout);
                });
            }

            return success;
        }

        /// <summary>
        /// Merges a server download. Each record goes through InsertOrUpdate with the override
        /// true, so a row that already exists passes the stamp check and is marked synced when
        /// written. A null response returns at once.
        /// </summary>
        public static void ProcessApiGetResponse(JobInstancesResponse response, Action<Exception> onErrorCallback)
        {
            if (response == null) return;

            if (response != null)
            {

                AppSharedProperties.Sync.SyncProperties.Set.ConsoleOutput("Getting works");

                try
                {
                    //Parse results
                    var jobsToDownload = response?.JobInstances();

                    if (jobsToDownload != null)
                    {
                        foreach (var record in jobsToDownload.ToList())
                        {
                            InsertOrUpdate(record, true);
                        }
                    }

                    // Reached only if every record was processed without throwing. On an
                    // exception, the callback receives it and the sync-down marker stays where it
                    // was.
                    SetLastSyncDown(response.header.MostRecentResultModifiedUtc);
                }
                catch (Exception ex)
                {
                    onErrorCallback(ex);
                }

                // Clean(false) runs on a new thread after every non-null response, whether
                // processing failed or not, and removes synced rows that are finished or deleted.
                new Thread(() =>
                {
                    Clean(false);
                }).Start();
            }
        }
        #endregion

        [Obsolete]
        public void updateHelpers(DateTime atLocalTime, Guid userAuthority)
        {
        }
        /// <summary>
        /// Live lookup, through Employee.Find, of the employees clocked in on this job at the given
        /// time; unlike the cached count below, it reads current data.
        /// </summary>
        public List<Employee> employeesWorkingOnThisJobLocally(DateTime atLocalTime, Guid userAuthority)
        {
            return Employee.Find.AllClockedInLocallyByAuthority(atLocalTime, userAuthority.ToString(), _GUID);
        }
        /// <summary>
        /// Returns the stored _employeesWorking value; nothing in this class writes it.
        /// </summary>
        public short employeesWorkingOnThisJobCachedCount()
        {
            return _employeesWorking;
        }
        public JobContext jobContext()
        {
            return JobContext.Find.ByGUID(_ContextGUID);
        }

        /// <summary>
        /// Marks the job running again by setting both finish times one tick before the start and
        /// the status to 0, then saves this object directly. _IsSynced and _ModifiedUtc are left as
        /// they are, and TableDataChanged is not raised.
        /// </summary>
        public void ReOpen()
        {
            _FinishUtc = _StartUtc - 1; //TicksPerSecond is 10,000,000 so we need to use the smallest number of ticks we can.
            _FinishLocal = _StartLocal - 1;
            _RecordStatus = 0;
            DatabaseHelper.Update(this);
        }
        /// <summary>
        /// This attempts to finish the job for all employees recorded to be working on xyz job.
        /// It is only my job to finish the job for myself. Finishing the job for others in the group should
        /// be carried out by the functioning that also deals with the kpis for the other muggets
        /// </summary>
        public List<Employee> FinishJobInstance(Action<Action> mainUiThread, Context activityContext, DateTime localFinishTime, DateTime utcFinishTime, Guid userAuthority, bool accountEnforceGps, bool userEnforceGps, long serverUtcOffsetInTicks)
        {
            // Works on a fresh copy of the stored row, which must exist because it is used without
            // a null check; this object's fields are not changed. Employees are found at the
            // finish time and passed to UnassignEmployees. The row is then either marked deleted,
            // or marked unsynced and pushed to the server, before it is saved.
            var ji = JobInstance.Find.ByGUID(_GUID);
            ji._FinishLocal = localFinishTime.Ticks;
            ji._FinishUtc = utcFinishTime.Ticks;
            var employees = ji.employeesWorkingOnThisJobLocally(localFinishTime, userAuthority);
            if (employees == null) return new List<Employee>();
            List<Employee> usersUnassigned = UnassignEmployees(mainUiThread, activityContext, employees, localFinishTime, utcFinishTime, userAuthority, accountEnforceGps, userEnforceGps, serverUtcOffsetInTicks);

            //Get job context & job card info before we alter this JobInstance
            bool incentiviseContext = ji.jobContext()?._ContextType == (short)JobContext.JobCardType.Project || ji.jobCard?.JobJobCardType == JobCardType.StaticContext;
            bool includeJobInstance = !incentiviseContext;

            if (!includeJobInstance)
            {
                ji._RecordStatus = Convert.ToInt16(DatabaseHelper.Records.Status.deleted);
            }
            else
            {
                // Other jobs are flagged unsynced and sent at once on a background thread with a
                // 15-second timeout. The result of that send is ignored, so the row stays unsynced
                // until SyncJobInstancesUp succeeds.
                ji._IsSynced = false.ToString();

                //The one thing we don't want to do is screw with the timeing of downloading timesheets from the database.
                new Thread(() =>
                {
                    ServerSync.Insert.JobInstance(ApplicationPreferences.AuthenticationKey, ji.ToPublicInfo(), true, TimeSpan.FromSeconds(15));
                }).Start();
            }

            // Saved without raising TableDataChanged and without changing _ModifiedUtc.
            DatabaseHelper.Update(ji);
            return usersUnassigned;
        }

        /// <summary>
        /// For each employee still stored: if units are requested, the employee is added to the
        /// result and clocked out, and every stored employee is then clocked in. Employees no
        /// longer stored are skipped. Only the employees clocked out here are returned. A null list
        /// throws ArgumentNullException.
        /// </summary>
        public List<Employee> UnassignEmployees(Action<Action> mainUiThread, Context activityContext, List<Employee> employees, DateTime localFinishTime, DateTime utcFinishTime, Guid userAuthority, bool accountEnforceGps, bool userEnforceGps, long serverUtcOffsetInTicks)
        {
            if (employees == null)
            {
                throw new ArgumentNullException("List<Employee> employees cannot be null.");
            }
            List<Employee> incentivisedEmployees = new List<Employee>();
            foreach (var employee in employees.ToList())
            {
                Employee storedEmployee = Employee.Find.ByGUID(employee._GUID);
                if (storedEmployee != null)
                {
                    // && binds tighter than ||, so this reads as (context present and
                    // RequestCompletedUnits) or (card present and GetUnits). jobContext() runs a
                    // database query on each call, twice per employee here.
                    if (jobContext() != null && jobContext().RequestCompletedUnits || jobCard != null && jobCard.GetUnits)
                    {
                        incentivisedEmployees.Add(storedEmployee);
                        storedEmployee.ClockEmployeeInOrOut(mainUiThread, activityContext, Guid.Empty, Guid.Empty, ClockEntry.ClockAction.Out);
                    }
                    storedEmployee.ClockEmployeeInOrOut(mainUiThread, activityContext, Guid.Empty, Guid.Empty, ClockEntry.ClockAction.In);
                }
            }
            return incentivisedEmployees;
        }

        /// <summary>
        /// Reads the marker stored under "LastSync-JobInstances" as invariant-culture text. If the
        /// key is missing or the text does not parse, the result is the fixed DateTime built in the
        /// method. The default handed to GetValue is formatted in the current culture; if the
        /// invariant parse rejects it, the catch returns the same fallback.
        /// </summary>
        public static DateTime GetLastSyncDown()
        {
            DateTime value;
            try
            {
                string SharedPropertyName = "LastSync-JobInstances";
                value = new DateTime(2000, 1, 1, 0, 0, 0);
                value = Convert.ToDateTime(SharedProperty.GetValue(SharedPropertyName, value.ToString()), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                value = new DateTime(2000, 1, 1, 0, 0, 0);
            }

            return value;
        }

        /// <summary>
        /// Writes invariant-culture text so GetLastSyncDown can parse it on any device culture;
        /// that format keeps whole seconds and drops fractions.
        /// </summary>
        public static void SetLastSyncDown(DateTime value)
        {
            string SharedPropertyName = "LastSync-JobInstances";
            SharedProperty.Set(SharedPropertyName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns one second before the UTC start of the earliest unsynced row, as found by
        /// AllWaitingSync(1). When nothing is waiting, it returns the current UTC time passed
        /// through alignWithServerUtc.
        /// </summary>
        public static DateTime GetLastSyncUp()
        {
            //Allows us to know if there is unsaved data that needs to be synced upwards
            var earliestUnSyncedStartDate = JobInstance.Find.AllWaitingSync(1).FirstOrDefault();
            if (earliestUnSyncedStartDate != null)
            {
                return earliestUnSyncedStartDate.utcStart.AddSeconds(-1);
            }
            //Otherwise set the point in time we will try to sync the new changes up to back to "now" as all of the database is synced up as of right now.
            return DateTime.UtcNow.alignWithServerUtc();
        }
        /// <summary>
        /// Returns the earlier of the two markers; for example, a sync-down marker of 09:00 and a
        /// sync-up marker of 08:30 give 08:30.
        /// </summary>
        public static DateTime LastFullSync()
        {
            DateTime _DownSynced = GetLastSyncDown();
            DateTime _UpSynced = GetLastSyncUp();
            if (_DownSynced < _UpSynced)
            {
                return _DownSynced;
            }
            else
            {
                return _UpSynced;
            }
        }

        /// <summary>
        /// Returns false only when an exception stops the scan, and rows deleted before that point
        /// stay deleted. A row whose _IsSynced text bool.Parse rejects throws and ends the scan.
        /// </summary>
        public static bool Clean(bool includeUnfinishedInDeletion)
        {
            try
            {
                var results = JobInstance.Find.All();
                if (results != null)
                {
                    if (results.Count > 0)
                    {
                        foreach (var item in results.ToList())
                        {
                            // A row qualifies when it is finished, is deleted, or when
                            // unfinished rows are included as well. Even then, it is deleted only
                            // after it has been synced, so unsent work is never removed here.
                            if (item.localFinish > item.localStart //If the item has been marked as finished
                                || item._RecordStatus == (short)DatabaseHelper.Records.Status.deleted //If the item has been deleted
                                || includeUnfinishedInDeletion) //And we are flagging to delete unfinished jobs too
                            {
                                //we are ok to delete it, if it has already been synced to the server
                                var stored = JobInstance.Find.ByGUID(item._GUID);
                                if (stored != null && stored.isSynced)
                                {
                                    //It's already been synced to the server.
                                    //We no longer need it here
                                    DatabaseHelper.Delete(stored);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception x)
            {
                ErrorLogging.SendError(x, false);
                return false;
            }
        }
    }

    /// <summary>
    /// Key/value table used for markers such as the sync-down time. Values are looked up by _Key,
    /// while the table itself is keyed by the auto-incremented _ID.
    /// </summary>
    public class SharedProperty : TableBase
    {
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int _ID { get; set; }
        public string _Key { get; set; }
        public string _Value { get; set; }

        /// <summary>
        /// Inserts when Get finds no row for the key; otherwise it updates by primary key, so the
        /// object passed must carry the stored row's _ID for the update to reach that row. Neither
        /// branch raises TableDataChanged; Set looks the row up itself instead.
        /// </summary>
        public static bool InsertOrUpdate(SharedProperty _sharedProperty)
        {
            if (Get(_sharedProperty._Key) == null)
                return DatabaseHelper.Insert(_sharedProperty);
            return DatabaseHelper.Update(_sharedProperty);
        }
        /// <summary>
        /// Any query exception is swallowed and reported as null, the same as a missing key, so Set
        /// then attempts an insert.
        /// </summary>
        public static SharedProperty Get(string _key)
        {
            try
            {
                var property = DatabaseHelper.Query<SharedProperty>("SELECT * FROM SharedProperty WHERE _Key=?", _key);
                return property != null && property.Count > 0 ? property[0] : null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// A stored row wins even when its _Value is null; the default is used only when no row is
        /// found.
        /// </summary>
        public static string GetValue(string _key, string _defaultIfNull)
        {
            var sharedProperty = Get(_key);
            return sharedProperty == null ? _defaultIfNull : sharedProperty._Value;
        }
        /// <summary>
        /// Updates the row found for the key in place, or inserts a new one; TableDataChanged fires
        /// only after a successful write.
        /// </summary>
        public static void Set(string _key, string _value)
        {
            var sharedProperty = SharedProperty.Get(_key);
            if (sharedProperty == null)
            {
                if (DatabaseHelper.Insert(new SharedProperty
                {
                    _Key = _key,
                    _Value = _value
                }))
                {
                    OnTableDataChanged(null);
                }
            }
            else
            {
                sharedProperty._Key = _key;
                sharedProperty._Value = _value;
                if (DatabaseHelper.Update(sharedProperty))
                {
                    OnTableDataChanged(null);
                }
            }
        }
    }

    /// <summary>
    /// Shared base for the tables. TableDataChanged is a single static event for every subclass, so
    /// a handler cannot tell which table changed: the sender is null and, by default, so are the
    /// event args.
    /// </summary>
    public class TableBase
    {
        public static event EventHandler TableDataChanged;

        protected static void OnTableDataChanged(EventArgs e = null)
        {
            // Each notification starts a new thread, so handlers run off the caller's thread and
            // may overlap; the call returns before they finish.
            new Thread(() =>
            {
                TableDataChanged?.Invoke(null, e);
            }).Start();
        }
    }

    /// <summary>
    /// Log of device events, kept locally with a sync flag and sent to the server both at once and
    /// by Sync.
    /// </summary>
    public class DeviceAction : TableBase
    {
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int _ID { get; set; }
        public string _GUID { get; set; }
        public string _IsSynced { get; set; }
        public string _Action { get; set; }
        public string _DeviceId { get; set; }
        /// <summary>
        /// Both times are DateTime ticks: the UTC one taken from DateTime.UtcNow, the local one as
        /// the caller supplied it.
        /// </summary>
        public long _DateTimeUtc { get; set; }
        public long _DateTimeLocal { get; set; }

        /// <summary>
        /// Read-only parse of the stored text; throws on null or on text that is not a bool.
        /// </summary>
        public bool isSynced { get { return bool.Parse(_IsSynced); } }

        public DateTime UtcTime { get { return new DateTime(_DateTimeUtc); } }
        public DateTime LocalTime { get { return new DateTime(_DateTimeLocal); } }

        public static class Find
        {
            public static DeviceAction ByGUID(string _Guid)
            {
                var items = DatabaseHelper.Query<DeviceAction>("SELECT * FROM DeviceAction WHERE _GUID=?", _Guid);
                return items != null && items.Count > 0 ? items[0] : null;
            }
            public static List<DeviceAction> All()
            {
                return DatabaseHelper.Query<DeviceAction>("SELECT * FROM DeviceAction");
            }
            public static List<DeviceAction> AllWaitingSync()
            {
                return DatabaseHelper.Query<DeviceAction>("SELECT * FROM DeviceAction WHERE _IsSynced='" + false.ToString() + "'");
            }
            /// <summary>
            /// Counts rows with the given action whose UTC ticks are at or after now minus _Within;
            /// for example, a ten-minute span counts the events logged in the last ten minutes. All
            /// matching rows are loaded just to count them.
            /// </summary>
            public static int CountByMessageIdWithinTimespan(string _Message, TimeSpan _Within)
            {
                var actions = DatabaseHelper.Query<DeviceAction>("SELECT * FROM DeviceAction WHERE _Action=? AND _DateTimeUtc >=?", _Message, (DateTime.UtcNow - _Within).Ticks);
                return actions.Count;
            }
        }

        /// <summary>
        /// Maps the enum to its action name. A value not listed in the switch leaves the name
        /// empty, and the event is still recorded. The local time comes from
        /// AccountSettings.AccountDateTime.
        /// </summary>
        public static void Notify(DeviceActionMessageType actionType, TimeSpan connectionTimeout)
        {
            string actionName = "";

            switch (actionType)
            {
                case DeviceActionMessageType.AIRPLANE_MODE_CHANGED: actionName = "AIRPLANE_MODE_CHANGED"; break;
                case DeviceActionMessageType.BATTERY_LOW: actionName = "BATTERY_LOW"; break;
                case DeviceActionMessageType.DEVICE_SHUT_DOWN_PERFORMED: actionName = "DEVICE_SHUT_DOWN_PERFORMED"; break;
                case DeviceActionMessageType.DEVICE_STORAGE_LOW: actionName = "DEVICE_STORAGE_LOW"; break;
                case DeviceActionMessageType.POWER_BUTTON_LONG_PRESS: actionName = "POWER_BUTTON_LONG_PRESS"; break;
                case DeviceActionMessageType.POWER_CONNECTED: actionName = "POWER_CONNECTED"; break;
                case DeviceActionMessageType.POWER_DISCONNECTED: actionName = "POWER_DISCONNECTED"; break;
                case DeviceActionMessageType.SCREEN_TURNED_OFF: actionName = "SCREEN_TURNED_OFF"; break;
                case DeviceActionMessageType.DEVICE_BOOT_COMPLETED: actionName = "DEVICE_BOOT_COMPLETED"; break;
            }
            Notify(actionName, ApplicationPreferences.DeviceUniqueID.ToString(), AccountSettings.AccountDateTime, connectionTimeout);
        }

        /// <summary>
        /// Records the event as unsynced, raises TableDataChanged if the insert worked, and tries
        /// an immediate upload on a new thread even when the insert failed. That upload never
        /// changes _IsSynced, so the row stays "False" and Sync still picks it up.
        /// </summary>
        public static void Notify(string _action, string _deviceId, DateTime _localTime, TimeSpan _connectionTimeout)
        {
            DeviceAction action = new DeviceAction();
            action._GUID = Guid.NewGuid().ToString();
            action._IsSynced = false.ToString();
            action._Action = _action;
            action._DeviceId = _deviceId;
            action._DateTimeUtc = DateTime.UtcNow.Ticks;
            action._DateTimeLocal = _localTime.Ticks;

            if (DatabaseHelper.Insert(action))
            {
                OnTableDataChanged(null);
            }

            //The one thing we don't want to do is screw with the timeing of downloading timesheets from the database.
            new Thread(() =>
            {
                ServerSync.Insert.DeviceBroadcastMessage(ApplicationPreferences.AuthenticationKey, action, false, _connectionTimeout);
            }).Start();
        }

        /// <summary>
        /// Uploads unsynced rows one at a time. A row is set to "True" only after its own send
        /// returns true, and a failed send leaves the row for the next call. Always returns true,
        /// and the updates raise no TableDataChanged.
        /// </summary>
        public static bool Sync(TimeSpan connectionTimeout)
        {
            var results = DeviceAction.Find.AllWaitingSync();
            if (results != null)
            {
                //If we find any records needing sync
                foreach (var item in results.ToList())
                {
                    if (item.isSynced == false)
                    {
                        if (ServerSync.Insert.DeviceBroadcastMessage(ApplicationPreferences.AuthenticationKey, item, false, connectionTimeout))
                        {
                            var stored = DeviceAction.Find.ByGUID(item._GUID);
                            if (stored != null)
                            {
                                stored._IsSynced = true.ToString();
                                DatabaseHelper.Update(stored);
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}
