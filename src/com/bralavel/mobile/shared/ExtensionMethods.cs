/*
 * Small helpers: shifting times by the device-to-server clock offset, converting between UTC and a
 * given time zone, formatting ages and durations as text, reading epoch milliseconds, mapping
 * Windows time zone ids to IANA ids, and playing the scan beep. The helpers are independent of
 * each other. Two share state: the align methods read
 * AccountSettings.localDateTimeOffsetFromServerUtc, and Beep reuses one MediaPlayer.
 */
using System;
using System.Collections.Generic;
using com.bralavel.mobile.shared.ui;

namespace com.bralavel.mobile.shared
{
    internal static class DateTimeExtensionMethods    {
        /// <summary>
        /// Adds the device-to-server offset; with an offset of +2 seconds, 10:00:00 becomes
        /// 10:00:02. The Kind of the value is kept.
        /// </summary>
        internal static DateTime alignWithServerUtc (this DateTime _dateTime) {
            return _dateTime.AddTicks(AccountSettings.localDateTimeOffsetFromServerUtc.Ticks);
        }
        /// <summary>
        /// Subtracts the same offset, so it undoes alignWithServerUtc as long as the offset has not
        /// changed between the two calls.
        /// </summary>
        internal static DateTime alignWithLocalUtc (this DateTime _dateTime) {
            return _dateTime.AddTicks(-AccountSettings.localDateTimeOffsetFromServerUtc.Ticks);
        }
        /// <summary>
        /// Uses the given ticks instead of the stored offset; 10,000,000 ticks is one second, and a
        /// negative value moves the time earlier.
        /// </summary>
        internal static DateTime alignWithServerUtc (this DateTime _dateTime, Int64 _offsetInTicks) {
            return _dateTime.AddTicks(_offsetInTicks);
        }
        /// <summary>
        /// ConvertTimeFromUtc throws ArgumentException when the value's Kind is Local, so pass UTC
        /// or Unspecified values.
        /// </summary>
        internal static DateTime UtcToLocal (this DateTime utc, TimeZoneInfo tz) {
            return TimeZoneInfo.ConvertTimeFromUtc(utc, tz);
        }
        /// <summary>
        /// ConvertTimeToUtc throws ArgumentException for a local time that falls in a
        /// daylight-saving gap of tz.
        /// </summary>
        internal static DateTime LocalToUtc (this DateTime local, TimeZoneInfo tz) {
            return TimeZoneInfo.ConvertTimeToUtc(local, tz);
        }
        /// <summary>
        /// 45 minutes gives "45 Minutes", 3 hours 5 minutes gives "3 Hours 5 Minutes", and 2 days 4
        /// hours gives "2 Days, 4 Hours"; seconds are dropped.
        /// </summary>
        internal static String ToAgeString (this DateTime _utcDateTime) {
            // Compared with the device's UtcNow, not the server-aligned time, and the input must
            // be UTC, or the age is off by the zone offset.
            TimeSpan age = DateTime.UtcNow - _utcDateTime;

            if (age.TotalMinutes < 60) {
                return age.Minutes + " Minutes";
            } else if (age.TotalDays < 1) {
                return age.Hours + " Hours " + age.Minutes + " Minutes";
            } else {
                return age.Days + " Days, " + age.Hours + " Hours";
            }
        }

        /// <summary>
        /// Custom .NET formats copy the unknown letter n through literally, so with a format such
        /// as "dnn" the "nn" in the output is replaced by the day's ToOccurrenceSuffix in lower
        /// case, and "NN" by the upper-case suffix.
        /// </summary>
        public static String ToString(this DateTime dateTime, String format, Boolean useExtendedSpecifiers) {
            return dateTime.ToString(format)
                       .Replace("nn", dateTime.Day.ToOccurrenceSuffix().ToLower())
                       .Replace("NN", dateTime.Day.ToOccurrenceSuffix().ToUpper());
        }
    }

    internal static class LongExtensionMethods {
        /// <summary>
        /// Counts milliseconds from the Unix epoch; 1,000 gives one second past it. The result has
        /// DateTimeKind.Unspecified.
        /// </summary>
        internal static DateTime ToUtcDateTime (this Int64 milliseconds) {
            return new DateTime(1970, 1, 1).AddMilliseconds(milliseconds);
        }
    }

    internal static class TimeSpanExtensionMethods {
        /// <summary>
        /// Days are folded into the hours, so 1 day 2 hours 3 minutes 4 seconds gives "26:03:04".
        /// Hours are not capped at two digits, and a zero span gives "00:00:00".
        /// </summary>
        internal static String ToHoursMinutesSecondsString (this TimeSpan span) {
            var formatString = "{0}{1}{2}";
            // Duration() makes each test ignore the sign, while the printed parts come from the
            // signed span.
            var hoursStr = span.Duration().Hours > 0 || span.Duration().Days > 0 ? String.Format("{0:D2}:", (span.Hours) + (span.Days * 24)) : "00:";
            var minsStr = span.Duration().Minutes > 0 ? String.Format("{0:D2}:", span.Minutes) : "00:";
            var secsStr = span.Duration().Seconds > 0 ? String.Format("{0:D2}", span.Seconds) : "00";

            var output = String.Format(formatString, hoursStr, minsStr, secsStr);

            if (output.EndsWith(", ")) {
                output = output.Substring(0, output.Length - 2);
            }

            if (String.IsNullOrEmpty(output)) {
                output = "0 seconds";
            }
            return output;
        }

        /// <summary>
        /// 1 day 2 hours 5 minutes gives "26h 5min", and exactly 2 hours gives "2h " with a
        /// trailing space. A span under one minute gives an empty string.
        /// </summary>
        internal static String ToHrsMinsString (this TimeSpan span) {
            String formatString = "{0}{1}";
            String hoursStr = span.Duration().Hours > 0 || span.Duration().Days > 0 ? String.Format("{0:D1}h ", (span.Hours) + (span.Days * 24)) : "";
            String minsStr = span.Duration().Minutes > 0 ? String.Format("{0:D1}min", span.Minutes) : "";

            return String.Format(formatString, hoursStr, minsStr);
        }
    }

    internal static class TimeZoneInfoHelper {
        /// <summary>
        /// Returns null when the Windows id is not in the table. FindSystemTimeZoneById throws
        /// TimeZoneNotFoundException when the device lacks the mapped IANA id, and a null id throws
        /// ArgumentNullException in TryGetValue. The table is rebuilt on every call.
        /// </summary>
        internal static TimeZoneInfo WindowsTimeZoneInfoIDToOlsonTimeZone (String windowsTimeZoneId) {
            //Thanks for CLDR data: http://source.unicode-cldr.org/cldr/trunk/common/supplemental/windowsZones.xml
            Dictionary<string, string> win2olson = new Dictionary<string, string>
                                                   {
                                                       {"Egypt Standard Time", "Africa/Cairo"},
                                                       {"Morocco Standard Time", "Africa/Casablanca"},
                                                       {"South Africa Standard Time", "Africa/Johannesburg"},
                                                       {"W. Central Africa Standard Time", "Africa/Lagos"},
                                                       {"Greenwich Standard Time", "Africa/Monrovia"},
                                                       {"E. Africa Standard Time", "Africa/Nairobi"},
                                                       {"Namibia Standard Time", "Africa/Windhoek"},
                                                       {"Alaskan Standard Time", "America/Anchorage"},
                                                       {"Argentina Standard Time", "America/Argentina/San_Juan"},
                                                       {"Paraguay Standard Time", "America/Asuncion"},
                                                       {"Bahia Standard Time", "America/Bahia"},
                                                       {"SA Pacific Standard Time", "America/Bogota"},
                                                       {"Venezuela Standard Time", "America/Caracas"},
                                                       {"SA Eastern Standard Time", "America/Cayenne"},
                                                       {"Central Standard Time", "America/Chicago"},
                                                       {"Mountain Standard Time (Mexico)", "America/Chihuahua"},
                                                       {"Central Brazilian Standard Time", "America/Cuiaba"},
                                                       {"Mountain Standard Time", "America/Denver"},
                                                       {"Greenland Standard Time", "America/Godthab"},
                                                       {"Central America Standard Time", "America/Guatemala"},
                                                       {"Atlantic Standard Time", "America/Halifax"},
                                                       {"US Eastern Standard Time", "America/Indianapolis"},
                                                       {"SA Western Standard Time", "America/La_Paz"},
                                                       {"Pacific Standard Time", "America/Los_Angeles"},
                                                       {"Mexico Standard Time", "America/Mexico_City"},
                                                       {"Central Standard Time (Mexico)", "America/Mexico_City"},
                                                       {"Montevideo Standard Time", "America/Montevideo"},
                                                       {"Eastern Standard Time", "America/New_York"},
                                                       {"US Mountain Standard Time", "America/Phoenix"},
                                                       {"Canada Central Standard Time", "America/Regina"},
                                                       {"Pacific Standard Time (Mexico)", "America/Santa_Isabel"},
                                                       {"Pacific SA Standard Time", "America/Santiago"},
                                                       {"E. South America Standard Time", "America/Sao_Paulo"},
                                                       {"Newfoundland Standard Time", "America/St_Johns"},
                                                       {"UTC-02", "Atlantic/South_Georgia"},
                                                       {"Central Asia Standard Time", "Asia/Almaty"},
                                                       {"Jordan Standard Time", "Asia/Amman"},
                                                       {"Arabic Standard Time", "Asia/Baghdad"},
                                                       {"Azerbaijan Standard Time", "Asia/Baku"},
                                                       {"SE Asia Standard Time", "Asia/Bangkok"},
                                                       {"Middle East Standard Time", "Asia/Beirut"},
                                                       {"Sri Lanka Standard Time", "Asia/Colombo"},
                                                       {"Syria Standard Time", "Asia/Damascus"},
                                                       {"Bangladesh Standard Time", "Asia/Dhaka"},
                                                       {"Arabian Standard Time", "Asia/Dubai"},
                                                       {"North Asia East Standard Time", "Asia/Irkutsk"},
                                                       {"Israel Standard Time", "Asia/Jerusalem"},
                                                       {"Afghanistan Standard Time", "Asia/Kabul"},
                                                       {"Kamchatka Standard Time", "Asia/Kamchatka"},
                                                       {"Pakistan Standard Time", "Asia/Karachi"},
                                                       {"Nepal Standard Time", "Asia/Katmandu"},
                                                       {"North Asia Standard Time", "Asia/Krasnoyarsk"},
                                                       {"Arab Standard Time", "Asia/Kuwait"},
                                                       {"Magadan Standard Time", "Asia/Magadan"},
                                                       {"N. Central Asia Standard Time", "Asia/Novosibirsk"},
                                                       {"West Asia Standard Time", "Asia/Oral"},
                                                       {"Myanmar Standard Time", "Asia/Rangoon"},
                                                       {"Korea Standard Time", "Asia/Seoul"},
                                                       {"China Standard Time", "Asia/Shanghai"},
                                                       {"Singapore Standard Time", "Asia/Singapore"},
                                                       {"Taipei Standard Time", "Asia/Taipei"},
                                                       {"Georgian Standard Time", "Asia/Tbilisi"},
                                                       {"Iran Standard Time", "Asia/Tehran"},
                                                       {"Tokyo Standard Time", "Asia/Tokyo"},
                                                       {"Ulaanbaatar Standard Time", "Asia/Ulaanbaatar"},
                                                       {"Vladivostok Standard Time", "Asia/Vladivostok"},
                                                       {"Yakutsk Standard Time", "Asia/Yakutsk"},
                                                       {"Ekaterinburg Standard Time", "Asia/Yekaterinburg"},
                                                       {"Armenian Standard Time", "Asia/Yerevan"},
                                                       {"Caucasus Standard Time", "Asia/Yerevan"},
                                                       {"Azores Standard Time", "Atlantic/Azores"},
                                                       {"Cape Verde Standard Time", "Atlantic/Cape_Verde"},
                                                       {"Cen. Australia Standard Time", "Australia/Adelaide"},
                                                       {"E. Australia Standard Time", "Australia/Brisbane"},
                                                       {"AUS Central Standard Time", "Australia/Darwin"},
                                                       {"Tasmania Standard Time", "Australia/Hobart"},
                                                       {"W. Australia Standard Time", "Australia/Perth"},
                                                       {"AUS Eastern Standard Time", "Australia/Sydney"},
                                                       {"UTC", "Etc/GMT"},
                                                       {"Dateline Standard Time", "Etc/GMT+12"},
                                                       {"UTC+12", "Etc/GMT-12"},
                                                       {"GTB Standard Time", "Europe/Athens"},
                                                       {"Central Europe Standard Time", "Europe/Belgrade"},
                                                       {"W. Europe Standard Time", "Europe/Berlin"},
                                                       {"FLE Standard Time", "Europe/Helsinki"},
                                                       {"GMT Standard Time", "Europe/London"},
                                                       {"E. Europe Standard Time", "Europe/Minsk"},
                                                       {"Russian Standard Time", "Europe/Moscow"},
                                                       {"Romance Standard Time", "Europe/Paris"},
                                                       {"Central European Standard Time", "Europe/Sarajevo"},
                                                       {"Mauritius Standard Time", "Indian/Mauritius"},
                                                       {"Samoa Standard Time", "Pacific/Apia"},
                                                       {"New Zealand Standard Time", "Pacific/Auckland"},
                                                       {"Fiji Standard Time", "Pacific/Fiji"},
                                                       {"Central Pacific Standard Time", "Pacific/Guadalcanal"},
                                                       {"West Pacific Standard Time", "Pacific/Guam"},
                                                       {"Hawaiian Standard Time", "Pacific/Honolulu"},
                                                       {"UTC-11", "Pacific/Pago_Pago"},
                                                       {"Tonga Standard Time", "Pacific/Tongatapu"},
                                                       {"Mid-Atlantic Standard Time", "Atlantic/South_Georgia"},
                                                   };

            String olsonTimeZoneId = null;
            TimeZoneInfo timeZoneInfo = null;
            // Several Windows ids map to one IANA zone, so the mapping cannot be reversed
            // uniquely.
            if (win2olson.TryGetValue(windowsTimeZoneId, out olsonTimeZoneId)) {
                timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(olsonTimeZoneId);
            }

            return timeZoneInfo;
        }
    }


    internal static class Sounds
    {
        /// <summary>
        /// Created once from the application context, so it is not tied to any one activity, and
        /// later beeps reuse it.
        /// </summary>
        static Android.Media.MediaPlayer player;
        
        internal static void Beep()
        {
            // Playback starts on a new thread each time, so Beep returns without waiting for the
            // sound. The player is made on the first beep.
            new System.Threading.Thread(() => 
            {
                (player = player ?? Android.Media.MediaPlayer.Create(Android.App.Application.Context, BralaVel.Resource.Raw.scan_beep)).Start();
            }).Start();
        }
    }

}
