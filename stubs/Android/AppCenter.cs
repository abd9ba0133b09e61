// Stand-in for Microsoft AppCenter (analytics and crash reports): prints what it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using Android;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Only prints the service names; the app secret is ignored and nothing is sent anywhere.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) => Host.Print("appcenter started: " + string.Join(", ", services.Select(s => s.Name)));
        public static void SetUserId(string userId) => Host.Print("appcenter user: " + userId);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Host.Print("analytics: " + name + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params object[] attachments) =>
            Host.Print("crash report: " + exception.GetType().Name + ": " + exception.Message);
    }
}
