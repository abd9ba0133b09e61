/*
 * Stores sync status in SharedProperty under "Sync.SyncInfo." keys: an updating flag, the UTC time
 * the flag was last written, and console output text. Reading the flag resets it if its timestamp
 * is more than a minute old, so a flag left true goes back to false once it is stale.
 */
using com.bralavel.mobile.shared.DataClasses;
using System;

namespace com.bralavel.mobile.shared.AppSharedProperties.Sync
{
    /// <summary>
    /// Shared application Preferences (API) directly from SharedProperty table.
    /// </summary>
    static class SyncProperties
    { 
        const string KeySignaturePrefix = "Sync.SyncInfo.";
        static string Key(string propertyName)
        {
            return KeySignaturePrefix + propertyName;
        }

        internal static class Get
        {
            internal static bool IsUpdating()
            {
                // Example: the flag was set at 10:00:00 and is read at 10:01:30. The stamp is
                // older than one minute, so the flag is written false and the stamp renewed. An
                // unset stamp reads as 0 ticks, the year 1, which always counts as stale.
                if (IsUpdatingUtc() < DateTime.UtcNow.AddMinutes(-1))
                {
                    Set.IsUpdatingUtc(DateTime.UtcNow);
                    Set.IsUpdating(false);
                }

                return Boolean.Parse(SharedProperty.GetValue(Key("IsUpdating"), "false"));
            }

            internal static DateTime IsUpdatingUtc()
            {
                // The stamp is compared with DateTime.UtcNow, so it must be written from a UTC
                // time. The Set methods here do that.
                return new DateTime(Int64.Parse(SharedProperty.GetValue(Key("IsUpdatingUtc"), "0")));
            }

            internal static String ConsoleOutput()
            {
                return SharedProperty.GetValue(Key("ConsoleOutput"), "");
            }
        }

        internal static class Set
        {
            internal static void IsUpdating(Boolean value)
            {
                // Every write of the flag refreshes its timestamp. That timestamp is what the
                // one-minute check in Get.IsUpdating measures.
                Set.IsUpdatingUtc(DateTime.UtcNow);
                SharedProperty.Set(Key("IsUpdating"), value.ToString());
            }
            internal static void IsUpdatingUtc(DateTime value)
            {
                SharedProperty.Set(Key("IsUpdatingUtc"), value.Ticks.ToString());
            }

            internal static void ConsoleOutput(String value)
            {
                SharedProperty.Set(Key("ConsoleOutput"), value);
            }
        }
    }
}
