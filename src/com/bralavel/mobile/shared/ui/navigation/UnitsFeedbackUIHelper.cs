/*
 * Handles the units-feedback prompt for one or several clock entries. The single-entry overload
 * wraps its id and name in one-element lists and forwards them to the list overload. That overload
 * runs its work through the supplied main-thread invoker.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using com.bralavel.mobile.shared.Extensions_and_Helpers;
using com.bralavel.mobile.shared.DataClasses;

namespace com.bralavel.mobile.shared.ui.navigation
{
    internal static class UnitsFeedbackUIHelper
    {
        internal static void ShowPrompt(Action<Action> invokeOnMainThread, Context activityContext, Guid clockEntryId, string employeeName, bool showSuccessScreen)
        {
            // Both lists hold one element, so the id and name share index 0.
            ShowPrompt(invokeOnMainThread, activityContext, new List<Guid> { clockEntryId }, new List<string> { employeeName }, showSuccessScreen);
        }

        internal static void ShowPrompt(Action<Action> invokeOnMainThread, Context activityContext, List<Guid> clockEntryIds, List<string> employeeNames, bool showSuccessScreen)
        {
            // The invoker is called without a null check, so a null delegate throws
            // NullReferenceException.
            invokeOnMainThread.Invoke(() =>
            {
                clockEntryIds.Select(id => id.ToString()).ToList();
            });
        }
    }
}
