using Android.Content;
using com.bralavel.mobile.shared.Services;

namespace com.bralavel.mobile.shared
{
    /// <summary>
    /// Starts and stops the background location service through the application context.
    /// </summary>
    static class App
    {
        internal static void StartLocationService()
        {
            Android.App.Application.Context.StartService(new Intent(Android.App.Application.Context, typeof(LocationService)));
        }

        internal static void StopLocationService()
        {
            Android.App.Application.Context.StopService(new Intent(Android.App.Application.Context, typeof(LocationService)));
        }
    }
}
