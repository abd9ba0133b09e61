// Stand-in for Xamarin.Essentials (the served package throws on this platform): the calls the app
// makes, handed on to the device of Host.cs.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Host.Run(action);
    }

    public class DisplayInfo
    {
        public double Width => Host.ScreenWidth;
        public double Height => Host.ScreenHeight;
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo();
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class FeatureNotEnabledException : InvalidOperationException { }
    public class FeatureNotSupportedException : NotSupportedException { }
    public class PermissionException : UnauthorizedAccessException { }

    /// <summary>Answers from the device's GPS: the last fix, or the next one within the timeout.</summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Convert(Android.Locations.LocationManager.Last));

        /// <summary>
        /// Unlike Xamarin.Essentials, which checks location permission first and throws
        /// PermissionException without it, this never checks permission; it polls every 100 ms for
        /// a fix other than the last one.
        /// </summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (!Android.Locations.LocationManager.GpsEnabled) throw new FeatureNotEnabledException();
            var before = Android.Locations.LocationManager.Last;
            var until = DateTime.UtcNow + request.Timeout;
            while (Android.Locations.LocationManager.Last == before && DateTime.UtcNow < until && !cancelToken.IsCancellationRequested)
                await Task.Delay(100);
            return Convert(Android.Locations.LocationManager.Last == before ? null : Android.Locations.LocationManager.Last);
        }

        static Location Convert(Android.Locations.Location l) => l == null ? null :
            new Location { Latitude = l.Latitude, Longitude = l.Longitude, Accuracy = l.Accuracy, Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(l.Time) };
    }
}
