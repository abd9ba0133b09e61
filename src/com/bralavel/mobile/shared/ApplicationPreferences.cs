/*
 * Keeps app-wide settings as strings in the shared property store and exposes each one as a typed
 * static property. Credentials and some device identifiers are encrypted and decrypted through
 * PasswordEncoder. Reads go through AccountSettings.GetDepreciatedOrNew or SharedProperty lookups
 * with a fallback value, and writes go to SharedProperty.Set under the same key names. Numbers and
 * times are kept as text, usually tick counts or invariant-culture strings, and are parsed again
 * on each read; most parse failures fall back to a default. Only EnforceGps keeps an in-memory
 * cache, and the nested Api and ExceptionsReported classes group per-endpoint query times, integer
 * limits and per-key error report times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.bralavel.mobile.shared.DataClasses;
using static com.bralavel.mobile.shared.Security;

namespace com.bralavel.mobile.shared
{
    /// <summary>
    /// Every member is static, so each value is shared across the process.
    /// </summary>
    internal class ApplicationPreferences
    {
        /// <summary>
        /// Stored as the encrypted text of the GUID's string form. An absent or empty value reads
        /// as Guid.Empty, while a decrypted value that is not a valid GUID makes new Guid throw a
        /// FormatException to the caller.
        /// </summary>
        internal static Guid AuthenticationKey
        {
            get
            {
                string authKey = com.bralavel.mobile.shared.DataClasses.SharedProperty.GetValue("ApplicationPreferences.AuthenticationKey", "");
                if (authKey.Length > 0)
                    return new Guid(PasswordEncoder.Decrypt(authKey));
                else
                    return Guid.Empty;
            }
            set
            {
                var valueEncrypted = PasswordEncoder.Encrypt(value.ToString());
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("ApplicationPreferences.AuthenticationKey", valueEncrypted);
            }
        }

        /// <summary>
        /// Encrypted at rest; a null or empty stored value reads back as an empty string instead of
        /// being decrypted.
        /// </summary>
        internal static string Email
        {
            get
            {
                string rememberedAccountEmail = AccountSettings.GetDepreciatedOrNew("AccountEmail", "");
                if(rememberedAccountEmail?.Length>0)
                    return PasswordEncoder.Decrypt(rememberedAccountEmail);
                else
                    return "";
            }
            set
            {
                var valueEncrypted = PasswordEncoder.Encrypt(value);
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("AccountEmail", valueEncrypted);
            }
        }

        /// <summary>
        /// Uses the same encrypt-on-write and decrypt-on-read scheme as Email, under the
        /// AccountPassword key.
        /// </summary>
        internal static string Password
        {
            get
            {
                string rememberedAccountPassword = AccountSettings.GetDepreciatedOrNew("AccountPassword", "");
                if (rememberedAccountPassword.Length > 0)
                    return PasswordEncoder.Decrypt(rememberedAccountPassword);
                else
                    return "";
            }
            set
            {
                var valueEncrypted = PasswordEncoder.Encrypt(value);
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("AccountPassword", valueEncrypted);
            }
        }

        /// <summary>
        /// Cache for EnforceGps. It stays null until the first successful parse, so a failed parse
        /// is tried again on the next read.
        /// </summary>
        private static bool? _EnforceGps;
        internal static bool EnforceGps
        {
            get
            {
                if (_EnforceGps.HasValue)
                    if (_EnforceGps.HasValue) return _EnforceGps.Value;

                try
                {
                    // The fallback is the string "False", so a missing key parses to false and is
                    // cached. A stored value that bool.Parse rejects is reported, and the getter
                    // returns false without caching it.
                    _EnforceGps = bool.Parse(AccountSettings.GetDepreciatedOrNew("AccountEnforceGps", false.ToString()));
                    return _EnforceGps.Value;
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex);
                }

                return false;
            }
            // Writes the store and the cache together. Once the cache is filled, changes made to
            // the AccountEnforceGps key by any other path are not seen.
            set
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("AccountEnforceGps", value.ToString());
                _EnforceGps = value;
            }
        }

        /// <summary>
        /// Location is required when either the user-level flag is true or the stored account-level
        /// EnforceGps flag is true; the user-level flag is set from the user's app preferences in
        /// SQLiteDataController.User.UpdateLocal.
        /// </summary>
        internal static bool IsLocationRequiredToClockIn()
        {
            return AccountSettings.UserEnforceGps || EnforceGps;
        }

        /// <summary>
        /// Returns the oldest of the ten per-type sync timestamps, covering both directions, so it
        /// marks the point up to which every type has synced. For example, if every type synced
        /// this morning but ClockEntry uploads last synced yesterday, yesterday's time is returned.
        /// </summary>
        internal static DateTime LastSuccessfullSync
        {
            get
            {
                try
                {
                    List<DateTime> syncTimes = new List<DateTime>() {
                        ActivityCode.GetLastSync(),

                        ClockEntry.GetLastSyncUp(),
                        ClockEntry.GetLastSyncDown(),

                        Employee.GetLastSync(),

                        HashTag.GetLastSync(),
                        HashTagEntry.GetLastSyncUp(),

                        JobContext.GetLastSyncDown(),
                        JobContext.GetLastSyncUp(),

                        JobInstance.GetLastSyncUp(),
                        JobInstance.GetLastSyncDown()
                    };

                    // On this non-empty list, FirstOrDefault after ordering is simply the minimum.
                    return syncTimes.OrderBy(dt => dt).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    // If any one getter fails, the error is reported and the whole result falls
                    // back to DateTime.MinValue.
                    ErrorLogging.SendError(ex);
                }

                return default(DateTime);
            }
            set
            {
                // Stored as the tick count in decimal text.
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("LastSuccessfulSyncInTicks", value.Ticks.ToString());
            }
        }

        /// <summary>
        /// Applies the same minimum rule as LastSuccessfullSync, but over the six download-side
        /// timestamps only, so upload progress does not hold it back.
        /// </summary>
        internal static DateTime LastSuccessfullSyncDown
        {
            get
            {
                try
                {
                    List<DateTime> syncTimes = new List<DateTime>() {
                        ActivityCode.GetLastSync(),

                        ClockEntry.GetLastSyncDown(),
                        Employee.GetLastSync(),
                        HashTag.GetLastSync(),
                        JobContext.GetLastSyncDown(),
                        JobInstance.GetLastSyncDown()
                    };

                    return syncTimes.OrderBy(dt => dt).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex);
                }

                return default(DateTime);
            }
            set
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("LastSuccessfulSyncDownInTicks", value.Ticks.ToString());
            }
        }

        /// <summary>
        /// Kept encrypted, while the two Firebase registration values below are stored as plain
        /// text.
        /// </summary>
        internal static string DeviceGCMregistrationId
        {
            get
            {
                string devId = AccountSettings.GetDepreciatedOrNew("DeviceGCMregistrationId", "");
                if (devId.Length > 0)
                    return PasswordEncoder.Decrypt(devId);
                else
                    return "";
            }
            set
            {
                var valueEncrypted = PasswordEncoder.Encrypt(value);
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("DeviceGCMregistrationId", valueEncrypted);
            }
        }

        internal static string DeviceFirebaseMessagingregistrationId
        {
            get
            {
                string devId = AccountSettings.GetDepreciatedOrNew("DeviceFirebaseMessagingregistrationId", "");
                if (devId.Length > 0)
                    return devId;
                else
                    return "";
            }
            set
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("DeviceFirebaseMessagingregistrationId", value);
            }
        }

        internal static string DeviceFirebaseMessagingRegistedIdWithNotificationHubs
        {
            get
            {
                string devId = AccountSettings.GetDepreciatedOrNew("DeviceFirebaseMessagingRegistedIdWithNotificationHubs", "");
                if (devId.Length > 0)
                    return devId;
                else
                    return "";
            }
            set
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("DeviceFirebaseMessagingRegistedIdWithNotificationHubs", value);
            }
        }

        /// <summary>
        /// Each read hands out the stored number and writes back the next one, so a stored 5
        /// returns 5 and leaves 6 for the next call.
        /// </summary>
        internal static short NotificationId
        {
            get
            {
                try
                {
                    var storedId = short.Parse(AccountSettings.GetDepreciatedOrNew("NotificationId", ""));
                    // storedId + 1 is int arithmetic. After 32767 the stored "32768" fails
                    // short.Parse on the next read, and the counter restarts at 0.
                    com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("NotificationId", (storedId + 1).ToString());
                    return storedId;
                }
                catch
                {
                    // A missing value resets the counter to 0, because short.Parse throws on the
                    // empty fallback; any other failure in the try block does the same.
                    com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("NotificationId", 0.ToString());
                    return 0;
                }
            }
            set
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("NotificationId", value.ToString());
            }
        }

        public static string DeviceUniqueID
        {
            get
            {
                return Security.PasswordEncoder.Decrypt(AccountSettings.GetDepreciatedOrNew("DeviceUniqueID", ""));
            }
            set
            {
                var valueEncrypted = Security.PasswordEncoder.Encrypt(value);
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("DeviceUniqueID", valueEncrypted);
            }
        }

        public static string AppVersionCode
        {
            get
            {
                // Kept as plain text, with "0" returned when nothing is stored.
                return AccountSettings.GetDepreciatedOrNew("AppVersionCode", "0");
            }
            set
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("AppVersionCode", value);
            }
        }

        /// <summary>
        /// Groups integer limits and per-endpoint query times, each stored under its own key.
        /// </summary>
        public static class Api
        {
            /// <summary>
            /// The time is stored as ticks under "LastQueried : " followed by the endpoint text. A
            /// missing entry hands null to long.Parse, and an unparseable one also throws. Both
            /// cases store 0 ticks and return DateTime.MinValue, so later reads parse cleanly.
            /// </summary>
            internal static DateTime LastQueried(string ApiEndpoint)
            {
                var key = $"LastQueried : {ApiEndpoint}";
                try
                {
                    return new DateTime(long.Parse(com.bralavel.mobile.shared.DataClasses.SharedProperty.Get(key)?._Value));
                }
                catch (Exception)
                {
                    SetLastQueried(ApiEndpoint, default(DateTime));
                    return default(DateTime);
                }
            }
            internal static void SetLastQueried(string ApiEndpoint, DateTime utcTime)
            {
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set($"LastQueried : {ApiEndpoint}", utcTime.Ticks.ToString());
            }
            /// <summary>
            /// A missing entry returns the built-in default without reporting, while an unparseable
            /// one is reported and also returns the default. The three properties below follow the
            /// same pattern with their own defaults.
            /// </summary>
            internal static int MaxInsertLengthPerDataType
            {
                get
                {
                    var defaultValue = 100;
                    var key = "MaxInsertLengthPerDataType";
                    try
                    {
                        var prop = com.bralavel.mobile.shared.DataClasses.SharedProperty.Get(key);
                        if (prop != null)
                            return int.Parse(prop._Value);
                        else
                            return defaultValue;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogging.SendError(ex);
                    }
                    return defaultValue;
                }
                set
                {
                    com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("MaxInsertLengthPerDataType", value.ToString());
                }
            }
            internal static int MaxResultLengthPerType
            {
                get
                {
                    var defaultValue = 500;
                    var key = "MaxResultLengthPerType";
                    try
                    {
                        var prop = com.bralavel.mobile.shared.DataClasses.SharedProperty.Get(key);
                        if (prop != null)
                            return int.Parse(prop._Value);
                        else
                            return defaultValue;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogging.SendError(ex);
                    }
                    return defaultValue;
                }
                set
                {
                    com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("MaxResultLengthPerType", value.ToString());
                }
            }
            internal static int MaxInsertsPer24HrsPerDevice
            {
                get
                {
                    var defaultValue = 1000;
                    var key = "MaxInsertsPer24HrsPerDevice";
                    try
                    {
                        var prop = com.bralavel.mobile.shared.DataClasses.SharedProperty.Get(key);
                        if (prop != null)
                            return int.Parse(prop._Value);
                        else
                            return defaultValue;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogging.SendError(ex);
                    }
                    return defaultValue;
                }
                set
                {
                    com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("MaxInsertsPer24HrsPerDevice", value.ToString());
                }
            }
            internal static int MaxResultsPer24HrsPerDeviceClientId
            {
                get
                {
                    var defaultValue = 2000;
                    var key = "MaxResultsPer24HrsPerDeviceClientId";
                    try
                    {
                        var prop = com.bralavel.mobile.shared.DataClasses.SharedProperty.Get(key);
                        if (prop != null)
                            return int.Parse(prop._Value);
                        else
                            return defaultValue;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogging.SendError(ex);
                    }
                    return defaultValue;
                }
                set
                {
                    com.bralavel.mobile.shared.DataClasses.SharedProperty.Set("MaxResultsPer24HrsPerDeviceClientId", value.ToString());
                }
            }
        }
        public static class ExceptionsReported
        {
            /// <summary>
            /// Reads the time stored for one error key, defaulting to DateTime.MinValue written in
            /// the invariant culture. A stored value that DateTime.Parse cannot read throws to the
            /// caller.
            /// </summary>
            public static DateTime GetLastTimeExceptionWasReported(string key)
            {
                var keyInner = $"LastTimeExceptionWasReported:{key}";
                var defaultValue = default(DateTime).ToString(CultureInfo.InvariantCulture);
                var lastExceptionTimeReported = $"{AccountSettings.GetDepreciatedOrNew(keyInner, defaultValue)}";
                var lastExceptionTime = DateTime.Parse(lastExceptionTimeReported, CultureInfo.InvariantCulture);
                return lastExceptionTime;
            }

            public static void SetLastTimeExceptionWasReported(string key)
            {
                // Under the invariant culture, the "F" pattern writes the full date and long time
                // to whole seconds, which the invariant parse above can read back. The text
                // carries no UTC marker, so the parsed value has DateTimeKind.Unspecified.
                var lastErrorReportedTime = DateTime.UtcNow.ToString("F", CultureInfo.InvariantCulture);
                com.bralavel.mobile.shared.DataClasses.SharedProperty.Set($"LastTimeExceptionWasReported:{key}", lastErrorReportedTime);
            }
        }
    }
}
