using AppAnalytics = com.bralavel.mobile.shared.AppAnalytics;
using AppSharedProperties = com.bralavel.mobile.shared.AppSharedProperties;
using System;
using System.Collections.Generic;
using System.Linq;

using BralaVel.Resources.Classes.AndroidActivity;

using Android.App;
using Android.Runtime;
using AndroidX.Work;
using com.bralavel.mobile.shared;

using Microsoft.AppCenter.Crashes;

using Java.Lang;
using System.Security.Cryptography;
using System.Diagnostics;

namespace InterceptCustomLocalized
{
    /// <summary>
    /// The main BralaVel Android application class.
    /// The aim of this application is to cover the entire life-cycle of a time logging device, i.e. from computer programing to final disposal of the device.
    /// The main purpose of the device is to log the presence/absence of a user, and to log the time spent at a certain job or task that the user is performing.
    /// In order to do this, the device detects the type of hashtags presented to it. This is done by reading RFID chips with the built-in NFC chip as well as by reading
    /// Q/R codes with the built-in camera on the device.
    /// 
    /// Once it has the relevant information that uniquely identifies the user and job, the data and time of the transaction are logged into a sqlite database.
    /// The data is synchronized against our web-service SOAP API regularly. The purpose of the synchronization is two-fold.
    /// 1. To ensure there is always sufficient backup of the collected information in case that device is faulty, or is removed from the premises.
    /// 2. To keep the device up-to-date with the latests information about the hashtags and employees/users in the system.
    /// 
    /// Since the device is expected to be deployed in many different use cases, configuration of the device is key, this is done primarily from the administrator portion
    /// of the application.
    /// </summary>
    [Application(Debuggable = false)]
    public class GlobalApplication : global::Android.App.Application
    {
        /// <summary>
        /// Null until the first activity resumes; the history readers treat null the same as an
        /// empty list.
        /// </summary>
        List<string> _ActivityTypeHistory;

        /// <summary>
        /// Starts a day in the past so the first resume always passes the one-minute expiry check
        /// and begins with a fresh history.
        /// </summary>
        private DateTime _ActivityLifecyleChangedUtc = DateTime.UtcNow.AddDays(-1);

        /// <summary>
        /// Starts as STOPPED so the first resume is treated as a return from the background, not as
        /// a switch between screens.
        /// </summary>
        private BralaVel.Resources.Classes.AndroidActivity.Lifecycle _ForegroundActivityLifecycleState = BralaVel.Resources.Classes.AndroidActivity.Lifecycle.STOPPED;

        /// <summary>
        /// Default constructor required by Android Core
        /// </summary>
        public GlobalApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
            
        }

        /// <summary>
        /// Runs once entire application has been iniitialized.
        /// 1. Cancels all background services if the current app version is different to the previously stored version of the app. This ensures the service data and connections are refreshed.
        /// 2. Creates and validates the database
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // Cancelling all work here and re-enqueueing it later under the Keep policy replaces
            // work that was scheduled by an earlier build; without the cancel, Keep would leave
            // that old request in place.
            if (ApplicationPreferences.AppVersionCode != DeviceInfo.GetBuildVersionCode())
            {
                CancelBackgroundSyncService();
            }

            // Analytics, the sync flag reset and background sync only start after the schema
            // validates; on failure the error is tracked and none of them run.
            CreateAndValidateDatabase(()=>
            {
                AppAnalytics.Init.AppAnalytics("<your-app-center-app-secret>");
                // Clears an updating flag that may have been left set when the process ended
                // during a sync, since that would otherwise block the next sync.
                AppSharedProperties.Sync.SyncProperties.Set.IsUpdating(false);

                InitServices();
            });
        }

        /// <summary>
        /// Cancels background services, in this case the scheduled data synchronization routine
        /// </summary>
        public static void CancelBackgroundSyncService()
        {
            try
            {
                // Any failure is reported, not thrown, so application start-up still continues.
                var workManager = WorkManager.GetInstance(Application.Context);
                workManager.CancelAllWork();
            }
            catch (System.Exception ex)
            {
                ErrorLogging.SendError(ex);
            }
        }

        /// <summary>
        /// Starts the data synchronization background service
        /// </summary>
        public static void StartBackgroundSyncService()
        {
            // Nothing is scheduled while logged out, so logging in has to call this again for sync
            // to begin.
            if (AccountSettings.IsLoggedIn())
                try
                {
                    WorkManager workManager = WorkManager.GetInstance(Application.Context);

                    // The 30-minute interval is above WorkManager's 15-minute minimum for periodic
                    // work.
                    PeriodicWorkRequest periodicWorkRequest = PeriodicWorkRequest.Builder.From<BralaVel.BackgroundDataRefreshWorker>(TimeSpan.FromMinutes(BralaVel.BackgroundDataRefreshWorker.MinimumIntervalInMinutes)).Build();
                    // The unique name together with Keep makes repeated calls a no-op while work
                    // under that name is already enqueued.
                    workManager.EnqueueUniquePeriodicWork("BackgroundDataRefreshWorker", ExistingPeriodicWorkPolicy.Keep, periodicWorkRequest);
                    // The weekly compaction, under its own unique name and the same Keep rule.
                    workManager.EnqueueUniquePeriodicWork("BackgroundDatabaseCleanupWorker", ExistingPeriodicWorkPolicy.Keep, PeriodicWorkRequest.Builder.From<BralaVel.BackgroundDatabaseCleanupWorker>(TimeSpan.FromMinutes(BralaVel.BackgroundDatabaseCleanupWorker.MinimumIntervalInMinutes)).Build());
                }
                catch (System.Exception ex)
                {
                    ErrorLogging.SendError(ex);
                }

        }

        /// <summary>
        /// Validates the database schema as well as external data stored on the device.
        /// Once complete proceeds to open the login screen
        /// </summary>
        /// <param name="onSuccess"></param>
        public static void CreateAndValidateDatabase(Action onSuccess)
        {
            // onSuccess runs only when validation succeeds; failures go to Crashes and nothing
            // else is done.
            DatabaseHelper.ValidateSchema(() => {
                onSuccess();
            },
            ex =>
            {
                Crashes.TrackError(ex);
            });
        }

        /// <summary>
        /// Initializes services and metrics required by the applications,

        /// </summary>
        public static void InitServices()
        {
            StartBackgroundSyncService();

            // Session info is initialised after sync scheduling, whether or not the user is logged
            // in.
            AppAnalytics.TrackEvents.InitSessionInfo();
        }

        /// <summary>
        /// Determines whether the application is running in the foreground
        /// </summary>
        /// <returns>Boolean indicating application has been resumed</returns>
        public bool IsResumed() => _ForegroundActivityLifecycleState == BralaVel.Resources.Classes.AndroidActivity.Lifecycle.RESUMED;


        /// <summary>
        /// Handler for Activity/screen instances being resumed on screen.
        /// </summary>
        /// <param name="typeOfActivity">String representing type of activity that resumed</param>
        public void OnActivityResumed(string typeOfActivity)
        {
            //check for session expiry
            if (_ActivityLifecyleChangedUtc < DateTime.UtcNow.Add(-TimeSpan.FromMinutes(1)) && _ForegroundActivityLifecycleState != BralaVel.Resources.Classes.AndroidActivity.Lifecycle.RESUMED)
            {
                //it seems the session has expired, so we start afresh
                OnApplicationResumed();
            }

            // Set after the expiry check, so the check compares against the previous pause or
            // resume.
            _ActivityLifecyleChangedUtc = DateTime.UtcNow;
            AddTypeOfCurrentActivityToHistory(typeOfActivity);

            // The RESUMED state is set last; until then the expiry check above still sees the
            // earlier state.
            AppAnalytics.TrackEvents.ActivityResumed(typeOfActivity);
            _ForegroundActivityLifecycleState = BralaVel.Resources.Classes.AndroidActivity.Lifecycle.RESUMED;

        }

        /// <summary>
        /// Callback for Activities that are pausing from the foreground
        /// </summary>
        /// <param name="typeOfActivity">String type representing the activity that has paused</param>
        public void OnActivityPaused(string typeOfActivity)
        {
            // A resume more than one minute after this pause counts as a new session and clears
            // the history.
            _ActivityLifecyleChangedUtc = DateTime.UtcNow;
            _ForegroundActivityLifecycleState = BralaVel.Resources.Classes.AndroidActivity.Lifecycle.PAUSED;
        }

        /// <summary>
        /// Adds typeless representation of the activity to the permanent history of activities for the current session instance of application
        /// </summary>
        /// <param name="typeNameOfActivity">The string representation of the activity type name</param>
        public void AddTypeOfCurrentActivityToHistory(string typeNameOfActivity)
        {
            // Created lazily; the same entry may appear several times in a row, because every
            // resume appends.
            if (_ActivityTypeHistory == null)
                _ActivityTypeHistory = new List<string>();

            _ActivityTypeHistory.Add(typeNameOfActivity);
        }

        /// <summary>
        /// Handler that is called each time the application is resumed to the foreground afresh and thus the user has re-authenticated into the session
        /// </summary>
        public void OnApplicationResumed()
        {
            // The history is only cleared; the activity that triggered this call is added right
            // afterwards.
            PurgeActivityHistory();
        }
        /// <summary>
        /// Gets the latest type of Activity instance that was added to the current session's activity history
        /// </summary>
        /// <returns>String representing the name of the last
        /// Activityt type that was added to the activity history</returns>
        public string TypeOfCurrentActivity()
        {
            // Returns an empty string rather than null when there is no history.
            if (_ActivityTypeHistory == null || _ActivityTypeHistory.Count() == 0)
                return "";

            return _ActivityTypeHistory[_ActivityTypeHistory.Count() - 1];
        }
        /// <summary>
        /// Gets the name of the last Activity type that was added to the session's activity history
        /// </summary>
        /// <returns>The string representation of the type name of the Activity type that was in operation previously</returns>
        public string TypeOfPreviousActivity()
        {
            // Needs at least two entries; with only one it returns an empty string.
            if (_ActivityTypeHistory == null || _ActivityTypeHistory.Count() < 2)
                return "";

            return _ActivityTypeHistory[_ActivityTypeHistory.Count() - 2];
        }

        /// <summary>
        /// Removes all Activities from activity type history
        /// </summary>
        public void PurgeActivityHistory()
        {
            _ActivityTypeHistory = new List<string>();
        }

        /// <summary>
        /// Determines whether the application is in the foreground
        /// </summary>
        /// <returns><c>true</c> if this application is in the foreground; otherwise, <c>false</c>.</returns>
        public static bool IsApplicationInTheForeground()
        {
            ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();
            // Fills myProcess with this process's importance; only Foreground counts, so visible
            // or service levels return false.
            ActivityManager.GetMyMemoryState(myProcess);

            bool isInForeground = myProcess.Importance == Importance.Foreground;

            System.Console.WriteLine("APPLICATION IS IN FOREGROUND: " + isInForeground);
            return isInForeground;

        }


        /// <summary>
        /// Handler raised each time an application is upgraded to a new version
        /// Performs actions only applicable specifically in that version
        /// </summary>
        /// <param name="newVersionCode"></param>
        public void OnApplicationVersionIncreased(string oldVersionCode, string newVersionCode)
        {
            //Kill services and start them afresh
            CancelBackgroundSyncService();
            // Cancel runs before start so the Keep policy schedules a new request instead of
            // keeping the old one.
            StartBackgroundSyncService();
        }
    }
}
