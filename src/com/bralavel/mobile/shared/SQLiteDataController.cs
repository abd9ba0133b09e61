/*
 * Applies user data from a UserPublicInfo record to local settings and tables. User keeps its own
 * last-sync time as an invariant-culture string in SharedProperty. UpdateLocal copies identity,
 * role, permission flags and time zone into AccountSettings, then writes feature permissions row
 * by row through DataClasses.FeaturePermission. The Persist helpers insert or update each record
 * in the matching local table and do nothing for a null list.
 */
using com.bralavel.mobile.shared.AppSharedProperties;
using com.bralavel.mobile.shared.DataClasses;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared
{
    internal class SQLiteDataController
    {
        internal class User
        {
            internal static DateTime GetLastSync()
            {
                try
                {
                    // The fallback date is formatted with the current culture but parsed with the
                    // invariant one. When that text or the stored text does not parse, the catch
                    // returns the same fixed fallback date.
                    return Convert.ToDateTime(SharedProperty.GetValue("LastSync-User", new DateTime(2000, 1, 1, 0, 0, 0).ToString()), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return new DateTime(2000, 1, 1, 0, 0, 0);
                }
            }
            internal static void SetLastSync(DateTime value)
            {
                SharedProperty.Set("LastSync-User", value.ToString(CultureInfo.InvariantCulture));
            }
            internal static void UpdateLocal(UserPublicInfo info, Action<Exception> onErrorCallback)
            {
                if (info == null)
                    return;

                AppSharedProperties.Sync.SyncProperties.Set.ConsoleOutput("Getting user info");
                try
                {
                    // Fields are assigned in order, so if a later step throws, the values already
                    // copied stay in AccountSettings and the error goes to onErrorCallback.
                    AccountSettings.UserGuid = info.Id;
                    AccountSettings.AccountGuid = info.AccountId;

                    AccountSettings.AllowJobAdditions = info.AppPrefs.CanAddTasks;
                    // Missing optional flags take fixed defaults: GPS enforcement, seeing all
                    // active persons and seeing all open projects default to false, while
                    // clock-all-out and seeing all activities default to true.
                    AccountSettings.UserEnforceGps = (info.AppPrefs.GetGps.HasValue) ? info.AppPrefs.GetGps.Value : false;
                    AccountSettings.CollectHashTag = info.AppPrefs.GetHashtag;
                    AccountSettings.UserRole = info.Role;
                    AccountSettings.AllowClockOutAllFeature = info.AppPrefs.CanClockAllOut.HasValue ? info.AppPrefs.CanClockAllOut.Value : true;
                    AccountSettings.CanSeeAllActivePersons = info.AppPrefs.CanSeeAllActivePersons.HasValue ? info.AppPrefs.CanSeeAllActivePersons.Value : false;
                    AccountSettings.CanSeeAllOpenProjects = info.AppPrefs.CanSeeAllOpenProjects.HasValue ? info.AppPrefs.CanSeeAllOpenProjects.Value : false;
                    AccountSettings.CanSeeAllActivities = info.AppPrefs.CanSeeAllActiveActivities.HasValue ? info.AppPrefs.CanSeeAllActiveActivities.Value : true;

                    // Without a time zone id the stored zone is left unchanged; otherwise the
                    // Windows zone id is converted to an Olson name.
                    if (info.TimeZoneId != null)
                        AccountSettings.TimeZone = TimeZoneInfoHelper.WindowsTimeZoneInfoIDToOlsonTimeZone(info.TimeZoneId);

                    PersistFeaturePermissions(info.AppPrefs?.InterfaceOptions?.FeaturePermissions.ToList());
                }
                catch (Exception ex)
                {
                    onErrorCallback(ex);
                }
            }
        }

        protected static void PersistFeaturePermissions(List<BralaVel.secure.bralavel.com.v2.FeaturePermission> permissions)
        {
            if (permissions == null) return;

            foreach (var feature in permissions)
                DataClasses.FeaturePermission.InsertOrUpdate(feature.Id, feature.Status, feature.Feature, feature.Permission, feature.DayOfWeek, feature.SpecificDate, feature.MinutesFromMidnight);
        }
        protected static void PersistHardwarePreferences(List<BralaVel.secure.bralavel.com.v2.HardwarePreference> preferences)
        {
            if (preferences == null) return;

            foreach (var pref in preferences)
                DataClasses.HardwarePreference.InsertOrUpdate(pref.Id, pref.Status, pref.Preference, pref.PreferenceValue, pref.DayOfWeek, pref.SpecificDate, pref.MinutesFromMidnight);
        }
    }
}
