/*
 * Reports whether Google Play services is available on the device, returning true only when the
 * availability check returns ConnectionResult.Success.
 */
using AndroidX.Core.App;
using Android.Content;
using Android.Gms.Common;

namespace BralaVel
{
    class Services
    {
        public static bool IsGooglePlayServicesInstalled(Context context)
        {
            int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);

            if (queryResult == ConnectionResult.Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
