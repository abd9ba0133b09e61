/*
 * Runs a fire drill roll-call screen that counts employees still clocked in as unaccounted for.
 * Each QR code or NFC badge read goes through OnQrScan, which matches an available employee and
 * removes their local clock entries. OnResume builds the layout and camera once per instance,
 * enables NFC foreground dispatch (undone in OnPause) and redraws, and tag intents then arrive
 * through OnNewIntent. A 250 ms timer drives updateNotifications, which reads the roll count and
 * start/finish tick properties to show the remaining count, a running or frozen drill timer and
 * the matching background. Switching mode or a detector failure changes the static interface
 * settings and calls Recreate, so a fresh instance is built in the new mode.
 */
using UI_Helper = com.bralavel.mobile.shared.UI_Helper;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Media;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Xamarin.Essentials;
using System;
using System.Threading;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using com.bralavel.mobile.shared.DataClasses;
using com.bralavel.mobile.shared.UI_Helper;
using com.bralavel.mobile.shared;
using Microsoft.AppCenter.Crashes;
using BralaVel.Resources.Classes.QR_Reader;
using BralaVel.Resources.Classes.AndroidActivity;
using Timer = System.Timers.Timer;
using AndroidX.Work;
using Rect = Android.Graphics.Rect;
using View = Android.Views.View;
using GetKeepSafe.TapTargetViewLib;

namespace BralaVel
{
    [Activity(Label = "Fire Drill", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
    public class QrScannerActivity : ActivityExtended
    {
        private static readonly int REQUEST_CAMERA = 0;
        MediaPlayer _player;

        BarcodeScannerCameraSurface scanner;
        TextView textNotification1, textScannerInOutLabel1, textStartNew;
        ImageView imageScope;
        System.Timers.Timer notificationTimer;
        public DateTime lastSuccessfullScanUtc = DateTime.UtcNow;
        DateTime notification1Posted;
        DateTime drillStart;
        DateTime drillEnd;
        NfcAdapter _nfcAdapter;
        public List<KeyValuePair<string, DateTime>> ScanList = new List<KeyValuePair<string, DateTime>>();

        /// <summary>
        /// Fetches the adapter on first use and caches it. GetDefaultAdapter returns null on
        /// devices without NFC, which is why callers reach it through the null-conditional
        /// operator.
        /// </summary>
        NfcAdapter nfcAdapter
        {
            get {
                if (_nfcAdapter == null)
                {
                    _nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
                }
                return _nfcAdapter;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ExtendScreenIntoNotchArea();
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so the refresh it starts posts
        /// its view changes through RunOnUiThread. Refreshes are skipped while the window lacks
        /// focus, for example while a dialog or another activity is in front.
        /// </summary>
        void OnNotificationTimerElapsedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (HasWindowFocus)
            {
                updateNotifications(null);
            }
        }

        /// <summary>
        /// Recomputes every on-screen figure from the database and shared properties on each call.
        /// Any exception, such as a missing or non-numeric property, is swallowed, so that refresh
        /// is skipped and the next timer tick tries again.
        /// </summary>
        void updateNotifications(object threadContext)
        {
            try
            {
                var unaccountedFor = Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count();

                var rollCount = int.Parse(SharedProperty.Get("RollCount")._Value);

                // Leaves a scanned employee's name on screen for two seconds. After a scan posted
                // at time T, ticks before T+2s keep the name, and the first tick after that puts
                // back "of N", or an empty string once nobody is unaccounted for.
                if (notification1Posted < DateTimeExtensionMethods.alignWithServerUtc(DateTime.UtcNow).AddSeconds(-2))
                {
                    RunOnUiThread(delegate {
                        textNotification1.Text = unaccountedFor > 0 ? "of " + rollCount.ToString() : "";
                    });

                    RunOnUiThread(delegate
                    {
                        textScannerInOutLabel1.Visibility = ViewStates.Visible;
                    });
                }

                // While anyone is unaccounted for, the timer runs from the stored start ticks to
                // now. Once everyone is in, it is frozen at finish minus start. For example, a
                // start at 10:00:00 and a finish at 10:02:05 show "02:05".
                TimeSpan duration;
                if (unaccountedFor > 0)
                {
                    duration = new TimeSpan(DateTime.UtcNow.Ticks - long.Parse(SharedProperty.Get("UtcStartTimeInTicks")._Value));
                }
                else
                {
                    duration = new TimeSpan(long.Parse(SharedProperty.Get("UtcFinishTimeInTicks")._Value)) - new TimeSpan(long.Parse(SharedProperty.Get("UtcStartTimeInTicks")._Value));
                }

                RunOnUiThread(delegate {
                    // The "mm\:ss" format shows only the minutes and seconds components of the
                    // TimeSpan.
                    FindViewById<TextView>(Resource.Id.textTimer1).Text = duration.ToString("mm\\:ss");
                });

                RunOnUiThread(delegate {
                    // Shows how many employees are still missing, or a check mark when the count
                    // reaches zero.
                    textScannerInOutLabel1.Text = unaccountedFor > 0 ? unaccountedFor.ToString() : "✓";
                });

                RedrawBackground();
            }
            catch {

            }
        }

        /// <summary>
        /// Loaded from the database on the first scan and then reused for the life of this activity
        /// instance. A Recreate builds a new instance, which reloads the list.
        /// </summary>
        List<Employee> _Employees;
        List<Employee> Employees {
            get {
                if (_Employees != null)
                {
                    return _Employees;
                }

                _Employees = Employee.Find.AllAvailable();
                return _Employees;
            }
        }

        /// <summary>
        /// Runs on every return to the foreground. The UI is built only once per instance, but NFC
        /// dispatch is re-enabled each time because OnPause disables it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            InitialiseUserInterface();
            TryEnableNFCForegroundDispatch();

            RedrawBackground();

            if (UserInterface.nfcCapable)
            {
                var tapTargets = new List<TapTarget>();

                bool hasShownModeButton = false;
                // A missing property gives a null value, which TryParse reads as false, so the
                // hint is shown until the listener stores "True".
                bool.TryParse(SharedProperty.Get("HasShownModeSwitchButton")?._Value, out hasShownModeButton);
                if (!hasShownModeButton)
                {
                    tapTargets.Add(TapTarget.ForView(FindViewById(Resource.Id.iconModeSwitch), "Switch Modes", "Change between using QR Code barcodes (default) or NFC key fobs / swipe cards, by tapping the icon in the corner of the screen.")
                    .TextColor(Resource.Color.white)
                    .TargetCircleColor(Resource.Color.colorLightGreen)
                    .OuterCircleColor(Resource.Color.colorPrimary)
                    .TargetRadius(70)
                    .TransparentTarget(false)
                    .TintTarget(false));
                }

                // The mode-switch hint is currently the only target that can be added, so the
                // sequence starts only when that hint has not been shown yet.
                if (tapTargets?.Count > 0)
                {
                    new TapTargetSequence(this)
                    .Targets(tapTargets)
                    .Listener(new TapTargetListener())
                    .Start();
                }
            }
        }

        /// <summary>
        /// Records that the hint has been seen whether the user finishes or dismisses the sequence,
        /// so it appears at most once per stored property.
        /// </summary>
        private class TapTargetListener : TapTargetView.Listener, TapTargetSequence.IListener
        {
            public void OnSequenceCanceled(TapTarget lastTarget)
            {
                SharedProperty.Set("HasShownModeSwitchButton", true.ToString());
            }

            public void OnSequenceFinish()
            {
                SharedProperty.Set("HasShownModeSwitchButton", true.ToString());
            }

            public void OnSequenceStep(TapTarget lastTarget, bool targetClicked)
            {

            }
        }

        /// <summary>
        /// Routes NFC tag reads to this activity while it is in the foreground, instead of letting
        /// the system pick an app. They are delivered through OnNewIntent because the intent uses
        /// SingleTop and the activity is SingleTask.
        /// </summary>
        void TryEnableNFCForegroundDispatch()
        {
            try
            {
                if (UI_Helper.UserInterface.nfcCapable)
                {
                    RunOnUiThread(() =>
                    {
                        var intent = new Intent(global::Android.App.Application.Context, this.GetType()).AddFlags(ActivityFlags.SingleTop);
                        // The system fills tag extras into this intent when it fires, so the
                        // PendingIntent must be mutable.
                        var pendingIntent = PendingIntent.GetActivity(global::Android.App.Application.Context, 0, intent, PendingIntentFlags.Mutable);

                        IntentFilter[] intentFilters = new IntentFilter[] { new IntentFilter(NfcAdapter.ActionTagDiscovered), new IntentFilter(NfcAdapter.ActionNdefDiscovered) };
                        // Limits the NDEF filter to the app's own MIME type. Tags matched only by
                        // the tag-discovered filter carry no such type, so OnNewIntent ignores
                        // them.
                        intentFilters[1].AddDataType(NfcHelper.ViewNfcMimeType);

                        nfcAdapter?.EnableForegroundDispatch(this, pendingIntent, intentFilters, null);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex, false);
            }
        }

        /// <summary>
        /// The layout and camera are only built once per activity instance, in either mode.
        /// Recreate gives a new instance, with notificationTimer null again.
        /// </summary>
        void InitialiseUserInterface()
        {
            if (notificationTimer == null)
            {
                InitCameraScanner();
            }
        }

        /// <summary>
        /// Shows the fail background while anyone is still clocked in, then applies the visibility
        /// and opacity for the current mode. In each mode, only the icon that switches to the other
        /// mode is shown, and only when the device has NFC.
        /// </summary>
        void RedrawBackground()
        {
            var unaccountedFor = Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count();

            RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.imgMain).SetImageResource(unaccountedFor > 0 ? Resource.Drawable.scanner_background_fail : Resource.Drawable.scanner_background));

            switch (UserInterface.userInterfaceType)
            {
                case UserInterface.Interfaces.QrCodeAndNfc:
                    RunOnUiThread(() =>
                    {
                        FindViewById<ImageView>(Resource.Id.imgMain).SetAlpha(150);
                        FindViewById<ImageView>(Resource.Id.iconMoon).Visibility = ViewStates.Gone;

                        FindViewById<LinearLayout>(Resource.Id.iconContainer1).Visibility = ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.iconContainerQr).Visibility = UserInterface.nfcCapable ? ViewStates.Visible : ViewStates.Gone;

                        FindViewById<TextView>(Resource.Id.labelDebugInfo).Text = "QR Code Mode";
                        FindViewById<TextView>(Resource.Id.labelDebugInfoNfc).Text = "QR Code Mode";
                    });
                    break;

                case UserInterface.Interfaces.NfcOnly:
                    RunOnUiThread(() =>
                    {
                        FindViewById<ImageView>(Resource.Id.imgMain).SetAlpha(255);
                        FindViewById<ImageView>(Resource.Id.iconMoon).Visibility = ViewStates.Gone;

                        FindViewById<LinearLayout>(Resource.Id.iconContainer1).Visibility = UserInterface.nfcCapable ? ViewStates.Visible : ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.iconContainerQr).Visibility = ViewStates.Gone;

                        FindViewById<TextView>(Resource.Id.labelDebugInfo).Text = "NFC Mode";
                        FindViewById<TextView>(Resource.Id.labelDebugInfoNfc).Text = "NFC Mode";
                    });
                    break;
            }
        }

        /// <summary>
        /// Replaces the whole content view, so the click handlers and cached TextViews must be
        /// wired again here after each SetContentView. The Google Vision reader is used only when
        /// Play Services is installed and it is the chosen detector; otherwise the ZXing-based
        /// QrReader is used.
        /// </summary>
        public void InitCameraScanner()
        {
            Context context = this;

            RunOnUiThread(() =>
            {
                SetContentView(Resource.Layout.QrScanner);

                switch (UserInterface.userInterfaceType)
                {
                    case UserInterface.Interfaces.QrCodeAndNfc:
                        if (Services.IsGooglePlayServicesInstalled(context) && UserInterface.defaultBarcodeDetector == UserInterface.BarcodeDetectors.GoogleVision)
                        {
                            scanner = new QrReaderGoogleVision(this, OnQrScan, FindViewById<SurfaceView>(Resource.Id.cameraView), UpdateFlashlightAndCameraIcons, OnBarcodeDetectorNotOperational);
                        }
                        else
                        {
                            scanner = new QrReader(this, OnQrScan, FindViewById<SurfaceView>(Resource.Id.cameraView), UpdateFlashlightAndCameraIcons, OnBarcodeDetectorNotOperational);
                        }
                        break;

                    // NFC-only mode creates no camera scanner, and badge reads come only through
                    // OnNewIntent.
                    case UserInterface.Interfaces.NfcOnly:
                        break;
                }

                var fontLight = Typeface.CreateFromAsset(Assets, "OpenSans-Light.ttf");
                var fontBold = Typeface.CreateFromAsset(Assets, "OpenSans-Bold.ttf");
                var fontSemiBold = Typeface.CreateFromAsset(Assets, "OpenSans-SemiBold.ttf");

                FindViewById<TextView>(Resource.Id.textNotification1).SetTypeface(fontLight, TypefaceStyle.Normal);
                FindViewById<TextView>(Resource.Id.textScannerInOutLabel1).SetTypeface(fontBold, TypefaceStyle.Bold);
                FindViewById<TextView>(Resource.Id.textTimer1).SetTypeface(fontSemiBold, TypefaceStyle.Bold);

                // These cached views are written later by updateNotifications and OnQrScan, which
                // both need them to be assigned first.
                textNotification1 = FindViewById<TextView>(Resource.Id.textNotification1);
                textScannerInOutLabel1 = FindViewById<TextView>(Resource.Id.textScannerInOutLabel1);
                FindViewById<TextView>(Resource.Id.textScannerInOutLabel1).Click += scope_Click;

                textStartNew = FindViewById<TextView>(Resource.Id.textStartNew);
                textStartNew.Click += textStartNew_Click;

                FindViewById<ImageView>(Resource.Id.iconMoon).Click += iconOpacityClick;
                FindViewById<LinearLayout>(Resource.Id.iconContainer1).Click += iconOpacityClick;
                FindViewById<LinearLayout>(Resource.Id.iconContainerQr).Click += iconOpacityClick;

                // Fills the display right away instead of waiting for the first 250 ms tick.
                // Creating the timer also marks the UI as built for InitialiseUserInterface.
                updateNotifications(null);

                notificationTimer = new Timer(250);
                notificationTimer.Elapsed += OnNotificationTimerElapsedEvent;
                notificationTimer.Enabled = true;

                // The beep player is created off the UI thread, and OnQrScan plays it later from
                // its own thread.
                new Thread(() =>
                {
                    _player = MediaPlayer.Create(this, Resource.Raw.scan_beep);
                }).Start();
            });
        }

        void UpdateFlashlightAndCameraIcons()
        {
        }

        /// <summary>
        /// Logs the failure and warns the user. Only a Google Vision failure triggers a fallback:
        /// after two seconds the preference switches to ZXing, and Recreate rebuilds the scanner
        /// with QrReader. A ZXing failure is only logged.
        /// </summary>
        void OnBarcodeDetectorNotOperational()
        {
            ErrorLogging.SendError(new Exception("Failed to initialise the barcode detector: " + UserInterface.defaultBarcodeDetector.ToString("G")), false);

            RunOnUiThread(() =>
            {
                Toast.MakeText(this, "Barcode detection failed. Trying alternative option in 2 seconds.", ToastLength.Long).Show();
            });

            if (UserInterface.defaultBarcodeDetector == UserInterface.BarcodeDetectors.GoogleVision)
            {
                new Thread(() =>
                {
                    Thread.Sleep(2000);

                    UserInterface.defaultBarcodeDetector = UserInterface.BarcodeDetectors.ZXing;

                    RunOnUiThread(delegate
                    {
                        Recreate();
                    });
                }).Start();
            }
        }

        /// <summary>
        /// On confirmation, resets both sync timestamps and the clock-entry sync marker to one
        /// early date and purges all local clock entries. It then opens InitLoadScreen, which
        /// starts loading the drill data again.
        /// </summary>
        public void textStartNew_Click(object sender, EventArgs args)
        {
            var dialog = new AlertDialog.Builder(this);
            dialog.SetTitle("Start again?");
            dialog.SetMessage("Click OK to cancel the current Fire Drill and check the BRALAVEL server for updated information.");
            dialog.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
            dialog.SetPositiveButton("Ok", (sender1, args1) =>
            {
                var resetDate = new DateTime(1753, 1, 1);
                ApplicationPreferences.LastSuccessfullSyncDown = resetDate;
                ApplicationPreferences.LastSuccessfullSync = resetDate;
                ClockEntry.PurgeAllEntries();
                ClockEntry.SetLastSyncDown(resetDate);

                RunOnUiThread(() => StartActivity(typeof(InitLoadScreen)));
            });
            dialog.SetNegativeButton("Cancel", (sender1, args1) => { });
            dialog.Show();
        }

        /// <summary>
        /// Tapping the remaining-count label opens the list of employees still clocked in.
        /// </summary>
        public void scope_Click(object sender, EventArgs args)
        {
            var intent = new Intent(this, typeof(ListEmployeesClockedIn));
            StartActivity(intent);
        }

        /// <summary>
        /// Toggles between the two modes and rebuilds the activity, so InitCameraScanner and
        /// RedrawBackground run again for the new mode.
        /// </summary>
        public void iconOpacityClick(object sender, EventArgs args)
        {
            switch (UserInterface.userInterfaceType)
            {
                case UserInterface.Interfaces.QrCodeAndNfc:
                    UserInterface.userInterfaceType = UserInterface.Interfaces.NfcOnly;
                    break;

                case UserInterface.Interfaces.NfcOnly:
                    UserInterface.userInterfaceType = UserInterface.Interfaces.QrCodeAndNfc;
                    break;
            }

            Recreate();
        }

        /// <summary>
        /// Handles both camera scans and NFC payloads. The lock serialises the two sources around
        /// ScanList and the clock-entry changes.
        /// </summary>
        public virtual void OnQrScan(string ScannedText, bool playSound)
        {
            lock (ScanList)
            {
                if (Employees == null)
                {
                    return;
                }

                // Forgets reads older than 15 seconds, and a code still in the list is ignored.
                // For example, a badge read at 0 s and again at 10 s is processed once, while a
                // read at 16 s is processed again.
                ScanList.RemoveAll(scan => scan.Value < DateTime.UtcNow.AddSeconds(-15));

                if (ScanList == null || ScanList.Count() == 0 || ScanList.Where(scan => scan.Key == ScannedText).Count() == 0)
                {
                    if (ScanList == null)
                    {
                        ScanList = new List<KeyValuePair<string, DateTime>>();
                    }

                    ScanList.Add(new KeyValuePair<string, DateTime>(ScannedText, DateTime.UtcNow));

                    // A QR code is matched on its text with a fixed URL prefix and apostrophes
                    // removed, compared against _Qrl. An NFC or raw value is matched on _GUID, in
                    // either all-lowercase or all-uppercase form.
                    var selectedQrl = ScannedText.Replace("http://badges.example/", "").Replace("'", "");
                    var selectedEmployee = Employees.Where(a => a._Qrl == selectedQrl || a._GUID == ScannedText.ToLower() || a._GUID == ScannedText.ToUpper()).FirstOrDefault();

                    if (selectedEmployee != null)
                    {
                        // Scans count only while someone is still unaccounted for, so after the
                        // drill finishes a scan does nothing and plays no sound.
                        if (Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count() > 0)
                        {
                            new Thread(() => {
                                try
                                {
                            if (playSound) { _player.Start(); }
                        }
                        catch
                        {
                        }
                    }).Start();

                            // Removing this employee's clock entries is what drops them from
                            // AllClockedIn, which lowers the unaccounted-for count on the next
                            // refresh.
                            selectedEmployee.RemoveAllClockEntriesFromLocalDatabase();

                            // Timestamps the name display so that updateNotifications waits two
                            // seconds before overwriting it.
                            notification1Posted = DateTimeExtensionMethods.alignWithServerUtc(DateTime.UtcNow);

                            RunOnUiThread(delegate {
                        textNotification1.Text = selectedEmployee.FullName;
                            });

                            // When this scan accounts for the last person, the finish ticks are
                            // stored. updateNotifications then shows the frozen finish-minus-start
                            // time, and the background switches back to the normal image.
                            if (Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count() == 0)
                            {
                                RunOnUiThread(delegate {
                                    textNotification1.Text = "";
                                });

                                SharedProperty.Set("UtcFinishTimeInTicks", DateTime.UtcNow.Ticks.ToString());
                                RedrawBackground();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Foreground dispatch must be disabled before the activity leaves the foreground. Any
        /// failure here is ignored so that base.OnPause still runs.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                nfcAdapter?.DisableForegroundDispatch(this);
            }
            catch
            {
            }

            base.OnPause();
        }

        /// <summary>
        /// Only intents carrying the app's NFC MIME type are handled. Others, including plain
        /// tag-discovered intents, are dropped without any action.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (PackageManager.HasSystemFeature(PackageManager.FeatureNfc))
            {
                var mimeType = intent.Type ?? string.Empty;
                if (NfcHelper.ViewNfcMimeType.Equals(mimeType))
                {
                    try
                    {
                        // Reads the first record of the first NDEF message and decodes its payload
                        // as ASCII before passing it on as a silent scan. A malformed message
                        // throws and is swallowed.
                        var record = ((NdefMessage)intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages)[0]).GetRecords()[0];
                        var payload = System.Text.Encoding.ASCII.GetString(record.GetPayload());
                        OnQrScan(payload, false);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
