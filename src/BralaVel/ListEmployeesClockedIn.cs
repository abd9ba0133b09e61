/*
 * Shows the employees clocked in on this device as a searchable list, and lets each one be removed
 * from the local clock records by ticking the row's box or swiping the row right. OnResume and
 * every search edit call Refresh, which loads on a background thread and hands the sorted,
 * filtered list to the static employees field and to a new EmployeeClockedInFragmentAdapter on the
 * UI thread. GestureListener sees swipes through DispatchTouchEvent; GestureRight stores the row's
 * positions and starts a slide-out, and OnAnimationEnd uses those positions to remove the row and
 * then deletes its entries in the background. Each adapter runs a 30-second timer that rewrites
 * the hours of every bound row, and the activity disposes that timer when it replaces the adapter
 * or is destroyed. A popup menu laid over the content opens and closes on taps of the parent
 * layout and holds a button that clocks everyone out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using com.bralavel.mobile.shared.DataClasses;
using com.bralavel.mobile.shared;
using Android.Content;
using Android.Views.Animations;
using Animation = Android.Views.Animations.Animation;
using Android.Text;

namespace BralaVel
{
    /// <summary>
    /// Fixed to portrait, and AdjustResize lets the window shrink when the keyboard opens for the
    /// search box.
    /// </summary>
    [Activity(Label = "Employees Clocked In", MainLauncher = false, Icon = "@drawable/icon", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ListEmployeesClockedIn : Activity, View.IOnTouchListener, Animation.IAnimationListener
    {
        /// <summary>
        /// Gets every touch from DispatchTouchEvent; its listener raises SwipeRightEvent, which
        /// GestureRight handles.
        /// </summary>
        GestureDetector _gestureDetector;
        GestureListener _gestureListener;
        /// <summary>
        /// Horizontal offset of the touch inside the view at Down, so that OnTouch's Move keeps
        /// that point under the finger.
        /// </summary>
        float _viewX;
        /// <summary>
        /// Used by Refresh, OnResume, GestureRight and OnAnimationEnd; after a refresh it is the
        /// same list the adapter was built from, so an index means the same employee in both.
        /// </summary>
        public static List<Employee> employees;
        ListView listEmployeesClockedIn;
        TextView textListEmployeesClockedInZeroCountAlert;
        EmployeeClockedInFragmentAdapter employeeAdapter;
        // Counts the Refresh calls, so only the newest one's result is shown.
        int refreshes;
        /// <summary>
        /// Adapter position of the swiped row, set by GestureRight and read by OnAnimationEnd to
        /// remove the same entry from employees and from the adapter.
        /// </summary>
        int position;
        /// <summary>
        /// Index of the swiped row among the ListView's visible children, which is position minus
        /// FirstVisiblePosition; for example position 5 with first visible 3 gives child 2.
        /// </summary>
        int listItemPosition;

        protected override void OnCreate(Bundle bundle)
        {

            // Window features must be requested before any content is set, so this comes before
            // SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);

            // KeepScreenOn keeps the display awake while this activity is in front.
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            SetContentView(Resource.Layout.ListEntriesClockedIn);

            AndroidBug5497WorkaroundForXamarinAndroid.assistActivity(this);

            // Hide toolbar at bottom of screen
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            textListEmployeesClockedInZeroCountAlert = FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert);
            listEmployeesClockedIn = FindViewById<ListView>(Resource.Id.listEmployeesClockedIn);

            Android.Graphics.Typeface fReg = Android.Graphics.Typeface.CreateFromAsset(Assets, "OpenSans-Light.ttf");
            this.FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert).SetTypeface(fReg, TypefaceStyle.Normal);

            // The popup menu layout is inflated with no parent, then laid over the whole content
            // at full width and height by AddContentView.
            View optionsMenu = LayoutInflater.From(this)
            .Inflate(
                Resource.Layout.PopupMenuListEmployeesClockedIn,
                null);

            AddContentView(optionsMenu,
                new ViewGroup.LayoutParams(
                    Android.Widget.LinearLayout.LayoutParams.MatchParent,
                    Android.Widget.LinearLayout.LayoutParams.MatchParent));

            RelativeLayout parentLayout = FindViewById<RelativeLayout>(Resource.Id.parentLayoutListEmployeesClockedInActivity);
            // A tap on the background opens or closes the popup menu; showOrHideMenu reads its
            // current visibility to decide which.
            parentLayout.Click += (object sender, EventArgs e) =>
            {
                showOrHideMenu();
            };

            EditText searchText = FindViewById<EditText>(Resource.Id.editTextSearch);
            // Every edit of the search box starts a new Refresh with the box's text.
            searchText.AfterTextChanged += EditTextSearch_AfterTextChanged;
            FindViewById<Button>(Resource.Id.buttonListActiveEmployeesClockAllOut).Click += buttonListActiveEmployeesClockAllOut_Click;

            _gestureListener = new GestureListener();
            _gestureDetector = new GestureDetector(this, _gestureListener);

            // Only right swipes are handled; no handler is attached to SwipeLeftEvent.
            _gestureListener.SwipeRightEvent += GestureRight;
        }

        /// <summary>
        /// An empty search means no filter. Example: two fast keystrokes call Refresh and raise
        /// refreshes to 1 and then 2; when the first load's callbacks reach the UI thread, refresh
        /// 1 differs from 2 and they return, so the older search cannot overwrite the newer list.
        /// </summary>
        public void Refresh(string search = "")
        {
            // Loads from the database on a background thread; all view changes go back through
            // RunOnUiThread, where a refresh that a newer one has overtaken changes nothing.
            int refresh = ++refreshes;
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // This runs on the background thread; the local employees variable hides the
                // static field, and the static field is set only on the UI thread below.
                var employees = Employee.Find.AllClockedIn(AccountSettings.AccountDateTime);

                // A null result and an empty result both go to the else branch, which hides the
                // list and shows the zero-count message.
                if (employees != null && employees.Count() > 0)
                {
                    RunOnUiThread(() =>
                    {
                        if (refresh != refreshes) return;
                        FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert).Visibility = ViewStates.Gone;
                    });

                    if (search != string.Empty)
                    {
                        // Case-insensitive substring match on the full name: searching "an" keeps
                        // "Ann Lee" and "Dan Roe".
                        employees = employees.Where(a => a.FullName.ToLower().Contains(search.ToLower())).ToList();

                        // When nothing matches, the message says none were found, but the code
                        // below still runs, so an empty adapter is bound and the list stays
                        // visible.
                        if (employees.Count == 0)
                        {
                            RunOnUiThread(() =>
                            {
                                if (refresh != refreshes) return;
                                FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert).Text = "No employees found.";

                                FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert).Visibility = ViewStates.Visible;
                            });
                        }
                    }

                    // Sorted by full name before binding, so row positions follow alphabetical
                    // order.
                    employees = employees.OrderBy(a => a.FullName).ToList();

                    RunOnUiThread(() =>
                    {
                        if (refresh != refreshes) return;
                        // The list and the adapter change together, so a swipe indexes the rows it
                        // sees. Each refresh builds a new adapter, and with it a new 30-second
                        // timer; the old adapter's timer is stopped.
                        ListEmployeesClockedIn.employees = employees;
                        employeeAdapter?.hoursTimer.Dispose();
                        employeeAdapter = new EmployeeClockedInFragmentAdapter(this, employees);

                        // Clears the old row views before the new adapter is set.
                        FindViewById<ListView>(Resource.Id.listEmployeesClockedIn).RemoveAllViewsInLayout();

                        FindViewById<ListView>(Resource.Id.listEmployeesClockedIn).Adapter = employeeAdapter;

                        FindViewById<ListView>(Resource.Id.listEmployeesClockedIn).Visibility = ViewStates.Visible;
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        if (refresh != refreshes) return;
                        // Shown when the device has no clocked-in employees at all, whatever the
                        // search text.
                        FindViewById<ListView>(Resource.Id.listEmployeesClockedIn).Visibility = ViewStates.Gone;
                        FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert).Text = "0 employees clocked in on this device";
                        FindViewById<TextView>(Resource.Id.textListEmployeesClockedInZeroCountAlert).Visibility = ViewStates.Visible;
                    });
                }

            })).Start();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The thread only posts back to the UI thread, so the first load below runs on the UI
            // thread; Refresh then loads again on its own background thread.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                RunOnUiThread(() =>
                {
                    employees = Employee.Find.AllClockedIn(AccountSettings.AccountDateTime);

                    Refresh();
                });
            })).Start();
        }

        void GestureRight(MotionEvent first, MotionEvent second)
        {
            // The start point of the fling picks the row: PointToPosition gives the adapter
            // position under the finger, or -1 when there is none.
            position = listEmployeesClockedIn.PointToPosition((int)first.GetX(), (int)first.GetY());
            if (position == -1)
                position = employees.Count;

            listItemPosition = (position - listEmployeesClockedIn.FirstVisiblePosition);

            View v = listEmployeesClockedIn.GetChildAt(listItemPosition);

            Display display = WindowManager.DefaultDisplay;

            // Any animation still running on the row is cleared first.
            v.ClearAnimation();

            // Slides the row from its place one display width to the right over 150 ms; this
            // activity is the listener, so OnAnimationEnd does the removal.
            var anim = new TranslateAnimation(0, display.Width, 0, 0);
            // Duration and Listener
            anim.Duration = 150;
            anim.SetAnimationListener(this);
            v.StartAnimation(anim);
        }

        protected override void OnDestroy()
        {
            // Stops the current adapter's timer so its Elapsed handler no longer posts updates for
            // this activity.
            employeeAdapter?.hoursTimer.Dispose();
            base.OnDestroy();
        }

        public void OnAnimationStart(Animation animation)
        {
        }

        public void OnAnimationRepeat(Animation animation)
        {
        }

        /// <summary>
        /// Runs when the slide-out finishes and depends on position and listItemPosition still
        /// holding the values GestureRight set.
        /// </summary>
        public void OnAnimationEnd(Animation animation)
        {
            View v = listEmployeesClockedIn.GetChildAt(listItemPosition);
            listEmployeesClockedIn.RemoveViewInLayout(v);
            // The GUID is read before RemoveAt, because the entry is gone afterwards.
            var employeeGuid = employees.ElementAt(position)._GUID;
            employees.RemoveAt(position);
            // The adapter keeps its own list, so it is trimmed at the same index to stay in step
            // with employees before NotifyDataSetChanged.
            employeeAdapter.RemoveAt(position);
            employeeAdapter.NotifyDataSetChanged();

            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // The database work runs off the UI thread, after the row has already left the
                // screen.
                Employee.Find.ByGUID(employeeGuid).RemoveAllClockEntriesFromLocalDatabase();

                // When nobody is left clocked in, the current UTC time in ticks is saved as a
                // string under UtcFinishTimeInTicks, the same as CheckedChangeListener does.
                if (Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count() == 0)
                {
                    SharedProperty.Set("UtcFinishTimeInTicks", DateTime.UtcNow.Ticks.ToString());
                }
            })).Start();

        }


        /// <summary>
        /// Every touch reaches the gesture detector before normal dispatch, so swipes are seen even
        /// when a row or the list handles the touch; the detector's return value is ignored.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            _gestureDetector.OnTouchEvent(ev);
            return base.DispatchTouchEvent(ev);
        }

        /// <summary>
        /// Drags a view sideways with the finger. Example: Down at x 40 inside the view, then Move
        /// at raw x 300, lays the view out from 260 to 260 plus its width with top and bottom
        /// unchanged. Returns true so the view keeps getting the gesture.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _viewX = e.GetX();
                    break;

                case MotionEventActions.Move:
                    int _newLeft = (int)(e.RawX - _viewX);
                    int _newRight = _newLeft + v.Width;
                    v.Layout(_newLeft, v.Top, _newRight, v.Bottom);
                    break;
            }
            return true;
        }

        public void EditTextSearch_AfterTextChanged(object sender, EventArgs args)
        {
            var searchText = "";

            RunOnUiThread(() =>
            {
                // The text is read inside the UI-thread callback and passed to Refresh there.
                searchText = FindViewById<EditText>(Resource.Id.editTextSearch).Text;

                Refresh(searchText);
            });
        }

        public void EditTextSearch_Clicked(object sender, EventArgs args)
        {
        }

        public void buttonListActiveEmployeesClockAllOut_Click(object sender, EventArgs args)
        {
            // Passes RunOnUiThread and the activity to Employee.ClockEveryoneOut, then closes the
            // menu and reloads the list.
            Employee.ClockEveryoneOut(RunOnUiThread, this);

            hideOptionsMenu();

            Refresh();
        }

        private void hideOptionsMenu()
        {
            RunOnUiThread(() =>
            {
                FindViewById<LinearLayout>(Resource.Id.popupMenu).Visibility = ViewStates.Gone;
            });
        }

        private void showOptionsMenu()
        {
            RunOnUiThread(() =>
            {
                FindViewById<LinearLayout>(Resource.Id.popupMenu).Visibility = ViewStates.Visible;
            });
        }

        private void showOrHideMenu()
        {
            // Only Gone counts as closed; any other state, Invisible included, counts as open and
            // gets hidden.
            if (FindViewById<LinearLayout>(Resource.Id.popupMenu).Visibility == ViewStates.Gone)
            {
                showOptionsMenu();
            }
            else
            {
                hideOptionsMenu();
            }
        }

        public override void OnBackPressed()
        {
            // Back closes an open popup menu first; only when the menu is not Visible does the
            // activity handle back in the normal way.
            if (FindViewById<LinearLayout>(Resource.Id.popupMenu).Visibility == ViewStates.Visible)
            {
                hideOptionsMenu();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }

    /// <summary>
    /// Binds ListItemEmployee rows, each with a name, the hours since the latest clock entry on the
    /// device and a tick box, and keeps the hours current with a timer.
    /// </summary>
    class EmployeeClockedInFragmentAdapter : BaseAdapter
    {
        Activity context;

        List<ListItemEmployee> items = new List<ListItemEmployee>();
        // Each timer view, with the time its row's hours count from.
        Dictionary<TextView, DateTime> textTimers = new Dictionary<TextView, DateTime>();
        /// <summary>
        /// Fires every 30000 ms on a thread-pool thread, which is why its handler posts to the UI
        /// thread; the activity disposes it.
        /// </summary>
        internal readonly System.Timers.Timer hoursTimer = new System.Timers.Timer(30000);

        /// <summary>
        /// Fonts are loaded once per adapter from the app's assets.
        /// </summary>
        Typeface fReg = Typeface.CreateFromAsset(Application.Context.Assets, "OpenSans-Regular.ttf");
        Typeface fLite = Typeface.CreateFromAsset(Application.Context.Assets, "OpenSans-Light.ttf");

        public EmployeeClockedInFragmentAdapter(Activity context, List<Employee> employees)
        {
            this.context = context;

            foreach (Employee employee in employees)
            {
                // Each item gets the list's count as its id, so all items in one adapter share the
                // id that GetItemId returns.
                items.Add(new ListItemEmployee(employees.Count, employee));
            }

            // Enabled in the constructor, so updates start as soon as the adapter exists, even
            // before any row is bound.
            hoursTimer.Elapsed += OnUpdateHrsTimerElapsedEvent;

            hoursTimer.Enabled = true;
        }

        /// <summary>
        /// Lets the activity drop a swiped row at the same index it removed from its own list.
        /// </summary>
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            {
                // Rows are read from items directly, so no Java object is returned here.
                return null;
            }
        }

        public override long GetItemId(int position)
        {
            {
                return items[position].id;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused as it is; otherwise the row layout is inflated with the
            // parent's layout params but not attached to it.
            var view = (convertView ?? context.LayoutInflater.Inflate(Resource.Layout.ListItemClockedInOnDevice, parent, false));

            // A position out of range returns the view without binding it.
            if (position >= 0 && position <= items.Count - 1)
            {

                var item = items[position];

                TextView name = view.FindViewById<TextView>(Resource.Id.textEmployeeClockedInListItemEmployeeName);
                TextView timer = view.FindViewById<TextView>(Resource.Id.textEmployeeClockedInListItemEmployeeTimer);

                // A new listener is attached on every bind, including for recycled views. The Tag
                // carries the employee GUID it acts on. A recycled box may be another row's
                // ticked one, so it starts unticked.
                view.FindViewById<CheckBox>(Resource.Id.checkboxListItemEmployeeClockedIn).Checked = false;
                view.FindViewById<CheckBox>(Resource.Id.checkboxListItemEmployeeClockedIn).SetOnCheckedChangeListener(new CheckedChangeListener(context));
                view.FindViewById<CheckBox>(Resource.Id.checkboxListItemEmployeeClockedIn).Tag = item.employee._GUID;

                name.Text = item.employee.FullName;

                timer.SetTypeface(fReg, TypefaceStyle.Normal);
                name.SetTypeface(fLite, TypefaceStyle.Normal);

                var dateTime = AccountSettings.AccountDateTime;

                var mostRecentClockEntry = item.employee.MostRecentClockEntryOnDevice(dateTime);

                // A person ticked off has no entries left: the row shows no box, and its hours
                // count from now.
                view.FindViewById<CheckBox>(Resource.Id.checkboxListItemEmployeeClockedIn).Visibility = mostRecentClockEntry == null ? ViewStates.Gone : ViewStates.Visible;

                var since = mostRecentClockEntry?.LocalTime ?? dateTime;
                var duration = dateTime - since;

                // Hours are rounded to one decimal: clocked in at 8:00 with now at 10:20 gives
                // 2.333, shown as 2.3h; with no entry the span is zero, shown as 0h.
                timer.Text = Math.Round(duration.TotalHours, 1) + "h";

                // Timer views are recycled, so each counts from the row it shows now.
                textTimers[timer] = since;
            }

            return view;
        }

        public void OnUpdateHrsTimerElapsedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            context.RunOnUiThread(() =>
            {
                // Every tracked view is recomputed from its own start time against one shared
                // current time; views never bound are not in the map.
                var dateTime = AccountSettings.AccountDateTime;
                foreach (var tvTimer in textTimers)
                {
                    var duration = dateTime - tvTimer.Value;

                    tvTimer.Key.Text = Math.Round(duration.TotalHours, 1) + "h";
                }
            });
        }
    }

    /// <summary>
    /// Pairs an Employee with the id the adapter reports for its row.
    /// </summary>
    class ListItemEmployee
    {
        public long id { get; set; }
        public Employee employee { get; set; }

        public ListItemEmployee(long id, Employee employee)
        {
            this.id = id;
            this.employee = employee;
        }
    }

    class CheckedChangeListener : Java.Lang.Object, CompoundButton.IOnCheckedChangeListener
    {
        Activity activity;

        public CheckedChangeListener(Activity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// Acts only on a tick; unticking does nothing.
        /// </summary>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (isChecked)
            {
                // The Tag set in GetView holds the employee GUID, and the null-conditional skips a
                // GUID with no match. This database work runs on the UI thread.
                Employee.Find.ByGUID((string)buttonView.Tag)?.RemoveAllClockEntriesFromLocalDatabase();
                // The box is hidden at once, and GetView keeps it hidden on rebind because the
                // employee then has no clock entry.
                buttonView.Visibility = ViewStates.Gone;

                if (Employee.Find.AllClockedIn(AccountSettings.AccountDateTime).Count() == 0)
                {
                    SharedProperty.Set("UtcFinishTimeInTicks", DateTime.UtcNow.Ticks.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Turns GestureDetector callbacks into events; only OnFling and OnDown raise events, while
    /// scroll, tap and long press are claimed or ignored.
    /// </summary>
    class GestureListener : Java.Lang.Object, GestureDetector.IOnGestureListener
    {
        public delegate void SwipeLeftEventHandler(MotionEvent first, MotionEvent second);
        public delegate void SwipeRightEventHandler(MotionEvent first, MotionEvent second);
        public delegate void DownPressEventHandler(MotionEvent down);
        public delegate void UpPressEventHandler(MotionEvent up);

        public event SwipeLeftEventHandler         SwipeLeftEvent;
        public event SwipeRightEventHandler         SwipeRightEvent;
        public event DownPressEventHandler         DownPressEvent;
        public event UpPressEventHandler         UpPressEvent;

        /// <summary>
        /// Thresholds in pixels: more than 100 of vertical drift rejects a fling, and more than 20
        /// of horizontal travel is needed; a velocity threshold of 0 lets any nonzero horizontal
        /// speed pass.
        /// </summary>
        static int SWIPE_MAX_OFF_PATH = 100;
        static int SWIPE_MIN_DISTANCE = 20;
        static int SWIPE_THRESHOLD_VELOCITY = 0;

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) 
        {
            try 
            {
                // Example: a start at (50, 400) and an end at (200, 430) drift 30, which is within
                // 100, and travel 150, which is past 20, so SwipeRightEvent fires.
                if (System.Math.Abs(e1.GetY() - e2.GetY()) > SWIPE_MAX_OFF_PATH)
                {
                    return false;
                }

                // right to left swipe
                if (e1.GetX() - e2.GetX() > SWIPE_MIN_DISTANCE && System.Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                {
                    if (SwipeLeftEvent != null)
                    {
                        SwipeLeftEvent(e1, e2);
                    }
                    // left to right swipe
                }
                else if (e2.GetX() - e1.GetX() > SWIPE_MIN_DISTANCE  && System.Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                {
                    if (SwipeRightEvent != null)
                    {
                        SwipeRightEvent(e1, e2);
                    }

                }
            } catch (Exception) {
                // nothing
            }
            return false;
        }

        public bool OnDown(MotionEvent e)
        {
            if (DownPressEvent != null)
            {
                DownPressEvent(e);
            }

            // Returns true to claim the down event, after raising DownPressEvent if a handler is
            // set.
            return true;
        }

        public void OnLongPress (MotionEvent e) { }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress (MotionEvent e) { }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
