/*
 * Stores job cards, each a project or a task, in a local SQLite table and keeps them in step with
 * a server in both directions. Rows whose record status is 20 are the ones SyncJobCardsUp uploads
 * a page at a time; sent rows are set to 0, the method repeats itself while pending rows remain
 * under a 15-minute attempt cap, and it records the up-sync time once none remain.
 * ProcessApiGetResponse applies downloaded cards through InsertOrUpdate and stores the server's
 * most recent modified time. ScanStart opens a JobInstance for a card: a project reuses or reopens
 * a single instance, while a task gets a new instance on every scan that is also pushed to the
 * server on a background thread. Last-sync times persist in SharedProperty as invariant-culture
 * strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using com.mobile.api;
using BralaVel.secure.bralavel.com.v2;
using com.bralavel.mobile.shared.AppSharedProperties;
using com.bralavel.mobile.shared.AppSharedProperties.Sync;
namespace com.bralavel.mobile.shared.DataClasses
{
    public class JobContext : TableBase
    {
        #region Enums
        /// <summary>
        /// Project is 0 and Task is 1; ScanStart compares _ContextType against these values.
        /// </summary>
        [Serializable]
        public enum JobCardType
        {
            Project,
            Task
        }
        #endregion

        #region SqlLiteAttributes
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _ID { get; set; }
        public string _GUID { get; set; }
        public string _AccountGuid { get; set; }
        /// <summary>
        /// AllAvailable selects rows with 0 and AllPending rows with 20; SyncJobCardsUp resets
        /// uploaded rows to 0.
        /// </summary>
        public Int16 _RecordStatus { get; set; }
        public Int16 _ContextType { get; set; }
        public string _Reference { get; set; }
        public string _Name { get; set; }
        public string _Description { get; set; }
        /// <summary>
        /// String-held booleans: _PromptJobCodes must equal "True" exactly for
        /// activityCodesAvailable, while _RequestCompletedUnits goes through Boolean.Parse.
        /// </summary>
        public string _EnforceGps { get; set; }
        public string _PromptJobCodes { get; set; } //bool
        public string _MeasureKpiData { get; set; }
        public string _DefaultKpiGUID { get; set; }
        public string _DefaultKpiTargetScore { get; set; }
        public string _DefaultKpiTargetTolerance { get; set; }
        public string _RequestCompletedUnits { get; set; } //Bool
        public string _StartQrl { get; set; }
        public string _StopQrl { get; set; }
        /// <summary>
        /// Links cards into a chain that activityCodesAvailable walks upward; null or an unknown
        /// GUID ends the chain.
        /// </summary>
        public string _ParentContextGUID { get; set; }
        #endregion

        #region Properties / Class Mapping
        public Guid GUID
        {
            get 
            {
                // A null or malformed _GUID is reported through ErrorLogging and Guid.Empty is
                // returned instead of throwing.
                try
                {
                    return new Guid(_GUID);
                }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.JobContext", "_GUID", _GUID);
                    return Guid.Empty;
                }
            }
        }
        #endregion

        #region DataAccess

        /// <summary>
        /// Kept separately from HashTagEntry's list, with the same 15-minute window and cap of 15.
        /// </summary>
        private static List<DateTime> SyncUpAttempts = new List<DateTime>();
        private static TimeSpan SyncUpAttemptsResetPeriod = new TimeSpan(0, 15, 0);
        private static int SyncUpMaxIterationsUntilReset = 15;

        /// <summary>
        /// Same duplicate check as the field-by-field Insert: an existing GUID returns false with
        /// no write.
        /// </summary>
        public static bool Insert(JobContext _context)
        {
            if (JobContext.Find.ByGUID(_context._GUID) == null)
            {
                var result = DatabaseHelper.Insert(_context);
                if (result == true)
                {
                    OnTableDataChanged(null);
                }
                return result;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Goes through the field-by-field Update, which returns false if no stored row has this
        /// GUID and otherwise copies every field except _ID.
        /// </summary>
        public static bool Update(JobContext jobContext)
        {
            // The Int16 fields widen to the Int64 parameters of the field-by-field overload, which
            // narrows them back.
            return Update(jobContext._GUID, jobContext._AccountGuid, jobContext._RecordStatus, jobContext._ContextType, jobContext._Reference, jobContext._Name, jobContext._Description, jobContext._EnforceGps, jobContext._PromptJobCodes, jobContext._MeasureKpiData, jobContext._DefaultKpiGUID, jobContext._DefaultKpiTargetScore, jobContext._DefaultKpiTargetTolerance, jobContext._RequestCompletedUnits, jobContext._StartQrl, jobContext._StopQrl, jobContext._ParentContextGUID);
        }

        /// <summary>
        /// The Int16 casts wrap in the default unchecked context if a record status or context type
        /// lies outside the Int16 range.
        /// </summary>
        public static Boolean Insert(String _GUID, String _AccountGUID, Int64 _RecordStatus,
            Int64 _ContextType, String _Reference, String _Name, String _Description, String _EnforceGps,
            String _PromptActivityCodes, String _MeasureKpiData, String _DefaultKpiGUID, String _DefaultKpiTargetScore, String _DefaultKpiTargetTolerance, String _RequestCompletedUnits,
            String _StartQrl, String _StopQrl, String _ParentContextGUID)
        {
            if (JobContext.Find.ByGUID(_GUID) == null)
            {
                var result = DatabaseHelper.Insert(new JobContext()
                {
                    _GUID = _GUID,
                    _AccountGuid = _AccountGUID,
                    _RecordStatus = (Int16)_RecordStatus,
                    _ContextType = (Int16)_ContextType,
                    _Reference = _Reference,
                    _Name = _Name,
                    _Description = _Description,
                    _EnforceGps = _EnforceGps,
                    _PromptJobCodes = _PromptActivityCodes,
                    _MeasureKpiData = _MeasureKpiData,
                    _DefaultKpiGUID = _DefaultKpiGUID,
                    _DefaultKpiTargetScore = _DefaultKpiTargetScore,
                    _DefaultKpiTargetTolerance = _DefaultKpiTargetTolerance,
                    _RequestCompletedUnits = _RequestCompletedUnits,
                    _StartQrl = _StartQrl,
                    _StopQrl = _StopQrl,
                    _ParentContextGUID = _ParentContextGUID
                });
                if (result == true)
                {
                    OnTableDataChanged(null);
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Creates a JobInstance linked to this card by _ContextGUID, stored with record status 0
        /// and unsynced, and embeds a JSON snapshot of the card's public info so the instance
        /// carries the card's details.
        /// </summary>
        internal bool InsertEntry(Guid _GUID, Int64 _RecordStatus, Guid _OwnerGUID, DateTime _LocalStart, DateTime _LocalFinish, DateTime _UtcStart, DateTime _UtcFinish, string _JobName)
        {
            var result = DatabaseHelper.Insert(new JobInstance
            {
                _GUID = _GUID.ToString(),
                _RecordStatus = 0,
                _IsSynced = false.ToString(),
                _OwnerGUID = _OwnerGUID.ToString(),
                _ContextGUID = this._GUID,
                _StartLocal = _LocalStart.Ticks,
                _StartUtc = _UtcStart.Ticks,
                _FinishLocal = _LocalFinish.Ticks,
                _FinishUtc = _UtcFinish.Ticks,
                _jobName = _JobName,
                _JobCardPublicInfo = JsonConvert.SerializeObject(this.ToPublicInfo())
            });

            if (result == true)
            {
                OnTableDataChanged(null);
            }
            return result;
        }

        /// <summary>
        /// Chooses by a GUID lookup; the Update branch looks the row up again before changing it.
        /// </summary>
        public static bool InsertOrUpdate(JobContext jobContext)
        {
            if (JobContext.Find.ByGUID(jobContext._GUID) == null)
            {
                return Insert(jobContext);
            }
            else
            {
                return Update(jobContext);
            }
        }

        public static bool InsertOrUpdate(String _GUID, String _AccountGUID, Int64 _RecordStatus,
            Int64 _ContextType, String _Reference, String _Name, String _Description, String _EnforceGps,
            String _PromptActivityCodes, String _MeasureKpiData, String _DefaultKpiGUID, String _DefaultKpiTargetScore, String _DefaultKpiTargetTolerance, String _RequestCompletedUnits,
            String _StartQrl, String _StopQrl, String _ParentContextGUID)
        {
            if (JobContext.Find.ByGUID(_GUID) == null)
            {
                return Insert(_GUID, _AccountGUID, _RecordStatus, _ContextType, _Reference, _Name, _Description, _EnforceGps, _PromptActivityCodes, _MeasureKpiData, _DefaultKpiGUID, _DefaultKpiTargetScore, _DefaultKpiTargetTolerance, _RequestCompletedUnits, _StartQrl, _StopQrl, _ParentContextGUID);
            }
            else
            {
                return Update(_GUID, _AccountGUID, _RecordStatus, _ContextType, _Reference, _Name, _Description, _EnforceGps, _PromptActivityCodes, _MeasureKpiData, _DefaultKpiGUID, _DefaultKpiTargetScore, _DefaultKpiTargetTolerance, _RequestCompletedUnits, _StartQrl, _StopQrl, _ParentContextGUID);
            }
        }

        /// <summary>
        /// After a successful update, every JobInstance of this card, of any status, is given the
        /// new name so a rename shows in existing entries; OnTableDataChanged fires once after all
        /// of them.
        /// </summary>
        public static Boolean Update(String _GUID, String _AccountGUID, Int64 _RecordStatus,
            Int64 _ContextType, String _Reference, String _Name, String _Description, String _EnforceGps,
            String _PromptActivityCodes, String _MeasureKpiData, String _DefaultKpiGUID, String _DefaultKpiTargetScore, String _DefaultKpiTargetTolerance, String _RequestCompletedUnits,
            String _StartQrl, String _StopQrl, String _ParentContextGUID)
        {
            var context = JobContext.Find.ByGUID(_GUID);
            if (context != null)
            {
                context._AccountGuid = _AccountGUID;
                context._RecordStatus = (Int16)_RecordStatus;
                context._ContextType = (Int16)_ContextType;
                context._Reference = _Reference;
                context._Name = _Name;
                context._Description = _Description;
                context._EnforceGps = _EnforceGps;
                context._PromptJobCodes = _PromptActivityCodes;
                context._MeasureKpiData = _MeasureKpiData;
                context._DefaultKpiGUID = _DefaultKpiGUID;
                context._DefaultKpiTargetScore = _DefaultKpiTargetScore;
                context._DefaultKpiTargetTolerance = _DefaultKpiTargetTolerance;
                context._RequestCompletedUnits = _RequestCompletedUnits;
                context._StartQrl = _StartQrl;
                context._StopQrl = _StopQrl;
                context._ParentContextGUID = _ParentContextGUID;
                var result = DatabaseHelper.Update(context);
                if (result == true)
                {
                    var entries = JobInstance.Find.ByContextGUIDAnyStatus(_GUID);
                    if (entries != null)
                    {
                        foreach (var entry in entries)
                        {
                            entry._jobName = context._Name;
                            DatabaseHelper.Update(entry);
                        }
                    }
                    OnTableDataChanged(null);
                }
                return result;
            }
            return false;

        }

        /// <summary>
        /// Unlike the hashtag sync there is no age or GPS filter: the whole page is sent. Returns
        /// false when the send reports failure or anything throws, true otherwise, including when
        /// nothing is pending.
        /// </summary>
        public static bool SyncJobCardsUp(long serverUtcOffsetInTicks, Func<Guid, System.Collections.Generic.List<JobcardPublicInfo>, bool, TimeSpan, bool> sendJobCardsToWebService, Guid apiAuthenticationKey, long pageSize, bool spawnNewThreading, TimeSpan connectionTimeout)
        {
            bool sent = true;

            try
            {
                List<JobContext> list = JobContext.Find.AllPending(pageSize);
                if (list != null && list.Count > 0)
                {
                    bool sendSuccessful = sendJobCardsToWebService(apiAuthenticationKey, list.ToPublicInfoList(), true, connectionTimeout);

                    if (sendSuccessful)
                    {
                        foreach (var item in list.ToList())
                        {
                            // Setting 0 removes the row from AllPending, so the next chained run
                            // fetches a different page.
                            item._RecordStatus = 0;
                            DatabaseHelper.Update(item);
                        }
                    }
                    else
                    {
                        sent = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex, false);
                sent = false;
            }

            SyncUpAttempts.Add(DateTime.UtcNow);
            SyncUpAttempts.RemoveAll(item => item < DateTime.UtcNow.Add(-SyncUpAttemptsResetPeriod));

            if (sent == true)
            {
                // Same cap as the hashtag sync: a run that sees 15 recorded attempts chains once
                // more, the next one sees 16 and stops.
                if (JobContext.Find.AllPending().Count() > 0 && SyncUpAttempts.Count <= SyncUpMaxIterationsUntilReset)
                {
                    ExecutionHelpers.DoWork(spawnNewThreading, () => { SyncJobCardsUp(serverUtcOffsetInTicks, sendJobCardsToWebService, apiAuthenticationKey, pageSize, spawnNewThreading, connectionTimeout); });
                }
                else if (JobContext.Find.AllPending().Count() == 0)
                {
                    // Reached only when nothing is pending; if rows remain but the cap stopped
                    // chaining, the up-sync time is left unchanged.
                    SetLastSyncUp(DateTime.UtcNow.alignWithServerUtc());
                }
            }

            return sent;
        }

        /// <summary>
        /// A null response returns silently; exceptions go to onErrorCallback rather than
        /// propagating, and the sync-down time is stored only when every card was applied without
        /// throwing.
        /// </summary>
        public static void ProcessApiGetResponse(JobCardsResponse response, Action<Exception> onErrorCallback)
        {
            if (response == null)
                return;
            SyncProperties.Set.ConsoleOutput("Getting jobcards");
            try
            {
                var cards = response.JobCards();

                if (cards != null)
                {
                    foreach (var jctx in cards.ToList())
                    {
                        JobContext.InsertOrUpdate(jctx);
                    }
                }

                // Stores the server's own most recent modified time rather than the device clock,
                // so the next download starts from the server's view.
                SetLastSyncDown(response.header.MostRecentResultModifiedUtc);
            }
            catch (Exception ex)
            {
                onErrorCallback(ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// With only a default case, every card reports not completed, so the completion check in
        /// ScanStart never blocks a scan.
        /// </summary>
        public bool IsCompleted()
        {
            switch (this._ContextType)
            {
                default:
                    return false;
            }
        }

        public bool IsDeleted()
        {
            if (this._RecordStatus == RecordStatus.deleted.ToInt())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsAvailable()
        {
            if (this._RecordStatus == (short)RecordStatus.available)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Global codes, whose parent is the empty GUID string or "", apply to every card alongside
        /// those parented to this card.
        /// </summary>
        public List<ActivityCode> activityCodes()
        {
            return ActivityCode.Find.AllAvailable()
                .Where(a => a._ParentContextGuid == _GUID || a._ParentContextGuid == System.Guid.Empty.ToString() || a._ParentContextGuid == "")
                .ToList()
                ;
        }

        public List<JobInstance> jobInstances()
        {
            return JobInstance.Find.ByContextGUID(this._GUID);
        }

        public List<JobInstance> jobInstancesAnyStatus()
        {
            return JobInstance.Find.ByContextGUIDAnyStatus(this._GUID);
        }

        public JobContext parentContext()
        {
            if (_ParentContextGUID != null)
            {
                return JobContext.Find.ByGUID(_ParentContextGUID);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when _PromptJobCodes is not exactly "True". Otherwise
        /// it walks from this card up the parent chain collecting available codes, keeping the
        /// first code seen per _GUID; e.g. if the child has code A and its parent has A and B, the
        /// result is the child's A then the parent's B.
        /// </summary>
        public List<ActivityCode> activityCodesAvailable()
        {
            if (_PromptJobCodes == true.ToString())
            {
                JobContext cursor = this;

                List<ActivityCode> availableActivityCodes = new List<ActivityCode>();
                // This first lookup is overwritten inside the loop before it is ever tested.
                JobContext parent = cursor.parentContext();
                do
                {
                    foreach (var item in cursor.activityCodes().Where(a => a.IsAvailable()).ToList())
                    {
                        if (availableActivityCodes.Where(a => a._GUID == item._GUID).Count() == 0)
                        {
                            availableActivityCodes.Add(item);
                        }
                    }
                    parent = cursor.parentContext();
                    if (parent != null)
                    {
                        cursor = parent;
                    }
                }
                while (parent != null);
                return availableActivityCodes.Distinct().ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// Null reads as false; any other text that is not a boolean throws FormatException.
        /// </summary>
        public Boolean RequestCompletedUnits
        {
            get
            {
                if (_RequestCompletedUnits == null)
                    return false;

                return Boolean.Parse(_RequestCompletedUnits);
            }
        }
        #endregion

        #region Public Static Methods


        /// <summary>
        /// Returns the instance GUID, or null when the card is not available or the write fails.
        /// </summary>
        public static Guid? ScanStart(JobContext jctx, Guid authorityGuid, DateTime atLocalTime, DateTime atUtcTime)
        {
            bool result = false;

            if (jctx.IsCompleted() == false && jctx.IsAvailable() == true)
            {
                Guid newEntryGuid = Guid.NewGuid();

                // A project keeps a single instance: reuse the first existing one of any status
                // and make it available, else reopen an instance stored under the card's own GUID,
                // else create one with the card's GUID as instance GUID.
                if (jctx._ContextType == Convert.ToInt64(JobContext.JobCardType.Project))
                {
                    var entries = jctx.jobInstancesAnyStatus();
                    if (entries != null && entries.Count > 0)
                    {
                        newEntryGuid = entries[0].GUID;
                        entries[0]._RecordStatus = (Int16)RecordStatus.available;
                        result = DatabaseHelper.Update(entries[0]);
                    }
                    else
                    {
                        var existing = JobInstance.Find.ByGUID(jctx._GUID);
                        if (existing != null)
                        {
                            newEntryGuid = existing.GUID;
                            existing.ReOpen();
                            result = true;
                        }
                        else
                        {
                            newEntryGuid = jctx.GUID;
                            // The finish is set one second before the start, e.g. a start of
                            // 09:00:00 gives a finish of 08:59:59.
                            result = jctx.InsertEntry(newEntryGuid, Convert.ToInt64(RecordStatus.available), authorityGuid,
                                                                atLocalTime, atLocalTime.AddSeconds(-1),
                                                                atUtcTime, atUtcTime.AddSeconds(-1), jctx._Name);
                        }
                    }
                }
                else
                {
                    // Each task scan creates a new instance with a freshly generated GUID.
                    result = jctx.InsertEntry(newEntryGuid, Convert.ToInt64(RecordStatus.available), authorityGuid,
                                                        atLocalTime, atLocalTime.AddSeconds(-1),
                                                        atUtcTime, atUtcTime.AddSeconds(-1), jctx._Name);

                    // Fire-and-forget push with the stored authentication key and a 15-second
                    // timeout; ScanStart does not wait, and if the insert failed the lookup finds
                    // nothing and nothing is sent.
                    new System.Threading.Thread(() =>
                    {
                        var jobInstance = JobInstance.Find.ByGUID(newEntryGuid.ToString());

                        if (jobInstance != null)
                        {
                            ServerSync.Insert.JobInstance(ApplicationPreferences.AuthenticationKey, jobInstance.ToPublicInfo(), false, TimeSpan.FromSeconds(15));
                        }
                    }).Start();
                }

                if (result == true)
                {
                    return newEntryGuid;
                }
            }
            return null;
        }
        #endregion

        #region Last Sync
        /// <summary>
        /// Falls back to 1 January 2000 when no value is stored or the stored text will not parse;
        /// the default is formatted in the current culture but parsed as invariant, and a mismatch
        /// lands in the catch with the same result.
        /// </summary>
        public static DateTime GetLastSyncDown()
        {
            DateTime lastSync;
            try
            {
                string key = "LastSync-Context";
                lastSync = new DateTime(2000, 1, 1, 00, 00, 00);
                lastSync = Convert.ToDateTime(SharedProperty.GetValue(key, lastSync.ToString()), CultureInfo.InvariantCulture);
            }
            catch
            {
                lastSync = new DateTime(2000, 1, 1, 00, 00, 00);
            }
            return lastSync;
        }

        public static void SetLastSyncDown(DateTime value)
        {
            // Written in the invariant culture so GetLastSyncDown parses it back regardless of
            // device locale.
            SharedProperty.Set("LastSync-Context", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static DateTime GetLastSyncUp()
        {
            DateTime lastSync;
            try
            {
                string key = "LastSync-Context-Up";
                lastSync = new DateTime(2000, 1, 1, 00, 00, 00);
                lastSync = Convert.ToDateTime(SharedProperty.GetValue(key, lastSync.ToString()), CultureInfo.InvariantCulture);
            }
            catch
            {
                lastSync = new DateTime(2000, 1, 1, 00, 00, 00);
            }
            return lastSync;
        }

        public static void SetLastSyncUp(DateTime value)
        {
            SharedProperty.Set("LastSync-Context-Up", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static DateTime LastFullSync()
        {
            // Example: a down-sync at 10:00 and an up-sync at 09:30 give 09:30.
            var lastDown = GetLastSyncDown();
            var lastUp = GetLastSyncUp();
            // Returns the earlier of the down-sync and up-sync times.
            return lastDown < lastUp ? lastDown : lastUp;
        }
        #endregion

        #region Find

        public class Find
        {
            public static List<JobContext> AllAvailable()
            {
                // Status 0 only; pending (20) and other statuses are excluded.
                return DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _RecordStatus=0");
            }

            public static List<JobContext> AllPending()
            {
                return DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _RecordStatus=20");
            }

            public static List<JobContext> AllPending(Int64 pageSize)
            {
                // Loads every pending row, then keeps the first pageSize in the query's row order;
                // there is no ORDER BY.
                return DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _RecordStatus=20")
                                     .Take((int)pageSize)
                                     .ToList();
            }

            public static JobContext ByGUID(string _Guid)
            {
                List<JobContext> f = DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _GUID=?", _Guid);
                if (f != null && f.Count > 0)
                {
                    return f[0];
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Returns "Unknown Job" when no row matches or the name is null or empty.
            /// </summary>
            public static String JobName(string _Guid)
            {
                List<JobContext> f = DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _GUID=?", _Guid);
                if (f != null && f.Count > 0)
                {
                    if (f[0]._Name != null && f[0]._Name.Length > 0)
                    {
                        return f[0]._Name;
                    }
                }
                return "Unknown Job";
            }

            public static JobContext ByStartQrl(string _StartQRL)
            {
                List<JobContext> f = DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _StartQrl=?", _StartQRL);
                if (f != null && f.Count > 0)
                {
                    return f[0];
                }
                else
                {
                    return null;
                }
            }

            public static JobContext ByStopQrl(string _StopQRL)
            {
                // SQLite column names are case-insensitive, so _StopQRL here matches the _StopQrl
                // column.
                List<JobContext> f = DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _StopQRL=?", _StopQRL);
                if (f != null && f.Count > 0)
                {
                    return f[0];
                }
                else
                {
                    return null;
                }
            }

            public static JobContext ByStartOrStopQrl(string _QRL)
            {
                // Returns the first row matching either code; if one card's start code equals
                // another's stop code, whichever row comes back first wins.
                List<JobContext> f = DatabaseHelper.Query<JobContext>("SELECT * FROM JobContext WHERE _StartQRL=? OR _StopQRL=?", _QRL, _QRL);
                if (f != null && f.Count > 0)
                {
                    return f[0];
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
