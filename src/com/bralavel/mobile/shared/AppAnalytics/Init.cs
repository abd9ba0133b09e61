/*
 * Starts App Center with Analytics and Crashes using the given secret, sets the account's user
 * GUID as the App Center user id, then records a session-info event.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace com.bralavel.mobile.shared.AppAnalytics
{
    internal static class Init
    {
        public static void AppAnalytics(string appSecret)
        {
            AppCenter.Start(appSecret, typeof(Analytics), typeof(Crashes));
            AppCenter.SetUserId(com.bralavel.mobile.shared.AccountSettings.UserGuid.ToString());

            TrackEvents.InitSessionInfo();
        }
    }
}
