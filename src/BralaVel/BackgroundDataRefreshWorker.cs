/*
 * Runs a background server sync only while the app is not in the foreground, allowing it fifteen
 * seconds. A foreground run is skipped but still reported as success, and any exception thrown by
 * the sync is reported as failure.
 */
using System;
using Android.Content;
using AndroidX.Work;
using com.mobile.api;
using com.bralavel.mobile.shared;
using InterceptCustomLocalized;

namespace BralaVel
{
    public class BackgroundDataRefreshWorker : Worker
    {
        public const short MinimumIntervalInMinutes = 30;

        public BackgroundDataRefreshWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
        }

        public override ListenableWorker.Result DoWork()
        {
            if (GlobalApplication.IsApplicationInTheForeground())
            {
                return Result.InvokeSuccess();
            }

            try
            {
                ServerSync.SyncAll(true, true, true, false, TimeSpan.FromSeconds(15));
            }
            catch
            {
                // Failure, rather than retry, tells WorkManager not to run this attempt again.
                return Result.InvokeFailure();
            }

            return Result.InvokeSuccess();
        }
    }
}
