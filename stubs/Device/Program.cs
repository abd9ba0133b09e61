// The device: does the Android host's part for the app. It constructs the app's [Application]
// class, calls OnCreate, starts the MainLauncher activity, then reads commands from standard input,
// one a line, and prints what the screen shows after each (see README for the commands).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android;
using Android.App;
using Android.Views;
using Android.Widget;

/// <summary>
/// Sets Host from the options, creates the app's Application through its handle constructor, runs
/// OnCreate, lists the tables of mtc.db and launches the app inside one Host.RunAndSettle. Each
/// input line is then split on spaces into a command whose UI work goes through RunAndSettle, while
/// waits poll up to 100 times, 100 ms apart. After every command, failed ones included, Screen
/// empties Host.Output under its lock and prints the visible views, dialog, snackbar, hint and
/// pending permissions.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--no-nfc": Host.Features.Remove("android.hardware.nfc"); break;
                case "--no-browser": Host.HasBrowser = false; break;
                case "--play-services": Host.PlayServices = args[++i]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        Console.OutputEncoding = new UTF8Encoding(false);
        var home = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        Directory.CreateDirectory(home);
        Host.PermissionFile = Path.Combine(home, "permissions");
        Host.AppAssembly = typeof(BralaVel.Resource).Assembly;
        Host.StartUiThread();
        Host.RunAndSettle(() =>
        {
            var appType = Host.AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var app = (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            app.OnCreate();
            var db = Path.Combine(home, "mtc.db");
            using (var c = new SQLite.SQLiteConnection(db))
                Host.Print(db + ": tables " + string.Join(", ", c.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name")));
            Host.LaunchApp();
        });
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            Console.WriteLine("> " + line);
            try { Command(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Host.Print("device: " + e.Message); }
            Console.WriteLine(Screen());
        }
        return 0;
    }

    /// <summary>Waits up to ten seconds for what a command needs to show up on the screen.</summary>
    static void Await(Func<bool> shown)
    {
        for (int i = 0; i < 100; i++)
        {
            bool ok = false;
            Host.RunAndSettle(() => ok = shown());
            if (ok) return;
            Thread.Sleep(100);
        }
    }

    static void AwaitView(string idName)
    {
        var id = Host.ResourceId("Id", idName);
        Await(() => Host.Top?.FindViewById(id) != null);
    }

    static View Find(string idName)
    {
        var activity = Host.Top ?? throw new InvalidOperationException("no activity on screen");
        return activity.FindViewById(Host.ResourceId("Id", idName)) ?? throw new InvalidOperationException("no view " + idName + " on screen");
    }

    static void Command(string[] c)
    {
        switch (c[0])
        {
            case "screen": break;
            case "wait": Thread.Sleep((int)(double.Parse(c[1]) * 1000)); break;
            case "home": Ui(Host.Home); break;
            case "launch": Ui(Host.LaunchApp); break;
            case "back":
                Ui(() =>
                {
                    if (Host.Dialog != null) Host.Dialog = null;
                    else Host.Top?.OnBackPressed();
                });
                break;
            // Android hands the options menu to OnPrepareOptionsMenu; here it gets null.
            case "menu": Ui(() => Host.Top.OnPrepareOptionsMenu(null)); break;
            case "type":
                AwaitView(c[1]);
                Ui(() => ((TextView)Find(c[1])).Text = string.Join(" ", c.Skip(2)));
                break;
            case "tap":
                AwaitView(c[1]);
                Ui(() =>
                {
                    var view = Find(c[1]);
                    if (c.Length > 2 && view is ListView list)
                    {
                        var row = list.GetChildAt(int.Parse(c[2])) ?? throw new InvalidOperationException("no row " + c[2]);
                        if (c.Length > 3) row.FindViewById(Host.ResourceId("Id", c[3])).PerformClick();
                        else list.ClickRow(int.Parse(c[2]));
                    }
                    else if (!view.PerformClick()) Host.Print("device: nothing happens on " + c[1]);
                });
                break;
            case "dialog":
                Await(() => Host.Dialog != null);
                Ui(() => (Host.Dialog ?? throw new InvalidOperationException("no dialog")).Click(c[1] == "positive"));
                break;
            case "snackbar":
                Await(() => Host.Snackbar != null);
                Ui(() => (Host.Snackbar ?? throw new InvalidOperationException("no snackbar")).Press());
                break;
            case "permission":
                if (c.Length > 2) { Ui(() => Host.SetPermission(c[2], c[1] == "grant")); break; } // as in the system's settings
                Await(() => Host.PendingPermissions != null);
                Ui(() => Host.AnswerPermissions(c[1] == "grant"));
                break;
            case "camera": Android.Hardware.Camera.PointAt(c[1] == "none" ? null : Path.GetFullPath(c[1])); Thread.Sleep(1500); Ui(() => { }); break;
            case "nfc": Ui(() => Host.Tag(c[1], c.Length > 2 ? c[2] : "app/mtc")); break;
            case "hint":
                Await(() => GetKeepSafe.TapTargetViewLib.TapTargetSequence.Showing != null);
                Ui(() => (GetKeepSafe.TapTargetViewLib.TapTargetSequence.Showing ?? throw new InvalidOperationException("no hint")).End(c[1] == "finish"));
                break;
            case "gps":
                if (c[1] == "off") Android.Locations.LocationManager.GpsEnabled = false;
                else { Android.Locations.LocationManager.GpsEnabled = true; Android.Locations.LocationManager.Fix(double.Parse(c[1]), double.Parse(c[2]), float.Parse(c[3])); }
                Thread.Sleep(500); Ui(() => { });
                break;
            case "work": AndroidX.Work.WorkManager.GetInstance(Host.App).RunAll(); Ui(() => { }); break;
            case "swipe":
                AwaitView(c[1]);
                Ui(() =>
                {
                    var list = (ListView)Find(c[1]);
                    var row = list.GetChildAt(int.Parse(c[2])) ?? throw new InvalidOperationException("no row " + c[2]);
                    float y = row.Top + 50, from = Host.ScreenWidth / 2, to = from + (c[3] == "right" ? 400 : -400);
                    foreach (var e in new[] { new MotionEvent(MotionEventActions.Down, from, y), new MotionEvent(MotionEventActions.Move, (from + to) / 2, y), new MotionEvent(MotionEventActions.Up, to, y) })
                        Host.Top.DispatchTouchEvent(e);
                });
                Thread.Sleep(800); Ui(() => { });
                break;
            default: throw new InvalidOperationException("unknown command " + c[0]);
        }
    }

    static void Ui(Action a) => Host.RunAndSettle(a);

    static string Screen()
    {
        var sb = new StringBuilder();
        lock (Host.Output)
        {
            foreach (var l in Host.Output) sb.AppendLine(l);
            Host.Output.Clear();
        }
        var top = Host.Top;
        if (top == null || !Host.InForeground) sb.AppendLine("[home screen]");
        else
        {
            sb.AppendLine("[" + top.GetType().Name + "]");
            Describe(top.Content, sb, "  ");
            if (Host.Dialog != null) sb.AppendLine(Host.Dialog.ToString());
            if (Host.Snackbar != null) sb.AppendLine(Host.Snackbar.ToString());
            if (GetKeepSafe.TapTargetViewLib.TapTargetSequence.Showing != null) sb.AppendLine(GetKeepSafe.TapTargetViewLib.TapTargetSequence.Showing.ToString());
            if (Host.PendingPermissions != null) sb.AppendLine("permission question: allow " + string.Join(", ", Host.PendingPermissions) + "?");
        }
        return sb.ToString().TrimEnd();
    }

    static void Describe(View v, StringBuilder sb, string indent)
    {
        if (v.Visibility != ViewStates.Visible) return;
        var name = v.Id == 0 ? null : Host.ResourceName("Id", v.Id);
        var parts = new StringBuilder(v.GetType().Name);
        if (name != null) parts.Append(" " + name);
        if (v is TextView t && t.Text.Length > 0) parts.Append(" \"" + t.Text + "\"");
        if (v is CompoundButton cb) parts.Append(cb.Checked ? " [x]" : " [ ]");
        if (v is ImageView iv && iv.Image != 0) parts.Append(" image=" + Host.ResourceName("Drawable", iv.Image));
        if (!v.Enabled) parts.Append(" (disabled)");
        if (name != null || v is TextView || v is ImageView) { sb.AppendLine(indent + parts); indent += "  "; }
        if (v is ListView list)
            for (int i = 0; i < list.ChildCount; i++) { sb.AppendLine(indent + "row " + i + ":"); Describe(list.GetChildAt(i), sb, indent + "  "); }
        else if (v is ViewGroup g)
            foreach (var child in g.Children) Describe(child, sb, indent);
    }
}
