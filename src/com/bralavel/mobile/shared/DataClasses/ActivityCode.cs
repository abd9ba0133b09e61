/*
 * Keeps a local SQLite table of activity codes in step with the server. Raw fields hold server
 * values mostly as text, and computed properties parse them into typed views.
 * ProcessApiGetResponse passes each received record to InsertOrUpdate. InsertOrUpdate inserts
 * unseen GUIDs and hands known ones to Update, which drops copies older than the stored
 * _ModifiedUtc. The response's most recent modified time is then saved as the last-sync marker in
 * SharedProperty. Successful writes raise OnTableDataChanged so listeners can refresh, and the
 * nested Find class holds the SQL lookups, including which codes a parent job context can see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using SQLite;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.AppSharedProperties.Sync;
using Android.Net;
using System.Linq.Expressions;
using System.Collections;
using Android.Graphics;
using BralaVel.Resources.Classes.AndroidActivity;
using static com.bralavel.mobile.shared.DataClasses.JobInstance;
using static com.bralavel.mobile.shared.DataClasses.JobContext;
using Xamarin.Essentials;


namespace com.bralavel.mobile.shared.DataClasses
{
    public class ActivityCode : TableBase
    {
        #region "Properties"


        // Primary Key
        [PrimaryKey, AutoIncrement]
        public int _ID { get; set; }

        // GUID - never changes
        public string _GUID { get; set; }

        /// <summary>
        /// Kept as GUID text; AccountGUID parses it and falls back to Guid.Empty.
        /// </summary>
        public string _AccountGuid { get; set; }

        // Native data - as stored on the remote server
        public short _RecordStatus { get; set; }
        public string _DateCreated { get; set; }
        public string _LastModified { get; set; }
        public string _ModifiedBy { get; set; }
        public string _Code { get; set; }
        public string _Name { get; set; }
        public string _Description { get; set; }
        /// <summary>
        /// Holds the text of a bool; both write paths in this class store false.ToString()
        /// ("False") here, which MeasureKpiData parses back.
        /// </summary>
        public string _MeasureKpiData { get; set; }
        /// <summary>
        /// Both write paths store the empty-GUID text here, so DefaultKpiGuid parses to Guid.Empty.
        /// </summary>
        public string _DefaultKpiGUID { get; set; }
        /// <summary>
        /// Both write paths store "0" here, which parses to 0 in any culture.
        /// </summary>
        public string _DefaultKpiTargetScore { get; set; }
        /// <summary>
        /// May be null; RequestCompletedUnits reads null as false.
        /// </summary>
        public string _RequestCompletedUnits { get; set; }
        /// <summary>
        /// An empty string and the empty-GUID text both mean no specific parent, and the Find
        /// queries match either form.
        /// </summary>
        public string _ParentContextGuid { get; set; }

        /// <summary>
        /// Tick counts. DateCreated and LastModified are built from these rather than from the
        /// string date fields, and Update compares _ModifiedUtc to drop older copies.
        /// </summary>
        public long _CreatedUtc { get; set; }
        public long _ModifiedUtc { get; set; }


        #endregion

        #region "Base Methods"

        /// <summary>
        /// Status 0 counts as available, the same test that Find.AllAvailable uses in SQL.
        /// </summary>
        public bool IsAvailable()
        {
            return _RecordStatus == 0 ? true : false;
        }

        #endregion

        #region "Computed and calculated properties"

        // GUID - never changes
        public Guid GUID
        {
            get
            {
                // A null or malformed value is logged through the custom exception helper and read
                // as Guid.Empty, so callers get no exception.
                try
                {
                    return Guid.Parse(this._GUID);
                }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ActivityCode", "_GUID", this._GUID);
                    return Guid.Empty;
                }
            }            
        }

        public Guid AccountGUID
        {
            get
            {
                try
                {
                    return new Guid(this._AccountGuid);
                }
                catch
                {
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ActivityCode", "_AccountGuid", this._AccountGuid);
                    return Guid.Empty;
                }
            }
        }

        // Native data - as stored on the server
        internal DatabaseHelper.Records.Status RecordStatus
        {
            // A plain cast from the stored short, so a number with no matching enum member still
            // passes through.
            get { return (DatabaseHelper.Records.Status)_RecordStatus; }
        }

        public DateTime DateCreated
        {
            get
            {
                return new DateTime(this._CreatedUtc);   // maintains the UTC date time kind
            }
        }

        public DateTime LastModified
        {
            get
            {
                return new DateTime(this._ModifiedUtc);   // maintains the UTC date time kind
            }
        }

        public Guid ModifiedBy
        {
            get
            {
                try
                {
                    // Unlike GUID and AccountGUID, a bad value here falls back to Guid.Empty
                    // without logging.
                    return new Guid(this._ModifiedBy);
                }
                catch
                {
                    return Guid.Empty;
                }
            }
        }

        public string Code
        {
            get
            {
                return this._Code;
            }
        }

        public string Name
        {
            get
            {
                return this._Name;
            }
        }

        public string Description
        {
            get
            {
                return this._Description;
            }
        }

        public bool MeasureKpiData
        {
            get
            {
                // bool.Parse accepts only "True" or "False" (case-insensitive, trimmed) and throws
                // on anything else, including null.
                return bool.Parse(this._MeasureKpiData);
            }
        }

        public Guid DefaultKpiGuid
        {
            get
            {
                return new Guid(this._DefaultKpiGUID);
            }
        }

        public decimal DefaultKpiTargetScore
        {
            get
            {
                // decimal.Parse uses the current culture; the stored "0" parses the same
                // everywhere.
                return decimal.Parse(this._DefaultKpiTargetScore);
            }
        }

        public bool RequestCompletedUnits
        {
            get
            {
                // Null reads as false, but any other text that is not a bool still throws from
                // bool.Parse.
                if (this._RequestCompletedUnits == null)
                {
                    return false;
                }
                else
                {
                    return bool.Parse(this._RequestCompletedUnits);
                }
            }
        }
        #endregion

        #region "Insert, Update and Utility Methods

        /// <summary>
        /// Null throws. A GUID already in the table returns false with no write, and the change
        /// event fires only after a successful insert.
        /// </summary>
        public static bool Insert(ActivityCode activityCode)
        {
            if (activityCode == null)
            {
                throw new ArgumentNullException("activityCode");
            }

            if (ActivityCode.Find.ByGUID(activityCode._GUID) == null)
            {
                bool result = DatabaseHelper.Insert(activityCode);
                if (result)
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
        /// Overwrites a stored record only when the incoming time is not older. For example, stored
        /// 500 and incoming 400 returns true with no write, while an equal value still writes.
        /// Returns false when no row has the GUID. The creation fields are left untouched.
        /// </summary>
        public static bool Update(string _GUID, string _AccountGUID, long _RecordStatus,
            string _Code, string _Name, string _Description, string _RequestCompletedUnits, string _ParentContextGuid,
            long _ModifiedUtc)
        {
            ActivityCode activityCode = ActivityCode.Find.ByGUID(_GUID);
            if (activityCode != null)
            {
                if (_ModifiedUtc < activityCode._ModifiedUtc)
                {
                    // We have a more processed copy of this information, ignore it
                    return true;
                }

                activityCode._AccountGuid = _AccountGUID;
                activityCode._RecordStatus = (short)_RecordStatus;
                activityCode._Code = _Code;
                activityCode._Name = _Name;
                activityCode._Description = _Description;
                // The three KPI fields are reset to False, the empty GUID and 0 on every update,
                // whatever was stored.
                activityCode._MeasureKpiData = false.ToString();
                activityCode._DefaultKpiGUID = Guid.Empty.ToString();
                activityCode._DefaultKpiTargetScore = 0.ToString();
                activityCode._RequestCompletedUnits = _RequestCompletedUnits;
                activityCode._ModifiedUtc = _ModifiedUtc;
                activityCode._ParentContextGuid = _ParentContextGuid;

                bool result = DatabaseHelper.Update(activityCode);
                if (result)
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
        /// Reads the marker text stored under the key and parses it with the invariant culture. Any
        /// read or parse failure gives the same 2000-01-01 default, so callers always get a date.
        /// </summary>
        public static DateTime GetLastSync()
        {
            DateTime lastSync;

            try
            {
                string key = "LastSync-ActivityCodes";
                lastSync = new DateTime(2000, 1, 1, 0, 0, 0);
                lastSync = Convert.ToDateTime(SharedProperty.GetValue(key, lastSync.ToString()), System.Globalization.CultureInfo.InvariantCulture);
                return lastSync;
            }
            catch
            {
                lastSync = new DateTime(2000, 1, 1, 0, 0, 0);
                return lastSync;
            }
        }

        public static void SetLastSync(DateTime value)
        {
            // Written with the invariant culture so that GetLastSync's invariant parse reads it
            // back.
            SharedProperty.Set("LastSync-ActivityCodes", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Inserts a new row for an unseen Id, otherwise defers to Update. The staleness check on
        /// LastModifiedUtc therefore applies only to existing rows.
        /// </summary>
        public static void InsertOrUpdate(Guid Id, Guid AccountId, long RecordStatus,
            string ReferenceCode, string Name, string Description, string RequestCompletedUnits, string ParentJobContextId,
            long LastModifiedUtc)
        {

            // Check for an empty guid in the string listing coming back.
            if (ParentJobContextId == Guid.Empty.ToString())
            { 
                // Normalises the empty-GUID text to an empty string before storing.
                ParentJobContextId = string.Empty;
            }

            if (ActivityCode.Find.ByGUID(Id.ToString()) == null)
            {
                ActivityCode activityCode = new ActivityCode()
                {
                    _GUID = Id.ToString(),

                    _AccountGuid = AccountId.ToString(),
                    _RecordStatus = (short)RecordStatus,
                    _Code = ReferenceCode,
                    _Name = Name,
                    _Description = Description,
                    _MeasureKpiData = false.ToString(),
                    _DefaultKpiGUID = Guid.Empty.ToString(),
                    _DefaultKpiTargetScore = 0.ToString(),
                    _RequestCompletedUnits = RequestCompletedUnits,
                    _ParentContextGuid = ParentJobContextId,
                    _ModifiedUtc = LastModifiedUtc
                };

                // Inserts directly, since the lookup above has already ruled out a duplicate GUID.
                if (DatabaseHelper.Insert(activityCode))
                {
                    OnTableDataChanged(null);
                }
            }
            else
            {
                ActivityCode.Update(Id.ToString(), AccountId.ToString(),
                    RecordStatus, ReferenceCode, Name, Description, RequestCompletedUnits, ParentJobContextId, LastModifiedUtc);
            }
        }

        /// <summary>
        /// A null response returns without touching the marker. An exception from any record stops
        /// the loop, so later records are skipped, the marker is not advanced, and the exception
        /// goes to onErrorCallback.
        /// </summary>
        public static void ProcessApiGetResponse(com.mobile.api.ActivityCodesResponse response, Action<Exception> onErrorCallback)
        {
            if (response == null) return;

            SyncProperties.Set.ConsoleOutput("Getting activities");

            try
            {
                List<ActivityCode> activityCodes = response.ActivityCodes();
                if (activityCodes != null && (activityCodes.Count > 0))
                {
                    List<ActivityCode> activityCodesList = activityCodes.ToList();
                    foreach (ActivityCode activityCode in activityCodesList)
                    {
                        // GUID and AccountGUID turn unreadable text into Guid.Empty after logging,
                        // so such a record is stored under the empty GUID.
                        ActivityCode.InsertOrUpdate(activityCode.GUID, activityCode.AccountGUID, activityCode._RecordStatus, activityCode._Code, activityCode._Name,
                            activityCode._Description, activityCode._RequestCompletedUnits, activityCode._ParentContextGuid, activityCode._ModifiedUtc);
                    }
                }

                // Runs even when the list is empty, so the marker advances to the header's time
                // whenever the loop finishes.
                ActivityCode.SetLastSync(response.header.MostRecentResultModifiedUtc);
            }
            catch (Exception ex)
            {
                onErrorCallback(ex);
            }
        }

        /// <summary>
        /// Deletes row by row and returns true if it finishes; an exception from a delete
        /// propagates and leaves earlier deletions in place.
        /// </summary>
        public static bool PurgeAll()
        {
            IEnumerable<ActivityCode> dataCache = ActivityCode.Find.All();
            foreach (ActivityCode dc in dataCache.ToList())
            {
                DatabaseHelper.Delete(dc);
            }
            return true;
        }

        /// <summary>
        /// Same deletion as PurgeAll, but failures are logged and reported as false. Rows deleted
        /// before the failure stay deleted.
        /// </summary>
        public static bool Clean()
        {
            try
            {
                List<ActivityCode> activityCodes = ActivityCode.Find.All();
                if (activityCodes != null && (activityCodes.Count > 0))
                {
                    IEnumerable<ActivityCode> dataCache = activityCodes;
                    foreach (ActivityCode dc in dataCache.ToList())
                    {
                        DatabaseHelper.Delete(dc);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex, false);
                return false;
            }
        }

        #endregion

        #region "Classes for fluent style queries"

        public class Find
        {
            public static List<ActivityCode> All()
            {
                List<ActivityCode> results = DatabaseHelper.Query<ActivityCode>("SELECT * FROM ActivityCode");
                return results;
            }

            public static List<ActivityCode> AllAvailable()
            {
                // Only rows with status 0, the available ones.
                return DatabaseHelper.Query<ActivityCode>("SELECT * FROM ActivityCode WHERE _RecordStatus=0");
            }

            public static List<ActivityCode> NoSpecificParent()
            {
                // Matches both stored forms of "no parent": the empty-GUID text and the empty
                // string.
                return DatabaseHelper.Query<ActivityCode>(
                    "SELECT * FROM ActivityCode WHERE _RecordStatus=0 AND (_ParentContextGuid='" +
                                Guid.Empty.ToString() + "' OR _ParentContextGuid='')");
            }

            public static int CountNoSpecificParent()
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM ActivityCode WHERE _RecordStatus=0 AND (_ParentContextGuid='" +
                    Guid.Empty.ToString() + "' OR _ParentContextGuid='')");
            }

            // Gets the available activity codes that have no parent or belong to the given parent job context.
            public static List<ActivityCode> VisibleToParent(string parentJobContextGuid)
            {
                // An empty or empty-GUID argument means no parent, so only the unparented codes
                // are returned; otherwise the argument is bound as a query parameter.
                if ((parentJobContextGuid == string.Empty) || (parentJobContextGuid == Guid.Empty.ToString()))
                {
                    return NoSpecificParent();
                }

                return DatabaseHelper.Query<ActivityCode>(
                    "SELECT * FROM ActivityCode WHERE _RecordStatus=0 AND (_ParentContextGuid='" +
                    Guid.Empty.ToString() + "' OR _ParentContextGuid='' OR _ParentContextGuid=?)", parentJobContextGuid);
            }

            /// <summary>
            /// Counts the same rows VisibleToParent returns, with one extra rule. If a job instance
            /// has this GUID and its context's _PromptJobCodes text is "False", the count is 0 even
            /// though VisibleToParent would still list rows. When no job instance matches, the
            /// count is taken normally.
            /// </summary>
            public static int CountVisibleToParent(string parentJobContextGuid)
            {
                if ((parentJobContextGuid == string.Empty) || (parentJobContextGuid == Guid.Empty.ToString()))
                {
                    return CountNoSpecificParent();
                }

                JobInstance parentJobInstance = JobInstance.Find.ByGUID(parentJobContextGuid);
                if (parentJobInstance != null)
                {
                    JobContext parentJobContext = parentJobInstance.jobContext();
                    if ((parentJobContext != null) && (parentJobContext._PromptJobCodes == false.ToString()))
                    {
                        return 0;
                    }
                }
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM ActivityCode WHERE _RecordStatus=0 AND (_ParentContextGuid='" +
                    Guid.Empty.ToString() + "' OR _ParentContextGuid='' OR _ParentContextGuid=?)", parentJobContextGuid);
            }

            /// <summary>
            /// Returns the first matching row, or null when none match. Without ORDER BY, which
            /// duplicate comes first is up to SQLite.
            /// </summary>
            public static ActivityCode ByGUID(string _Guid)
            {
                List<ActivityCode> results = DatabaseHelper.Query<ActivityCode>("SELECT * FROM ActivityCode WHERE _GUID=?", _Guid);
                if ((results != null) && (results.Count > 0))
                {
                    foreach (ActivityCode ac in results)
                    {
                        return ac;
                    }
                }
                return null;
            }
        }
        #endregion
    }
}
