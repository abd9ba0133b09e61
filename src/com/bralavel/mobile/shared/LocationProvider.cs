/*
 * Gathers device position fixes into a shared in-memory list and answers queries for the newest or
 * most accurate one. Fixes come from the fused provider callback, from the platform queries that
 * RequestCurrentLocation makes, and from direct calls to the public OnLocationFound. Each of them
 * passes through OnLocationFound, which appends under threadLock, raises LocationFound and trims
 * entries older than maxCacheAge. StartPolling sets StopAt and restarts the fused request for the
 * given duration. If no poll is running, it also starts a background loop that calls
 * RequestCurrentLocation until StopAt passes or its token is cancelled. StopPolling cancels that
 * token and clears pollingStarted, so the next StartPolling starts a new loop.
 */
using Android.Gms.Location;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace com.bralavel.mobile.shared
{
    internal static class LocationProvider
    {
        /// <summary>
        /// Every access to RecentLocations in this class takes this lock, because fixes are added
        /// from callbacks and the polling loop while queries read the list.
        /// </summary>
        public static object threadLock = new object();

        /// <summary>
        /// Used both as the fused request interval (10 s = 10000 ms) and as the timeout for each
        /// query that the polling loop makes.
        /// </summary>
        public static TimeSpan interval = TimeSpan.FromSeconds(10.0);

        /// <summary>
        /// Sets only the initial StopAt; StartPolling always sets it from its own duration.
        /// </summary>
        public static TimeSpan defaultDuration = TimeSpan.FromMinutes(5.0);

        /// <summary>
        /// The polling loop runs while now is before this value. A StartPolling during a running
        /// poll moves it, which extends that loop, and OnStop sets it to now.
        /// </summary>
        public static DateTime StopAt { get; set; } = DateTime.UtcNow + defaultDuration;

        /// <summary>
        /// Passed to the fused request as its maximum wait time, 3 min = 180000 ms.
        /// BestKnownLocation's parameter of the same name hides this field.
        /// </summary>
        public static TimeSpan maxAge = TimeSpan.FromMinutes(3.0);

        /// <summary>
        /// Trimmed after every added fix, so the list holds about the last 30 minutes of fixes.
        /// </summary>
        public static TimeSpan maxCacheAge = TimeSpan.FromMinutes(30.0);

        public static int maxRadius = 5000;


        /// <summary>
        /// Both are created on the main thread by StartFusedLocationUpdates, and removal happens
        /// only when both are set.
        /// </summary>
        private static Android.Gms.Location.IFusedLocationProviderClient fusedLocationProviderClient;
        private static FusedLocationProviderCallback fusedLocationProviderCallback;

        /// <summary>
        /// Kept in arrival order, not time order, so the queries sort by utc themselves.
        /// </summary>
        public static List<LocationUnit> RecentLocations { get; set; } = new List<LocationUnit>();


        /// <summary>
        /// Null entries are dropped. The list is read under threadLock, as fixes are added.
        /// </summary>
        public static List<LocationUnit> CachedLocations()
        {
            lock (threadLock)
                return RecentLocations.Where(loc => null != loc).ToList();
        }

        /// <summary>
        /// Both ends of the window are inclusive.
        /// </summary>
        public static List<LocationUnit> CachedLocations(DateTime from, DateTime to) => 
            CachedLocations()?.Where(x => x.utc >= from && x.utc <= to)?.ToList();

        /// <summary>
        /// Keeps fixes within maxAge either side of at. Each is scored by DecayedAccuracy over the
        /// elapsed time, which is negative for fixes after at. Fixes scoring above maxRadius are
        /// dropped, and the lowest score is returned, or null if none is left. Example: at 12:00
        /// with maxAge 2 min gives the window 11:58 to 12:02.
        /// </summary>
        public static LocationUnit BestKnownLocation(DateTime at, TimeSpan maxAge, short maxRadius, short maxSpeed) =>
            CachedLocations(at - maxAge, at + maxAge)
                ?.Where(x => null != x && x.DecayedAccuracy(at - x.utc, maxSpeed) <= maxRadius)
                ?.OrderBy(x => x?.DecayedAccuracy(at - x.utc, maxSpeed))
                ?.FirstOrDefault();

        public static LocationUnit LastKnownLocation(TimeSpan maxAge)
        {
            var now = DateTime.UtcNow;
            return LastKnownLocation(now - maxAge, now);
        }

        /// <summary>
        /// Returns the newest fix by utc inside the inclusive window, or null.
        /// </summary>
        public static LocationUnit LastKnownLocation(DateTime from, DateTime to)
        {
            lock (threadLock)
            {
                return RecentLocations?.Where(x => x.utc >= from && x.utc <= to)?.OrderByDescending(x => x.utc)?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Checks only the newest fix. Example: if the newest has accuracy 80 and maxRadius is 50,
        /// the result is null even when an older 20 m fix lies within maxAge.
        /// </summary>
        public static LocationUnit LastKnownLocation(TimeSpan maxAge, int maxRadius)
        {
            var loc = LastKnownLocation(maxAge);
            if (null == loc)
                return null;
            if (loc.accuracy > maxRadius)
                return null;
            return loc;
        }

        /// <summary>
        /// Returns the newest fix of any age.
        /// </summary>
        public static LocationUnit LastKnownLocation()
        {
            lock (threadLock)
            {
                return RecentLocations?.OrderByDescending(x => x.utc)?.FirstOrDefault();
            }
        }

        /// <summary>
        /// StartPolling replaces this only once it has been cancelled. RequestCurrentLocation reads
        /// the current Token for each query.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Cancelling ends the loop after its current round. pollingStarted is cleared at once, and
        /// the loop stops the fused updates as it exits, since its source is still the current one.
        /// </summary>
        public static void StopPolling()
        {
            cancellationTokenSource.Cancel();
            OnStop();
        }

        /// <summary>
        /// Setting StopAt to now makes the loop condition fail, and the null pollingStarted lets
        /// the next StartPolling start a loop.
        /// </summary>
        private static void OnStop()
        {
            StopAt = DateTime.UtcNow;
            pollingStarted = null;
        }

        public static void ClearCache(TimeSpan maxAge)
        {
            lock (threadLock)
            {
                // Removes fixes whose utc is earlier than now minus maxAge.
                RecentLocations?.RemoveAll(x => x.utc < DateTime.UtcNow - maxAge);
            }
        }

        public delegate void LocationFoundEventHandler(object source, LocationEventArgs args);

        public static event LocationFoundEventHandler LocationFound;

        /// <summary>
        /// The fix is appended under the lock, then the event is raised outside it, then the list
        /// is trimmed. A fix already older than maxCacheAge is therefore announced before the trim
        /// removes it.
        /// </summary>
        public static void OnLocationFound(LocationUnit location)
        {
            lock (threadLock)
            {
                RecentLocations.Add(location);
            }
            LocationFound?.Invoke(null, new LocationEventArgs(location));

            ClearCache(maxCacheAge);
        }

        private static void OnLocationFound(Xamarin.Essentials.Location location)
        {
            // A fix the platform gives no accuracy for can't be weighed, and is not recorded.
            if (null == location.Accuracy)
                return;
            // Accuracy is truncated to a whole number and the timestamp is converted to UTC.
            OnLocationFound(new LocationUnit((decimal)location.Longitude, (decimal)location.Latitude, (int)location.Accuracy.Value, location.Timestamp.UtcDateTime));
        }

        /// <summary>
        /// The new thread only posts to the main thread, where the client, callback and request are
        /// built. The request asks for high accuracy every interval, no faster than 1000 ms,
        /// expiring after timeout, batched for up to maxAge, at any displacement.
        /// </summary>
        private static void StartFusedLocationUpdates(TimeSpan timeout)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(Android.App.Application.Context);
                        fusedLocationProviderCallback = new FusedLocationProviderCallback();
                        var locationRequest = new LocationRequest()
                                .SetPriority(LocationRequest.PriorityHighAccuracy)
                                .SetInterval((long)interval.TotalMilliseconds)
                                .SetFastestInterval(1000)
                                .SetExpirationDuration((long)timeout.TotalMilliseconds)
                                .SetMaxWaitTime((long)maxAge.TotalMilliseconds)
                                .SetSmallestDisplacement(0);
                        fusedLocationProviderClient.RequestLocationUpdatesAsync(locationRequest, fusedLocationProviderCallback, null);
                    });
                })).Start();
        }

        /// <summary>
        /// Removal is posted to the main thread and runs only when a client and a callback are both
        /// set.
        /// </summary>
        private static void StopFusedLocationUpdates()
        {
            MainThread.BeginInvokeOnMainThread(() =>
                                {
                                if (null != fusedLocationProviderClient && null != fusedLocationProviderCallback)
                                    MainThread.BeginInvokeOnMainThread(() => {
                                        fusedLocationProviderClient.RemoveLocationUpdatesAsync(fusedLocationProviderCallback);
                                    });
                                });
        }

        /// <summary>
        /// Non-null while a loop started by StartPolling is regarded as running.
        /// </summary>
        private static DateTime? pollingStarted;

        /// <summary>
        /// Example: a poll runs until 12:05 and StartPolling(10 min) is called at 12:03. StopAt
        /// becomes 12:13, the fused request is restarted with a 10 min expiry, and the existing
        /// loop simply carries on.
        /// </summary>
        public static void StartPolling(TimeSpan duration)
        {
            StopAt = DateTime.UtcNow + duration;
            StopFusedLocationUpdates();
            StartFusedLocationUpdates(duration);
            // A poll still running, however long it was extended, is not started again: only StopAt
            // and the fused request are renewed.
            if (null != pollingStarted)
                return;
            // Reset runs only when a fresh loop starts, not when a running poll is extended.
            Reset();
            if (cancellationTokenSource.IsCancellationRequested)
                cancellationTokenSource = new CancellationTokenSource();
            pollingStarted = DateTime.UtcNow;
            // The loop keeps the source it started with, so a later StartPolling's new one
            // doesn't keep a cancelled loop going.
            var loopCancellation = cancellationTokenSource;
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    new System.Threading.Tasks.Task(async () =>
                    {
                        // The condition is checked only between rounds, and each round can wait up
                        // to three query timeouts.
                        while (!loopCancellation.IsCancellationRequested && StopAt > DateTime.UtcNow)
                        {
                            await RequestCurrentLocation(interval);
                        }
                        // Clearing pollingStarted lets the next StartPolling start a fresh loop. A
                        // cancelled loop that a newer one has replaced leaves that one running.
                        if (loopCancellation != cancellationTokenSource)
                            return;
                        OnStop();
                        StopFusedLocationUpdates();
                    }).Start();
                })).Start();
        }

        public static void Reset()
        {
            // On the main thread, sends the gps and network providers the extra commands named
            // here. The delete commands go first and the gps injection commands after them, each
            // sent once with a bundle and once with null.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Set up the locationManager
                var locationManager = (Android.Locations.LocationManager)Android.App.Application.Context?.GetSystemService(Android.Content.Context.LocationService);

                // Delete
                var bundle = new Android.OS.Bundle();
                bundle.PutBoolean("all", true);
                locationManager.SendExtraCommand("gps", "delete_aiding_data", bundle);
                locationManager.SendExtraCommand("gps", "delete_aiding_data", null);
                locationManager.SendExtraCommand("network", "delete_aiding_data", bundle);
                locationManager.SendExtraCommand("network", "delete_aiding_data", null);

                // Restore
                bundle = new Android.OS.Bundle();
                locationManager.SendExtraCommand("gps", "force_xtra_injection", bundle);
                locationManager.SendExtraCommand("gps", "force_time_injection", bundle);
                locationManager.SendExtraCommand("gps", "force_xtra_injection", null);
                locationManager.SendExtraCommand("gps", "force_time_injection", null);
            });
        }

        /// <summary>
        /// In order, records the last known fix and then fixes at Lowest, Medium and High accuracy,
        /// each waited for up to timeout. One call can therefore add up to four fixes. An exception
        /// skips the remaining steps, but fixes already recorded stay.
        /// </summary>
        public static async Task RequestCurrentLocation(TimeSpan timeout)
        {
            try
            {
                var geolocation = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                if (null != geolocation)
                    OnLocationFound(geolocation);

                var lowestRequest = new GeolocationRequest(GeolocationAccuracy.Lowest, timeout);
                var lowestLocation = await Geolocation.GetLocationAsync(lowestRequest, cancellationTokenSource.Token);
                if (null != lowestLocation)
                    OnLocationFound(lowestLocation);

                var mediumRequest = new GeolocationRequest(GeolocationAccuracy.Medium, timeout);
                var mediumLocation = await Geolocation.GetLocationAsync(mediumRequest, cancellationTokenSource.Token);
                if (null != mediumLocation)
                    OnLocationFound(mediumLocation);

                var highRequest = new GeolocationRequest(GeolocationAccuracy.High, timeout);
                var highLocation = await Geolocation.GetLocationAsync(highRequest, cancellationTokenSource.Token);
                if (null != highLocation)
                    OnLocationFound(highLocation);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Reports are rate-limited per key by the stored time of the last report: once per
                // 7 days for not supported or not enabled, once per day for permission errors, and
                // once per hour for anything else.
                var key = "Location services : FeatureNotSupportedException";
                if (ApplicationPreferences.ExceptionsReported.GetLastTimeExceptionWasReported(key) < DateTime.UtcNow.AddDays(-7)) {
                    ErrorLogging.SendError(fnsEx, false);
                    ApplicationPreferences.ExceptionsReported.SetLastTimeExceptionWasReported(key);
                }
            }
            catch (FeatureNotEnabledException fneEx)
            {
                var key = "Location services : FeatureNotEnabledException";
                if (ApplicationPreferences.ExceptionsReported.GetLastTimeExceptionWasReported(key) < DateTime.UtcNow.AddDays(-7))
                {
                    ErrorLogging.SendError(fneEx, false);
                    ApplicationPreferences.ExceptionsReported.SetLastTimeExceptionWasReported(key);
                }
            }
            catch (PermissionException pEx)
            {
                var key = "Location services : PermissionException";
                if (ApplicationPreferences.ExceptionsReported.GetLastTimeExceptionWasReported(key) < DateTime.UtcNow.AddDays(-1))
                {
                    ErrorLogging.SendError(pEx, false);
                    ApplicationPreferences.ExceptionsReported.SetLastTimeExceptionWasReported(key);
                }
            }
            catch (Exception exception)
            {
                var key = "Location services : Unhandled Exception";
                if (ApplicationPreferences.ExceptionsReported.GetLastTimeExceptionWasReported(key) < DateTime.UtcNow.AddHours(-1))
                {
                    ErrorLogging.SendError(exception, false);
                    ApplicationPreferences.ExceptionsReported.SetLastTimeExceptionWasReported(key);
                }
            }
        }
    }

    /// <summary>
    /// Forwards fused results into LocationProvider.OnLocationFound.
    /// </summary>
    public class FusedLocationProviderCallback : LocationCallback
    {

        /// <summary>
        /// Availability changes are only written to the console.
        /// </summary>
        public override void OnLocationAvailability(LocationAvailability locationAvailability)
        {
            System.Console.WriteLine("FusedLocationProviderSample IsLocationAvailable: {0}", locationAvailability.IsLocationAvailable);
        }

        public override void OnLocationResult(LocationResult result)
        {
            // Only the first location in each result is recorded, even when a batched result
            // carries several.
            if (result.Locations.Any())
            {
                var loc = result.Locations.First();
                LocationProvider.OnLocationFound(
                    new LocationUnit(
                        (decimal)loc.Longitude,
                        (decimal)loc.Latitude,
                        (int)loc.Accuracy,
                        loc.Time.ToUtcDateTime()
                    )
                );
            }
        }
    }

}
