/*
 * Android service that listens for location fixes, caches them in LocationProvider.RecentLocations
 * and fills clock entries waiting for a GPS reading. OnStartCommand takes a partial wake lock,
 * arms a static countdown timer and starts location updates. Each later start pushes the countdown
 * back to three minutes. Each fix raises LocationChanged, is cached, prunes old readings and
 * triggers UpdateGpsOnClockEntryRecords. When the countdown fires, the service clears the timer,
 * fills waiting entries, syncs up and stops itself. OnDestroy then removes the listener and
 * releases the wake lock.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace com.bralavel.mobile.shared.Services
{
    [Service]
    [Obsolete]
    public class LocationService : Service, ILocationListener
    {
        private const string LogTag = "LocationService";

        IBinder _binder;
        /// <summary>
        /// Static, so it outlives a single service instance. Null means no countdown is pending,
        /// and the next start takes the path that acquires the wake lock.
        /// </summary>
        public static SafeTimer KillSwitch = null;
        /// <summary>
        /// Static and shared by every start. Both the failure path in OnStartCommand and OnDestroy
        /// release it only while it is held.
        /// </summary>
        public static PowerManager.WakeLock WakeLock;

        /// <summary>
        /// Initialised with empty delegates so the listener callbacks can raise the events without
        /// a null check.
        /// </summary>
        public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate { };
        public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate { };
        public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate { };
        public event EventHandler<StatusChangedEventArgs> StatusChanged = delegate { };

        /// <summary>
        /// Fetched on each call. The result is null when there is no application context, which is
        /// why every caller uses ?. on it.
        /// </summary>
        static LocationManager LocMgr() => (LocationManager)Android.App.Application.Context?.GetSystemService(Android.Content.Context.LocationService);

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // kill switch
                if (KillSwitch == null)
                {
                    var pm = (PowerManager)ApplicationContext?.GetSystemService(PowerService);
                    // A lock that is still held is reused, so repeated starts don't stack
                    // acquisitions.
                    if (WakeLock == null || !WakeLock.IsHeld)
                    {
                        WakeLock = pm?.NewWakeLock(WakeLockFlags.Partial, "WakeLock");
                        WakeLock?.Acquire();
                    }

                    KillSwitch = new SafeTimer(OnKillSwitchTimerElapsed, null, 3 * 60 * 1000, 5000);   // wait three mins before acting ... 5 secs between acts
                }
                else
                {
                    // A start while the countdown runs resets it to the full 180000 ms. The
                    // service therefore stops only after three minutes with no new start.
                    KillSwitch.timer.Change(3 * 60 * 1000, 5000);
                }

                StartLocationUpdates();
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex);

                // On failure the wake lock is released at once, while KillSwitch may stay set.
                if (WakeLock != null && WakeLock.IsHeld == true)
                {
                    WakeLock.Release();
                }
            }

            // NotSticky means Android does not recreate the service after killing it unless a new
            // start command arrives.
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // A new binder is created on every bind and wraps this instance.
            _binder = new LocationServiceBinder(this);
            return _binder;
        }

        public void StartLocationUpdates()
        {
            // Without location permission nothing is requested, and the service relies only on the
            // countdown.
            if (!Gps.LocationPermissionsEnabled)
            {
                return;
            }

            Criteria locationCriteria = new Criteria
            {
                Accuracy = Android.Locations.Accuracy.Coarse,
                PowerRequirement = Power.NoRequirement
            };

            // Passing true restricts the choice to enabled providers, so null or empty means no
            // suitable provider is on.
            string locationProvider = LocMgr()?.GetBestProvider(locationCriteria, true);

            if (string.IsNullOrEmpty(locationProvider))
            {
                return;
            }

            // A 0 ms interval and 0 m distance ask for every update the provider produces.
            LocMgr()?.RequestLocationUpdates(locationProvider, 0, 0, this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            LocMgr()?.RemoveUpdates(this);

            if (WakeLock != null && WakeLock.IsHeld == true)
            {
                WakeLock.Release();
            }
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            // Subscribers are notified before the reading is cached.
            LocationChanged(this, new LocationChangedEventArgs(location));

            // Store recent GPS readings...
            LocationUnit gpsReading = new LocationUnit((decimal)location.Longitude, (decimal)location.Latitude, (int)location.Accuracy, location.Time.ToUtcDateTime());

            // Writes to the shared cache hold LocationProvider.threadLock, as the last-known-fix
            // adds below do.
            lock (com.bralavel.mobile.shared.LocationProvider.threadLock)
            {
                LocationProvider.RecentLocations.Add(gpsReading);
            }

            // Readings older than LocationProvider.maxCacheAge are dropped after each add, so the
            // cache stays bounded by age.
            LocationProvider.ClearCache(LocationProvider.maxCacheAge);
            
            // Update any entries waiting for readings...
            UpdateGpsOnClockEntryRecords(null);
        }

        public void OnProviderDisabled(string provider)
        {
            ProviderDisabled(this, new ProviderDisabledEventArgs(provider));
        }

        public void OnProviderEnabled(string provider)
        {
            ProviderEnabled(this, new ProviderEnabledEventArgs(provider));
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            StatusChanged(this, new StatusChangedEventArgs(provider, status, extras));
        }

        /// <summary>
        /// Clears the static timer first. A start that arrives during the final sync then arms a
        /// new countdown rather than resetting this one.
        /// </summary>
        public void OnKillSwitchTimerElapsed(object state)
        {
            if (KillSwitch != null)
            {
                try
                {
                    KillSwitch.Kill();
                    KillSwitch.timer = null;
                    KillSwitch = null;
                }
                catch { }
            }

            UpdateGpsOnClockEntryRecords(() =>
            {
                // Syncs up with a 15-second TimeSpan and then calls StopSelf, which leads to
                // OnDestroy. The callback runs once waiting entries are handled, or at once on the
                // early returns.
                com.mobile.api.ServerSync.SyncUp(true, false, TimeSpan.FromSeconds(15));

                StopSelf();
            });
        }

        /// <summary>
        /// Adds the last known GPS and network fixes to the cache, skipping either when null, and
        /// then fills entries waiting for a reading. On the early returns below no fix is added,
        /// and the callback runs at once.
        /// </summary>
        [Obsolete]
        public static void UpdateGpsOnClockEntryRecords(Action onSuccessCallback)
        {
            if (!Gps.LocationPermissionsEnabled)
            {
                onSuccessCallback?.Invoke();
                return;
            }

            // Also skipped while the application reports it is not resumed.
            if (!((InterceptCustomLocalized.GlobalApplication)Android.App.Application.Context).IsResumed())
            {
                onSuccessCallback?.Invoke();
                return;
            }

            try
            {
                // Last known fixes may be old. Each is stored with its own Time, so ClearCache can
                // age it out.
                var gpsLocation = LocMgr()?.GetLastKnownLocation(LocationManager.GpsProvider);
                var networkLocation = LocMgr()?.GetLastKnownLocation(LocationManager.NetworkProvider);

                if (gpsLocation != null)
                {
                    lock (com.bralavel.mobile.shared.LocationProvider.threadLock)
                    {
                        LocationProvider.RecentLocations.Add(new LocationUnit((decimal)gpsLocation.Longitude, (decimal)gpsLocation.Latitude, (int)gpsLocation.Accuracy, gpsLocation.Time.ToUtcDateTime()));
                    }
                }

                if (networkLocation != null)
                {
                    lock (com.bralavel.mobile.shared.LocationProvider.threadLock)
                    {
                        LocationProvider.RecentLocations.Add(new LocationUnit((decimal)networkLocation.Longitude, (decimal)networkLocation.Latitude, (int)networkLocation.Accuracy, networkLocation.Time.ToUtcDateTime()));
                    }
                }

                DataClasses.ClockEntry.UpdateGpsOnEntriesWaitingForReading(onSuccessCallback);
            }
            catch (System.Exception ex)
            {
                ErrorLogging.SendError(ex);
            }
        }
    }
}
