/*
 * Runs the loading screen between login and the department list. Each resume first checks camera
 * permission and, if it is missing, only requests it. Otherwise a background thread downloads the
 * latest data for the stored authentication key while SyncProperties reports an update in
 * progress. The thread then records start and finish times and the clocked-in count as shared
 * properties, closes the timer, opens ListDepartmentsToFilterBy and finishes. Meanwhile a 25 ms
 * timer copies the sync console text from SyncProperties into a text view.
 */
using Android.App;
using Android.Widget;
using Google.Android.Material.Snackbar;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using BralaVel.Resources.Classes.AndroidActivity;
using com.mobile.api;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.AppSharedProperties.Sync;
using com.bralavel.mobile.shared.DataClasses;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using BralaVel.secure.bralavel.com.v2;
using InterceptCustomLocalized;

namespace BralaVel
{
    [Activity(Label = "Loading", MainLauncher = false, Icon = "@drawable/icon",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class InitLoadScreen : ActivityExtended
    {
        

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            ExtendScreenIntoNotchArea();
            SetContentView(Resource.Layout.init_load_screen);
            // OnCreate runs before OnResume, so this view exists before the timer that writes to
            // it is created.
            ConsoleOutput = FindViewById<TextView>(Resource.Id.text_showMessage);
        }

        private TextView ConsoleOutput;
        private System.Timers.Timer MainLoopTimer;

        protected override void OnResume()
        {
            base.OnResume();
            Console.WriteLine("INITLOADSCREEN.ONRESUME");

            // Without camera permission this call does no sync and starts no timer.
            if (!CameraPermissionGranted) RequestCameraPermission();
            else
            {
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        var serverOffsetTicks = AccountSettings.localDateTimeOffsetFromServerUtc.Ticks;

                        Guid key = ApplicationPreferences.AuthenticationKey;

                        // This is set before the download, and the finally block clears it even
                        // when the download throws.
                        SyncProperties.Set.IsUpdating(true);

                        // With no stored key the download is skipped, but the thread still goes on
                        // to the department list.
                        if (key != Guid.Empty)
                        {
                            // The user is requested whole, employees, job cards and job instances
                            // each since its last sync, and the latest clock entries since their
                            // last download. The clocks and leave switches and their 1753-01-01
                            // dates go unused.
                            ServerSync.Get.GetLatestData(
                                authenticationKey: key,
                                timeout: TimeSpan.FromSeconds(30),
                                clocks: false,
                                leave: false,
                                employees: true,
                                clocksStartDateTimeUtc: new DateTime(1753, 1, 1),
                                clocksFinishDateTimeUtc: new DateTime(1753, 1, 1),
                                employeesSinceUtc: Employee.GetLastSync(),
                                leaveStartDateTimeUtc: new DateTime(1753, 1, 1),
                                leaveFinishDateTimeUtc: new DateTime(1753, 1, 1),
                                jobcardsSinceUtc: JobContext.GetLastSyncDown(),
                                jobinstancesSinceUtc: JobInstance.GetLastSyncDown(),
                                syncCrmAuthentication: SQLiteDataController.User.UpdateLocal,
                                syncClocks: ClockEntry.ProcessApiGetResponse,
                                syncEmployees: Employee.ProcessApiGetResponse,
                                syncBreaks: null,
                                syncLeave: null,
                                syncJobcards: JobContext.ProcessApiGetResponse,
                                syncJobinstances: JobInstance.ProcessApiGetResponse,
                                completionSyncDelegate: null,
                                bgwOrigin: null, reportProgress: false);
                        }
                    }
                    catch (WebException) { }
                    catch (SocketException) { }
                    catch (Exception err)
                    {
                        // Network failures (WebException, SocketException) are dropped silently so
                        // an offline start still proceeds; anything else is reported through
                        // ErrorLogging first.
                        ErrorLogging.SendError(err, false);
                    }
                    finally
                    {
                        SyncProperties.Set.IsUpdating(false);
                    }

                    // Both values are the current UTC time written as a decimal count of
                    // 100-nanosecond ticks, each read from DateTime.UtcNow separately.
                    SharedProperty.Set("UtcStartTimeInTicks", DateTime.UtcNow.Ticks.ToString());
                    SharedProperty.Set("UtcFinishTimeInTicks", DateTime.UtcNow.Ticks.ToString());
                    // Counts the employees clocked in at the account's current date and time and
                    // stores the number as a string.
                    SharedProperty.Set("RollCount", Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count().ToString());

                    // Any exception thrown while closing the timer, including one from a timer
                    // that is still null, is ignored so that navigation always happens.
                    try { MainLoopTimer.Close(); } catch (Exception) { }

                    // The next activity is started on the UI thread, and Finish removes the
                    // loading screen from the back stack.
                    RunOnUiThread(() => StartActivity(typeof(ListDepartmentsToFilterBy)));
                    Finish();
                })).Start();

                // A 25 ms interval gives about 40 text refreshes a second. Elapsed fires on a
                // thread-pool thread, which is why the handler marshals to the UI thread.
                MainLoopTimer = new System.Timers.Timer(25);
                MainLoopTimer.Elapsed += new ElapsedEventHandler(OnMainLoopTimerElapsedEvent);
                MainLoopTimer.Enabled = true;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The timer is still null if no resume has yet reached the sync branch, for example
            // while permission is being requested.
            if (MainLoopTimer != null)
            {
                try { MainLoopTimer.Close(); } catch (Exception) { }
            }
        }

        public void OnMainLoopTimerElapsedEvent(System.Object source, ElapsedEventArgs e)
        {
            // While the window lacks focus, such as when a dialog covers it, that tick leaves the
            // text unchanged.
            if (HasWindowFocus)
            {
                RunOnUiThread(() =>
                {
                    string output = SyncProperties.Get.ConsoleOutput();
                    // An empty sync message shows "Loading" instead of a blank line.
                    if (output == string.Empty)
                        ConsoleOutput.Text = "Loading";
                    else
                        ConsoleOutput.Text = output;
                });
            }
        }

        /// <summary>
        /// Evaluated on every access, so each resume sees the current grant state.
        /// </summary>
        private bool CameraPermissionGranted => ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted;

        public void RequestCameraPermission()
        {
            // Android returns true here after an earlier denial that did not block further asks;
            // the Snackbar explains the need and requests only when OK is tapped.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.Camera))
            {
                RunOnUiThread(() =>
                {
                    Google.Android.Material.Snackbar.Snackbar.Make(FindViewById(Resource.Id.action_bar_root), Resource.String.string_need_camera_permission, Snackbar.LengthIndefinite)
                        .SetAction(Resource.String.string_ok, (obj) =>
                        {
                            // No OnRequestPermissionsResult is overridden in this class, so the
                            // flow continues from OnResume.
                            ActivityCompat.RequestPermissions(
                            this,
                            new[] { Android.Manifest.Permission.Camera },
                            (int)Permissions.RequestedPermissionFlags.REQUEST_CAMERA
                            );
                        }).Show();
                });
            }
            else
            {
                // With no rationale to show, the system permission dialog is requested directly.
                ActivityCompat.RequestPermissions(
                    this,
                    new[] { Android.Manifest.Permission.Camera },
                    (int)Permissions.RequestedPermissionFlags.REQUEST_CAMERA
                    );
            }
        }
    }
}
