// Stand-in for Google's Material components (Snackbar): shown on the device's screen until its
// action is pressed.
using System;
using Android;
using Android.Views;

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public string Text { get; private set; }
        public string ActionText { get; private set; }
        Action<View> action;
        View anchor;

        /// <summary>
        /// duration is ignored: the snackbar stays until Press, whereas Android times out short and
        /// long ones.
        /// </summary>
        public static Snackbar Make(View view, int resId, int duration)
        {
            if (view == null) throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar { anchor = view, Text = Host.StringValue(resId) };
        }

        public Snackbar SetAction(int resId, Action<View> listener) { ActionText = Host.StringValue(resId); action = listener; return this; }
        public void Show() => Host.Snackbar = this;

        public void Press()
        {
            Host.Snackbar = null;
            action?.Invoke(anchor);
        }

        public override string ToString() => $"snackbar: {Text} [{ActionText}]";
    }
}
