/*
 * Stores scheduled feature permissions as SQLite rows and picks the one in force at a given
 * moment. Each row targets a feature and is scheduled by either a recurring day pattern or a
 * specific date, plus a start time in minutes after midnight. The nested Find class queries rows
 * through DatabaseHelper. ActivePermission layers daily, weekday or weekend, single-day and
 * specific-date matches, so the latest start time wins and ties go to the narrower scope. Insert
 * and InsertOrUpdate write rows keyed by GUID, Clean purges rows marked deleted, and each
 * successful write raises OnTableDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared.DataClasses
{
    public class FeaturePermission : TableBase
    {
        /// <summary>
        /// The auto-incremented integer is the SQLite key, but every lookup in this class goes by
        /// _GUID instead.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _ID { get; set; } // Primary Key

        public string _GUID { get; set; } // Alternate Key

        public short _RecordStatus { get; set; }

        public short _Feature { get; set; }

        public short _Permission { get; set; }

        public short _DaysOfWeek { get; set; }

        /// <summary>
        /// InsertOrUpdate stores 0 here when no specific date is given; otherwise it holds the
        /// ticks of the date the rule applies to, and only the calendar date is compared.
        /// </summary>
        public Int64 _SpecificDateInTicks { get; set; }

        /// <summary>
        /// Start of the rule in minutes after midnight, so 9:30 is 570; the rule applies from this
        /// minute onward on matching days.
        /// </summary>
        public Int16 _MinutesFromMidnight { get; set; }

        //// Conversion Fields

        public Guid GUID
        {
            get
            {
                // A _GUID that cannot be parsed is logged rather than thrown, and callers get
                // Guid.Empty.
                try
                {
                    return new Guid(_GUID);
                }
                catch
                {
                    // notify the world of this mistake
                    ErrorLogging.CustomExceptions.UnrecognizedGuidFormatException("com.bralavel.mobile.shared.DataClasses.ClockEntry", "_GUID", _GUID);

                    return Guid.Empty;
                }
            }
        }

        public FeatureFlag Feature
        {
            get { return (FeatureFlag)_Feature; }
        }

        public RecordStatus RecordStatus
        {
            get { return (RecordStatus)_RecordStatus; }
        }

        public PermissionFlag Permission
        {
            get { return (PermissionFlag)_Permission; }
        }

        public DaysOfWeek DayOfWeek
        {
            get { return (DaysOfWeek)_DaysOfWeek; }
        }

        /// <summary>
        /// With 0 ticks this yields 1 January of year 1, so recurring rows do not match a
        /// present-day date in the date-based GetPermission.
        /// </summary>
        public DateTime SpecificDate
        {
            get { return new DateTime(_SpecificDateInTicks); }
        }

        public Int16 MinutesFromMidnight
        {
            get { return _MinutesFromMidnight; }
        }

        public class Find
        {
            public static FeaturePermission ByGUID(string _Guid)
            {
                // The GUID is passed as a query parameter. If several rows share it, the first one
                // returned is used, and null means there is none.
                var lstPermissions = DatabaseHelper.Query<FeaturePermission>("SELECT * FROM FeaturePermission WHERE _GUID=?", _Guid);
                if (lstPermissions != null && lstPermissions.Count > 0) return lstPermissions[0];
                return null;
            }

            public static bool IdAlreadyExistsWithinDatabase(string _Guid)
            {
                return (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM FeaturePermission WHERE _GUID=?", _Guid) != 0);
            }

            public static List<FeaturePermission> All()
            {
                return DatabaseHelper.Query<FeaturePermission>("SELECT * FROM FeaturePermission");
            }

            public static List<FeaturePermission> All(FeatureFlag featureType)
            {
                // The feature code is concatenated into the query as a number, and rows of every
                // status are returned.
                return DatabaseHelper.Query<FeaturePermission>("SELECT * FROM FeaturePermission WHERE _Feature=" + ((short)featureType).ToString());
            }

            public static List<FeaturePermission> AllAvailable()
            {
                // Only rows whose status column is 0 are returned.
                return DatabaseHelper.Query<FeaturePermission>("SELECT * FROM FeaturePermission WHERE _RecordStatus = 0");
            }

            public static List<FeaturePermission> AllAvailable(FeatureFlag featureType)
            {
                return DatabaseHelper.Query<FeaturePermission>("SELECT * FROM FeaturePermission WHERE _Feature=" + ((short)featureType).ToString() + " AND _RecordStatus = 0");
            }

            public static FeaturePermission GetPermission(List<FeaturePermission> permissions, DateTime localTime)
            {
                // Among rows dated on localTime's calendar day, picks the one with the latest
                // start minute that is not after the current minute. Example: rows at 480 and 720
                // with localTime 10:15 (615) give the 480 row; at 7:00 (420) neither qualifies and
                // the result is null.
                var match = permissions
                    .Where(x => x.SpecificDate.Date == localTime.Date)
                    .Where(x => x.MinutesFromMidnight <= ((localTime.Hour * 60) + localTime.Minute))
                    .OrderByDescending(x => x.MinutesFromMidnight)
                    .FirstOrDefault();

                return match;
            }

            public static FeaturePermission GetPermission(List<FeaturePermission> permissions, BralaVel.secure.bralavel.com.v2.DaysOfWeek frequencyType, DateTime localTime)
            {
                // A Weekdays request on Saturday or Sunday, or a Weekends request on Monday
                // through Friday, returns null before the list is searched.
                if (frequencyType == DaysOfWeek.Weekdays)
                {
                    if (localTime.DayOfWeek == System.DayOfWeek.Saturday || localTime.DayOfWeek == System.DayOfWeek.Sunday)
                    {
                        return null;
                    }
                }

                if (frequencyType == DaysOfWeek.Weekends)
                {
                    if (localTime.DayOfWeek != System.DayOfWeek.Saturday && localTime.DayOfWeek != System.DayOfWeek.Sunday)
                    {
                        return null;
                    }
                }

                // Only rows whose day pattern equals frequencyType exactly are considered, so a
                // Daily row is not picked up by a Weekdays request. The same
                // latest-start-not-after-now rule then applies.
                var match = permissions
                    .Where(x => x.DayOfWeek == frequencyType)
                    .Where(x => x.MinutesFromMidnight <= ((localTime.Hour * 60) + localTime.Minute))
                    .OrderByDescending(x => x.MinutesFromMidnight)
                    .FirstOrDefault();

                return match;
            }

            /// <summary>
            /// Chooses the permission in force for a feature at dt, using rows whose status column
            /// is 0. Scopes are checked from broad to narrow. Each later match replaces the held
            /// one when nothing is held yet, or when its start minute is equal or later. A null
            /// candidate never replaces a held match, because the lifted comparison with null is
            /// false.
            /// </summary>
            public static FeaturePermission ActivePermission(FeatureFlag featureType, DateTime dt)
            {
                List<FeaturePermission> lstPermissions = AllAvailable(featureType);
                if (lstPermissions == null) return null;

                FeaturePermission permissions_for_current_scheduling_scope = null;
                FeaturePermission candidate = null;

                // get daily
                permissions_for_current_scheduling_scope = permissions_for_current_scheduling_scope ?? GetPermission(lstPermissions, DaysOfWeek.Daily, dt);

                // has weekend nad the day is the weekend? / or does not have a weekend but the day is the weekend?
                candidate = GetPermission(lstPermissions, (dt.DayOfWeek != System.DayOfWeek.Saturday && dt.DayOfWeek != System.DayOfWeek.Sunday) ? DaysOfWeek.Weekdays : DaysOfWeek.Weekends, dt);
                // Example on a Monday at 10:00: a daily row at 480 and a weekday row at 540 give
                // the weekday row. At 8:45 (525) the weekday row is not yet due, so the daily row
                // is kept.
                if (permissions_for_current_scheduling_scope == null || candidate?.MinutesFromMidnight >= permissions_for_current_scheduling_scope?.MinutesFromMidnight) permissions_for_current_scheduling_scope = candidate;

                // System.DayOfWeek numbers Sunday 0 through Saturday 6, so this asks for pattern
                // value 1 on Sunday through 7 on Saturday.
                candidate = GetPermission(lstPermissions, (DaysOfWeek)(((short)dt.DayOfWeek) + 1), dt);
                if (permissions_for_current_scheduling_scope == null || candidate?.MinutesFromMidnight >= permissions_for_current_scheduling_scope?.MinutesFromMidnight) permissions_for_current_scheduling_scope = candidate;

                // has Specific Time
                candidate = GetPermission(lstPermissions, dt);
                // The specific-date match is compared last, so it wins a tie on start minute
                // against every recurring scope.
                if (permissions_for_current_scheduling_scope == null || candidate?.MinutesFromMidnight >= permissions_for_current_scheduling_scope?.MinutesFromMidnight) permissions_for_current_scheduling_scope = candidate;

                return permissions_for_current_scheduling_scope;
            }
        }

        /// <summary>
        /// Adds the row only if no row already has its GUID. It returns false for a duplicate or a
        /// failed insert, and listeners are told only after a successful insert.
        /// </summary>
        public static bool Insert(FeaturePermission permission)
        {
            if (permission == null) throw new ArgumentNullException(nameof(permission));

            Boolean _return = false;

            if (!FeaturePermission.Find.IdAlreadyExistsWithinDatabase(permission._GUID))
            {
                if (_return = DatabaseHelper.Insert(permission))
                {
                    OnTableDataChanged();
                }
            }

            return _return;
        }

        /// <summary>
        /// Applies a synced record. A new record is stored only when it is available, so deleted
        /// records that were never seen locally are not created. Known records are updated whatever
        /// their status. A null specificDate, as a recurring rule carries, is stored as 0 ticks.
        /// </summary>
        public static void InsertOrUpdate(Guid id, RecordStatus recordStatus, FeatureFlag feature, PermissionFlag permission, DaysOfWeek daysOfWeek, DateTime? specificDate, Int16 minutesFromMidnight)
        {
            // look up existing record
            FeaturePermission record = Find.ByGUID(id.ToString());
            // True when the record exists, which sends it down the update branch.
            bool elementExistsInDatabase = (record != null);

            if (record == null)
            {
                elementExistsInDatabase = false;
                record = new FeaturePermission();
            }

            record._GUID = id.ToString();
            record._RecordStatus = (short)recordStatus;
            record._Feature = (short)feature;
            record._Permission = (short)permission;
            record._DaysOfWeek = (short)daysOfWeek;
            record._SpecificDateInTicks = specificDate?.Ticks ?? 0;
            record._MinutesFromMidnight = minutesFromMidnight;

            if (elementExistsInDatabase == false)
            {
                if (RecordStatus.available == recordStatus)
                {
                    if (DatabaseHelper.Insert(record))
                    {
                        OnTableDataChanged();
                    }
                }
            }
            else
            {
                if (DatabaseHelper.Update(record))
                {
                    OnTableDataChanged();
                }
            }
        }

        /// <summary>
        /// Deletes every row whose status is deleted, re-reading each row by GUID first so the
        /// currently stored status is used. Listeners are notified once after the loop whenever the
        /// table had rows, even if none were deleted. An empty table returns true without
        /// notifying, and an exception is logged and reported as false.
        /// </summary>
        public static bool Clean()
        {
            DateTime localTime = AccountSettings.AccountDateTime; // get current account time

            try
            {
                List<FeaturePermission> lstPermissions = Find.All();
                if (lstPermissions == null || lstPermissions.Count == 0) return true;

                if (lstPermissions.Count > 0)
                {
                    foreach (FeaturePermission permission in lstPermissions.ToList())
                    {
                        FeaturePermission record = Find.ByGUID(permission._GUID);
                        if (record != null)
                        {
                            if (record.RecordStatus == RecordStatus.deleted)
                            {
                                DatabaseHelper.Delete(record);
                            }
                        }
                    }

                    // notify listeners
                    OnTableDataChanged();
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex, "com.bralavel.mobile.shared : FeaturePermissions.cs : Clean ()", false);
                return false;
            }
        }

    }
}
