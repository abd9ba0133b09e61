// Stand-in for Mono.Android's views and widgets (Android.Views, Android.Views.Animations,
// Android.Widget): a view tree built from the app's layouts, with the state and events the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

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
        public int Width => Host.ScreenWidth;
        public int Height => Bottom - Top;
        public View RootView => Parent?.RootView ?? this;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-1, -1);
        public Animations.Animation Animation { get; private set; }
        public event EventHandler Click;
        IOnTouchListener touchListener;

        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        public virtual IEnumerable<View> Flatten() { yield return this; }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual bool PerformClick()
        {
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
            public void AddCallback(ISurfaceHolderCallback callback) { callbacks.Add(callback); if (created) callback.SurfaceCreated(this); }
            public void SetType(SurfaceType type) { }
            public void Create()
            {
                if (created) return;
                created = true;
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
        public int FirstVisiblePosition => 0;
        public event EventHandler<ItemClickEventArgs> ItemClick;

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
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                row.Layout(0, i * 100, Width, i * 100 + 100);
                AddView(row);
            }
        }

        public void ClickRow(int position) => OnItemClick(GetChildAt(position), position);
    }
}
