// Stand-in for the AndroidX libraries the app calls (Core.App, Core.Content, Work):
// runtime permissions answered by the device's user, and WorkManager keeping enqueued work.
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Host.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => Host.Refused.Contains(permission) && !Host.IsGranted(permission);

        /// <summary>The system's permission question covers the activity until the user answers it.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (Host.PendingPermissions != null) return;
            Host.PendingPermissions = permissions;
            Host.PermissionAsker = activity;
            Host.Post(() => { if (activity.Resumed) activity.DoPause(); });
        }
    }
}

namespace AndroidX.Work
{
    public class WorkerParameters : Java.Lang.Object { }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        public class Result : Java.Lang.Object
        {
            public bool Success { get; private set; }
            public static Result InvokeSuccess() => new Result { Success = true };
            public static Result InvokeFailure() => new Result();
        }
    }

    public abstract class Worker : ListenableWorker
    {
        /// <summary>
        /// The context and parameters are dropped here, whereas the real Worker keeps them for its
        /// ApplicationContext and input data.
        /// </summary>
        protected Worker(Context context, WorkerParameters workerParams) { }
        public abstract Result DoWork();
    }

    public class ExistingPeriodicWorkPolicy : Java.Lang.Object
    {
        public static ExistingPeriodicWorkPolicy Keep { get; } = new ExistingPeriodicWorkPolicy();
        public static ExistingPeriodicWorkPolicy Replace { get; } = new ExistingPeriodicWorkPolicy();
    }

    public class PeriodicWorkRequest : Java.Lang.Object
    {
        public Type WorkerType { get; private set; }
        public TimeSpan Interval { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly PeriodicWorkRequest request = new PeriodicWorkRequest();
            public static Builder From<T>(TimeSpan repeatInterval) where T : ListenableWorker
            {
                var b = new Builder();
                b.request.WorkerType = typeof(T);
                b.request.Interval = repeatInterval;
                return b;
            }
            public PeriodicWorkRequest Build() => request;
        }
    }

    /// <summary>Keeps unique periodic work by name; the device's "work" command runs it all.</summary>
    public class WorkManager : Java.Lang.Object
    {
        static readonly WorkManager instance = new WorkManager();
        public readonly Dictionary<string, PeriodicWorkRequest> Work = new Dictionary<string, PeriodicWorkRequest>();

        public static WorkManager GetInstance(Context context) => instance;

        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy policy, PeriodicWorkRequest request)
        {
            lock (Work)
            {
                if (Work.ContainsKey(uniqueWorkName) && policy == ExistingPeriodicWorkPolicy.Keep) return;
                Work[uniqueWorkName] = request;
            }
            Host.Print($"work enqueued: {uniqueWorkName} every {request.Interval}");
        }

        public void CancelAllWork()
        {
            lock (Work) Work.Clear();
            Host.Print("work cancelled: all");
        }

        /// <summary>
        /// Work runs only when this is called, every request at once and regardless of its
        /// Interval; the real WorkManager runs each request on its own periodic schedule.
        /// </summary>
        public void RunAll()
        {
            List<KeyValuePair<string, PeriodicWorkRequest>> all;
            lock (Work) all = Work.ToList();
            foreach (var w in all)
            {
                var worker = (Worker)Activator.CreateInstance(w.Value.WorkerType, Host.App, new WorkerParameters());
                Host.Print($"work {w.Key}: " + (worker.DoWork().Success ? "success" : "failure"));
            }
        }
    }
}
