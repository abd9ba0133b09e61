// Stand-in for Mono.Android (the Android.* and Java.* bindings): the members the app calls,
// behaving as the app expects, on top of Host.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    // framework-res.apk's own ids
    public static class Resource
    {
        public static class Drawable { public const int IcDialogAlert = 17301543; }
        public static class String { public const int DialogAlertTitle = 17039380; }
        public static class Id { public const int Content = 16908290; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
    [AttributeUsage(AttributeTargets.All)] public class GeneratedEnumAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class RegisterAttribute : Attribute { public RegisterAttribute(string name) { } }
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public Class Class => new Class(GetType());
        public void Dispose() { }
        public static implicit operator Object(string s) => s == null ? null : new JavaString(s);
        public static explicit operator string(Object o) => o?.ToString();
    }

    class JavaString : Object
    {
        readonly string value;
        public JavaString(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Class : Object
    {
        readonly Type type;
        public Class(Type type) { this.type = type; }
        public string CanonicalName => type.Namespace.ToLowerInvariant() + "." + type.Name;
        public Reflect.Field[] GetDeclaredFields() => type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Select(f => new Reflect.Field(f)).ToArray();
    }
}

namespace Java.Lang.Reflect
{
    public class AccessibleObject : Java.Lang.Object { public bool Accessible { get; set; } }
    public class Field : AccessibleObject
    {
        readonly FieldInfo field;
        public Field(FieldInfo field) { this.field = field; }
        public Java.Lang.Class Type => new Java.Lang.Class(field.FieldType);
        public Java.Lang.Object Get(Java.Lang.Object obj) => field.GetValue(obj) as Java.Lang.Object;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { public bool Debuggable { get; set; } }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) { Host.App = this; }
        public static Context Context => Host.App;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        Widget.FrameLayout content;
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool Resumed { get; private set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public Application Application => Host.App;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public bool HasWindowFocus => Resumed && Host.Dialog == null && Host.PendingPermissions == null;
        public Widget.FrameLayout Content => content ?? (content = new Widget.FrameLayout(this) { Id = Android.Resource.Id.Content });

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual void OnBackPressed() => Finish();

        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            var hit = Content.Flatten().LastOrDefault(v => v.IsShown && v.Contains(ev.GetX(), ev.GetY()));
            hit?.DispatchTouch(ev);
            return hit != null;
        }

        public void DoCreate() { OnCreate(null); }
        public void DoResume()
        {
            if (Resumed) return;
            Resumed = true;
            OnResume();
            OnWindowFocusChanged(true);
            foreach (var v in Content.Flatten()) v.ViewTreeObserver.DispatchGlobalLayout();
            foreach (var v in Content.Flatten().OfType<SurfaceView>()) v.Create();
        }
        public void DoPause()
        {
            if (!Resumed) return;
            Resumed = false;
            OnPause();
            foreach (var v in Content.Flatten().OfType<SurfaceView>()) v.Destroy();
        }
        public void DoDestroy() { OnDestroy(); }
        public void CallOnNewIntent(Intent intent) => OnNewIntent(intent);

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Host.Post(() => Host.Finish(this));
        }

        public void Recreate() => Host.Post(() => Host.Recreate(this));

        public void RequestWindowFeature(WindowFeatures feature) => Window.Features.Add(feature);

        public void SetContentView(int layoutResID)
        {
            Content.RemoveAllViewsInLayout();
            Content.AddView(Host.Inflate(this, layoutResID));
        }

        public void AddContentView(View view, ViewGroup.LayoutParams @params) => Content.AddView(view);

        public View FindViewById(int id) => Content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Host.Run(action);
    }

    public class AlertDialog
    {
        public string Title, Message;
        public int Icon;
        internal string PositiveText, NegativeText;
        internal EventHandler<DialogClickEventArgs> Positive, Negative;

        public void Click(bool positive)
        {
            Host.Dialog = null;
            (positive ? Positive : Negative)?.Invoke(this, new DialogClickEventArgs(positive ? -1 : -2));
        }

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();
            readonly Context context;
            public Builder(Context context) { this.context = context; }
            public Builder SetIcon(int iconId) { dialog.Icon = iconId; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetTitle(int titleId) { dialog.Title = titleId == Android.Resource.String.DialogAlertTitle ? "Alert" : Host.ResourceName("String", titleId); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.PositiveText = text; dialog.Positive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.NegativeText = text; dialog.Negative = handler; return this; }
            public AlertDialog Show() { Host.Dialog = dialog; return dialog; }
        }

        public override string ToString() => $"dialog: [{Title}] {Message}" + (PositiveText != null ? $" (positive: {PositiveText})" : "") + (NegativeText != null ? $" (negative: {NegativeText})" : "");
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ActivityManager
    {
        public static void GetMyMemoryState(RunningAppProcessInfo outState) =>
            outState.Importance = Host.Stack.Any(a => a.Resumed) ? Importance.Foreground : Importance.Cached;

        public class RunningAppProcessInfo { public Importance Importance { get; set; } }
    }

    public enum Importance { Foreground = 100, Cached = 400 }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    [Flags] public enum PendingIntentFlags { Mutable = 33554432 }

    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
    }

    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
}

namespace Android.Content
{
    [Flags] public enum ActivityFlags { SingleTop = 536870912, NewTask = 268435456 }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string PowerService = "power";
        static readonly Dictionary<string, object> services = new Dictionary<string, object>();
        static readonly Dictionary<Type, Android.App.Service> running = new Dictionary<Type, Android.App.Service>();

        public Context ApplicationContext => Host.App;
        public Res.AssetManager Assets => new Res.AssetManager();
        public PackageManager PackageManager => new PackageManager();
        public string PackageName => Host.PackageName;

        public object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var s))
                    services[name] = s = name == LocationService ? new Locations.LocationManager() : name == PowerService ? (object)new PowerManager() : throw new NotImplementedException(name);
                return s;
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) =>
            filter.Action == Intent.ActionBatteryChanged ? Host.Battery() : null;

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartActivity(Intent intent) => Host.StartActivity(this, intent);

        public ComponentName StartService(Intent intent)
        {
            Android.App.Service service;
            lock (running)
                if (!running.TryGetValue(intent.Component, out service))
                {
                    running[intent.Component] = service = (Android.App.Service)Activator.CreateInstance(intent.Component);
                    service.OnCreate();
                }
            service.OnStartCommand(intent, 0, 1);
            return new ComponentName();
        }

        public bool StopService(Intent intent)
        {
            Android.App.Service service;
            lock (running)
                if (running.TryGetValue(intent.Component, out service)) running.Remove(intent.Component);
            service?.OnDestroy();
            return service != null;
        }
    }

    public class ComponentName : Java.Lang.Object { }
    public class BroadcastReceiver : Java.Lang.Object { }

    public class ContextWrapper : Context
    {
        public Context BaseContext => this;
    }

    public class ContextThemeWrapper : ContextWrapper { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; }
        public Type Component { get; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, object value) { extras[name] = value; return this; }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) ? Convert.ToInt32(v) : defaultValue;
        public IParcelable[] GetParcelableArrayExtra(string name) => extras.TryGetValue(name, out var v) ? (IParcelable[])v : null;

        public ComponentName ResolveActivity(PackageManager pm) =>
            Component != null || (Action == ActionView && Host.HasBrowser) ? new ComponentName() : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
        public List<string> DataTypes { get; } = new List<string>();
        public void AddDataType(string type) => DataTypes.Add(type);
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        public bool Has(string name) => Host.Packed("assets/" + name) != null;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCameraFlash = "android.hardware.camera.flash";
        public const string FeatureNfc = "android.hardware.nfc";

        public bool HasSystemFeature(string name) => Host.Features.Contains(name);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Host.PackageName) throw new NameNotFoundException();
            return new PackageInfo { VersionCode = (int)Host.Manifest.Attribute(Host.AndroidNs + "versionCode") };
        }

        public class NameNotFoundException : Exception { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutBoolean(string key, bool value) => values[key] = value;
    }

    public interface IBinder : Runtime.IJavaObject { }
    public interface IParcelable : Runtime.IJavaObject { }
    public class Binder : Java.Lang.Object, IBinder { }

    public static class Build
    {
        public static class VERSION
        {
            public static string Release => "11";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public enum BuildVersionCodes { P = 28, Q = 29, R = 30 }

    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraPlugged = "plugged";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
    }

    public enum BatteryPlugged { Ac = 1, Usb = 2, Wireless = 4 }
    public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public class WakeLock : Java.Lang.Object
        {
            readonly string tag;
            public WakeLock(string tag) { this.tag = tag; }
            public bool IsHeld { get; private set; }
            public void Acquire() { IsHeld = true; Host.Print("wake lock acquired: " + tag); }
            public void Release() { IsHeld = false; Host.Print("wake lock released: " + tag); }
        }
    }

    [Flags] public enum WakeLockFlags { Partial = 1 }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) { Host.Print($"log D/{tag}: {msg}"); return 0; }
        public static int Error(string tag, string msg) { Host.Print($"log E/{tag}: {msg}"); return 0; }
        public static int Info(string tag, string msg) { Host.Print($"log I/{tag}: {msg}"); return 0; }
    }

    public class Size : Java.Lang.Object
    {
        public Size(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly List<Java.Lang.Object> values = new List<Java.Lang.Object>();
        public SparseArray(IEnumerable<Java.Lang.Object> values) { this.values.AddRange(values); }
        public int Size() => values.Count;
        public Java.Lang.Object ValueAt(int index) => values[index];
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Graphics
{
    public enum Format { Unknown = 0 }
    public enum ImageFormatType { Nv21 = 17 }
    public static class ImageFormat
    {
        public static int GetBitsPerPixel(ImageFormatType format) => format == ImageFormatType.Nv21 ? 12 : -1;
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path) =>
            mgr.Has(path) ? new Typeface() : throw new Java.Lang.RuntimeException("Font asset not found " + path);
    }

    public class Rect : Java.Lang.Object
    {
        public int Top, Bottom;
    }
}

namespace Java.Lang
{
    public class RuntimeException : System.Exception { public RuntimeException(string message) : base(message) { } }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string name;
        MediaPlayer(string name) { this.name = name; }
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer(Host.ResourceName("Raw", resid));
        public void Start() => Host.Print("beep: " + name);
    }
}
