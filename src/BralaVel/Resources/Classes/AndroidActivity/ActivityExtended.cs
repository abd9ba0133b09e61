/*
 * Base activity that gives every screen the same window setup and lifecycle reporting. The
 * no-title, fullscreen, keep-screen-on and resize-for-keyboard settings are applied on creation
 * and applied again each time the window gains focus. OnResume and OnPause report the concrete
 * activity type name to GlobalApplication; OnResume first compares the stored version code with
 * the build's, passing both on when they differ, then asks DatabaseHelper to check the database.
 */
using Android.OS;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using com.bralavel.mobile.shared;
using InterceptCustomLocalized;

namespace BralaVel.Resources.Classes.AndroidActivity {
    public abstract class ActivityExtended : Activity {

		//	---------------------------------
		protected override void OnCreate(Bundle savedInstanceState) {
			// A window feature must be requested before any content view is set, so it comes
			// first.
			this.RequestWindowFeature(WindowFeatures.NoTitle);
			base.OnCreate(savedInstanceState);

			//	***************************
			Window?.SetSoftInputMode(SoftInput.AdjustResize);

			Window?.AddFlags(WindowManagerFlags.KeepScreenOn);
			Window?.AddFlags(WindowManagerFlags.Fullscreen);
			//	***************************
		}

		//	---------------------------------
		public override void OnWindowFocusChanged(bool hasFocus) {

			base.OnWindowFocusChanged(hasFocus);

			if (hasFocus) {
				// Applied again on each focus gain, so the fullscreen, screen-on state returns
				// after another window held focus.
				Window.AddFlags(WindowManagerFlags.KeepScreenOn);
				Window.AddFlags(WindowManagerFlags.Fullscreen);

				Window.SetSoftInputMode(SoftInput.AdjustResize);
			}
		}

		//	---------------------------------
		protected override void OnResume() {

			base.OnResume();

			// Any mismatch, not only an increase, triggers the call, with the stored code first
			// and the build code second.
			if (ApplicationPreferences.AppVersionCode != DeviceInfo.GetBuildVersionCode())
				OnApplicationVersionIncreased(ApplicationPreferences.AppVersionCode, DeviceInfo.GetBuildVersionCode());

			DatabaseHelper.CheckAppVersionAndUpdateDatabaseAccordingly();

			((GlobalApplication)Application).OnActivityResumed(TypeOfCurrentActivity());
		}

		//	---------------------------------
		protected override void OnPause() {
			base.OnPause();

			((GlobalApplication)Application).OnActivityPaused(TypeOfCurrentActivity());
		}

		//	---------------------------------
		public string TypeOfCurrentActivity() {
			// The namespace-qualified type name of the concrete subclass, which GlobalApplication
			// receives on each resume and pause.
			return this.GetType().ToString(); 
		}

		//	---------------------------------
		public string TypeOfPreviousActivity() {
			return ((GlobalApplication)Application).TypeOfPreviousActivity();
		}

		//	---------------------------------
		public void HideNavBar() {

			// System UI visibility must be changed on the UI thread, so the work is posted there.
			RunOnUiThread(HideNavBarAction);
		}

		//	---------------------------------
		void HideNavBarAction() {

			View decorView = Window.DecorView;

			// The layout flags let content draw behind the system bars; HideNavigation hides the
			// navigation bar until the user touches the screen.
			var newUiOptions = (int)(SystemUiFlags.LayoutStable
						   | SystemUiFlags.LayoutHideNavigation
						   | SystemUiFlags.LayoutFullscreen
						   | SystemUiFlags.HideNavigation
				);

			decorView.SystemUiVisibility = (StatusBarVisibility)newUiOptions;
		}

		// From a stackoverflow question

		//	---------------------------------
		public void ExtendScreenIntoNotchArea() {
			// Display cutout modes exist only from Android 9 (API 28), so older versions skip
			// this.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.P) {
				try {
					RunOnUiThread(ExtendScreenIntoNotchArea_helper);
				}
				catch  // we don't know why it sometimes crashes the app
				{
				}
			}
		}

		//	---------------------------------
		void ExtendScreenIntoNotchArea_helper() {

			Window.AddFlags(WindowManagerFlags.LayoutNoLimits);
			// ShortEdges lets the window extend into a cutout on the short edges of the screen.
			Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
		}

		//	---------------------------------
		protected void OnApplicationVersionIncreased(string oldVersionCode, string newVersionCode) {
			((GlobalApplication)Application).OnApplicationVersionIncreased(oldVersionCode, newVersionCode);
		}
	}
}
