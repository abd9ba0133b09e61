// Stand-in for TapTargetView: the hint sequence shows its targets' texts on the device until the
// user finishes or cancels it ("hint finish|cancel").
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Views;

namespace GetKeepSafe.TapTargetViewLib
{
    /// <summary>
    /// The sequence stays in the static Showing from Start until End; the styling setters change
    /// nothing, and only the finish or cancel callback is ever called.
    /// </summary>
    public class TapTarget : Java.Lang.Object
    {
        public string Title, Description;
        public static TapTarget ForView(View view, string title, string description) => new TapTarget { Title = title, Description = description };
        public TapTarget TextColor(int color) => this;
        public TapTarget TargetCircleColor(int color) => this;
        public TapTarget OuterCircleColor(int color) => this;
        public TapTarget TargetRadius(int radius) => this;
        public TapTarget TransparentTarget(bool transparent) => this;
        public TapTarget TintTarget(bool tint) => this;
    }

    public class TapTargetView : Java.Lang.Object
    {
        public class Listener : Java.Lang.Object { }
    }

    public class TapTargetSequence : Java.Lang.Object
    {
        public static TapTargetSequence Showing;
        IList<TapTarget> targets = new List<TapTarget>();
        IListener listener;
        public TapTargetSequence(Activity activity) { }
        public TapTargetSequence Targets(IList<TapTarget> targets) { this.targets = targets; return this; }
        public TapTargetSequence Listener(IListener listener) { this.listener = listener; return this; }
        public void Start() => Showing = this;

        public void End(bool finished)
        {
            Showing = null;
            if (finished) listener?.OnSequenceFinish(); else listener?.OnSequenceCanceled(targets.FirstOrDefault());
        }

        public override string ToString() => "hint: " + string.Join(" / ", targets.Select(t => t.Title + ": " + t.Description));

        public interface IListener : Android.Runtime.IJavaObject
        {
            void OnSequenceCanceled(TapTarget lastTarget);
            void OnSequenceFinish();
            void OnSequenceStep(TapTarget lastTarget, bool targetClicked);
        }
    }
}
