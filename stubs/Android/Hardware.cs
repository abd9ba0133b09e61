// Stand-in for Mono.Android's device bindings (Android.Hardware camera, Android.Locations,
// Android.Nfc): the device's camera, GPS and NFC reader, fed by the commands of stubs/Device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        public static int NumberOfCameras => Host.Features.Contains("android.hardware.camera") ? 1 : 0;
        internal static Camera Opened;
        internal ApxLabs.FastAndroidCamera.INonMarshalingPreviewCallback PreviewCallback;
        internal readonly Queue<ApxLabs.FastAndroidCamera.FastJavaByteArray> Buffers = new Queue<ApxLabs.FastAndroidCamera.FastJavaByteArray>();
        internal bool Previewing;
        internal Action<byte[], int, int> FrameSink;
        Parameters parameters = new Parameters();

        static string image;
        static byte[] frame;
        static Size frameSize;

        /// <summary>What the camera looks at: an image file, or nothing.</summary>
        public static void PointAt(string file)
        {
            lock (typeof(Camera)) { image = file; frame = null; }
        }

        static Camera()
        {
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(250);
                    var c = Opened;
                    if (c != null && c.Previewing && image != null) Host.Post(c.Deliver);
                }
            }) { IsBackground = true, Name = "camera" }.Start();
        }

        /// <summary>The image drawn into a preview frame of the camera's size, as NV21 (grey: Y, then neutral UV).</summary>
        static byte[] Nv21(Size size)
        {
            lock (typeof(Camera))
            {
                if (image == null) return null;
                if (frame != null && frameSize.Width == size.Width && frameSize.Height == size.Height) return frame;
                var nv21 = new byte[size.Width * size.Height * 3 / 2];
                for (int i = size.Width * size.Height; i < nv21.Length; i++) nv21[i] = 128;
                using (var src = new System.Drawing.Bitmap(image))
                using (var bmp = new System.Drawing.Bitmap(size.Width, size.Height))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bmp))
                    {
                        g.Clear(System.Drawing.Color.White);
                        float scale = Math.Min((float)size.Width / src.Width, (float)size.Height / src.Height);
                        g.DrawImage(src, (size.Width - src.Width * scale) / 2, (size.Height - src.Height * scale) / 2, src.Width * scale, src.Height * scale);
                    }
                    var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, size.Width, size.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    var bgra = new byte[size.Width * size.Height * 4];
                    System.Runtime.InteropServices.Marshal.Copy(bits.Scan0, bgra, 0, bgra.Length);
                    bmp.UnlockBits(bits);
                    for (int i = 0; i < size.Width * size.Height; i++)
                        nv21[i] = (byte)((bgra[i * 4 + 2] * 299 + bgra[i * 4 + 1] * 587 + bgra[i * 4] * 114) / 1000);
                }
                frameSize = size;
                return frame = nv21;
            }
        }

        void Deliver()
        {
            if (!Previewing) return;
            var size = parameters.PreviewSize;
            var nv21 = Nv21(size);
            if (nv21 == null) return;
            if (FrameSink != null) { FrameSink(nv21, size.Width, size.Height); return; }
            var callback = PreviewCallback;
            ApxLabs.FastAndroidCamera.FastJavaByteArray buffer;
            lock (Buffers) { if (callback == null || Buffers.Count == 0) return; buffer = Buffers.Dequeue(); }
            if (buffer.Bytes.Length < nv21.Length) return; // as Android does, a frame too large for the buffer drops it
            Array.Copy(nv21, buffer.Bytes, nv21.Length);
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(buffer);
            try { callback.OnPreviewFrame(System.Runtime.InteropServices.GCHandle.ToIntPtr(handle), this); }
            finally { handle.Free(); }
        }

        public static Camera Open(int cameraId)
        {
            if (cameraId >= NumberOfCameras || Opened != null) throw new Java.Lang.RuntimeException("Fail to connect to camera service");
            return Opened = new Camera();
        }

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) { cameraInfo.Orientation = 90; cameraInfo.Facing = CameraFacing.Back; }

        public Parameters GetParameters() => parameters;
        public void SetParameters(Parameters p) => parameters = p;
        public void SetDisplayOrientation(int degrees) { }
        public void SetPreviewDisplay(Views.ISurfaceHolder holder) { }
        public void SetPreviewCallback(IPreviewCallback cb) { if (cb == null) PreviewCallback = null; }
        public void StartPreview() => Previewing = true;
        public void StopPreview() => Previewing = false;
        public void AutoFocus(IAutoFocusCallback cb) => Host.Post(() => cb.OnAutoFocus(true, this));
        public void Release() { Previewing = false; PreviewCallback = null; if (Opened == this) Opened = null; }

        public interface IPreviewCallback : Runtime.IJavaObject { }
        public interface IAutoFocusCallback : Runtime.IJavaObject { void OnAutoFocus(bool success, Camera camera); }

        public class CameraInfo : Java.Lang.Object
        {
            public int Orientation;
            public CameraFacing Facing;
        }

        public class Size : Java.Lang.Object
        {
            public Size(int w, int h) { Width = w; Height = h; }
            public int Width;
            public int Height;
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FlashModeOff = "off";
            public const string FlashModeTorch = "torch";
            public string FlashMode { get; set; }
            public string FocusMode { get; set; }
            public Graphics.ImageFormatType PreviewFormat => Graphics.ImageFormatType.Nv21;
            public Size PreviewSize { get; private set; } = new Size(640, 360);
            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(640, 360) };
            public IList<string> SupportedFlashModes { get; } = new List<string> { FlashModeOff, FlashModeTorch };
            public IList<int[]> SupportedPreviewFpsRange { get; } = new List<int[]> { new[] { 15000, 30000 } };
            public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
            public void SetPreviewFpsRange(int min, int max) { }
        }
    }
}

namespace Android.Locations
{
    public enum Accuracy { Fine = 1, Coarse = 2 }
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
    public enum Power { NoRequirement = 0 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public float Accuracy { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
    }

    public interface ILocationListener : Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationChangedEventArgs : EventArgs { public LocationChangedEventArgs(Location location) { Location = location; } public Location Location { get; } }
    public class ProviderDisabledEventArgs : EventArgs { public ProviderDisabledEventArgs(string provider) { Provider = provider; } public string Provider { get; } }
    public class ProviderEnabledEventArgs : EventArgs { public ProviderEnabledEventArgs(string provider) { Provider = provider; } public string Provider { get; } }
    public class StatusChangedEventArgs : EventArgs { public StatusChangedEventArgs(string provider, Availability status, Bundle extras) { Provider = provider; Status = status; } public string Provider { get; } public Availability Status { get; } }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        internal static Location Last;
        public static bool GpsEnabled = true;
        static readonly List<ILocationListener> listeners = new List<ILocationListener>();

        public string GetBestProvider(Criteria criteria, bool enabledOnly) => GpsEnabled || !enabledOnly ? GpsProvider : null;
        public Location GetLastKnownLocation(string provider) => provider == GpsProvider ? Last : null;
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && GpsEnabled;
        public bool SendExtraCommand(string provider, string command, Bundle extras) => true;
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) { lock (listeners) listeners.Add(listener); }
        public void RemoveUpdates(ILocationListener listener) { lock (listeners) listeners.Remove(listener); }

        /// <summary>A fix from the device's GPS, handed to every listener on the UI thread.</summary>
        public static void Fix(double lat, double lon, float accuracy)
        {
            Last = new Location(GpsProvider) { Latitude = lat, Longitude = lon, Accuracy = accuracy, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            List<ILocationListener> all;
            lock (listeners) all = listeners.ToList();
            foreach (var l in all) Host.Post(() => l.OnLocationChanged(Last));
        }
    }
}

namespace Android.Nfc
{
    public class NdefRecord : Java.Lang.Object
    {
        readonly byte[] payload;
        public NdefRecord(string mime, byte[] payload) { MimeType = mime; this.payload = payload; }
        public string MimeType { get; }
        public byte[] GetPayload() => payload;
    }

    public class NdefMessage : Java.Lang.Object, IParcelable
    {
        readonly NdefRecord[] records;
        public NdefMessage(params NdefRecord[] records) { this.records = records; }
        public NdefRecord[] GetRecords() => records;
    }

    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        internal static App.PendingIntent Dispatch;
        internal static IntentFilter[] Filters;

        public static NfcAdapter GetDefaultAdapter(Context context) => Host.Features.Contains("android.hardware.nfc") ? new NfcAdapter() : null;

        public void EnableForegroundDispatch(App.Activity activity, App.PendingIntent intent, IntentFilter[] filters, string[][] techLists) { Dispatch = intent; Filters = filters; }
        public void DisableForegroundDispatch(App.Activity activity) { Dispatch = null; Filters = null; }
    }
}
