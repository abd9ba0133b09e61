// Stand-in for the Android system itself (the part of the phone that is not a library): one UI
// thread, the activity stack, the app's packed resources, device features and what the user
// sees beside views (dialogs, toasts, snackbars, beeps, opened links). stubs/Device drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android
{
    public static class Host
    {
        public static Assembly AppAssembly;
        public static Application App;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<string> Output = new List<string>();
        public static AlertDialog Dialog;
        public static Google.Android.Material.Snackbar.Snackbar Snackbar;
        public static readonly HashSet<string> Features = new HashSet<string> { "android.hardware.camera", "android.hardware.camera.autofocus", "android.hardware.camera.flash", "android.hardware.nfc" };
        public static bool HasBrowser = true;
        public static string PlayServices = "missing";
        public static int ScreenWidth = 1080, ScreenHeight = 1920;
        public static int BatteryLevel = 80;
        public static string PermissionFile;
        public static string[] PendingPermissions;
        public static Activity PermissionAsker;

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread ui;
        static int busy;

        public static void Print(string line) { lock (Output) Output.Add(line); }

        public static bool OnUiThread => Thread.CurrentThread == ui;

        public static void StartUiThread()
        {
            // An exception thrown by a posted action is only printed and the loop goes on, whereas
            // on Android an uncaught exception on the main thread ends the process.
            ui = new Thread(() => { foreach (var a in queue.GetConsumingEnumerable()) { try { a(); } catch (Exception e) { Print("uncaught: " + e); } finally { Interlocked.Decrement(ref busy); } } }) { IsBackground = true, Name = "main" };
            ui.Start();
        }

        public static void Post(Action a) { Interlocked.Increment(ref busy); queue.Add(a); }

        public static void Run(Action a) { if (OnUiThread) a(); else Post(a); }

        /// <summary>Runs a on the UI thread and waits until the UI thread has nothing left to do.</summary>
        public static void RunAndSettle(Action a)
        {
            Post(a);
            WaitIdle();
        }

        public static void WaitIdle()
        {
            for (int quiet = 0; quiet < 3; quiet = Volatile.Read(ref busy) == 0 ? quiet + 1 : 0)
                Thread.Sleep(20);
        }

        // ---- the app package: resources and manifest packed into the app assembly
        public static Type ResourceClass(string nested) => AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType(nested) != null).GetNestedType(nested);

        public static string ResourceName(string nested, int id) => ResourceClass(nested).GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue() == id)?.Name;

        public static int ResourceId(string nested, string name) => (int)(ResourceClass(nested).GetField(name) ?? throw new InvalidOperationException("no resource " + nested + "." + name)).GetRawConstantValue();

        public static string StringValue(int id) => (string)XElement.Load(Packed("values/strings.xml")).Elements("string").First(e => (string)e.Attribute("name") == ResourceName("String", id));

        /// <summary>The sticky ACTION_BATTERY_CHANGED broadcast.</summary>
        public static Intent Battery() => new Intent(Intent.ActionBatteryChanged)
            .PutExtra(OS.BatteryManager.ExtraLevel, BatteryLevel).PutExtra(OS.BatteryManager.ExtraScale, 100)
            .PutExtra(OS.BatteryManager.ExtraStatus, (int)OS.BatteryStatus.Discharging).PutExtra(OS.BatteryManager.ExtraPlugged, 0);

        public static Stream Packed(string name) => AppAssembly.GetManifestResourceStream(name);

        public static XElement Manifest => XElement.Load(Packed("AndroidManifest.xml"));

        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static string PackageName => (string)Manifest.Attribute("package");

        // ---- permissions, kept in the app's data folder as Android keeps them
        static HashSet<string> Granted => new HashSet<string>(PermissionFile != null && File.Exists(PermissionFile) ? File.ReadAllLines(PermissionFile) : new string[0]);
        public static readonly HashSet<string> Refused = new HashSet<string>();

        public static bool IsGranted(string permission) => Granted.Contains(permission);

        public static void SetPermission(string permission, bool grant)
        {
            var granted = Granted;
            if (grant) granted.Add(permission); else { granted.Remove(permission); Refused.Add(permission); }
            File.WriteAllLines(PermissionFile, granted);
        }

        public static void AnswerPermissions(bool grant)
        {
            var asker = PermissionAsker;
            if (PendingPermissions == null) return;
            foreach (var p in PendingPermissions) SetPermission(p, grant);
            PendingPermissions = null;
            PermissionAsker = null;
            // The system's dialog covered the activity: it resumes once the dialog is gone.
            if (asker != null && Top == asker) asker.DoResume();
        }

        // ---- the activity stack
        public static Activity Top => Stack.LastOrDefault(a => !a.IsFinishing);

        public static bool InForeground;

        public static void StartActivity(Context from, Intent intent)
        {
            var type = intent.Component;
            if (type == null)
            {
                // Implicit intents resolve only to a browser for ACTION_VIEW; Android would match
                // the intent filters of every installed activity before throwing
                // ActivityNotFoundException.
                if (intent.Action == Intent.ActionView && HasBrowser) Print("browser opened: " + intent.Data);
                else throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
                return;
            }
            Post(() => Launch(type, intent));
        }

        static void Launch(Type type, Intent intent)
        {
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            var top = Top;
            // Only SingleTop and SingleTask reuse an activity; SingleInstance is treated as
            // standard here, whereas Android gives it a task of its own.
            if (existing != null && ((attr?.LaunchMode == Content.PM.LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0) && existing == top || attr?.LaunchMode == Content.PM.LaunchMode.SingleTask))
            {
                foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).ToList()) Destroy(above);
                if (existing.Resumed) existing.DoPause();
                existing.Intent = intent;
                existing.CallOnNewIntent(intent);
                existing.DoResume();
                return;
            }
            top?.DoPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Stack.Add(activity);
            activity.DoCreate();
            if (activity.IsFinishing) { Destroy(activity); Top?.DoResume(); return; }
            activity.DoResume();
            if (top != null && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(top);
        }

        public static void Finish(Activity a)
        {
            bool wasTop = Top == a || (Stack.LastOrDefault() == a);
            Destroy(a);
            if (wasTop && InForeground) Top?.DoResume();
        }

        static void Destroy(Activity a)
        {
            if (!Stack.Contains(a)) return;
            if (a.Resumed) a.DoPause();
            Stack.Remove(a);
            a.DoDestroy();
        }

        public static void Recreate(Activity a)
        {
            int i = Stack.IndexOf(a);
            if (a.Resumed) a.DoPause();
            a.DoDestroy();
            var again = (Activity)Activator.CreateInstance(a.GetType());
            again.Intent = a.Intent;
            Stack[i] = again;
            again.DoCreate();
            if (Top == again && InForeground) again.DoResume();
        }

        public static void Home()
        {
            Top?.DoPause();
            InForeground = false;
        }

        public static void LaunchApp()
        {
            InForeground = true;
            if (Top != null) { Top.DoResume(); return; }
            var main = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Launch(main, new Intent(App, main));
        }

        /// <summary>An NFC tag held to the phone: its NDEF message goes to the foreground dispatch, as Android does.</summary>
        public static void Tag(string text, string mime)
        {
            var dispatch = Nfc.NfcAdapter.Dispatch;
            // Without a foreground dispatch the tag is dropped; Android would fall back to
            // activities whose manifest filters match the tag.
            if (dispatch == null || Top == null || !Top.Resumed) { Print("nfc: no app is listening"); return; }
            bool ndef = Nfc.NfcAdapter.Filters.Any(f => f.Action == Nfc.NfcAdapter.ActionNdefDiscovered && f.DataTypes.Contains(mime));
            var intent = new Intent(App, dispatch.Intent.Component).AddFlags(dispatch.Intent.Flags);
            intent.Action = ndef ? Nfc.NfcAdapter.ActionNdefDiscovered : Nfc.NfcAdapter.ActionTagDiscovered;
            intent.Type = ndef ? mime : null;
            intent.PutExtra(Nfc.NfcAdapter.ExtraNdefMessages, new OS.IParcelable[] { new Nfc.NdefMessage(new Nfc.NdefRecord(mime, System.Text.Encoding.ASCII.GetBytes(text))) });
            Launch(intent.Component, intent);
        }

        // ---- layouts
        public static View Inflate(Context context, int layout)
        {
            var name = ResourceName("Layout", layout) ?? throw new InvalidOperationException("no layout " + layout);
            return Build(context, XElement.Load(Packed("layout/" + name + ".xml")));
        }

        static View Build(Context context, XElement e)
        {
            // Only simple class names from Android.Widget and Android.Views are recognised, and
            // only id, text and visibility are read; Android also inflates custom views by full
            // name and reads many more attributes.
            var type = typeof(Host).Assembly.GetTypes().First(t => t.Name == e.Name.LocalName && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views"));
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(AndroidNs + "id");
            if (id != null) view.Id = ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            if (view is Widget.TextView tv && e.Attribute(AndroidNs + "text") != null) tv.SetText((string)e.Attribute(AndroidNs + "text"));
            switch ((string)e.Attribute(AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            foreach (var child in e.Elements()) ((ViewGroup)view).AddView(Build(context, child));
            return view;
        }
    }

    public class ActivityNotFoundException : Exception { public ActivityNotFoundException(string m) : base(m) { } }
}
