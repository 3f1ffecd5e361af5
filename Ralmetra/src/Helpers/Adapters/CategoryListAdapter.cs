/*
 * Lists book categories by name in list_row_categorylist rows and reports a tapped category's Id
 * through ItemClick. Each new row is a LinearLayout with the row layout inflated into it and a
 * click handler attached; a recycled row only gets its name text updated. On a click the row's
 * position is found from the view tree and looked up in the same list handed to the base
 * ArrayAdapter.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.Model;
using View = global::Android.Views.View;
using ListView = global::Android.Widget.ListView;

namespace Ralmetra.Helpers.Adapters
{
    public class CategoryListAdapter : ArrayAdapter<BookCategory>
    {
        private Context _context;

        private List<BookCategory> _items;

        public event ItemClickDelegate ItemClick;

        public CategoryListAdapter(Context context, int resource, List<BookCategory> items)
            : base(context, resource, items)
        {
            _context = context;
            _items = items;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            LinearLayout _linearLayout = null;

            var item = GetItem(position);

            if (convertView == null)
            {
                _linearLayout = new LinearLayout(_context);
                var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
                // attachToRoot is true, so the inflated row becomes a child of the new
                // LinearLayout, and that layout is the view returned.
                inflater.Inflate(Resource.Layout.list_row_categorylist, _linearLayout, true);

                TextView nameTextView = _linearLayout.FindViewById<TextView>(Resource.Id.nameTextView);
                nameTextView.Text = item.Name;
                // Attached only to new rows, so recycled rows keep their one handler; the position
                // is worked out at click time, which keeps it right after recycling.
                _linearLayout.Click += NameClick;
            }
            else
            {
                _linearLayout = (LinearLayout)convertView;
                _linearLayout.FindViewById<TextView>(Resource.Id.nameTextView).Text = item.Name;
            }

            return _linearLayout;
        }

        void NameClick(object sender, System.EventArgs e)
        {
            var position = GetPosition(sender);
            ItemClick(this._items[position].Id);
        }

        private int GetPosition(object sender)
        {
            var p = (View)sender;
            // Climbs from the clicked view until its parent is a ListView; p is then the list's
            // direct child, which GetPositionForView maps to an adapter position.
            while (!((p.Parent as ListView) is ListView))
                p = (View)p.Parent;

            return (p.Parent as ListView).GetPositionForView(p);
        }

    }
}
