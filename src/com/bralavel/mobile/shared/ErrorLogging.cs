/*
 * Reports exceptions to App Center Crashes and, for fatal ones, rethrows them. The overloads all
 * funnel into the three-argument SendError. It skips reporting in debug mode, for a fixed list of
 * expected network and login messages, or once the stored error count has hit its cap.
 * HasReachedMaxErrors keeps that count and its reset time in two SharedProperty keys under
 * Retry.DoWithLock. InitGlobalHandler sends unhandled Android exceptions down the same path as
 * fatal.
 */
using com.bralavel.mobile.shared.Extensions_and_Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace com.bralavel.mobile.shared
{
    static class ErrorLogging
    {
        // Max number of errors to log
        private const int maximumErrorsThreshold = 100;

        internal static void InitGlobalHandler()
        {
            // Marked fatal, so after reporting, the exception is thrown again from inside the
            // handler.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) =>
            {
                SendError(e.Exception, true);
            };
        }

        /// <summary>
        /// Sends the location as a single "Code Location" property. This overload defaults to
        /// fatal, while the two-argument overload defaults to non-fatal.
        /// </summary>
        internal static void SendError(Exception ex, string location, bool isFatal = true)
        {

            var prop = new BralaVel.secure.bralavel.com.v2.Prop();
            prop.Name = "Code Location";
            prop.Value = location;

            SendError(ex, isFatal, new Dictionary<string, string> { { prop.Name, prop.Value } });
        }

        /// <param name="ex">The exception that was thrown</param>
        /// <param name="isFatal">Whether the exception is rethrown after it has been logged</param>
        internal static void SendError(Exception ex, bool isFatal = false)
        {
            SendError(ex, isFatal, null);
        }
        internal static void SendError(Exception ex, bool isFatal, Dictionary<string, string> properties)
        {
            // List.Contains matches the whole message exactly and with case, so a message with any
            // extra text is still reported.
            var ignoredMessages = new List<string>
            {
                "Authentication failed. User has been deleted.",
                "The request timed out",
                "Network is unreachable",
                "Connection timed out",
                "Error: NameResolutionFailure",
                "Network subsystem is down",
                "Error: ConnectFailure (Connection refused)",
                "No route to host",
                "Connection reset by peer",
                "The operation has timed out",
                "The socket is not connected",
                "User email ID not valid",
                "User password not valid",
                "User authentication failed",
                "Parameter [userEmailId] must be a valid email format",
                "Parameter [password] did not meet password validation rules",
                "Parameter [userEmailId] cannot be empty",
            };

            // A null exception returns before the fatal check, so nothing is thrown even when
            // isFatal is true.
            if(ex == null)
                return;
            else if (!(Debugging.DebugMode || ignoredMessages.Contains(ex.Message) || HasReachedMaxErrors()))
            {
                Crashes.TrackError(ex, properties);
            }

            if (!isFatal)
                return;

            throw ex;
        }

        /// <summary>
        /// Returns true when reporting should be suppressed. With no stored reset time the default
        /// is tick 0, which is over a day old, so the first call stores now, sets the count to zero
        /// and returns false without counting itself. Later calls raise the count from 0 to 100 and
        /// return false; the call after that returns true. That lets 101 reports through per
        /// window.
        /// </summary>
        private static bool HasReachedMaxErrors()
        {
            return Retry.DoWithLock(
                () =>
                {
                    var lastLogTimeKey = "ErrorsLoggedLastResetInTicks";
                    var lastLogTime = new DateTime(long.Parse(DataClasses.SharedProperty.GetValue(lastLogTimeKey, new DateTime().Ticks.ToString())));

                    var countOfErrorLogsKey = "CountOfErrorsLoggedSinceReset";
                    var countOfErrorLogs = int.Parse(DataClasses.SharedProperty.GetValue(countOfErrorLogsKey, "0"));

                    // If the date has reset since our last count, reset the records
                    if (lastLogTime < DateTime.UtcNow.AddDays(-1))
                    {
                        DataClasses.SharedProperty.Set(lastLogTimeKey, DateTime.UtcNow.Ticks.ToString());
                        DataClasses.SharedProperty.Set(countOfErrorLogsKey, "0");
                        return false;
                    }

                    // Exit without sending if error logging has exceeded threshold
                    if (countOfErrorLogs >= maximumErrorsThreshold)
                        return true;

                    countOfErrorLogs++;
                    DataClasses.SharedProperty.Set(countOfErrorLogsKey, countOfErrorLogs.ToString());
                    return false;
                }, DatabaseHelper.connection);
        }

        public static class CustomExceptions
        {
            /// <summary>
            /// Reports straight to Crashes.TrackError with the account id, user id, location and
            /// the offending key and value. This skips SendError's message filter and cap, and the
            /// FormatException it builds is never thrown.
            /// </summary>
            public static void UnrecognizedGuidFormatException(string stackLocation, string guidKey, string guidValue)
            {
                var ex = new FormatException("Unrecognized Guid Format");

                var props = new Dictionary<string, string>();
                props.Add("Account ID", AccountSettings.AccountGuid.ToString());
                props.Add("User ID", AccountSettings.UserGuid.ToString());
                props.Add("Program Location", stackLocation.ToString());
                props.Add(guidKey, guidValue);

                Crashes.TrackError(ex, props);
            }

        }
    }
}
