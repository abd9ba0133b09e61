/*
 * Decides whether a clock-in scan should prompt for an activity code. It looks for activity codes
 * visible to the scanning employee, or, without an employee, to the job instance's parent context,
 * and answers true only when that list is non-empty.
 */
using System;
using System.Collections.Generic;
using Android.Content;

namespace com.bralavel.mobile.shared.ui.navigation
{
    static class ActivityCodeUIHelper
    {
        /// <summary>
        /// Returns true only for an In scan intention when at least one activity code is visible.
        /// </summary>
        internal static bool TryPrompt(Action<Action> invokeOnMainThread, Context activityContext, int scanIntention, DataClasses.Employee employee, Guid jobInstanceId, Action<List<DataClasses.ActivityCode>> overrideActivityPrompted = null)
        {
            if (scanIntention == (int)DataClasses.ClockEntry.ClockAction.In)
            {
                List<DataClasses.ActivityCode> mobileSelectableActivityCodes = null;

                // With an employee, visibility is decided by that employee for the given job
                // instance.
                if (employee != null) { mobileSelectableActivityCodes = employee.VisibleActivityCodes(jobInstanceId); }
                else
                {
                    DataClasses.JobInstance instance = DataClasses.JobInstance.Find.ByGUID(jobInstanceId.ToString());
                    if (instance != null)
                    {
                        // Job card flags are stored as bool text, so "False" here disables the
                        // prompt. A missing instance or missing job context falls through to the
                        // parent lookup.
                        if (instance.jobContext()?._PromptJobCodes == false.ToString())
                        {
                            return false;
                        }
                    }
                    // Queries by the job instance GUID's string form.
                    mobileSelectableActivityCodes = DataClasses.ActivityCode.Find.VisibleToParent(jobInstanceId.ToString());
                }

                if (mobileSelectableActivityCodes != null && mobileSelectableActivityCodes.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
