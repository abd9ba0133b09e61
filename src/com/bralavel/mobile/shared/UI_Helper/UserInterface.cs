/*
 * Exposes device-wide interface settings kept in SharedProperty: the interface type, the default
 * barcode detector and the camera id. Each setting returns a fixed default when unset. An NFC
 * capability check asks the Android package manager.
 */
using Android.App;
using System;

using com.bralavel.mobile.shared.Extensions_and_Helpers;
using com.bralavel.mobile.shared.DataClasses;

namespace com.bralavel.mobile.shared.UI_Helper
{
    static class UserInterface
    {
        public enum Interfaces
        {
            QrCodeAndNfc = 1,
            NfcOnly = 2
        }

        public static Interfaces userInterfaceType
        {
            get
            {
                var preference = SharedProperty.Get("userInterfaceType");
                // Enum.Parse accepts the numeric text the setter writes with "D". For example, "2"
                // gives NfcOnly. It also accepts a member name, and throws on any other text.
                if (preference != null) return (Interfaces)Enum.Parse(typeof(Interfaces), preference._Value);
                else return Interfaces.QrCodeAndNfc;
            }

            set
            {
                Debugging.Log($"### UserInterface.userInterfaceType = {value.ToString("G")}");
                // "G" logs the member name, while "D" stores the number that the getter parses
                // back.
                SharedProperty.Set("userInterfaceType", value.ToString("D"));
            }
        }

        public enum BarcodeDetectors
        {
            GoogleVision = 1,
            ZXing = 2
        }

        public static BarcodeDetectors defaultBarcodeDetector
        {
            get
            {
                var preference = SharedProperty.Get("defaultBarcodeDetector");
                if (preference != null) return (BarcodeDetectors)Enum.Parse(typeof(BarcodeDetectors), preference._Value);
                else return BarcodeDetectors.GoogleVision;
            }

            set
            {
                Debugging.Log($"### BarcodeDetectors.defaultBarcodeDetector = {value.ToString("G")}");
                SharedProperty.Set("defaultBarcodeDetector", value.ToString("D"));
            }
        }

        public static int cameraId
        {
            get
            {
                var pref = SharedProperty.Get("DefaultCameraId");
                // 0 is used when no camera has been chosen. Stored text that is not an integer
                // throws.
                if (pref != null) return Int32.Parse(pref._Value);
                else return 0;
            }
            set
            {
                SharedProperty.Set("DefaultCameraId", value.ToString());
            }
        }

        public static bool nfcCapable
        {
            // The system is queried on every read; nothing is cached.
            get { return Application.Context.PackageManager.HasSystemFeature("android.hardware.nfc"); }
        }
    }
}
