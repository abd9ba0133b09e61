/*
 * Checks whether the account requires a recent hashtag scan before the app can be used. When none
 * is found, it can show the "Locked" message.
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
    static class HashTagUIHelper
    {
        /// <summary>
        /// The length of the window in which a hashtag scan counts as recent.
        /// </summary>
        const short hashtagRequiredTimeoutInMinutes = 5;

        internal static bool IsHashTagHitRequired(Action<Action> invokeOnMainThread, Context activityContext, bool showMessage = true)
        {

            // The check runs only when CollectHashTag is 0. Entries are counted from
            // server-aligned now minus five minutes. Example: at 12:00 server time, an entry at
            // 11:56 satisfies the check and one at 11:54 does not.
            if (AccountSettings.CollectHashTag == 0)
                if (HashTagEntry.Find.CountSince(DateTime.UtcNow.alignWithServerUtc().AddMinutes(-hashtagRequiredTimeoutInMinutes)) == 0)
                {
                    if (showMessage) CustomMessageUIHelper.ShowMessage(invokeOnMainThread, activityContext, CustomMessageUIHelper.MessageFlags.UNLOCK_HASHTAG_REQUIRED);
                    return true;
                }

            return false;
        }

    }
}
