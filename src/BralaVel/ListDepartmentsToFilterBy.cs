/*
 * Lets the user pick which departments of the clocked-in employees to keep before the project
 * filter screen opens. OnResume rebuilds the list with every department checked, and goes straight
 * to the project screen when there is at most one department; otherwise it triggers a single
 * Refresh. Refresh filters and sorts on a worker thread and hands a new adapter to the UI thread.
 * Checkbox clicks and the select and deselect buttons write check state. The okay button deletes
 * the clock entries of employees in unchecked departments and then opens the project screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.DataClasses;
using InterceptCustomLocalized;

namespace BralaVel
{
	[Activity(Label = "Departments", Icon = "@drawable/icon", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
	public class ListDepartmentsToFilterBy : Activity
    {
		private List<string> activeDepartments = new List<string>();
		private Dictionary<string, bool> departmentsChecked = new Dictionary<string, bool>();
        /// <summary>
        /// Set only when a Refresh with at least one department reaches the UI thread. The button
        /// handlers read it, so they depend on that having happened.
        /// </summary>
        private DepartmentFragmentAdapter departmentsAdapter;
        // Counts the Refresh calls, so only the newest one's result is shown.
        private int refreshes;

        protected override void OnCreate(Bundle bundle)
        {
			// Turn off Title bar of activity
			RequestWindowFeature(WindowFeatures.NoTitle);

			base.OnCreate(bundle);

			this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			this.Window.AddFlags(WindowManagerFlags.Fullscreen);

			// SetContentView comes after RequestWindowFeature because Android does not accept
			// window features once content is set.
			SetContentView(Resource.Layout.ListDepartmentsToFilterBy);
			AndroidBug5497WorkaroundForXamarinAndroid.assistActivity(this);

			RunOnUiThread(() =>
			{
				var customTitle = LayoutInflater.From(this).Inflate(Resource.Layout.Titlebar, null);
				AddContentView(customTitle, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

				Typeface typeface = Typeface.CreateFromAsset(this.Assets, "OpenSans-Light.ttf");
                FindViewById<TextView>(Resource.Id.tblMessage).SetTypeface(typeface, TypefaceStyle.Normal);

                FindViewById<ListView>(Resource.Id.lvDepartments).ItemClick += OnListItemClick;

				FindViewById<EditText>(Resource.Id.txtSearch).AfterTextChanged += EditTextSearch_AfterTextChanged;
				FindViewById<RelativeLayout>(Resource.Id.rlMenu).Click += (sender, e) => { showOrHideMenu(); };
				FindViewById<Button>(Resource.Id.btnOkay).Click += (object sender, EventArgs e) => { OnNextButtonClick(); };
				FindViewById<Button>(Resource.Id.btnSelectAll).Click += (object sender, EventArgs e) => { OnSelectAllButtonClick(); };
				FindViewById<Button>(Resource.Id.btnDeselectAll).Click += (object sender, EventArgs e) => { OnDeselectAllButtonClick(); };
			});
		}

		protected override void OnResume()
		{
			var AccountDate = AccountSettings.AccountDateTime;

			// Get distinct department codes from clocked-in employees
			List<Employee> clockedInEmployees = Employee.Find.AllClockedIn(AccountDate);

			// A new dictionary on each resume drops earlier choices, so every department starts
			// checked.
			departmentsChecked = new Dictionary<string, bool>();

			// Distinct keeps the Add below from throwing on a repeated code.
			activeDepartments = clockedInEmployees.Select(x => x._DepartmentCode).Distinct().ToList();
			
			foreach (var department in activeDepartments)
            {
				departmentsChecked.Add(department, true);
            }

			// With zero or one department there is nothing to choose, so the project screen opens
			// at once. The code after this block still runs.
			if (activeDepartments?.Count <= 1)
			{
				// Move this thread to dispatcher queue; not tied to anything UI specific, just using the thead logic
				RunOnUiThread(() =>
				{
					StartActivity(typeof(ListProjectsToFilterBy));
				});
				Finish();
			}

			base.OnResume();

			// The worker thread only posts back to the UI thread. Clearing a non-empty search
			// raises AfterTextChanged, which calls Refresh with the empty text, so either branch
			// ends in exactly one unfiltered Refresh.
			new Thread(new ThreadStart(delegate
			{
				RunOnUiThread(() =>
				{
					EditText searchEditText = FindViewById<EditText>(Resource.Id.txtSearch);

					// Did it have some text in it already?
					if (searchEditText.Text != string.Empty) 
					{
						searchEditText.Text = string.Empty;
					}
					else
					{
						// Otherwise, just refresh the list
						Refresh();
					}
				});

			})).Start();
		}

		public void EditTextSearch_AfterTextChanged(object sender, EventArgs args)
		{
			// AfterTextChanged is raised on the UI thread, where RunOnUiThread runs its action at
			// once. As a result, searchText is filled before Refresh reads it.
			string searchText = string.Empty;

			// Get back onto UI dispatch to fetch from the UI
			RunOnUiThread(() =>
			{
				searchText = FindViewById<EditText>(Resource.Id.txtSearch).Text;
			});
			Refresh(searchText);
		}

		private void hideOptionsMenu()
		{
			RunOnUiThread(() =>
			{
				FindViewById<LinearLayout>(Resource.Id.llMenu).Visibility = ViewStates.Gone;
			});
		}

		private void showOptionsMenu()
		{
			RunOnUiThread(() =>
			{
				FindViewById<LinearLayout>(Resource.Id.llMenu).Visibility = ViewStates.Visible;
			});
		}

		/// <summary>
		/// Reads check state from the adapter's dictionary. For each unchecked department, it
		/// deletes every ClockEntry row of each employee in that department before opening the
		/// project screen.
		/// </summary>
		private void OnNextButtonClick()
        {
			var toRemove = departmentsAdapter.departmentsChecked.Keys.ToList();
			foreach (var departmentCode in toRemove)
            {
				if (departmentsAdapter.departmentsChecked[departmentCode] == false)
                {
					// Remove any clock entries for employees that fall into this department
					foreach (var emp in Employee.Find.ByDepartment(departmentCode))
                    {
						DatabaseHelper.Query<ClockEntry>("DELETE FROM ClockEntry WHERE _EmployeeGUID=?", emp._GUID);
                    }
                }
            }

			RunOnUiThread(() =>
			{
				StartActivity(typeof(ListProjectsToFilterBy));
			});
			Finish();
		}

		private void OnSelectAllButtonClick()
		{
			// The keys are every department found in OnResume, not only the rows that pass the
			// current search.
			var toCheckOn = departmentsAdapter.departmentsChecked.Keys.ToList();
			// Both dictionaries are set because the adapter may hold a different dictionary after
			// a refresh.
			foreach (var departmentCode in toCheckOn)
			{
				departmentsAdapter.departmentsChecked[departmentCode] = true;
				departmentsChecked[departmentCode] = true;
			}

			// Refresh runs with no search, so the rebuilt list shows every department even if the
			// search box still holds text.
			Refresh();
		}

		private void OnDeselectAllButtonClick()
		{
			var toCheckOn = departmentsAdapter.departmentsChecked.Keys.ToList();
			foreach (var departmentCode in toCheckOn)
			{
				departmentsAdapter.departmentsChecked[departmentCode] = false;
				departmentsChecked[departmentCode] = false;
			}

			Refresh();
		}

		private void showOrHideMenu()
		{
			if (FindViewById<LinearLayout>(Resource.Id.llMenu).Visibility == ViewStates.Gone)
			{
				showOptionsMenu();
			}
			else
			{
				hideOptionsMenu();
			}
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			showOrHideMenu();

			// Returning false keeps Android from showing the system options menu; the menu key
			// only toggles the custom panel.
			return false;
		}

		public override void OnBackPressed()
        {
			// Back first closes an open menu panel, and only leaves the screen once the panel is
			// hidden.
			if (FindViewById<LinearLayout>(Resource.Id.llMenu).Visibility == ViewStates.Visible)
            {
				hideOptionsMenu();
				return;
            }

            base.OnBackPressed();
        }

		public void Refresh(string search = "")
		{
			// Each call takes the next number, and a UI callback whose number is no longer the
			// latest returns without touching the views. For example, typing two letters quickly
			// starts refreshes 1 and 2; if refresh 1 finishes last, its result is dropped.
			int refresh = ++refreshes;
			new Thread(new ThreadStart(delegate
			{
				var filteredDepartments = activeDepartments;
				if (search != string.Empty)
				{
					// The match is a case-insensitive substring test, so the search ab matches
					// CABLE. The empty code never matches a non-empty search.
					filteredDepartments = filteredDepartments?.Where(a => (a.ToLower().Contains(search.ToLower()))).ToList();
				}

                filteredDepartments = filteredDepartments?.OrderBy(a => a).ToList();

				// blank departments present - move them to the top of the list for consistency
				if (filteredDepartments.Contains(""))
                {
					filteredDepartments.Remove("");
					filteredDepartments.Insert(0, "");
                }

				// An empty result hides the list and shows the message view in its place.
				if (filteredDepartments?.Count > 0)
				{
					// The adapter is given the activity's current departmentsChecked instance, so
					// clicks and the adapter share state until OnResume replaces that dictionary.
					var adapter = new DepartmentFragmentAdapter(this, filteredDepartments.Distinct().ToList(), departmentsChecked, OnCheckboxChecked);
					RunOnUiThread(() =>
					{
						if (refresh != refreshes) return;
						departmentsAdapter = adapter;
						FindViewById<ListView>(Resource.Id.lvDepartments).RemoveAllViewsInLayout();
						FindViewById<ListView>(Resource.Id.lvDepartments).Adapter = departmentsAdapter;

						FindViewById<ListView>(Resource.Id.lvDepartments).Visibility = ViewStates.Visible;
						FindViewById<TextView>(Resource.Id.tblMessage).Visibility = ViewStates.Gone;
					});
				}
				else
				{
					RunOnUiThread(() =>
					{
						if (refresh != refreshes) return;
						FindViewById<TextView>(Resource.Id.tblMessage).Visibility = ViewStates.Visible;

						FindViewById<ListView>(Resource.Id.lvDepartments).Visibility = ViewStates.Gone;
					});
				}
			})).Start();
		}

		protected void OnCheckboxChecked(object sender, EventArgs e)
		{
			CheckBox checkbox = sender as CheckBox;

			// The tag holds the department code set in the adapter.
			string departmentCode = (string)checkbox.Tag;

			// Both dictionaries are written so that the state holds whether or not they are still
			// the same instance.
			departmentsChecked[departmentCode] = checkbox.Checked;
			departmentsAdapter.departmentsChecked[departmentCode] = checkbox.Checked;
		}

		protected void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
		}
	}
}
