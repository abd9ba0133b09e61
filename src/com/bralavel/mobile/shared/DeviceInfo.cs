/*
 * Reads battery and package details from the Android platform through static helpers. Each battery
 * method gets the current sticky ACTION_BATTERY_CHANGED broadcast by registering a null receiver,
 * which returns the last broadcast intent without subscribing to updates, and then reads one extra
 * from it. Raw platform codes are mapped to the shared BatteryPluggedFlags and BatteryStatusFlags
 * enums, and values with no matching case fall into NotPlugged or Unknown.
 */
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Util;
using System;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared
{
    public static class DeviceInfo
    {

        public static short GetBatteryPercentIndicator()
        {
            // Any exception, including a null intent when no battery broadcast is available, is
            // caught and reported as 0 percent.
            try
            {
                IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
                Intent batteryStatus = Android.App.Application.Context.RegisterReceiver(null, ifilter);
                int level = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
                int scale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, -1);
                // The level is scaled to a percent and floored; for example, level 37 on a scale
                // of 50 gives 74.
                int levelPercent = (int)System.Math.Floor((level * 100d) / (scale));
                Android.Util.Log.Debug("DeviceInfo", "Battery: " + levelPercent);
                return (short)levelPercent;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static BatteryPluggedFlags GetBatteryPlugged()
        {
            IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
            Intent batteryStatus = Android.App.Application.Context.RegisterReceiver(null, ifilter);

            // EXTRA_PLUGGED is 0 when running on battery. A missing extra reads as -1 and, like
            // any code that matches none of the single-source cases, ends as NotPlugged.
            var batteryStatusCode = (short)batteryStatus.GetIntExtra(BatteryManager.ExtraPlugged, -1);

            switch (batteryStatusCode)
            {
                case 0:
                    Log.Debug("Battery", "Plugged: NotPlugged");
                    return BatteryPluggedFlags.NotPlugged;
                case (short)BatteryPlugged.Ac:
                    Log.Debug("Battery", "Plugged: AC");
                    return BatteryPluggedFlags.AC;
                case (short)BatteryPlugged.Usb:
                    Log.Debug("Battery", "Plugged: USB");
                    return BatteryPluggedFlags.USB;
                case (short)BatteryPlugged.Wireless:
                    Log.Debug("Battery", "Plugged: Wireless");
                    return BatteryPluggedFlags.Wireless;
                default:
                    return BatteryPluggedFlags.NotPlugged;
            }
        }
        public static BatteryStatusFlags GetBatteryStatus()
        {
            IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
            Intent batteryStatus = Android.App.Application.Context.RegisterReceiver(null, ifilter);

            // A missing status extra reads as -1 and falls to Unknown, the same result as the
            // platform's own unknown code.
            switch ((short)batteryStatus.GetIntExtra(BatteryManager.ExtraStatus, -1))
            {
                case (short)BatteryStatus.Charging:
                    Log.Debug("Battery", "Status: Charging");
                    return BatteryStatusFlags.Charging;
                case (short)BatteryStatus.Discharging:
                    Log.Debug("Battery", "Status: Discharging");
                    return BatteryStatusFlags.Discharging;
                case (short)BatteryStatus.NotCharging:
                    Log.Debug("Battery", "Status: Not Charging");
                    return BatteryStatusFlags.NotCharging;
                case (short)BatteryStatus.Full:
                    Log.Debug("Battery", "Status: Full");
                    return BatteryStatusFlags.Full;
                case (short)BatteryStatus.Unknown:
                    Log.Debug("Battery", "Status: Unknown");
                    return BatteryStatusFlags.Unknown;
                default:
                    return BatteryStatusFlags.Unknown;

            }
        }
        /// <summary>
        /// Only NameNotFoundException means the package is absent; any other exception from the
        /// package manager reaches the caller.
        /// </summary>
        public static bool IsPackageInstalled(string packageName, Context context)
        {
            PackageManager pm = context.PackageManager;
            try
            {
                pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                return true;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public static string GetBuildVersionCode()
        {
            var context = Android.App.Application.Context;
            // Reads the integer version code of this app's own package and returns it as decimal
            // text.
            var versionCode = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            return versionCode.ToString();
        }
    }
}
