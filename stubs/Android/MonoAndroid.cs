// Stand-in for Mono.Android (the Android.* and Java.* bindings): the members the app calls,
// behaving as the app expects, on top of Host.cs: the view tree built from the app's layouts, and
// the device's camera, GPS and NFC reader, fed by the commands of stubs/Device.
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
        /// <summary>
        /// Handle is always zero here and Dispose below releases nothing, whereas a live
        /// Mono.Android object has a non-zero JNI handle.
        /// </summary>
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
        /// <summary>
        /// Built from the .NET namespace, lowercased, and the type name, not from the Java class
        /// the type is registered as.
        /// </summary>
        public string CanonicalName => type.Namespace.ToLowerInvariant() + "." + type.Name;
        /// <summary>
        /// Without BindingFlags.DeclaredOnly this also lists inherited public and protected fields,
        /// unlike Java's getDeclaredFields, which lists only the class's own.
        /// </summary>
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
        /// <summary>
        /// Values that are not Java.Lang.Object, such as an int or a string, come back as null;
        /// Java's Field.get boxes them.
        /// </summary>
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
            // Only the last shown view whose vertical band holds the point gets the touch, through
            // its OnTouchListener; Android dispatches down the hierarchy and lets parents take
            // what children do not consume.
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
            // Focus is reported as gained on every resume but never as lost on pause; Android
            // calls OnWindowFocusChanged(false) when the window loses focus.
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
            /// <summary>
            /// A title resource other than the alert title gives the resource's name, not its
            /// string, which Android would show.
            /// </summary>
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
        /// <summary>
        /// requestCode and flags are ignored, so every call gives a new PendingIntent; Android
        /// matches an existing one by request code and intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    [Flags] public enum PendingIntentFlags { Mutable = 33554432 }

    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public void StopSelf() => StopService(new Content.Intent(this, GetType()));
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
                    // OnCreate and OnStartCommand run at once on the calling thread, and startId
                    // is always 1; Android runs them later on the main thread with an increasing
                    // startId.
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
            // OnDestroy runs at once on the calling thread, unlike Android, which calls it later
            // on the main thread.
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
            // flags are ignored and only VersionCode is filled, read from the packed manifest,
            // whereas Android fills the whole PackageInfo.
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
            /// <summary>
            /// Fixed values: every device here reports Android 11 and API level 30.
            /// </summary>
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
        /// <summary>
        /// Flags are ignored, and the lock keeps no count: Android's reference-counted lock needs
        /// one Release per Acquire and throws on a Release when it is not held.
        /// </summary>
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

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128, LayoutNoLimits = 512 }
    [Flags] public enum SoftInput { AdjustPan = 32, AdjustResize = 16 }
    [Flags] public enum SystemUiFlags { LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024, HideNavigation = 2 }
    [Flags] public enum StatusBarVisibility { Visible = 0 }
    public enum LayoutInDisplayCutoutMode { ShortEdges = 1 }
    public enum SurfaceType { PushBuffers = 3 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }
    public interface IMenu { }
    class Menu : Java.Lang.Object, IMenu { }

    public class Window : Java.Lang.Object
    {
        public HashSet<WindowFeatures> Features { get; } = new HashSet<WindowFeatures>();
        public WindowManagerFlags Flags { get; private set; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public View DecorView { get; } = new View(null);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetSoftInputMode(SoftInput mode) { }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -1) { }
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public interface IWindowManager : Runtime.IJavaObject { Display DefaultDisplay { get; } }
    class WindowManagerImpl : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }
    public class Display : Java.Lang.Object { public int Width => Host.ScreenWidth; }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Host.Inflate(context, resource);
            if (attachToRoot) { root.AddView(view); return root; }
            return view;
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public int Top { get; private set; }
        public int Bottom { get; private set; }
        public int Left { get; private set; }
        /// <summary>
        /// Width is always the screen width, whatever Layout was given; only Top and Bottom follow
        /// Layout, unlike Android, where width comes from the laid-out left and right.
        /// </summary>
        public int Width => Host.ScreenWidth;
        public int Height => Bottom - Top;
        public View RootView => Parent?.RootView ?? this;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-1, -1);
        public Animations.Animation Animation { get; private set; }
        public event EventHandler Click;
        IOnTouchListener touchListener;

        /// <summary>
        /// A view with no parent counts as shown here; Android's isShown is false for a view not
        /// attached to a window.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        public virtual IEnumerable<View> Flatten() { yield return this; }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual bool PerformClick()
        {
            // A disabled view does not click here; Android's performClick calls the listener
            // whatever the enabled state.
            if (!Enabled || Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
        internal bool Contains(float x, float y) => y >= Top && y < Bottom;
        internal virtual void DispatchTouch(MotionEvent e) => touchListener?.OnTouch(this, e);

        public void Layout(int l, int t, int r, int b) { Left = l; Top = t; Bottom = b; }
        public void RequestLayout() { }
        public void GetWindowVisibleDisplayFrame(Graphics.Rect outRect) { outRect.Top = 0; outRect.Bottom = Host.ScreenHeight; }

        public void StartAnimation(Animations.Animation animation)
        {
            // Nothing moves on screen: OnAnimationStart runs at once and OnAnimationEnd is posted
            // to the UI thread after Duration milliseconds.
            Animation = animation;
            animation.Run();
        }

        public void ClearAnimation() => Animation = null;

        public interface IOnTouchListener : Runtime.IJavaObject { bool OnTouch(View v, MotionEvent e); }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
        internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        /// <summary>
        /// A child that already has a parent is added anyway; Android throws IllegalStateException
        /// for it.
        /// </summary>
        public void AddView(View child) { children.Add(child); child.Parent = this; }
        public void RemoveAllViewsInLayout() { children.Clear(); }
        public void RemoveViewInLayout(View view) { children.Remove(view); }
        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        public override IEnumerable<View> Flatten() => base.Flatten().Concat(children.SelectMany(c => c.Flatten()));
        public IEnumerable<View> Children => children;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        public MotionEventActions Action { get; }
        public float RawX => x;
        public float GetX() => x;
        public float GetY() => y;
    }

    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down, last;
        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }

        /// <summary>
        /// Fling or tap is chosen by horizontal travel over 20 pixels, with velocity ten times the
        /// distance, so down at x 100 and up at x 150 gives a fling with velocityX 500; Android
        /// uses touch slop and a velocity tracker, and long presses are never reported here.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = last = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    var handled = down != null && listener.OnScroll(down, e, last.GetX() - e.GetX(), last.GetY() - e.GetY());
                    last = e;
                    return handled;
                default:
                    if (down == null) return false;
                    // the device's swipe takes a tenth of a second from down to up
                    var result = Math.Abs(e.GetX() - down.GetX()) > 20 ? listener.OnFling(down, e, (e.GetX() - down.GetX()) * 10, (e.GetY() - down.GetY()) * 10) : listener.OnSingleTapUp(e);
                    down = null;
                    return result;
            }
        }

        public interface IOnGestureListener : Runtime.IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }
    }

    public interface ISurfaceHolder : Runtime.IJavaObject
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void SetType(SurfaceType type);
    }

    public interface ISurfaceHolderCallback : Runtime.IJavaObject
    {
        void SurfaceChanged(ISurfaceHolder holder, [Runtime.GeneratedEnum] Graphics.Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }
        public ISurfaceHolder Holder { get; } = new SurfaceHolder();
        public void Create() => ((SurfaceHolder)Holder).Create();
        public void Destroy() => ((SurfaceHolder)Holder).Destroy();

        class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
            bool created;
            /// <summary>
            /// A callback added after the surface exists gets SurfaceCreated at once, whereas
            /// Android's addCallback only registers it.
            /// </summary>
            public void AddCallback(ISurfaceHolderCallback callback) { callbacks.Add(callback); if (created) callback.SurfaceCreated(this); }
            public void SetType(SurfaceType type) { }
            public void Create()
            {
                if (created) return;
                created = true;
                // SurfaceChanged always reports Format.Unknown and the whole screen size, unlike
                // Android, which reports the surface's real format and size.
                foreach (var c in callbacks.ToList()) { c.SurfaceCreated(this); c.SurfaceChanged(this, Graphics.Format.Unknown, Host.ScreenWidth, Host.ScreenHeight); }
            }
            public void Destroy()
            {
                if (!created) return;
                created = false;
                foreach (var c in callbacks.ToList()) c.SurfaceDestroyed(this);
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        IAnimationListener listener;
        public long Duration { get; set; }
        public void SetAnimationListener(IAnimationListener listener) => this.listener = listener;

        internal void Run()
        {
            listener?.OnAnimationStart(this);
            System.Threading.Tasks.Task.Delay((int)Duration).ContinueWith(_ => Host.Post(() => listener?.OnAnimationEnd(this)));
        }

        public interface IAnimationListener : Runtime.IJavaObject
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Host.Print("toast: " + text);
    }

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public string Text
        {
            get => text;
            set { SetText(value); AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs()); }
        }
        internal void SetText(string value) => text = value ?? "";
        public void SetTypeface(Graphics.Typeface tf, Graphics.TypefaceStyle style) { }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        bool isChecked;
        IOnCheckedChangeListener listener;
        public CompoundButton(Context context) : base(context) { }
        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; listener?.OnCheckedChanged(this, value); }
        }
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) => listener = l;
        public override bool PerformClick()
        {
            if (!Enabled) return false;
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public interface IOnCheckedChangeListener : Runtime.IJavaObject { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }
    public class ProgressBar : View { public ProgressBar(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int Image { get; private set; }
        public int Alpha { get; private set; } = 255;
        public void SetImageResource(int resId) => Image = resId;
        public void SetAlpha(int alpha) => Alpha = alpha;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int w, int h) : base(w, h) { } }
    }

    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }

    public interface IAdapter : Runtime.IJavaObject
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }
    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        /// <summary>
        /// Always 0, since the list never scrolls; on Android it follows the scroll position.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// The id passed is the position, whereas Android passes the adapter's GetItemId for that
        /// position.
        /// </summary>
        internal void OnItemClick(View view, int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        public abstract T Adapter { get; set; }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        /// <summary>
        /// Only y is checked against each row's band; a point below every row gives -1, Android's
        /// INVALID_POSITION.
        /// </summary>
        public int PointToPosition(int x, int y) => Children.ToList().FindIndex(c => c.Contains(x, y));
    }

    /// <summary>Rows are made by the adapter's GetView, each laid out 100 pixels high.</summary>
    public class ListView : AbsListView
    {
        IListAdapter adapter;
        public ListView(Context context) : base(context) { }
        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old) old.Changed -= Rebuild;
                adapter = value;
                if (adapter is BaseAdapter b) b.Changed += Rebuild;
                Rebuild();
            }
        }

        void Rebuild()
        {
            var old = Children.ToList();
            RemoveAllViewsInLayout();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                // Every row is built, not only those on screen, and the convertView offered is
                // whichever row sat at the same index before; Android builds visible rows and
                // recycles from a scrap pool.
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                row.Layout(0, i * 100, Width, i * 100 + 100);
                AddView(row);
            }
        }

        public void ClickRow(int position) => OnItemClick(GetChildAt(position), position);
    }
}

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
            // A background thread offers a frame every 250 ms, about four per second, whatever
            // SetPreviewFpsRange asked for.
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
                // Frames carry brightness only: the chroma half after the Y plane is set to 128,
                // so colour is lost where a real camera gives it; for 640x360, Y takes 230400
                // bytes and the frame 345600.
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

        /// <summary>
        /// Every id reports a back camera at 90 degrees, whereas Android reports each camera's own
        /// facing and orientation.
        /// </summary>
        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) { cameraInfo.Orientation = 90; cameraInfo.Facing = CameraFacing.Back; }

        public Parameters GetParameters() => parameters;
        public void SetParameters(Parameters p) => parameters = p;
        public void SetDisplayOrientation(int degrees) { }
        public void SetPreviewDisplay(Views.ISurfaceHolder holder) { }
        /// <summary>
        /// Only null has an effect, clearing the non-marshaling callback; a non-null callback is
        /// ignored, whereas Android would send it frames.
        /// </summary>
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
            /// <summary>
            /// Any size is accepted, though only 640x360 is listed as supported; Android's
            /// SetParameters rejects an unsupported size.
            /// </summary>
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
        /// <summary>
        /// provider, minTime and minDistance are ignored, and the same listener added twice is
        /// called twice; Android replaces a listener's earlier request.
        /// </summary>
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

        /// <summary>
        /// One dispatch is kept for the whole app and techLists are ignored; Android throws unless
        /// the activity is resumed.
        /// </summary>
        public void EnableForegroundDispatch(App.Activity activity, App.PendingIntent intent, IntentFilter[] filters, string[][] techLists) { Dispatch = intent; Filters = filters; }
        public void DisableForegroundDispatch(App.Activity activity) { Dispatch = null; Filters = null; }
    }
}
