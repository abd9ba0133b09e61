/*
 * Keeps hashtag hit records in a local SQLite table and uploads the unsynced ones to a web service
 * a page at a time. Columns hold GUIDs, flags and coordinates as strings and times as tick counts,
 * and the read-only properties parse them each time they are read. SyncHashtagEntriesUp sends a
 * page of entries that either have a GPS fix or are older than three minutes, marks those entries
 * synced on success, and calls itself again while more entries qualify. A static list of recent
 * attempt times caps that chaining within a 15-minute window. Every run also starts a background
 * thread that deletes synced entries older than seven days.
 */
using com.mobile.api;
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared.DataClasses
{
    public class HashTagEntry : TableBase
    {
        #region SqlLiteAttributes
        /// <summary>
        /// Local auto-increment key only; Insert detects duplicates by _GUID, not by this key.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _ID { get; set; }
        public string _GUID { get; set; }
        /// <summary>
        /// Holds "True" or "False" as written by bool.ToString; the Find queries match the literal
        /// 'False', so any other spelling is never picked up for sync.
        /// </summary>
        public string _IsSynced { get; set; }
        public short _RecordStatus { get; set; }
        public string _HashTagGUID { get; set; }
        public string _UserGUID { get; set; }
        public string _DateUtc { get; set; }
        public string _DateLocal { get; set; }
        public string _Longitude { get; set; }
        public string _Latitude { get; set; }
        public int _GpsAccuracy { get; set; }
        /// <summary>
        /// Tick counts read by dateLocal and dateUtc; the string _DateUtc and _DateLocal columns
        /// are not used by those properties.
        /// </summary>
        public long _DateTimeLocal { get; set; }
        public long _DateTimeUtc { get; set; }
        #endregion

        #region Properties / Class Mapping

        public Guid GUID
        {
            // Throws if _GUID is null or not in a GUID format; there is no fallback here.
            get { return new Guid(_GUID); }
        }

        public Guid userGUID
        {
            get { return new Guid(_UserGUID); }
        }

        public Guid hashTagGUID
        {
            get { return new Guid(_HashTagGUID); }
        }

        public bool isSynced
        {
            // Boolean.Parse accepts "True" or "False" in any case and throws on anything else,
            // including null.
            get { return Boolean.Parse(_IsSynced); }
        }

        public DateTime dateUtc
        {
            get
            {
                // new DateTime(ticks) yields DateTimeKind.Unspecified, so later comparisons with
                // UtcNow-based values compare raw ticks only.
                return new DateTime(_DateTimeUtc);
            }
        }

        public DateTime dateLocal
        {
            get
            {
                return new DateTime(_DateTimeLocal);
            }
        }


        public decimal longitude
        {
            // decimal.Parse uses the current culture's number format and throws on null or
            // unparsable text.
            get { return decimal.Parse(_Longitude); }
        }

        public decimal latitude
        {
            get { return decimal.Parse(_Latitude); }
        }
        #endregion

        #region DataAccess

        /// <summary>
        /// Times of recent sync runs, shared by every caller of SyncHashtagEntriesUp; each run
        /// trims entries older than SyncUpAttemptsResetPeriod and uses the count to cap
        /// self-repeating runs.
        /// </summary>
        private static List<DateTime> SyncUpAttempts = new List<DateTime>();
        private static TimeSpan SyncUpAttemptsResetPeriod = new TimeSpan(0, 15, 0);
        private static int SyncUpMaxIterationsUntilReset = 15;

        public static bool Insert(HashTagEntry _entry)
        {
            // A duplicate GUID returns false without writing; OnTableDataChanged fires only after
            // a successful insert.
            if (HashTagEntry.Find.ByGUID(_entry._GUID) == null)
            {
                var result = DatabaseHelper.Insert(_entry);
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
        /// Returns false when the send reports failure or anything throws, and true otherwise,
        /// including when nothing is waiting. The callback receives the key, the public-info list,
        /// true and the timeout.
        /// </summary>
        public static bool SyncHashtagEntriesUp(long serverUtcOffsetInTicks, Func<Guid, System.Collections.Generic.List<HashtagHitPublicInfo>, bool, TimeSpan, bool> sendEntriesToWebService, Guid apiAuthenticationKey, long pageSize, bool spawnNewThreading, TimeSpan connectionTimeout)
        {
            bool sent = true;
            // Entries with no GPS fix (_GpsAccuracy 0) are held back until three minutes old on
            // the server-aligned clock; e.g. an unfixed entry stamped 10:00:00 is held at 10:02:30
            // and sent at 10:03:01.
            DateTime threeMinsAgo = DateTime.UtcNow.alignWithServerUtc(serverUtcOffsetInTicks).AddMinutes(-3);

            try
            {
                List<HashTagEntry> list = Find.AllWaitingSync(pageSize);
                if (list != null && list.Count > 0)
                {
                    // If every entry in the page is unfixed and recent, this list is empty but is
                    // still passed to the callback.
                    var transitBlockList = list.Where(item => item._GpsAccuracy != 0 || item.dateUtc < threeMinsAgo).ToList().ToPublicInfoList();
                    bool sendSuccessful = sendEntriesToWebService(apiAuthenticationKey, transitBlockList, true, connectionTimeout);

                    if (sendSuccessful)
                    {
                        // Re-applies the same filter so that only the entries actually sent are
                        // marked; held-back entries stay "False" and come back in a later page.
                        foreach (var item in list.Where(item => item._GpsAccuracy != 0 || item.dateUtc < threeMinsAgo).ToList())
                        {
                            item._IsSynced = true.ToString();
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

            // The attempt is recorded even on failure, so failed runs count toward the cap as
            // well.
            SyncUpAttempts.Add(DateTime.UtcNow);
            SyncUpAttempts.RemoveAll(item => item < DateTime.UtcNow.Add(-SyncUpAttemptsResetPeriod));

            if (sent == true)
            {
                // Uses the unpaged query; the null-conditionals turn a null result into no further
                // run. Example: if this is the 15th run inside 15 minutes the count is 15 and one
                // more run chains, while the 16th sees 16 and stops.
                if (Find.AllWaitingSync()?.Where(item => item._GpsAccuracy != 0 || item.dateUtc < threeMinsAgo)?.Count() > 0 && SyncUpAttempts.Count <= SyncUpMaxIterationsUntilReset)
                {
                    // The repeat passes the same arguments; threeMinsAgo is recomputed inside the
                    // next run.
                    ExecutionHelpers.DoWork(spawnNewThreading, () => { SyncHashtagEntriesUp(serverUtcOffsetInTicks, sendEntriesToWebService, apiAuthenticationKey, pageSize, spawnNewThreading, connectionTimeout); });
                }
            }
            // Clean is started on a new thread on every call, whatever the outcome, and is not
            // waited for.
            new System.Threading.Thread(() =>
            {
                Clean();
            }).Start();

            return sent;
        }

        public static bool Purge(DateTime _olderThanUtc)
        {
            // Loads every row and filters in memory; only entries already synced are deleted, and
            // deletions do not raise OnTableDataChanged.
            List<HashTagEntry> list = Find.All()
                .Where(a => a.dateUtc < _olderThanUtc && a.isSynced == true)
                .ToList()
                ;

            foreach (HashTagEntry e in list)
            {
                DatabaseHelper.Delete(e);
            }

            // Always returns true; failures inside DatabaseHelper.Delete are not reflected here.
            return true;
        }

        /// <summary>
        /// AllWaitingSync(1) returns the oldest unsynced entry by _DateTimeUtc, so the result is
        /// one second before it; with nothing waiting, the server-aligned current time is returned.
        /// </summary>
        public static DateTime GetLastSyncUp()
        {
            var hashtag = Find.AllWaitingSync(1).FirstOrDefault();
            if (hashtag != null)
            {
                return hashtag.dateUtc.AddSeconds(-1);
            }
            else
                return DateTime.UtcNow.alignWithServerUtc();
        }

        public static DateTime LastFullSync()
        {
            return GetLastSyncUp();
        }

        public static bool Clean()
        {
            // The seven-day cutoff is taken from the device's UtcNow, not the server-aligned
            // clock.
            return Purge(DateTime.UtcNow.AddDays(-7));
        }
        #endregion

        #region Find
        public class Find
        {

            public static HashTagEntry ByGUID(string _Guid)
            {
                // Parameterised lookup; if several rows share a GUID, only the first returned is
                // used.
                List<HashTagEntry> found = DatabaseHelper.Query<HashTagEntry>("SELECT * FROM HashTagEntry WHERE _GUID=?", _Guid.ToString());
                if (found != null && found.Count > 0)
                {
                    return found[0];
                }
                else
                {
                    return null;
                }
            }

            public static List<HashTagEntry> Since(DateTime utc)
            {
                // Inclusive: an entry stamped exactly at utc's tick is included.
                return DatabaseHelper.Query<HashTagEntry>("SELECT * FROM HashTagEntry WHERE _DateTimeUtc>=" + utc.Ticks.ToString());
            }

            public static int CountSince(DateTime utc)
            {
                return DatabaseHelper.ExecuteScalar<int>(String.Concat("SELECT COUNT(*) FROM HashTagEntry WHERE _DateTimeUtc>=", utc.Ticks));
            }

            public static List<HashTagEntry> All()
            {
                return DatabaseHelper.Query<HashTagEntry>("SELECT * FROM HashTagEntry");
            }

            public static List<HashTagEntry> AllWaitingSync()
            {
                return DatabaseHelper.Query<HashTagEntry>("SELECT * FROM HashTagEntry WHERE _IsSynced='" + false.ToString() + "'");
            }

            public static List<HashTagEntry> AllWaitingSync(long pageSize)
            {
                // Oldest first by _DateTimeUtc, at most pageSize rows.
                return DatabaseHelper.Query<HashTagEntry>("SELECT * FROM HashTagEntry WHERE _IsSynced='False' ORDER BY _DateTimeUtc LIMIT " + pageSize);
            }

            public static int CountAllWaitingSync()
            {
                // Loads every waiting row just to count it.
                return AllWaitingSync().Count();
            }

            public static List<HashTagEntry> ByParentGUID(string _hashTagGUID)
            {
                return DatabaseHelper.Query<HashTagEntry>("SELECT * FROM HashTagEntry WHERE _HashTagGUID=?", _hashTagGUID.ToString());
            }
        }
        #endregion

    }
}
