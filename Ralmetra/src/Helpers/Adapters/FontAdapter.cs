/*
 * Shows fonts as preview images in list_row_fontlist rows and tracks one selected font. Tapping a
 * row sets CurrentFont and then redraws the list. Rows whose font name matches the current font
 * then show the selected preview and the rest the normal one. The new font is then passed to the
 * FontChange delegate.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Font = Ralmetra.Model.Font;
using Color = global::Android.Graphics.Color;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters
{
    public class FontAdapter : ArrayAdapter<Font>
    {
        /// <summary>
        /// Called with the new font after each tap; when null, no call is made.
        /// </summary>
        public System.Action<Font> FontChange;

        private Font _currentFont;

        public Font CurrentFont
        {
            get
            {
                // Until set, the first item is the current font; with an empty list it stays null.
                if (_currentFont == null)
                {
                    _currentFont = _items.FirstOrDefault();
                }
                return _currentFont;
            }
            set
            {
                _currentFont = value;
            }
        }

        /// <summary>
        /// The same list handed to the base ArrayAdapter.
        /// </summary>
        private System.Collections.Generic.List<Font> _items;

        private Color _selectedItemColor;
        private Color _itemColor;

        public FontAdapter(Context context, int resource, System.Collections.Generic.List<Font> items)
            : base(context, resource, items)
        {
            _items = items;
            _selectedItemColor = new Color(ContextCompat.GetColor(Context, Resource.Color.sand));
            _itemColor = new Color(ContextCompat.GetColor(Context, 2131493002));
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;

            if (convertView == null)
            {
                view = (Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater).Inflate(Resource.Layout.list_row_fontlist, parent, false);

                holder = new ViewHolder();
                holder.Name = view.FindViewById<ImageView>(Resource.Id.font_list_item_preview);
                view.SetTag(Resource.Layout.list_row_fontlist, holder);
                // Only new rows get the handler; the holder's Font, updated on every bind, tells
                // it which font a recycled row now shows.
                view.Click += OnClick;
            }
            else
            {
                holder = convertView.GetTag(Resource.Layout.list_row_fontlist) as ViewHolder;
            }

            var item = GetItem(position);

            holder.Font = item;
            // Fonts are matched by Name, not by reference.
            if (CurrentFont.Name == item.Name)
            {
                holder.Name.SetImageBitmap(item.SelectedPreviewBitmap);
            }
            else
            {
                holder.Name.SetImageBitmap(item.NormalPreviewBitmap);
            }

            return view;
        }

        private void OnClick(object sender, System.EventArgs e)
        {
            var holder = (sender as View).GetTag(Resource.Layout.list_row_fontlist) as ViewHolder;
            CurrentFont = holder.Font;
            // Redraws every row so the previously selected one goes back to its normal preview.
            NotifyDataSetChanged();

            if (FontChange != null)
            {
                FontChange(CurrentFont);
            }
        }

        private class ViewHolder : Java.Lang.Object
        {
            public ImageView Name { get; set; }

            public Font Font { get; set; }
        }
    }
}
