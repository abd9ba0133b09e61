/*
 * Sends App Center analytics events through one static method per app action. Each method passes a
 * fixed event name and, for some, a dictionary of string properties. The methods share no state
 * and can be called in any order; Init calls InitSessionInfo right after App Center starts.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace com.bralavel.mobile.shared.AppAnalytics
{
    internal class TrackEvents
    {
        public static void ActivityResumed(string typeNameOfCurrentActivity)
        {
            var name = "Activity Resumed";
            var properties = new Dictionary<string, string>
            {
                {"Activity Type", typeNameOfCurrentActivity },
            };
            Analytics.TrackEvent(name, properties);
        }

        public static void ButtonTap(string buttonActionDescription)
        {
            var name = "Button Tapped";
            var properties = new Dictionary<string, string>
            {
                {"Description", buttonActionDescription },
            };
            Analytics.TrackEvent(name, properties);
        }

        public static void ToggleCamera()
        {
            string name = "Toggle Camera";
            // Events with no extra data pass null for properties, so only the event name is
            // recorded.
            Analytics.TrackEvent(name, null);
        }
        public static void LocationBackgroundServiceStarted()
        {
            string name = "Location Background Service Started";
            Analytics.TrackEvent(name, null);
        }
        public static void LoginFailed(string userEmail)
        {
            string name = "Login Attempt Failed";
            var properties = new Dictionary<string, string>
            {
                {"User Email", userEmail},
            };
            Analytics.TrackEvent(name, properties);
        }
        public static void RegisterTrial()
        {
            string name = "Register Trial Button Tapped";
            Analytics.TrackEvent(name, null);
        }
        public static void InitSessionInfo()
        {
            string userEmail = "";
            // Any exception while reading the stored email is swallowed and the email stays an
            // empty string, so the session event is still sent.
            try
            {
                userEmail = ApplicationPreferences.Email;
            }
            catch
            {

            }
            string name = "Session Info";
            // The user id here is the same GUID that Init sets as the App Center user id; the
            // initializer would throw if two keys were equal.
            var properties = new Dictionary<string, string>
            {
                {"User Id", AccountSettings.UserGuid.ToString() },
                {"Build version", DeviceInfo.GetBuildVersionCode() },
                {"User Email", userEmail}
            };
            Analytics.TrackEvent(name, properties);
        }
        public static void ToggleTorch()
        {
            string name = "Toggle Torch";
            Analytics.TrackEvent(name, null);
        }
    }
}
