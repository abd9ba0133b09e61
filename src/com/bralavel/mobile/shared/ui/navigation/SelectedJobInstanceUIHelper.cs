/*
 * Entry points for job-instance screens and finish prompts. Each takes a main-thread invoker and
 * an activity context. ShowJobInstanceScreen first stores the chosen id through ScannerHelpers,
 * which persists it. Storing the id can also clear the selected activity code.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


using com.bralavel.mobile.shared.Extensions_and_Helpers;
using com.bralavel.mobile.shared.DataClasses;
using com.bralavel.mobile.shared.AppSharedProperties.Common;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace com.bralavel.mobile.shared.ui.navigation
{
    static class SelectedJobInstanceUIHelper
    {
        /// <summary>
        /// Unlike CustomMessageUIHelper.ShowMessage, the invoker is called without a null check, so
        /// a null delegate throws NullReferenceException.
        /// </summary>
        internal static void ShowSelectedJobInstanceScreen(Action<Action> invokeOnMainThread, Context activityContext)
        {
            invokeOnMainThread.Invoke(() =>
            {
            });
        }

        internal static void ShowJobInstanceScreen(Action<Action> invokeOnMainThread, Context activityContext, Guid jobInstanceId)
        {
            // The selection is stored before the screen is shown. The setter may clear the
            // selected activity code when it does not fit the job's context.
            ScannerHelpers.Set.SelectedJobInstanceId(jobInstanceId);
            ShowSelectedJobInstanceScreen(invokeOnMainThread, activityContext);
        }

        internal static void PromptFinishJobInstances(Action<Action> invokeOnMainThread, Context activityContext, List<JobInstance> jobInstances)
        {
            invokeOnMainThread.Invoke(() =>
            {
            });
        }

        public static void PromptFinishJobInstance(Action<Action> invokeOnMainThread, Context activityContext,  JobInstance jobInstance)
        {
            invokeOnMainThread.Invoke(()=> {
            });
        }
    }
}
