/*
 * An Android list adapter that shows job instances as rows, each with the job's name and a
 * checkbox. The constructor wraps each job in a ListItemProject numbered by its list position.
 * GetView fills recycled or inflated rows, reads checkbox state from the caller's jobsChecked
 * dictionary, keyed by job GUID, and attaches the caller's click handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using com.bralavel.mobile.shared.DataClasses;
using Android.App;

namespace BralaVel
{
    class ProjectFragmentAdapter : BaseAdapter
    {
        Activity context;
        public List<ListItemProject> items = new List<ListItemProject>();
        public List<CheckBox> checkboxes = new List<CheckBox>();
        public Dictionary<Guid, bool> jobsChecked = new Dictionary<Guid, bool>();
        Typeface fReg = Typeface.CreateFromAsset(Application.Context.Assets, "OpenSans-Regular.ttf");
        Typeface fLite = Typeface.CreateFromAsset(Application.Context.Assets, "OpenSans-Light.ttf");
        EventHandler onCheckboxChecked;

        public ProjectFragmentAdapter(Activity context, List<JobInstance> projects, Dictionary<Guid, bool> jobsChecked, EventHandler onCheckboxChecked)
        {
            this.context = context;
            this.onCheckboxChecked = onCheckboxChecked;
            this.jobsChecked = jobsChecked;
            foreach (var c in projects)
            {
                // The index is the count before adding, so jobs are numbered 0, 1, 2 in input
                // order.
                items.Add(new ListItemProject(items.Count, c));
            }
        }

        /// <summary>
        /// Remaining items keep their original index, so after removing index 0 the new first item
        /// still reports id 1.
        /// </summary>
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public override int Count => items.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
        public override long GetItemId(int position)
        {
            return items[position].index;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row still holds the previous item's values, so every field below is
            // overwritten on each call.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.projectlistitem, parent, false);

            // An out-of-range position returns the view without filling it.
            if (position >= 0 && position <= items.Count - 1)
            {
                ListItemProject item = items[position];

                view.FindViewById<TextView>(Resource.Id.jobnameProjectLvi).Text = item.jobInstance.jobName;
                CheckBox cb = view.FindViewById<CheckBox>(Resource.Id.checkBoxProject);
                context.RunOnUiThread(() =>
                {
                    // jobsChecked must hold an entry for every job's GUID, or this indexer throws
                    // KeyNotFoundException.
                    cb.Checked = jobsChecked[item.jobInstance.GUID];
                    cb.Tag = item.jobInstance._GUID;
                    // Removing the handler before adding it stops a recycled checkbox from
                    // collecting duplicates, so each click raises the handler once.
                    cb.Click -= onCheckboxChecked;
                    cb.Click += onCheckboxChecked;
                });
            }
            return view;
        }
    }

    class ListItemProject
    {
        public long index { get; set; }
        public JobInstance jobInstance { get; set; }

        public ListItemProject(long index, JobInstance jobInstance)
        {
            this.index = index;
            this.jobInstance = jobInstance;
        }
    }
}
