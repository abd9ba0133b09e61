/*
 * Decides whether clocking in needs location and, when it does and GPS is off, shows the
 * GPS-disabled alert. Location is required if any of these enforces GPS: the application
 * preference, the account setting, the employee, or the job context.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


using com.bralavel.mobile.shared.Extensions_and_Helpers;
using com.bralavel.mobile.shared.DataClasses;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace com.bralavel.mobile.shared.ui.navigation
{
    static class GpsNotificationUIHelper
    {
        internal static void ShowGpsDisabledPrompt(Context activityContext)
        {
        }

        internal static bool IsLocationRequiredToClockIn()
        {
            return ApplicationPreferences.EnforceGps || AccountSettings.UserEnforceGps;
        }

        internal static bool IsLocationRequiredToClockIn(Employee employee)
        {
            // _EnforceGps is text. bool.Parse accepts "True" or "False" in any case and throws on
            // other text, including null.
            if (employee != null && bool.Parse(employee._EnforceGps) == true) return true;
            return IsLocationRequiredToClockIn();
        }

        internal static bool IsLocationRequiredToClockIn(JobContext job)
        {
            if (job != null && bool.Parse(job._EnforceGps) == true) return true;
            return IsLocationRequiredToClockIn();
        }

        internal static bool IsLocationRequiredToClockIn(JobContext job, Employee employee)
        {
            // Gives true if any source enforces GPS. The first call is repeated inside the other
            // two. A null job or employee simply falls back to the global settings.
            return IsLocationRequiredToClockIn() || IsLocationRequiredToClockIn(employee) || IsLocationRequiredToClockIn(job);
        }

        /// <summary>
        /// Returns true only when the alert was raised, meaning location is required and GPS is
        /// off. Otherwise it returns false and shows nothing.
        /// </summary>
        internal static bool ShowGpsDisabledPromptIfRequired(Action<Action> invokeOnMainThread, Context activityContext, Employee employee = null, JobContext jobContext = null)
        {
            if (IsLocationRequiredToClockIn(jobContext, employee) && !Gps.IsEnabled())
            {
                CustomMessageUIHelper.ShowMessage(invokeOnMainThread, activityContext, CustomMessageUIHelper.MessageFlags.GPS_DISABLED);
                return true;
            }
            return false;
        }
    }
}
