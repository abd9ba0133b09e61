/*
 * Acts as the splash screen. Each time it resumes, it routes the user onward. It opens the QR
 * scanner and closes itself when AccountSettings reports a login, or it opens the login start
 * screen otherwise.
 */
using System.Reflection.Emit;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;


using BralaVel.secure.bralavel.com.v2;


namespace BralaVel
{
    [Activity(Label = "Fire Drill", MainLauncher = true, NoHistory = true, Icon = "@drawable/icon", Theme = "@style/SplashTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LaunchScreenActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Routing happens in OnResume rather than OnCreate, so the login check runs again
            // whenever this screen returns to the foreground.
            MoveToNextScreen();
        }

        private void MoveToNextScreen()
        {
            if (com.bralavel.mobile.shared.AccountSettings.IsLoggedIn())
            {
                this.RunOnUiThread(() => {
                    this.StartActivity(typeof(QrScannerActivity));
                    this.Finish();
                });
            }
            else this.RunOnUiThread(() => this.StartActivity(typeof(GetStartedLogin)));
        }
    }
}
