/*
 * Lets the user pick which jobs of the clocked-in employees to keep before the QR scanner screen
 * opens. OnResume takes the job from each employee's most recent clock entry and adds an
 * Unassigned row when someone is clocked in without a job. Every row starts checked, and the
 * screen goes straight to the scanner when at most one row results. Refresh filters and sorts on a
 * worker thread and swaps in a new adapter on the UI thread. Clicks and the select buttons update
 * jobsChecked, and the okay button deletes the clock entries of unchecked jobs.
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
	[Activity(Label = "Projects", Icon = "@drawable/icon", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
	public class ListProjectsToFilterBy : Activity
    {
        // This will contain the unassigned "jobInstance" as well if there are any entries clocked in with no job
        private List<JobInstance> activeJobs = new List<JobInstance>();
		private Dictionary<Guid, bool> jobsChecked = new Dictionary<Guid, bool>();
        /// <summary>
        /// Set when any clocked-in employee's latest entry is a clock-in with no job, which adds
        /// the Unassigned row.
        /// </summary>
        private bool showUnassigned;
        private ProjectFragmentAdapter jobInstancesAdapter;
        // Counts the Refresh calls, so only the newest one's result is shown.
        private int refreshes;

        protected override void OnCreate(Bundle bundle)
        {
			// Turn off Title bar of activity
			RequestWindowFeature(WindowFeatures.NoTitle);

			base.OnCreate(bundle);

			this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			this.Window.AddFlags(WindowManagerFlags.Fullscreen);

			SetContentView(Resource.Layout.ListTimeCodesToFilterBy);
			AndroidBug5497WorkaroundForXamarinAndroid.assistActivity(this);

			RunOnUiThread(() =>
			{
				var customTitle = LayoutInflater.From(this).Inflate(Resource.Layout.Titlebar, null);
				AddContentView(customTitle, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

				Typeface typeface = Typeface.CreateFromAsset(this.Assets, "OpenSans-Light.ttf");
                FindViewById<TextView>(Resource.Id.tblMessage).SetTypeface(typeface, TypefaceStyle.Normal);

                FindViewById<ListView>(Resource.Id.lvJobs).ItemClick += OnListItemClick;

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

			// Get distinct timecodes from clocked-in employees
			List<Employee> clockedInEmployees = Employee.Find.AllClockedIn(AccountDate);

            // All three are reset on each resume, so earlier choices are dropped and every listed
            // job starts checked.
            activeJobs = new List<JobInstance>();
            jobsChecked = new Dictionary<Guid, bool>();
            showUnassigned = false;

			foreach (var employee in clockedInEmployees)
            {
				// Only each employee's most recent entry is used, and an employee with no entry
				// adds nothing.
				var employeeMostRecentClockEntry = ClockEntry.Find.MostRecentEntry(employee._GUID);
				
				if (employeeMostRecentClockEntry != null)
                {
					// clock entry has some job instance info
					if (employeeMostRecentClockEntry.jobInstanceGUID != Guid.Empty && activeJobs.Where(x => x._GUID == employeeMostRecentClockEntry._ContextEntryGUID).Count() == 0)
					{
						// retrieve associated job instance
						var jobInstance = JobInstance.Find.ByGUID(employeeMostRecentClockEntry._ContextEntryGUID);

						// A context GUID with no matching job adds no row.
						if (jobInstance != null)
						{
							activeJobs.Add(jobInstance);
							jobsChecked.Add(jobInstance.GUID, true);
						}
					}

                    // employee has a clock-in entry in there but has no associated Job, so we'll add the unassigned section
                    if (employeeMostRecentClockEntry._ClockAction == (byte)ClockEntry.ClockAction.In && employeeMostRecentClockEntry.jobInstanceGUID == Guid.Empty)
                    {
                        showUnassigned = true;
                    }
				}
			}

			// add unassigned pseudo Job Instance
			if (showUnassigned)
            {
                // The Unassigned row is built in memory rather than read from storage, and it goes
                // first. Refresh finds it again by comparing its GUID with Guid.Empty.
                JobInstance unassignedJob = new JobInstance { _GUID = Guid.Empty.ToString(), _jobName = "Unassigned" };
                activeJobs.Insert(0, unassignedJob);

                jobsChecked.Add(unassignedJob.GUID, true);
            }

			// Zero or one row, counting Unassigned, leaves nothing to choose, so the QR scanner
			// opens at once. The code after this block still runs.
			if (activeJobs?.Count <= 1)
			{
				// Move this thread to dispatcher queue; not tied to anything UI specific, just using the thead logic
				RunOnUiThread(() =>
				{
					StartActivity(typeof(QrScannerActivity));
				});
				Finish();
			}

			base.OnResume();

			// Clearing a non-empty search raises AfterTextChanged, which calls Refresh with empty
			// text, so either branch ends in one unfiltered Refresh.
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
			// AfterTextChanged runs on the UI thread, where RunOnUiThread runs its action at once.
			// As a result, searchText holds the text before Refresh reads it.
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
		/// Needs jobInstancesAdapter, which is set only after a Refresh with at least one job
		/// reaches the UI thread. For each unchecked job, the ClockEntry rows matched by
		/// _ContextEntryGUID are deleted before the scanner opens.
		/// </summary>
		private void OnNextButtonClick()
        {
			var toRemove = jobInstancesAdapter.jobsChecked.Keys.ToList();
			foreach (var jobGUID in toRemove)
            {
				if (jobInstancesAdapter.jobsChecked[jobGUID] == false)
                {
					// Remove any clock entries registered to this job-instance
					DatabaseHelper.Query<ClockEntry>("DELETE FROM ClockEntry WHERE _ContextEntryGUID=?", jobGUID.ToString());
                }
            }

			RunOnUiThread(() =>
			{
				StartActivity(typeof(QrScannerActivity));
			});
			Finish();
		}

		private void OnSelectAllButtonClick()
		{
			// The keys are every job found in OnResume, not only the rows that pass the current
			// search.
			var toCheckOn = jobInstancesAdapter.jobsChecked.Keys.ToList();
			foreach (var jobGUID in toCheckOn)
			{
				jobInstancesAdapter.jobsChecked[jobGUID] = true;
				jobsChecked[jobGUID] = true;
			}

			Refresh();
		}

		private void OnDeselectAllButtonClick()
		{
			var toCheckOn = jobInstancesAdapter.jobsChecked.Keys.ToList();
			foreach (var jobGUID in toCheckOn)
			{
				jobInstancesAdapter.jobsChecked[jobGUID] = false;
				jobsChecked[jobGUID] = false;
			}

			// Refresh runs with no search, so the list shows every job even if the search box
			// still holds text.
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

			// Returning false stops Android from showing the system menu; the menu key only
			// toggles the custom panel.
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
			// latest returns without touching the views. For example, if refreshes 1 and 2 overlap
			// and refresh 1 finishes last, its result is dropped.
			int refresh = ++refreshes;
			new Thread(new ThreadStart(delegate
			{
				var filteredJobs = activeJobs;
				if (search != string.Empty)
				{
					// This is a case-insensitive substring match on the job name, so the search ab
					// matches CABLE RUN.
					filteredJobs = filteredJobs?.Where(a => (a.jobName.ToLower().Contains(search.ToLower()))).ToList();
				}

                filteredJobs = filteredJobs?.OrderBy(a => a.jobName).ToList();

                // After sorting, the Unassigned row is moved to the top so that it stays first
                // whatever its name sorts to.
                if (filteredJobs.Where(x => x.GUID == Guid.Empty).Count() > 0)
                {
                    var unassignedJob = filteredJobs.FirstOrDefault(x => x.GUID == Guid.Empty);
                    filteredJobs.Remove(unassignedJob);
                    filteredJobs.Insert(0, unassignedJob);
                }

                if (filteredJobs?.Count > 0)
				{
					// The adapter gets the activity's current jobsChecked instance, so clicks and
					// the adapter share state until OnResume replaces that dictionary.
					var adapter = new ProjectFragmentAdapter(this, filteredJobs.Distinct().ToList(), jobsChecked, OnCheckboxChecked);
					RunOnUiThread(() =>
					{
						if (refresh != refreshes) return;
						jobInstancesAdapter = adapter;
						FindViewById<ListView>(Resource.Id.lvJobs).RemoveAllViewsInLayout();
						FindViewById<ListView>(Resource.Id.lvJobs).Adapter = jobInstancesAdapter;

						FindViewById<ListView>(Resource.Id.lvJobs).Visibility = ViewStates.Visible;
						FindViewById<TextView>(Resource.Id.tblMessage).Visibility = ViewStates.Gone;
					});
				}
				else
				{
					RunOnUiThread(() =>
					{
						if (refresh != refreshes) return;
						FindViewById<TextView>(Resource.Id.tblMessage).Visibility = ViewStates.Visible;

						FindViewById<ListView>(Resource.Id.lvJobs).Visibility = ViewStates.Gone;
					});
				}
			})).Start();
		}

		protected void OnCheckboxChecked(object sender, EventArgs e)
		{
			CheckBox checkbox = sender as CheckBox;

			// The tag must be a GUID string, because new Guid throws FormatException otherwise.
			Guid jobInstanceGUID = new Guid((string)checkbox.Tag);
			
			// Both dictionaries are written so that the state holds whether or not they are still
			// one instance.
			jobsChecked[jobInstanceGUID] = checkbox.Checked;
			jobInstancesAdapter.jobsChecked[jobInstanceGUID] = checkbox.Checked;
		}

		protected void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
		}
	}
}
