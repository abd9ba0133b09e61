/*
 * Runs the sign-in screen: it styles and wires the buttons, and on a login tap it asks the server
 * for an authentication key on a background thread. A non-empty key is stored in
 * ApplicationPreferences with the username as the email, services are started after a delay, and
 * control passes to InitLoadScreen while this activity finishes. An empty key or any exception
 * hides the spinner and shows an alert instead. When preferences hold an email but no key and no
 * password, the screen also offers a QR login and locks the username field to that email.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content.PM;

using BralaVel.Resources.Classes.AndroidActivity;

using Microsoft.AppCenter.Crashes;

using com.mobile.api;
using com.bralavel.mobile.shared;
using Newtonsoft.Json.Linq;
using InterceptCustomLocalized;
using Android.Graphics;

namespace BralaVel
{
    [Activity(
    WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
    ScreenOrientation = ScreenOrientation.Portrait)]
    public class GetStartedLogin : ActivityExtended {

        /// <summary>
        /// Built once when the activity object is created, from the application context;
        /// GoToLoadScreen starts this same intent.
        /// </summary>
        private Intent loadScreen = new Intent(Application.Context.ApplicationContext, typeof(InitLoadScreen));

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ExtendScreenIntoNotchArea();
            SetContentView(Resource.Layout.GetStartedLogin);

            // The light face goes on the secondary buttons and the regular face on the fields, the
            // login button and the QR label.
            Typeface fLight = Typeface.CreateFromAsset(Assets, "OpenSans-Light.ttf");
            Typeface fReg = Typeface.CreateFromAsset(Assets, "OpenSans-Regular.ttf");

            FindViewById<EditText>(Resource.Id.username).SetTypeface(fReg, TypefaceStyle.Normal);
            FindViewById<EditText>(Resource.Id.password).SetTypeface(fReg, TypefaceStyle.Normal);
            FindViewById<Button>(Resource.Id.ButtonLogin).SetTypeface(fReg, TypefaceStyle.Normal);
            FindViewById<Button>(Resource.Id.ButtonNewAccount).SetTypeface(fLight, TypefaceStyle.Normal);
            FindViewById<Button>(Resource.Id.ButtonLogin).Click += ButtonLogin_Click;
            FindViewById<Button>(Resource.Id.ButtonNewAccount).Click += ButtonNewAccount_Click;
            
            // If no browser on device, hide the free trial button
            var webpage = Android.Net.Uri.Parse("https://secure.example/signup/trial.mobile?utm_source=com.bralavel.android&utm_medium=app&utm_campaign=android%20app%20trial%20button");
            var intent = new Intent(Intent.ActionView, webpage);
            // ResolveActivity returns null when no installed activity can handle a VIEW of this
            // URI.
            if (intent.ResolveActivity(BaseContext.PackageManager) == null)
            {
                FindViewById<Button>(Resource.Id.ButtonNewAccount).Visibility = Android.Views.ViewStates.Gone;
            }

            if (ApplicationPreferences.AuthenticationKey == Guid.Empty && ApplicationPreferences.Email.Length > 0 && ApplicationPreferences.Password.Length == 0)
            {
                string email = ApplicationPreferences.Email;

                // OnCreate already runs on the UI thread, so Android runs this body at once rather
                // than posting it.
                RunOnUiThread(() =>
                {
                    FindViewById<Button>(Resource.Id.ButtonQRLogin).Visibility = Android.Views.ViewStates.Visible;
                    FindViewById<TextView>(Resource.Id.qrLoginText).Visibility = Android.Views.ViewStates.Visible;
                    FindViewById<TextView>(Resource.Id.qrLoginText).SetTypeface(fReg, TypefaceStyle.Normal);
                    FindViewById<Button>(Resource.Id.ButtonQRLogin).SetTypeface(fLight, TypefaceStyle.Normal);
                    FindViewById<Button>(Resource.Id.ButtonQRLogin).Click += (object sender, EventArgs e) => {
                        StartActivity(typeof(QrScannerActivity));
                    };

                    // The username is filled with the stored email and disabled, so a login from
                    // this state always uses that email.
                    FindViewById<EditText>(Resource.Id.username).Text = email;
                    FindViewById<EditText>(Resource.Id.username).Enabled = false;
                });
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public void ButtonTrial_Click(object sender, EventArgs args)
        {
            var webpage = Android.Net.Uri.Parse("https://www.example/mobile-time-clock?utm_source=com.bralavel.firedrill&utm_medium=app&utm_campaign=android%20app");
            var intent = new Intent(Intent.ActionView, webpage);
            StartActivity(intent);
        }
        private void ButtonNewAccount_Click(object sender, EventArgs args)
        {
            var webpage = Android.Net.Uri.Parse("https://secure.example/signup/trial.mobile?utm_source=com.bralavel.android.firedrill&utm_medium=app&utm_campaign=android%20app%20trial%20button");
            var intent = new Intent(Intent.ActionView, webpage);
            StartActivity(intent);
        }

        /// <summary>
        /// Guards against double taps: it is set on the UI thread when a login starts and cleared
        /// on the worker thread once that attempt ends, whatever the outcome.
        /// </summary>
        private bool isButtonLocked = false;

        public void ButtonLogin_Click(object sender, EventArgs args)
        {
            if (isButtonLocked)
                return;
            isButtonLocked = true;

            FindViewById<ProgressBar>(Resource.Id.login_progress).Visibility = ViewStates.Visible;

            string userId = FindViewById<EditText>(Resource.Id.username).Text.Replace(" ", "");
            string userPassword = FindViewById<EditText>(Resource.Id.password).Text;

            // The network call runs off the UI thread; UI changes from here go through
            // RunOnUiThread.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    Guid authenticationKey = ServerSync.Get.ClientAuthenticationKey(
                       ServerSync._ApiKey, userId, userPassword);

                    // An empty Guid from the server means the credentials were rejected.
                    if (authenticationKey != Guid.Empty)
                    {
                        ApplicationPreferences.AuthenticationKey = authenticationKey;

                        // The email is stored only after a key is received, and it is read from
                        // the same field with spaces removed.
                        SavePreferences();
                        // Service start-up runs on its own thread after a 10-second sleep, so
                        // moving to the load screen does not wait for it.
                        new Thread(new ThreadStart(() => { Thread.Sleep(10000); GlobalApplication.InitServices(); })).Start();
                        GoToLoadScreen();
                    }
                    else
                    {
                        // A rejected login leaves the stored key unchanged and shows the failure
                        // alert.
                        RunOnUiThread(() => loginFailedNotification());
                    }
                }
                catch (Exception err)
                {
                    // The exception goes to App Center Crashes, then the user sees the same alert
                    // as for rejected credentials.
                    Crashes.TrackError(err);
                    RunOnUiThread(() => loginFailedNotification());
                }

                // Every exception is caught, so this runs after success and failure alike and lets
                // the button work again.
                isButtonLocked = false;
            })).Start();
        }

        public void SavePreferences()
        {
            ApplicationPreferences.Email = FindViewById<EditText>(Resource.Id.username).Text.Replace(" ", "");
        }

        private void loginFailedNotification()
        {
            // Hides the spinner that the login click showed, then builds the alert; callers invoke
            // this through RunOnUiThread.
            FindViewById<ProgressBar>(Resource.Id.login_progress).Visibility = ViewStates.Gone;
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(Android.Resource.String.DialogAlertTitle);
            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            builder.SetMessage("Error validating credentials. Please check your details and make sure you are connected to the internet.");
            builder.Show();
        }

        public void GoToLoadScreen()
        {
            StartActivity(loadScreen);
            // Finish takes the login screen off the back stack, so Back from the load screen does
            // not return here.
            Finish();
        }
    }
}
