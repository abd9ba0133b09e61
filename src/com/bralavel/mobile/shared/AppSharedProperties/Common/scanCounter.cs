/*
 * Counts scans per UTC hour of the day, using one SharedProperty key per hour, and uses the 24
 * tallies to judge whether an hour is busy. Grow reads the hour's tally and writes it back plus
 * one. IsPeakTime compares one hour's tally with the integer average over all 24 hours.
 */
using com.bralavel.mobile.shared.DataClasses;
using System;

namespace com.bralavel.mobile.shared.AppSharedProperties.Common
{
    static class scanCounter
    {
        /// <summary>
        /// Replace swaps the single "0" for the hour. Hour 5 gives "scanCounter[5]" and hour 13
        /// gives "scanCounter[13]".
        /// </summary>
        const string keySignature = "scanCounter[0]";

        internal static void Grow(int hourOfDayUtc)
        {
            var key = keySignature.Replace("0", hourOfDayUtc.ToString());
            var value = (Get.TotalHitsAtHourOfDay(hourOfDayUtc) + 1).ToString();

            SharedProperty.Set(key, value);
        }

        /// <summary>
        /// Example: 240 hits across the day gives an average of 10. An hour with 12 hits is peak, 8
        /// is not, and 0 is not. While the whole day has fewer than 100 hits, every hour counts as
        /// peak.
        /// </summary>
        internal static bool IsPeakTime(int hourOfDayUtc)
        {
            var average = Get.Average();
            var currentHour = Get.TotalHitsAtHourOfDay(hourOfDayUtc);

            if (Get.TotalHitsAtAllHours() < 100)
                return true;    // techically we have no data to tell if it is peaktime so it must be

            if (currentHour == 0)
                return false;   // No scan has happened this hour before. So not peak time
            else
                if (currentHour < average) return false; // Lesser hit than the average so not peak time

            return true;
        }

        internal static class Get
        {
            /// <summary>
            /// A key that has never been written reads as 0. A stored value that is not an integer
            /// makes int.Parse throw.
            /// </summary>
            internal static int TotalHitsAtHourOfDay(int hourOfDayUtc)
            {
                var result = SharedProperty.Get(keySignature.Replace("0", hourOfDayUtc.ToString()));
                if (result != null) return int.Parse(result._Value);
                else return 0;
            }

            internal static int TotalHitsAtAllHours()
            {
                var total = 0;
                for (var hour = 0; hour <= 23; hour++)
                    total += TotalHitsAtHourOfDay(hour);
                return total;
            }

            internal static int Average()
            {
                var total = 0;
                for (var hour = 0; hour <= 23; hour++)
                    total += TotalHitsAtHourOfDay(hour);
                // Integer division truncates. A total of 47 gives an average of 1, so any hour
                // with at least 1 hit passes the average test.
                return total / 24;
            }
            internal static int Highest()
            {
                var highest = 0;
                for (var hour = 0; hour <= 23; hour++)
                {
                    var tally = TotalHitsAtHourOfDay(hour);
                    if (tally > highest) highest = tally;
                }
                return highest;
            }
            internal static int Lowest()
            {
                // Starting from Highest ensures the loop ends at the smallest of the 24 tallies.
                // When every tally is zero the result is 0.
                var lowest = Highest();
                for (var hour = 0; hour <= 23; hour++)
                {
                    var tally = TotalHitsAtHourOfDay(hour);
                    if (tally < lowest) lowest = tally;
                }
                return lowest;
            }

        }
    }

}
