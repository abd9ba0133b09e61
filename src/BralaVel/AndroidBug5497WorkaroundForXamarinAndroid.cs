using Android.App;
using Android.Views;
using Android.Widget;

namespace BralaVel
{
    /// <summary>
    /// Full-screen activities are not resized for the soft keyboard (Android issue 5497): this keeps
    /// the content above the keyboard by fitting the content view's height to the visible frame
    /// whenever the layout changes.
    /// </summary>
    public class AndroidBug5497WorkaroundForXamarinAndroid
    {
        private readonly View mChildOfContent;
        private int usableHeightPrevious;

        public static void assistActivity(Activity activity)
        {
            new AndroidBug5497WorkaroundForXamarinAndroid(activity);
        }

        private AndroidBug5497WorkaroundForXamarinAndroid(Activity activity)
        {
            FrameLayout content = activity.FindViewById<FrameLayout>(Android.Resource.Id.Content);
            mChildOfContent = content.GetChildAt(0);
            mChildOfContent.ViewTreeObserver.GlobalLayout += (sender, e) => possiblyResizeChildOfContent();
        }

        private void possiblyResizeChildOfContent()
        {
            var r = new Android.Graphics.Rect();
            mChildOfContent.GetWindowVisibleDisplayFrame(r);
            int usableHeightNow = r.Bottom - r.Top;
            if (usableHeightNow != usableHeightPrevious)
            {
                mChildOfContent.LayoutParameters.Height = usableHeightNow;
                mChildOfContent.RequestLayout();
                usableHeightPrevious = usableHeightNow;
            }
        }
    }
}
