/*
 * Base class for badge-scanning screens. It holds scanned detections, the clock In/Out mode and
 * dirty flags, and draws through abstract UI methods that subclasses implement. InitTimers starts
 * two timers. A 2-second timer redraws only the flagged counters and the sync message and clears
 * stale detection text. A timer aligned to the next minute ticks every 10 seconds, updates the
 * clock and sync text and may start a foreground sync. SubscribeDataChangedEventHandlers hooks
 * table and sync events, and those handlers only set flags, so drawing happens on the timer ticks.
 */
using com.mobile.api;
using com.bralavel.mobile.shared.AppSharedProperties.Common;
using com.bralavel.mobile.shared.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BralaVel.Resources.Classes.AndroidActivity;
namespace com.bralavel.mobile.shared.Screens {
    public abstract class QrScannerBase: ActivityExtended, IBadgeReaderScreen
    {
        /// <summary>
        /// Cleared by ClearScannerState, which runs on every mode toggle.
        /// </summary>
        public List<BadgeDetection> Detections = new List<BadgeDetection>();          // contains a list of codes scanned
        public DateTime LastDetectionUtc = DateTime.MinValue;                         // records last time code was scanned
        protected Employee SelectedEmployee;
        /// <summary>
        /// Starts as In; OnTouchScope flips it and passes it to ScannerHelpers.
        /// </summary>
        public ClockEntry.ClockAction DetectionMode = ClockEntry.ClockAction.In;
        /// <summary>
        /// Minimum gap the minute tick uses between foreground sync attempts.
        /// </summary>
        protected TimeSpan ForegroundSyncInterval = TimeSpan.FromMinutes(15);

        protected SafeTimer MinuteTimer;
        protected SafeTimer NotificationTimer;

        /// <summary>
        /// Locked by OnDetectionModeVisualTouched so that two touches cannot interleave a mode
        /// toggle.
        /// </summary>
        public object UITouchLock = new object();

        /// <summary>
        /// These flags are set by event handlers and cleared by UpdateUIAndResetFlag when the
        /// matching UI part is redrawn.
        /// </summary>
        protected bool EmployeeCountIsDirty = true;
        public bool JobCountIsDirty = true;
        /// <summary>
        /// OnEmployeesChanged pushes this 9999 minutes into the past so the employee cache reads as
        /// stale.
        /// </summary>
        public DateTime EmployeeCacheLastUpdated = DateTime.UtcNow;
        public bool SyncMessageIsDirty = true;
        /// <summary>
        /// RefreshCountersAndNotifications clears the detection text once this is more than 5
        /// seconds old.
        /// </summary>
        protected DateTime DetectionAreaTextUpdatedUtc;
        /// <summary>
        /// The year-2000 start lets the first sync check pass at once.
        /// </summary>
        private DateTime LastForegroundSyncUtc = new DateTime(2000, 1, 1);

        // Abstract methods to be implemented by subclasses to update the specific UI components
        public abstract void SetTimeUI(string text);
        public abstract void ClearTextInsideDetectionArea();
        public abstract void RedrawInOutUI();
        public abstract void ShowTextInsideDetectionArea(string title, string text);
        public abstract void UpdateSyncMessageUI(string text);
        public abstract void UpdateEmployeeCounterUI();
        public abstract void UpdateJobCounterUI();

        /// <summary>
        /// Clears the detection list, resets all ScannerHelpers caches, then blanks the detection
        /// area.
        /// </summary>
        public void ClearScannerState()
        {
            Detections?.Clear();
            ScannerHelpers.ResetCache(ScannerHelpers.ResetCacheFlags.RESET_CACHE_ALL);
            ClearTextInsideDetectionArea();
        }

        /// <summary>
        /// Clears state first so scans from one mode don't carry into the other. It then flips In
        /// to Out or Out to In and passes the new mode to ScannerHelpers before redrawing.
        /// </summary>
        public void OnTouchScope()
        {
            ClearScannerState();
            DetectionMode = DetectionMode == ClockEntry.ClockAction.In ?
                ClockEntry.ClockAction.Out : ClockEntry.ClockAction.In;
            ScannerHelpers.Set.ScannerIntent(DetectionMode);
            RedrawInOutUI();
        }

        protected void UpdateTimeUI()
        {
            // Short time pattern with spaces and am/pm markers removed, e.g. "9:05 AM" becomes
            // "9:05am" and then "9:05".
            SetTimeUI(AccountSettings
                .AccountDateTime
                .ToString("t")
                .ToLower()
                .Replace(" ", "")
                .Replace("a.m.", "")
                .Replace("p.m.", "")
                .Replace("am", "")
                .Replace("pm", "")
            );
        }

        /// <summary>
        /// Runs every 10 seconds, but the sync inside only starts once the 15-minute gap has
        /// passed.
        /// </summary>
        protected void OnMinuteElapsedEvent(object state)
        {
            UpdateTimeUI();
            UpdateSyncMessageUI(ServerSync.Status);
            SyncDataWithServer(ForegroundSyncInterval);    // pull the latest data from the server
        }


        protected void InitTimers()
        {
            NotificationTimer?.Kill();
            // Due time 0, so the first refresh happens at once and then every 2 seconds. Any
            // earlier timer is killed first so repeated calls don't stack timers.
            NotificationTimer = new SafeTimer(OnNotificationTimerElapsedEvent, null, 0, 2000);

            MinuteTimer?.Kill();
            // The first tick lands on the next minute boundary; at 12:00:45, for example, it waits
            // (60-45)*1000 = 15000 ms.
            MinuteTimer = new SafeTimer(OnMinuteElapsedEvent, null,
                ((60 - DateTime.UtcNow.Second) * 1000),     // when to start emitting tick events
                10000  // How often to emit tick events (every 10 seconds)
                );
        }

        private void OnNotificationTimerElapsedEvent(object state)
        {
            RefreshCountersAndNotifications();
        }

        public void OnDetectionModeVisualTouched(object sender, EventArgs args)
        {
            lock (UITouchLock)
            {
                OnTouchScope();
            }
        }

        protected void SubscribeDataChangedEventHandlers()
        {
            // Remove-then-add keeps a single subscription for each handler on repeat calls. All
            // three table handlers listen to the same TableDataChanged event, so a change in any
            // table sets all three.
            TableBase.TableDataChanged -= OnClockEntriesChanged;  // remove prior subscriptions
            TableBase.TableDataChanged += OnClockEntriesChanged;

            TableBase.TableDataChanged -= OnJobInstancesChanged;  // remove prior subscriptions
            TableBase.TableDataChanged += OnJobInstancesChanged;

            TableBase.TableDataChanged -= OnEmployeesChanged;  // remove prior subscriptions
            TableBase.TableDataChanged += OnEmployeesChanged;

            ServerSync.OnSyncToRemoteServer -= OnSyncStatusChanged;
            ServerSync.OnSyncToRemoteServer += OnSyncStatusChanged;

            ServerSync.OnSyncFromRemoteServer -= OnSyncStatusChanged;
            ServerSync.OnSyncFromRemoteServer += OnSyncStatusChanged;

            ServerSync.OnSyncedFromRemoteServer -= OnSyncStatusChanged;
            ServerSync.OnSyncedFromRemoteServer += OnSyncStatusChanged;

            ServerSync.OnSyncedToRemoteServer -= OnSyncStatusChanged;
            ServerSync.OnSyncedToRemoteServer += OnSyncStatusChanged;
        }

        private void OnClockEntriesChanged(object sender, EventArgs e)
        {
            EmployeeCountIsDirty = true;
        }

        private void OnJobInstancesChanged(object sender, EventArgs e)
        {
            JobCountIsDirty = true;

        }

        private void OnEmployeesChanged(object sender, EventArgs e)
        {
            EmployeeCacheLastUpdated = DateTime.UtcNow.AddMinutes(-9999);
        }
        private void OnSyncStatusChanged(object sender, EventArgs e)
        {
            SyncMessageIsDirty = true;
        }
        public void SetAllCountersDirty()
        {
            EmployeeCountIsDirty = true;
            JobCountIsDirty = true;
            SyncMessageIsDirty = true;
        }

        /// <summary>
        /// Example: with a 15-minute interval at 10:20 the cutoff is 10:05, and a sync starts only
        /// if both the last attempt and the last successful sync are before 10:05. The attempt time
        /// is recorded before SyncAll, so a failed sync is not retried until the interval passes
        /// again. SyncAll runs on the caller's thread.
        /// </summary>
        protected void SyncDataWithServer(TimeSpan durationSinceLastSync)
        {
            DateTime cutoff = DateTime.UtcNow.Subtract(durationSinceLastSync);

            if ((LastForegroundSyncUtc < cutoff
                && ApplicationPreferences.LastSuccessfullSync < cutoff))
            {
                // Do not retry for at least xx minutes
                LastForegroundSyncUtc = DateTime.UtcNow;

                ServerSync.SyncAll(true, true/*Also get records flagged as "deleted" or "archived"*/,
                                            true, true,
                                            TimeSpan.FromSeconds(15));
            }
        }
        /// <summary>
        /// Runs SyncAll on a task and blocks the caller for up to 30 seconds. Exceptions are caught
        /// inside the task, so Wait does not throw for them. Either way the sync message is redrawn
        /// with the current status.
        /// </summary>
        protected void SyncDataWithServer(string interfaceMessage,
            bool includeDeleted, bool includeArchived)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;
            UpdateSyncMessageUI(interfaceMessage);

            if (Task.Run(() =>
            {
                try
                {
                    ServerSync.SyncAll(includeDeleted, includeArchived, true, true,
                        TimeSpan.FromSeconds(15));
                }
                catch (Exception)
                {
                    if (ct.IsCancellationRequested)
                    { 
                        return; 
                    }
                }
            }, ct).Wait(TimeSpan.FromSeconds(30)))
            {

                UpdateSyncMessageUI(ServerSync.Status);
                return;
            }
            UpdateSyncMessageUI(ServerSync.Status);
           
            // Reached only after the 30-second wait expires. SyncAll is not given the token, so
            // cancelling affects only the check in the task's catch block.
            cts.Cancel();

        }
        /// <summary>
        /// Detection text is cleared only when more than 5 seconds old against the server-aligned
        /// clock, so a fresh scan result stays visible. Each dirty part is then redrawn once.
        /// </summary>
        protected void RefreshCountersAndNotifications()
        {
            
                // check status of cleardetectionareaifit's not going to blow away new detections. 
            if (DetectionAreaTextUpdatedUtc < DateTimeExtensionMethods.alignWithServerUtc(DateTime.UtcNow).AddSeconds(-5))
            {
                ClearTextInsideDetectionArea();
            }
             
            // Recreate the notification message and update the LED/Display
            UpdateUIAndResetFlag(ref this.EmployeeCountIsDirty, UpdateEmployeeCounterUI);
            UpdateUIAndResetFlag(ref this.JobCountIsDirty, UpdateJobCounterUI);
            UpdateUIAndResetFlag(ref this.SyncMessageIsDirty, () => UpdateSyncMessageUI(ServerSync.Status));
        }

        /// <summary>
        /// The flag is cleared before the update, so a change flagged while it runs is drawn on the
        /// next pass. If the update throws, the flag is set again and the next pass tries again.
        /// </summary>
        private void UpdateUIAndResetFlag(ref bool isDirtyFlag, Action updateMethod)
        {
            if (isDirtyFlag)
            {
                isDirtyFlag = false;
                // The rethrow leaves RefreshCountersAndNotifications, so any flags after the
                // failing one wait until the next pass.
                try { updateMethod(); }
                catch { isDirtyFlag = true; throw; }
            }
        }
    }
}
