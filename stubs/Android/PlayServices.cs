// Stand-in for Google Play services (Common, Location, Vision, Vision.Barcodes): the device says
// whether they are there ("--play-services missing|broken|working"); a working barcode detector
// hands the camera's frames on to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content;

namespace Android.Gms.Common
{
    /// <summary>
    /// Imitates Play services on the device: availability follows Host.PlayServices, the fused
    /// location client registers its callback with the GPS LocationManager, and CameraSource gives
    /// the camera's frames to its detector, whose finds go to the processor.
    /// </summary>
    public class ConnectionResult { public const int Success = 0; public const int ServiceMissing = 1; }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Only Success or ServiceMissing come back, so "broken" counts as available; the real call
        /// can also report other codes, such as an update being required.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => Host.PlayServices == "missing" ? ConnectionResult.ServiceMissing : ConnectionResult.Success;
    }
}

namespace Android.Gms.Location
{
    public class LocationAvailability : Java.Lang.Object { public bool IsLocationAvailable { get; set; } }
    public class LocationResult : Java.Lang.Object { public IList<Android.Locations.Location> Locations { get; set; } }

    public abstract class LocationCallback : Java.Lang.Object, Android.Locations.ILocationListener
    {
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability) { }
        public virtual void OnLocationResult(LocationResult result) { }
        void Android.Locations.ILocationListener.OnLocationChanged(Android.Locations.Location location) => OnLocationResult(new LocationResult { Locations = new[] { location } });
        void Android.Locations.ILocationListener.OnProviderDisabled(string provider) => OnLocationAvailability(new LocationAvailability());
        void Android.Locations.ILocationListener.OnProviderEnabled(string provider) => OnLocationAvailability(new LocationAvailability { IsLocationAvailable = true });
        void Android.Locations.ILocationListener.OnStatusChanged(string provider, Android.Locations.Availability status, Android.OS.Bundle extras) { }
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        /// <summary>
        /// These setters ignore their arguments, unlike the real builder, which stores them in the
        /// request.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
        public LocationRequest SetExpirationDuration(long millis) => this;
        public LocationRequest SetMaxWaitTime(long millis) => this;
        public LocationRequest SetSmallestDisplacement(float meters) => this;
    }

    public interface IFusedLocationProviderClient
    {
        Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Android.OS.Looper looper);
        Task RemoveLocationUpdatesAsync(LocationCallback callback);
    }

    /// <summary>The fused provider hands on to the device's GPS.</summary>
    public static class LocationServices
    {
        public static IFusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new Client();

        class Client : IFusedLocationProviderClient
        {
            static Android.Locations.LocationManager Gps => (Android.Locations.LocationManager)Host.App.GetSystemService(Context.LocationService);
            public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Android.OS.Looper looper)
            {
                // GPS is asked for every change, with no minimum time or distance, whatever the
                // request says, and the looper is ignored.
                Gps.RequestLocationUpdates(Android.Locations.LocationManager.GpsProvider, 0, 0, callback);
                return Task.CompletedTask;
            }
            public Task RemoveLocationUpdatesAsync(LocationCallback callback)
            {
                Gps.RemoveUpdates(callback);
                return Task.CompletedTask;
            }
        }
    }
}

namespace Android.OS { public class Looper : Java.Lang.Object { } }

namespace Android.Gms.Vision
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public abstract class Detector : Java.Lang.Object
    {
        internal IProcessor Processor;
        public bool IsOperational => Host.PlayServices == "working";
        public void SetProcessor(IProcessor processor) => Processor = processor;
        public void Release() => Processor = null;
        internal abstract IEnumerable<Java.Lang.Object> Detect(byte[] nv21, int width, int height);

        /// <summary>A frame from the camera: what is found in it goes to this detector's processor.</summary>
        internal virtual void Receive(byte[] nv21, int width, int height)
        {
            var found = Detect(nv21, width, height).ToList();
            if (Processor != null && found.Count > 0) Processor.ReceiveDetections(new Detections(new Android.Util.SparseArray(found)));
        }

        public class Detections : Java.Lang.Object
        {
            public Detections(Android.Util.SparseArray items) { DetectedItems = items; }
            public Android.Util.SparseArray DetectedItems { get; }
        }

        public interface IProcessor : Android.Runtime.IJavaObject
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }
    }

    public class MultiDetector : Detector
    {
        readonly List<Detector> detectors = new List<Detector>();
        internal override IEnumerable<Java.Lang.Object> Detect(byte[] nv21, int width, int height) => detectors.SelectMany(d => d.Detect(nv21, width, height));
        internal override void Receive(byte[] nv21, int width, int height) { foreach (var d in detectors) d.Receive(nv21, width, height); }

        public class Builder : Java.Lang.Object
        {
            readonly MultiDetector detector = new MultiDetector();
            public Builder Add(Detector d) { detector.detectors.Add(d); return this; }
            public MultiDetector Build() => detector;
        }
    }

    /// <summary>Runs the device's camera and hands each frame to the detector's processors.</summary>
    public class CameraSource : Java.Lang.Object
    {
        Detector detector;
        Android.Hardware.Camera camera;

        public CameraSource Start(Android.Views.ISurfaceHolder holder)
        {
            // Camera 0 is opened whatever facing was set, and the holder gets no preview, unlike
            // the real start, which draws into it.
            camera = Android.Hardware.Camera.Open(0);
            camera.FrameSink = detector.Receive;
            camera.StartPreview();
            return this;
        }

        public void Stop() { camera?.Release(); camera = null; }
        public void Release() => Stop();

        public class Builder : Java.Lang.Object
        {
            readonly CameraSource source = new CameraSource();
            public Builder(Context context, Detector detector) { source.detector = detector; }
            public Builder SetFacing(CameraFacing facing) => this;
            public Builder SetRequestedPreviewSize(int width, int height) => this;
            public Builder SetAutoFocusEnabled(bool enabled) => this;
            public CameraSource Build() => source;
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    [Flags] public enum BarcodeFormat { DataMatrix = 16, QrCode = 256 }

    public class Barcode : Java.Lang.Object
    {
        public string RawValue;
    }

    public class BarcodeDetector : Detector
    {
        readonly ZXing.MultiFormatReader reader = new ZXing.MultiFormatReader();

        internal override IEnumerable<Java.Lang.Object> Detect(byte[] nv21, int width, int height)
        {
            if (!IsOperational) yield break;
            var result = reader.decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(new ZXing.PlanarYUVLuminanceSource(nv21, width, height, 0, 0, width, height, false))));
            // At most one barcode comes from a frame here, where the real detector can report
            // several.
            if (result != null) yield return new Barcode { RawValue = result.Text };
        }

        public class Builder : Java.Lang.Object
        {
            readonly BarcodeDetector detector = new BarcodeDetector();
            public Builder(Context context) { }
            public Builder SetBarcodeFormats(BarcodeFormat formats)
            {
                var list = new List<ZXing.BarcodeFormat>();
                if ((formats & BarcodeFormat.QrCode) != 0) list.Add(ZXing.BarcodeFormat.QR_CODE);
                if ((formats & BarcodeFormat.DataMatrix) != 0) list.Add(ZXing.BarcodeFormat.DATA_MATRIX);
                detector.reader.Hints = new Dictionary<ZXing.DecodeHintType, object> { [ZXing.DecodeHintType.POSSIBLE_FORMATS] = list };
                return this;
            }
            public BarcodeDetector Build() => detector;
        }
    }
}
