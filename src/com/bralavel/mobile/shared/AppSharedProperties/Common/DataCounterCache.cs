/*
 * Keeps two whole-number counters in the SharedProperty store under keys that begin with
 * "Common.DataCounterCache.". Get parses the stored text and falls back to 0 when nothing is
 * stored. Set writes the number back as text.
 */
using com.bralavel.mobile.shared.DataClasses;

namespace com.bralavel.mobile.shared.AppSharedProperties.Common
{
    static class DataCounterCache
    {
        const string KeySignaturePrefix = "Common.DataCounterCache.";

        static string Key(string propertyName)
        {
            return KeySignaturePrefix + propertyName;
        }

        internal static class Get
        {
            internal static int EmployeesClockedInLocally()
            {
                // int.Parse throws on stored text that is not a plain integer. Text written by
                // Set, which is value.ToString(), always parses back.
                return int.Parse(SharedProperty.GetValue(Key("EmployeesClockedInLocally"), "0"));
            }
            internal static int TasksVisibleLocally()
            {
                return int.Parse(SharedProperty.GetValue(Key("TasksVisibleLocally"), "0"));
            }
        }

        internal static class Set
        {
            internal static void EmployeesClockedInLocally(int value)
            {
                SharedProperty.Set(Key("EmployeesClockedInLocally"), value.ToString());
            }
            internal static void TasksVisibleLocally(int value)
            {
                SharedProperty.Set(Key("TasksVisibleLocally"), value.ToString());
            }
        }
    }
}
