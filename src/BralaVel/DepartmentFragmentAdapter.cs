/*
 * Feeds a ListView with one row per department code, and each row shows the code and a checkbox.
 * The adapter reads check state from a dictionary it is handed, which is the same instance the
 * calling screen writes into. It wires every checkbox to that screen's click handler, which finds
 * the department again through the checkbox tag.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace BralaVel
{
    class DepartmentFragmentAdapter : BaseAdapter
    {
        readonly Activity context;
        readonly EventHandler onCheckboxChecked;

        public List<ListItemDepartment> items = new List<ListItemDepartment>();

        public Dictionary<string, bool> departmentsChecked = new Dictionary<string, bool>();

        Typeface fReg = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "OpenSans-Regular.ttf");
        Typeface fLite = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "OpenSans-Light.ttf");

        public DepartmentFragmentAdapter(Activity context, List<string> departments, Dictionary<string, bool> departmentsChecked, EventHandler onCheckboxChecked)
        {
            this.context = context;

            this.onCheckboxChecked = onCheckboxChecked;

            this.departmentsChecked = departmentsChecked;

            foreach (var department in departments)
            {
                // Each item's index is its position when the adapter is built, so ids start at 0
                // and follow the list order.
                items.Add(new ListItemDepartment(items.Count, department));
            }
        }

        public void RemoveAt(int index)
        {
            this.items.RemoveAt(index);
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // Ids come from the stored index, not from the position. After RemoveAt(0) on items 0,
            // 1 and 2, positions 0 and 1 report ids 1 and 2.
            return items[position].index;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.ProjectsListItem, parent, false);

            if (position >= 0 && position <= items.Count - 1)
            {
                ListItemDepartment item = items[position];

                TextView txtName = view.FindViewById<TextView>(Resource.Id.tblJobName);
                CheckBox cb = view.FindViewById<CheckBox>(Resource.Id.checkbox);

                // An empty code is shown with a fixed label instead of a blank row.
                txtName.Text = item.departmentCode == string.Empty ? "No Department Code" : item.departmentCode;

                // things not working so well on a different thread pool:
                context.RunOnUiThread(() =>
                {
                    // Every code shown must be a key in departmentsChecked, or the indexer throws
                    // KeyNotFoundException.
                    cb.Checked = departmentsChecked[item.departmentCode];

                    cb.Tag = item.departmentCode;

                    // Rows are recycled through convertView, so the handler is removed before it
                    // is added. Otherwise a reused checkbox would fire the handler once for each
                    // reuse.
                    cb.Click -= onCheckboxChecked;
                    cb.Click += onCheckboxChecked;
                });
            }

            return view;
        }
    }

    class ListItemDepartment
    {
        public long index { get; set; }
        public string departmentCode { get; set; }
        public ListItemDepartment(long index, string departmentCode)
        {
            this.index = index;
            this.departmentCode = departmentCode;
        }
    }
}
