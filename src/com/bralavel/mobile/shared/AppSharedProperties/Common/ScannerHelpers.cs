/*
 * Stores the scanner's current selections as strings in SharedProperty under keys that begin with
 * "Common.ScannerHelpers.". These are a clock intent, several GUID ids and the time of the last
 * database clean. Each getter parses the stored text and falls back to a default: In, Guid.Empty,
 * or 1 January 2000. Each setter converts its value to text and turns a null id into Guid.Empty.
 * ResetCache clears selections by calling the setters with null. Setting a job instance can also
 * clear the selected activity code when that activity does not fit the new job's context.
 */
using System;
using System.Runtime.CompilerServices;

using com.bralavel.mobile.shared.DataClasses;

namespace com.bralavel.mobile.shared.AppSharedProperties.Common
{
    static class ScannerHelpers
    {
        const string KeySignaturePrefix = "Common.ScannerHelpers.";

        static string Key(string propertyName)
        {
            return KeySignaturePrefix + propertyName;
        }

        /// <summary>
        /// Chooses which selection ResetCache clears: both, only the job instance, or only the
        /// activity code.
        /// </summary>
        internal enum ResetCacheFlags
        {
            RESET_CACHE_ALL,
            RESET_CACHE_JOBINSTANCE,
            RESET_CACHE_ACTIVITYCODE
        }

        /// <summary>
        /// Clearing goes through the setters. RESET_CACHE_ALL and RESET_CACHE_JOBINSTANCE therefore
        /// also run the job-instance lookup in SelectedJobInstanceId, this time for Guid.Empty. A
        /// value outside the enum matches no case and changes nothing.
        /// </summary>
        internal static void ResetCache(ResetCacheFlags flags = ResetCacheFlags.RESET_CACHE_ALL)
        {
            switch (flags)
            {
                case ResetCacheFlags.RESET_CACHE_ALL:
                    Set.SelectedJobInstanceId(null);
                    Set.SelectedActivityCodeId(null);
                    break;
                case ResetCacheFlags.RESET_CACHE_JOBINSTANCE:
                    Set.SelectedJobInstanceId(null);
                    break;
                case ResetCacheFlags.RESET_CACHE_ACTIVITYCODE:
                    Set.SelectedActivityCodeId(null);
                    break;
            }
        }
        internal static class Get
        {
            internal static ClockEntry.ClockAction ScannerIntent()
            {
                // The default is In, stored as its number like the setter below.
                return (ClockEntry.ClockAction)Int32.Parse(SharedProperty.GetValue(Key("ScannerIntent"), ((Int32)ClockEntry.ClockAction.In).ToString()));
            }
            internal static Guid SelectedJobInstanceId()
            {
                // Guid.Parse throws on text that is not a GUID. A cleared selection is stored as
                // Guid.Empty, so it reads back as Guid.Empty.
                return Guid.Parse(SharedProperty.GetValue(Key("SelectedJobInstanceId"), Guid.Empty.ToString()));
            }
            internal static Guid SelectedActivityCodeId()
            {
                return Guid.Parse(SharedProperty.GetValue(Key("SelectedActivityCodeId"), Guid.Empty.ToString()));
            }
            internal static Guid SelectedHashTagId()
            {
                return Guid.Parse(SharedProperty.GetValue(Key("SelectedHashTagId"), Guid.Empty.ToString()));
            }
            internal static Guid SelectedJobCardId()
            {
                return Guid.Parse(SharedProperty.GetValue(Key("SelectedJobCardId"), Guid.Empty.ToString()));
            }
            internal static Guid SelectedEmployeeId()
            {
                return Guid.Parse(SharedProperty.GetValue(Key("SelectedEmployeeId"), Guid.Empty.ToString()));
            }
            internal static DateTime LastDatabaseClean()
            {
                // The time is stored as ticks. new DateTime(long) gives DateTimeKind.Unspecified,
                // so the Kind of the value passed to the setter is not kept.
                return new DateTime(Int64.Parse(SharedProperty.GetValue(Key("LastDatabaseClean"), new DateTime(2000, 1, 1).Ticks.ToString())));
            }
        }

        internal static class Set
        {
            internal static void ScannerIntent(ClockEntry.ClockAction value)
            {
                // Stores the numeric value of the enum, which is what the getter's Int32.Parse and
                // cast expect. For example, In is stored as its number, not its name.
                string strValue = ((Int32)value).ToString();
                SharedProperty.Set(Key("ScannerIntent"), strValue);
            }
            internal static void SelectedJobInstanceId(Guid? value)
            {
                // new Guid() equals Guid.Empty, so a null id is stored as the all-zero GUID
                // string. Parsing that string in the getter succeeds.
                if (value == null) value = new Guid();
                SharedProperty.Set(Key("SelectedJobInstanceId"), value.ToString());
                
                // Check for additional switching functionality required
                var jobInstance = JobInstance.Find.ByGUID(value.ToString());
                if (jobInstance != null)
                {
                    var jobContext = jobInstance.jobContext();
                    var activityInContext = ActivityCode.Find.ByGUID(Get.SelectedActivityCodeId().ToString());

                    // The activity is cleared when the job has a context and one of two things
                    // holds. Either _PromptJobCodes equals "False", which is the text
                    // false.ToString() gives; this is an ordinal, case-sensitive match. Or the
                    // current activity has a parent context that is not empty and is not this job
                    // instance's _GUID. If the activity lookup returns null, each ?. comparison
                    // gives null. Null differs from both empty strings and from a non-null _GUID,
                    // so the activity id is cleared in that case too.
                    if (jobContext != null 
                        && (jobContext._PromptJobCodes == false.ToString() 
                            || (activityInContext?._ParentContextGuid != String.Empty 
                                && activityInContext?._ParentContextGuid != Guid.Empty.ToString() 
                                && activityInContext?._ParentContextGuid != jobInstance._GUID)) )
                        SelectedActivityCodeId(null);
                }
                
            }
            internal static void SelectedJobCardId(Guid? value)
            {
                if (value == null) value = new Guid();
                SharedProperty.Set(Key("SelectedJobCardId"), value.ToString());
            }
            internal static void SelectedActivityCodeId(Guid? value)
            {
                if (value == null) value = new Guid();
                SharedProperty.Set(Key("SelectedActivityCodeId"), value.ToString());
            }
            internal static void SelectedHashTagId(Guid? value)
            {
                if (value == null) value = new Guid();
                SharedProperty.Set(Key("SelectedHashTagId"), value.ToString());
            }
            internal static void SelectedEmployeeId(Guid? value)
            {
                if (value == null) value = Guid.Empty;
                SharedProperty.Set(Key("SelectedEmployeeId"), value.ToString());
            }
            internal static void LastDatabaseClean(DateTime value)
            {
                // Only Ticks is stored, so the getter rebuilds the value with no Kind.
                SharedProperty.Set(Key("LastDatabaseClean"), value.Ticks.ToString());
            }
        }
    }



}
