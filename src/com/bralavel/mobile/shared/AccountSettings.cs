/*
 * Holds the device's account and user settings as static properties backed by SharedProperty text
 * values, most read through GetDepreciatedOrNew so that a missing key yields a per-property
 * default. Some getters cache the parsed value in a static nullable field so later reads skip
 * storage, and their setters write storage and cache together. Sync calls three delegates for the
 * time zone, GPS enforcement and account id, and applies them only when the zone is non-null and
 * the id is non-empty. It then records the server time as LastSync unless an exception occurred.
 * Most parse failures are caught, reported through ErrorLogging.SendError without rethrow, and
 * turned into a fallback value.
 */
using System;
using System.Security.Cryptography;
using com.bralavel.mobile.shared.DataClasses;
using System.Data;
using System.Net;
using System.Globalization;
using com.bralavel.mobile.shared.Extensions_and_Helpers;
using com.bralavel.mobile.shared.AppSharedProperties.Sync;
using BralaVel.secure.bralavel.com.v2;
using static SQLite.SQLite3;
using System.Net.Sockets;
using Microsoft.AppCenter.Analytics;


namespace com.bralavel.mobile.shared
{
    /// <summary>
    /// Every member is static, so the whole process shares one set of settings and caches.
    /// </summary>
    class AccountSettings
    {
        // properties

        static TimeZoneInfo _TimeZone;
        /// <summary>
        /// Caches are filled by a successful get or by a set, and null means storage has not been
        /// read yet. Once a cache is filled, its getter returns it without reading SharedProperty
        /// again.
        /// </summary>
        static Guid? _AccountGuid;
        static Guid? _UserGuid;
        static bool? _UserEnforceGps;
        /// <summary>
        /// Stays null when the stored value is empty, so an empty setting is read from storage
        /// again on every get.
        /// </summary>
        static int? _CollectHashTag;


        // public functions


        internal static string GetDepreciatedOrNew(string _key, string _default)
        {
            // Treats a result of the text "NULL" or null as absent and returns _default. A stored
            // value that is literally NULL therefore cannot be told apart from a missing key.
            var lValue = SharedProperty.GetValue(_key, "NULL");
            if (lValue == "NULL" || lValue == null)
                return _default;

            return lValue;
        }
        /// <summary>
        /// Written and parsed with the invariant culture and the "G" format, so the round trip does
        /// not depend on the device locale. "G" has no fractional seconds, so the stored time is
        /// cut to whole seconds. With nothing stored it defaults to a fixed early date.
        /// </summary>
        internal static DateTime LastSync
        {
            get { return Convert.ToDateTime(GetDepreciatedOrNew("LastSync-AccountSettings", new DateTime(2000, 1, 1).ToString("G", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture); }

            set { SharedProperty.Set("LastSync-AccountSettings", value.ToString("G", CultureInfo.InvariantCulture)); }
        }


        /// <summary>
        /// Kept as a tick count string. For example, an offset of 90 seconds is stored as
        /// "900000000" (90 × 10,000,000 ticks). With nothing stored the offset is zero.
        /// </summary>
        internal static TimeSpan localDateTimeOffsetFromServerUtc
        {
            get { return TimeSpan.FromTicks(Convert.ToInt64(GetDepreciatedOrNew("localDateTimeOffsetFromServerUtcInTicks", "0"))); }

            set { SharedProperty.Set("localDateTimeOffsetFromServerUtcInTicks", value.Ticks.ToString()); }
        }

        /// <summary>
        /// Returns true only when no exception occurs, the zone is non-null and the id is
        /// non-empty. WebException and SocketException return false without reporting, and other
        /// exceptions are reported and return false. In all three catch paths LastSync is left
        /// unchanged, but when the values are merely unusable LastSync is still advanced.
        /// </summary>
        internal static bool Sync(DateTime serverUtcBeforeSync, Func<TimeZoneInfo> getTimeZoneInfo, Func<bool> getAccountEnforceGps, Func<Guid> getAccountId)
        {
            bool _SyncPassed = true;
            SyncProperties.Set.ConsoleOutput("Account settings");
            try
            {
                // All three delegates are invoked before any setting is written, so an exception
                // from any of them leaves every setting untouched.
                var _TimeZoneInfo = getTimeZoneInfo.Invoke();
                var _AccountEnforceGps = getAccountEnforceGps.Invoke();
                var _AccountId = getAccountId.Invoke();
                // The GPS flag is not checked itself; it is applied whenever the zone and id pass.
                if (_TimeZoneInfo != null && _AccountId != Guid.Empty)
                {
                    // If the TimeZone setter throws, EnforceGps and AccountGuid are not written
                    // and the general catch returns false.
                    TimeZone = _TimeZoneInfo;
                    ApplicationPreferences.EnforceGps = _AccountEnforceGps;
                    AccountGuid = _AccountId;
                }
                else
                {
                    _SyncPassed = false;
                }
            }
            catch (WebException)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (Exception ex)
            {

                ErrorLogging.SendError(ex, false);

                return false;
            }

            // Records the server time captured before the sync began, not the time the sync
            // finished.
            LastSync = serverUtcBeforeSync;

            return _SyncPassed;
        }

        internal static bool IsLoggedIn()
        {
            // An authentication key is enough on its own; otherwise both Email and Password must
            // be non-empty. Their Length is read directly, so they must be non-null strings.
            return ApplicationPreferences.AuthenticationKey != Guid.Empty || (ApplicationPreferences.Email.Length > 0 && ApplicationPreferences.Password.Length > 0);
        }

        /// <summary>
        /// The stored zone id is resolved once and cached; with nothing stored, the device's local
        /// zone id is used. If the id cannot be found, the error is reported with the id attached
        /// and TimeZoneInfo.Local is returned without caching, so the lookup and the report repeat
        /// on every later get.
        /// </summary>
        internal static TimeZoneInfo TimeZone
        {
            get
            {
                if (_TimeZone != null)
                {

                    return _TimeZone;
                }
                var lTimeZoneID = "";
                try
                {
                    lTimeZoneID = GetDepreciatedOrNew("AccountTimeZone", TimeZoneInfo.Local.Id);

                    _TimeZone = TimeZoneInfo.FindSystemTimeZoneById(lTimeZoneID);
                    return _TimeZone;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("TimeZoneID", lTimeZoneID);


                    ErrorLogging.SendError(ex, false);

                    return TimeZoneInfo.Local;
                }


            }
            set
            {
                // A null zone is ignored, which keeps the stored and cached values.
                if (value == null)
                    return;

                SharedProperty.Set("AccountTimeZone", value.Id);
                // The zone is looked up again by id after the id has been saved, so an id the
                // system cannot find is already persisted when this line throws.
                _TimeZone = TimeZoneInfo.FindSystemTimeZoneById(value.Id);
            }


        }

        /// <summary>
        /// Stored as raw ticks. Empty storage gives null, and any parse failure also gives null
        /// without a report. The rebuilt DateTime has Unspecified kind because only the ticks are
        /// kept.
        /// </summary>
        internal static DateTime? DayResetTime
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("DeviceDayResetInTicks", "");

                    DateTime? lReturn = null;
                    if (lValue != string.Empty)
                        lReturn = new DateTime(long.Parse(lValue));

                    return lReturn;
                }
                catch { return null; }
            }
            set
            {
                // A null value is ignored, so this property cannot clear a stored reset time.
                if (value == null) { return; }
                SharedProperty.Set("DeviceDayResetInTicks", value.Value.Ticks.ToString());
            }
        }

        internal static DateTime AccountDateTime
        {
            get
            {
                var tz = TimeZone;
                if (tz != null)
                {
                    // Converts the current UTC time into the account's zone, then passes it
                    // through alignWithServerUtc.
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz).alignWithServerUtc();
                }
                else
                    return DateTime.Now;
            }
        }
        /// <summary>
        /// Empty storage gives Guid.Empty, which is cached. A malformed value is reported and
        /// returns Guid.Empty without caching, so each later get retries the parse and reports
        /// again.
        /// </summary>
        internal static Guid AccountGuid
        {
            get
            {
                if (_AccountGuid != null && _AccountGuid != null)
                {

                    return _AccountGuid.Value;
                }

                try
                {
                    var lAccountGuid = GetDepreciatedOrNew("AccountGuid", "");

                    _AccountGuid = (lAccountGuid == "" ? Guid.Empty : Guid.Parse(lAccountGuid));
                    return _AccountGuid.Value;
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return Guid.Empty;
                }
            }
            set
            {
                SharedProperty.Set("AccountGuid", value.ToString());
                _AccountGuid = value;
            }
        }
        internal static Guid UserGuid
        {
            get
            {
                if (_UserGuid != null && _UserGuid != null)
                {

                    return _UserGuid.Value;
                }
                try
                {
                    var lUserGuid = GetDepreciatedOrNew("UserGuid", "");

                    // Accepts only the hyphenated "D" form (8-4-4-4-12 hex digits), whereas
                    // AccountGuid uses Guid.Parse and accepts other forms too. The setter's
                    // ToString() writes the "D" form, so values set here read back.
                    _UserGuid = (lUserGuid == string.Empty ? Guid.Empty : Guid.ParseExact(lUserGuid, "D"));
                    return _UserGuid.Value;
                }
                catch (Exception ex)
                {


                    ErrorLogging.SendError(ex, false);

                    return Guid.Empty;

                }
            }
            set
            {

                SharedProperty.Set("UserGuid", value.ToString());
                _UserGuid = value;

            }
        }


        internal static bool UserEnforceGps
        {
            get
            {
                if (_UserEnforceGps != null && _UserEnforceGps != null)
                {

                    return _UserEnforceGps.Value;
                }
                try
                {
                    var lValue = GetDepreciatedOrNew("UserEnforceGps", "");

                    // Empty storage gives false, which is cached. Text that bool.Parse rejects
                    // returns false, without caching and without a report.
                    _UserEnforceGps = (lValue != "" && bool.Parse(lValue) ? true : false);
                    return _UserEnforceGps.Value;
                }
                catch
                {
                    return false;
                }
            }
            set
            {

                SharedProperty.Set("UserEnforceGps", value.ToString());
                _UserEnforceGps = value;

            }
        }


        internal static bool AllowClockOutAllFeature
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("AllowClockOutAllFeature", "");

                    // Defaults to true when nothing is stored, while text that cannot be parsed
                    // gives false. This flag is not cached, so every get reads storage.
                    return (lValue == "" || bool.Parse(lValue) ? true : false);
                    
                }
                catch
                {
                    return false;
                }
            }
            set
            {

                SharedProperty.Set("AllowClockOutAllFeature", value.ToString());
                

            }
        }

        internal static int? CollectHashTag
        {
            get
            {
                if (_CollectHashTag != null)
                {

                    return _CollectHashTag.Value;
                }
                try
                {
                    var lValue = GetDepreciatedOrNew("CollectHashTag", "");

                    // An empty value gives null; for example, "25" gives 25.
                    _CollectHashTag = (lValue != "" ? int.Parse(lValue) : (int?)null);
                    return _CollectHashTag;
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return null;
                }
            }
            set
            {

                // A null value formats as "", which the getter reads back as null, so a null set
                // round-trips.
                SharedProperty.Set("CollectHashTag", value.ToString());
                _CollectHashTag = value;

            }
        }


        internal static RoleType UserRole
        {
            get
            {
                try
                {
                    // Stored as the enum's short value. Missing or unparsable text falls back to
                    // TeamLeader. Any number in short range casts without error, even one the enum
                    // does not name.
                    return (RoleType)short.Parse(GetDepreciatedOrNew("UserRole", ((short)RoleType.TeamLeader).ToString()));
                }
                catch { return RoleType.TeamLeader; }
            }
            set { SharedProperty.Set("UserRole", ((short)value).ToString()); }
        }

        internal static bool UserDetailsChanged
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("UserDetailsChanged", "");

                    // Both missing storage and a parse failure give true, so unknown state is
                    // treated as changed.
                    return (lValue == "" || bool.Parse(lValue) ? true : false);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return true;
                }
            }
            set
            {

                SharedProperty.Set("UserDetailsChanged", value.ToString());

            }
        }

        internal static bool AllowJobAdditions
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("AllowJobAdditions", "");

                    // Missing storage gives false, but a parse failure is reported and gives true,
                    // so the two fallbacks differ.
                    return (lValue != "" && bool.Parse(lValue) ? true : false);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return true;
                }
            }
            set
            {

                SharedProperty.Set("AllowJobAdditions", value.ToString());

            }
        }

        internal static bool CanSeeAllActivePersons
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("CanSeeAllActivePersons", "");

                    // Both missing storage and a parse failure give false.
                    return (lValue != "" && bool.Parse(lValue) ? true : false);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return false;
                }
            }
            set
            {

                SharedProperty.Set("CanSeeAllActivePersons", value.ToString());

            }
        }

        internal static bool CanSeeAllOpenProjects
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("CanSeeAllOpenProjects", "");

                    return (lValue != "" && bool.Parse(lValue) ? true : false);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return false;
                }
            }
            set
            {
                // Must compare against the current value before the new value is stored below. On
                // a change, both job sync timestamps are reset to a fixed early date. Turning
                // visibility off also purges local job instances. Setting the same value again
                // does none of this.
                if(CanSeeAllOpenProjects != value)
                {
                    DataClasses.JobInstance.SetLastSyncDown(new DateTime(2000, 1, 1));
                    DataClasses.JobContext.SetLastSyncDown(new DateTime(2000, 1, 1));
                    if (!value)
                        DataClasses.JobInstance.PurgeAll();
                }

                    
                SharedProperty.Set("CanSeeAllOpenProjects", value.ToString());

            }
        }

        internal static bool CanSeeAllActivities
        {
            get
            {
                try
                {
                    var lValue = GetDepreciatedOrNew("CanSeeAllActivities", "");

                    return (lValue != "" && bool.Parse(lValue) ? true : false);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return true;
                }
            }
            set
            {
                // The getter returns true when the stored text cannot be parsed, so setting true
                // in that state counts as no change and skips the reset. On a real change, the
                // activity sync time is reset, and turning visibility off purges local activity
                // codes.
                if (CanSeeAllActivities != value)
                {
                    DataClasses.ActivityCode.SetLastSync(new DateTime(2000, 1, 1));
                    if (!value)
                        DataClasses.ActivityCode.PurgeAll();
                }

                SharedProperty.Set("CanSeeAllActivities", value.ToString());

            }
        }

        internal static JobPolicyFlags? JobsPolicy
        {
            get
            {
                try
                {
                    // Stored as the flags' short value, defaulting to
                    // AllowJobAllocationWithOptionForNone. The getter never returns null even
                    // though the type is nullable, and a null set is ignored.
                    return (JobPolicyFlags)short.Parse(GetDepreciatedOrNew("DeviceJobsPolicy", ((short)JobPolicyFlags.AllowJobAllocationWithOptionForNone).ToString()));
                }
                catch (Exception ex) { ErrorLogging.SendError(ex, false); return JobPolicyFlags.AllowJobAllocationWithOptionForNone; }
            }
            set
            {
                if (value == null)
                    return;

                SharedProperty.Set("DeviceJobsPolicy", ((short)value).ToString());
            }
        }
        internal static bool ForceContactlessProjectAndActivityTagging
        {
            get
            {
                // True only when a Contactless permission is active at the account's current time
                // and grants FullAccess. With no active permission the comparison is against null,
                // which gives false.
                return DataClasses.FeaturePermission.Find.ActivePermission(FeatureFlag.Contactless, AccountDateTime)?.Permission == PermissionFlag.FullAccess;
            }
        }
        /// <summary>
        /// A fixed value that does not read storage.
        /// </summary>
        internal static int JobCountSearchThreshold
        {
            get
            {

                return 100;
            }
        }
        internal static int ActivityCountSearchThreshold
        {
            get
            {
                return 100;
            }
        }

        public static string DeviceLabel 
        {
            // Returns the stored label, or a fixed default text when none is stored.
            get { return GetDepreciatedOrNew("DeviceLabel", "www.BralaVel.com"); }
            set { SharedProperty.Set("DeviceLabel", value); }
        }

        internal static int SyncIntervalOnPeakMilliseconds
        {
            get
            {
                // 15 minutes is 900,000 ms. The stored value is also in milliseconds, although the
                // key names no unit.
                var defaultValue = (int)TimeSpan.FromMinutes(15).TotalMilliseconds;
                try
                {
                    var lValue = GetDepreciatedOrNew("SyncIntervalOnPeak", defaultValue.ToString());

                    return int.Parse(lValue);
                }
                catch(Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return defaultValue;
                }
            }
            set
            {
                SharedProperty.Set("SyncIntervalOnPeak", value.ToString());
            }
        }
        internal static int SyncIntervalOffPeakMilliseconds
        {
            get
            {
                // 60 minutes is 3,600,000 ms, the default when nothing is stored or parsing fails.
                var defaultValue = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
                try
                {
                    var lValue = GetDepreciatedOrNew("SyncIntervalOffPeak", defaultValue.ToString());
                    return int.Parse(lValue);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex, false);

                    return defaultValue;
                }
            }
            set
            {
                SharedProperty.Set("SyncIntervalOffPeak", value.ToString());
            }
        }
    }

}
