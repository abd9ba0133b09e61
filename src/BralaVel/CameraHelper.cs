using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Android;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Hardware;
using Android.Util;
using Android.Media;
using Android.Views;
using Google.Android.Material.Snackbar;

namespace BralaVel
{
    class CameraHelper
    {
        public static void RequestCameraPermission(Android.App.Activity activity, View contextView) 
        {
            if (CameraPermissionGranted(activity)) 
            {
                return;
            }

            // need to request the permission
            if (ActivityCompat.ShouldShowRequestPermissionRationale (activity, Manifest.Permission.Camera))
            {
                Android.Util.Log.Info("QrScannerActivity", "Displaying camera permission rationale to provide additional context.");
                // Provide an additional rationale to the user if the permission was not granted
                // and the user would benefit from additional context for the use of the permission.
                // For example if the user has previously denied the permission.
                activity.RunOnUiThread (() => 
                {
                    Snackbar.Make (contextView, Resource.String.permission_camera_rationale, Snackbar.LengthIndefinite)
                        .SetAction (Resource.String.ok, delegate 
                        {
                            // The same request code is used on both paths, so the result callback
                            // cannot tell them apart.
                            ActivityCompat.RequestPermissions (activity, new String[] { Manifest.Permission.Camera }, (int)Permissions.RequestedPermissionFlags.REQUEST_CAMERA);
                        })
                        .Show ();
                });
            } 
            else 
            {
                // Camera permission has not been granted yet. Request it directly.
                ActivityCompat.RequestPermissions (activity, new String[]{Manifest.Permission.Camera}, (int)Permissions.RequestedPermissionFlags.REQUEST_CAMERA);
            }
        }

        public static bool CameraPermissionGranted (Context context) 
        {
            return ContextCompat.CheckSelfPermission (context, Manifest.Permission.Camera) == Permission.Granted;
        }

        public static Android.Hardware.Camera.Size SelectLowestResolutionMatchingDisplayAspectRatio (IList<Android.Hardware.Camera.Size> availableResolutions, double displayWidth, double displayHeight) 
        {
            Android.Hardware.Camera.Size result = null;
            // set to a small value to avoid unnecessarily switching camera resolution
            double aspectTolerance = 0.1d; 
            // The target is height over width, while each candidate below is compared as width
            // over height.
            double targetRatio = displayHeight / displayWidth;
            var targetHeight = displayHeight;
            var heightDiff = double.MaxValue;

            // The fallback is the widest size of at least 640x360. It stays null if none qualifies
            // and no size matches the aspect ratio.
            result = availableResolutions.Where (x => x.Width >= 640 && x.Height >= 360).OrderByDescending (x => x.Width).FirstOrDefault ();
            foreach (var elem in availableResolutions) 
            {
                double ratio = (double) elem.Width / elem.Height;

                // required to preserve aspect ratio 
                if (Math.Abs (ratio - targetRatio) <= aspectTolerance) 
                {
                    if (Math.Abs (elem.Height - targetHeight) < heightDiff) 
                    {
                        heightDiff = Math.Abs (elem.Height - targetHeight);
                        result = elem;
                    }
                }
            }

            return result;
        }
    }
}
