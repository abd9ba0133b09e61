using System;
using Android.Content;
using AndroidX.Work;
using com.bralavel.mobile.shared;

namespace BralaVel
{
    /// <summary>
    /// Weekly job that trims the local database.
    /// </summary>
    public class BackgroundDatabaseCleanupWorker : Worker
    {
        public const short MinimumIntervalInMinutes = 7 * (24 * 60); // Roughly a week in minutes

        public BackgroundDatabaseCleanupWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
        }

        public override ListenableWorker.Result DoWork()
        {
            try
            {
                // Passes the schedule interval, one week, as the window; the clean is not held back
                // to off-peak hours.
                DatabaseHelper.Vacuum(TimeSpan.FromMinutes(MinimumIntervalInMinutes), runOffPeakOnly: false); // Be sure to reclaim unused space from database to help keep it lean.
            }
            catch (Exception)
            {
                return Result.InvokeFailure();
            }

            return Result.InvokeSuccess();
        }
    }

}
