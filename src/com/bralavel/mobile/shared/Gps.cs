/*
 * Picks a recent device location and controls the background location service. GetLocation
 * compares the last known fixes from the GPS and network providers, keeps only fresh fixes with a
 * valid accuracy, prefers the smaller error radius, and returns a LocationUnit or null.
 * TryStartLocationServices starts the service through App only when the GPS provider is enabled
 * and either ApplicationPreferences says location is required or debug mode is on. Stopping the
 * service also goes through App.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Locations;
using AndroidX.Core.Content;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.DataClasses;

namespace com.bralavel.mobile.shared
{
    internal static class Gps
    {
        internal static LocationUnit GetLocation()
        {
            LocationUnit locationToUse = null;

            // Returns null while the application object reports that it is not resumed, before any
            // provider is queried.
            if (!(Android.App.Application.Context as InterceptCustomLocalized.GlobalApplication).IsResumed())
                return null;

            Location locationGpsProvider = null;
            Location locationCellProvider = null;

            LocationManager locationManager = Android.App.Application.Context.GetSystemService(Context.LocationService) as LocationManager;
            try
            {
                // A provider that throws, for example when location permission is missing, just
                // leaves its fix null.
                locationGpsProvider = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
            }
            catch { }

            try
            {
                locationCellProvider = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
            }
            catch { }

            // A fix counts only if its accuracy is non-negative and its time is within the last
            // three minutes. The network fix is tried first, so the GPS fix below replaces it only
            // with a strictly smaller radius: network 40 m against GPS 12 m picks GPS, while 20 m
            // against 20 m keeps the network fix.
            if (locationCellProvider != null && locationCellProvider.Accuracy >= 0)
            {
                if (locationCellProvider.Time.ToUtcDateTime() >= DateTime.UtcNow.AddMinutes(-3))
                {
                    if (locationToUse == null || locationToUse.accuracy > locationCellProvider.Accuracy)
                    {
                        // Longitude comes first to match the LocationUnit constructor, and the
                        // accuracy is truncated to whole meters.
                        locationToUse = new LocationUnit(
                        Convert.ToDecimal((locationCellProvider?.Longitude)),
                        Convert.ToDecimal((locationCellProvider?.Latitude)),
                        (int)locationCellProvider.Accuracy,
                        locationCellProvider.Time.ToUtcDateTime());
                    }
                }
            }

            if (locationGpsProvider != null && locationGpsProvider.Accuracy >= 0)
            {
                if (locationGpsProvider.Time.ToUtcDateTime() >= DateTime.UtcNow.AddMinutes(-3))
                {
                    if (locationToUse == null || locationToUse.accuracy > locationGpsProvider.Accuracy)
                    {
                        locationToUse = new LocationUnit(
                        Convert.ToDecimal((locationGpsProvider?.Longitude)),
                        Convert.ToDecimal((locationGpsProvider?.Latitude)),
                        (int)locationGpsProvider.Accuracy,
                        locationGpsProvider.Time.ToUtcDateTime());
                    }
                }
            }

            return locationToUse;
        }

        /// <summary>
        /// Returns 0 when GPS is enforced for the user, for the given employee or for the given job
        /// context, and -1 otherwise. The employee and job flags are strings read with bool.Parse,
        /// which throws on any text other than true or false in any letter case.
        /// </summary>
        internal static int GpsAccuracyPlaceholder(DataClasses.Employee employee = null, DataClasses.JobContext jobContext = null)
        {
            if (AccountSettings.UserEnforceGps || AccountSettings.UserEnforceGps) return 0;
            if (employee != null && bool.Parse(employee._EnforceGps)) return 0;
            if (jobContext != null && bool.Parse(jobContext._EnforceGps)) return 0;

            return -1;
        }

        internal static bool IsEnabled()
        {
            try
            {
                var locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
                if (locationManager != null)
                    return locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }


        internal static void TryStartLocationServices()
        {
            if (ApplicationPreferences.IsLocationRequiredToClockIn() || com.bralavel.mobile.shared.Extensions_and_Helpers.Debugging.DebugMode)
            {
                if (IsEnabled())
                {
                    StartLocationBackgroundServices();
                }
            }
        }

        internal static void StartLocationBackgroundServices()
        {
            App.StartLocationService();
        }

        internal static void StopGpsBackgroundService()
        {
            App.StopLocationService();
        }

        public static bool LocationPermissionsEnabled =>
                    (ContextCompat.CheckSelfPermission(Application.Context.ApplicationContext, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted) &&
                    (ContextCompat.CheckSelfPermission(Application.Context.ApplicationContext, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted);
    }
}
