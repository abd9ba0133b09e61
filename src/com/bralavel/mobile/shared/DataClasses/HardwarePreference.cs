/*
 * Stores scheduled hardware preference values as SQLite rows and resolves the value in force at a
 * given moment. Each row holds a preference code and a string value, scheduled by either a
 * recurring day pattern or a specific date, plus a start minute after midnight. Find queries rows
 * through DatabaseHelper. ActivePreference compares daily, weekday or weekend, single-day and
 * specific-date matches, so the latest start wins and ties go to the narrower scope.
 * InsertOrUpdate applies synced rows by GUID, Clean purges rows marked deleted, and each
 * successful write raises OnTableDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared.DataClasses
{
    public class HardwarePreference : TableBase
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _ID { get; set; } // Primary Key

        public string _GUID { get; set; } // Alternate Key

        public short _RecordStatus { get; set; }

        public short _Preference { get; set; }

        /// <summary>
        /// Kept as raw text; nothing in this class parses it.
        /// </summary>
        public string _PreferenceValue { get; set; }

        public short _DayOfWeek { get; set; }

        public Int64 _SpecificDateInTicks { get; set; }

        /// <summary>
        /// Start minute after midnight, so 18:00 is 1080.
        /// </summary>
        public Int16 _MinutesFromMidnight { get; set; }

        //// Conversion Fields

        public Guid GUID
        {
            get
            {
                // Parse failures are logged and mapped to Guid.Empty rather than thrown.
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

        public PreferenceFlag Preference
        {
            get { return (PreferenceFlag)_Preference; }
        }

        public RecordStatus RecordStatus
        {
            get { return (RecordStatus)_RecordStatus; }
        }

        public DaysOfWeek DayOfWeek
        {
            get { return (DaysOfWeek)_DayOfWeek; }
        }

        public DateTime SpecificDate
        {
            // Only the Date part of this value is compared in the date-based GetPreference.
            get { return new DateTime(_SpecificDateInTicks); }
        }

        public Int16 MinutesFromMidnight
        {
            get { return _MinutesFromMidnight; }
        }

        public class Find
        {
            public static HardwarePreference ByGUID(string _Guid)
            {
                // Returns the first row with the GUID, or null when there is none.
                var lstPreferences = DatabaseHelper.Query<HardwarePreference>("SELECT * FROM HardwarePreference WHERE _GUID=?", _Guid);
                if (lstPreferences != null && lstPreferences.Count > 0) return lstPreferences[0];
                return null;
            }

            public static bool IdAlreadyExistsWithinDatabase(string _Guid)
            {
                return (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM HardwarePreference WHERE _GUID=?", _Guid) != 0);
            }

            public static List<HardwarePreference> All()
            {
                return DatabaseHelper.Query<HardwarePreference>("SELECT * FROM HardwarePreference");
            }

            public static List<HardwarePreference> All(PreferenceFlag preference)
            {
                // Filters on the preference code only, so rows of every record status are
                // returned.
                return DatabaseHelper.Query<HardwarePreference>("SELECT * FROM HardwarePreference WHERE _Preference=" + ((short)preference).ToString());
            }

            public static HardwarePreference GetPreference(List<HardwarePreference> preferences, DateTime localTime)
            {
                // Among rows dated on localTime's calendar day, picks the latest start minute that
                // is not after the current minute. Example: rows at 360 and 1080 with localTime
                // 20:00 (1200) give the 1080 row.
                var match = preferences
                    .Where(x => x.SpecificDate.Date == localTime.Date)   
                    .Where(x => x.MinutesFromMidnight <= ((localTime.Hour * 60) + localTime.Minute))
                    .OrderByDescending(x => x.MinutesFromMidnight)
                    .FirstOrDefault();

                return match;
            }

            public static HardwarePreference GetPreference(List<HardwarePreference> preferences, DaysOfWeek frequencyType, DateTime localTime)
            {
                // Weekday and weekend patterns return null early when localTime falls on the other
                // kind of day, without scanning the list.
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

                // Matching is by exact pattern value, then by the latest start minute not after
                // the current minute.
                var match = preferences
                    .Where(x => x.DayOfWeek == frequencyType)
                    .Where(x => x.MinutesFromMidnight <= ((localTime.Hour * 60) + localTime.Minute))
                    .OrderByDescending(x => x.MinutesFromMidnight)
                    .FirstOrDefault();

                return match;
            }

            /// <summary>
            /// Resolves the preference row in force at dt, reading every row for the code whatever
            /// its status. Each narrower scope's match replaces the held one when none is held or
            /// when its start minute is equal or later. A null candidate leaves the held match in
            /// place.
            /// </summary>
            public static HardwarePreference ActivePreference(PreferenceFlag preferenceType, DateTime dt)
            {
                List<HardwarePreference> lstPreferences = All(preferenceType);
                if (lstPreferences == null) return null;

                HardwarePreference preferences_for_current_scheduling_scope = null;
                HardwarePreference candidate = null;

                // get daily
                preferences_for_current_scheduling_scope = preferences_for_current_scheduling_scope ?? GetPreference(lstPreferences, DaysOfWeek.Daily, dt);

                // has weekend nad the day is the weekend? / or does not have a weekend but the day is the weekend?
                candidate = GetPreference(lstPreferences,(dt.DayOfWeek != System.DayOfWeek.Saturday && dt.DayOfWeek != System.DayOfWeek.Sunday) ? DaysOfWeek.Weekdays : DaysOfWeek.Weekends, dt);
                // Example on a Saturday at 12:00: with a daily row at 600 and a weekend row at
                // 540, the daily row is kept because 540 < 600. A weekend row at 600 would replace
                // it on the tie.
                if (preferences_for_current_scheduling_scope == null || candidate?.MinutesFromMidnight >= preferences_for_current_scheduling_scope?.MinutesFromMidnight) preferences_for_current_scheduling_scope = candidate;

                // Sunday (0) asks for pattern value 1 and Saturday (6) for 7.
                candidate = GetPreference(lstPreferences, (DaysOfWeek)(((short)dt.DayOfWeek) + 1), dt);
                if (preferences_for_current_scheduling_scope == null || candidate?.MinutesFromMidnight >= preferences_for_current_scheduling_scope?.MinutesFromMidnight) preferences_for_current_scheduling_scope = candidate;

                // has Specific Time
                candidate = GetPreference(lstPreferences, dt);
                // Specific-date rows are compared last, so they win ties.
                if (preferences_for_current_scheduling_scope == null || candidate?.MinutesFromMidnight >= preferences_for_current_scheduling_scope?.MinutesFromMidnight) preferences_for_current_scheduling_scope = candidate;

                return preferences_for_current_scheduling_scope;
            }
        }

        /// <summary>
        /// Returns false without writing when the GUID is already stored; listeners are notified
        /// only after a successful insert.
        /// </summary>
        public static bool Insert(HardwarePreference preference)
        {
            if (preference == null) throw new ArgumentNullException(nameof(preference));

            Boolean _return = false;

            if (!HardwarePreference.Find.IdAlreadyExistsWithinDatabase(preference._GUID))
            {
                if (_return = DatabaseHelper.Insert(preference))
                {
                    OnTableDataChanged();
                }
            }

            return _return;
        }

        /// <summary>
        /// Applies a synced row keyed by GUID. An unknown GUID is inserted only when its status is
        /// available. A known GUID is updated with every field overwritten, whatever the status.
        /// </summary>
        public static void InsertOrUpdate(Guid id, RecordStatus recordStatus, PreferenceFlag preference, string preferenceValue, DaysOfWeek dayOfWeek, DateTime? specificDate, Int16 minutesFromMidnight)
        {
            // look up existing record
            HardwarePreference record = Find.ByGUID(id.ToString());
            bool elementExistsInDatabase = (record != null);

            if (record == null)
            {
                elementExistsInDatabase = false;
                record = new HardwarePreference();
            }

            record._GUID = id.ToString();
            record._RecordStatus = (short)recordStatus;
            record._Preference = (short)preference;
            record._PreferenceValue = preferenceValue;
            record._DayOfWeek = (short)dayOfWeek;
            record._SpecificDateInTicks = ((DateTime)specificDate).Ticks;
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
        /// Re-reads each row by GUID and deletes those whose stored status is deleted. Listeners
        /// are notified once afterwards whenever rows existed. Errors are logged and return false.
        /// </summary>
        public static bool Clean()
        {
            DateTime localTime = AccountSettings.AccountDateTime; // get current account time

            try
            {
                List<HardwarePreference> lstPreferences = Find.All();
                if (lstPreferences == null || lstPreferences.Count == 0) return true;

                if (lstPreferences.Count > 0)
                {
                    foreach (HardwarePreference preference in lstPreferences.ToList())
                    {
                        HardwarePreference record = Find.ByGUID(preference._GUID);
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
                ErrorLogging.SendError(ex, "com.bralavel.mobile.shared : HardwarePreference.cs : Clean ()", false);
                return false;
            }
        }

    }
}
