/*
 * Shows simple alert dialogs with one button that only dismisses them. The general ShowMessage
 * builds the dialog inside a callback handed to invokeOnMainThread, so the caller decides which
 * thread runs the UI work. The flag overload maps each MessageFlags value to a fixed title, text
 * and button and passes them to the general overload.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


using com.bralavel.mobile.shared.Extensions_and_Helpers;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace com.bralavel.mobile.shared.ui.navigation
{
    static class CustomMessageUIHelper
    {
        /// <summary>
        /// The invoker is called with ?., so a null delegate shows nothing and raises no error. The
        /// empty click handler leaves AlertDialog's default behaviour, which closes the dialog.
        /// </summary>
        internal static void ShowMessage(Action<Action> invokeOnMainThread, Context activityContext, string title, string message, string buttonText = "OK")
        {
            invokeOnMainThread?.Invoke(() =>
            {
                new AlertDialog.Builder(activityContext)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetPositiveButton(buttonText, (sender, e) => { })
                    .Show();
            } );

        }
        
        /// <summary>
        /// Names the canned messages. Each member has a matching case in the overload below.
        /// </summary>
        internal enum MessageFlags
        {
            UNLOCK_HASHTAG_REQUIRED,
            FAILED_TO_ADD_JOBINSTANCE_TASK,
            LOGIN_FAILED,
            PASSWORD_EMPTY,
            NO_WORKERS_ACTIVE_ON_THIS_DEVICE,
            FAILED_PLEASE_TRY_AGAIN,
            GPS_DISABLED,
            GPS_DENIED,
            NO_WORKERS_AVAILABLE_FOR_TRANSFER,
            PERMISSION_NOT_GRANTED,
            CLOCKING_PERMISSION_NOT_GRANTED
        }

        /// <summary>
        /// Every member of MessageFlags has its own case and returns right after showing. The
        /// default branch is reached only by a value cast from outside the enum, and it shows
        /// nothing.
        /// </summary>
        internal static void ShowMessage(Action<Action> invokeOnMainThread, Context activityContext, MessageFlags flags)
        {
            switch (flags)
            {
                case MessageFlags.UNLOCK_HASHTAG_REQUIRED:
                    // Raised by HashTagUIHelper when no hashtag entry has been recorded in the
                    // last five minutes.
                    ShowMessage(invokeOnMainThread, activityContext, "Locked", "A system policy requires you to scan a LockTag before using this app.", "OK"); return;

                case MessageFlags.FAILED_TO_ADD_JOBINSTANCE_TASK:
                    ShowMessage(invokeOnMainThread, activityContext, "Failed", "Was unable to add new task. Please try again.", "OK"); return;

                case MessageFlags.LOGIN_FAILED:
                    ShowMessage(invokeOnMainThread, activityContext, "Failed", "Was unable to log in. Please check details and try again.", "OK"); return;

                case MessageFlags.PASSWORD_EMPTY:
                    // Shares the title of a login failure but points the user at the password
                    // field.
                    ShowMessage(invokeOnMainThread, activityContext, "Failed", "Was unable to log in. Please check your password and try again.", "OK"); return;

                case MessageFlags.NO_WORKERS_ACTIVE_ON_THIS_DEVICE:
                    ShowMessage(invokeOnMainThread, activityContext, "Alert", "There are no workers signed in on this device.", "OK"); return;

                case MessageFlags.NO_WORKERS_AVAILABLE_FOR_TRANSFER:
                    ShowMessage(invokeOnMainThread, activityContext, "Alert", "There are no workers left available to transfer.", "OK"); return;

                case MessageFlags.FAILED_PLEASE_TRY_AGAIN:
                    ShowMessage(invokeOnMainThread, activityContext, "Failed", "Unexpected error occurred. Please try again.", "OK"); return;

                case MessageFlags.GPS_DISABLED:
                    // Raised by GpsNotificationUIHelper when location is required and GPS is off.
                    ShowMessage(invokeOnMainThread, activityContext, "GPS Disabled", "GPS must be turned on to clock in/out.", "OK"); return;

                case MessageFlags.GPS_DENIED:
                    // Unlike GPS_DISABLED, this message points the user to the application's
                    // settings rather than to the GPS switch.
                    ShowMessage(invokeOnMainThread, activityContext, "GPS Denied", "GPS must be enabled from application settings to clock in/out.", "OK"); return;

                case MessageFlags.PERMISSION_NOT_GRANTED:
                    ShowMessage(invokeOnMainThread, activityContext, "Not allowed", "You do not have permission to perform this action at the moment.", "OK"); return;

                case MessageFlags.CLOCKING_PERMISSION_NOT_GRANTED:
                    ShowMessage(invokeOnMainThread, activityContext, "Not allowed", "You do not have permission to clock in/out at this time.", "OK"); return;

                default:
                    return;
            }
        }
    }
}
