/*
 * Displays a list of selectable options in a RecyclerView and keeps track of a single selected
 * item. The owner fills the list with SetItems, but SetItems sends no change notice, so the owner
 * must trigger the redraw itself. Each bound row gets a click listener that holds its position,
 * and a tap flows back into OnItemTapped. OnItemTapped clears the old selection, marks the tapped
 * item, refreshes both rows and pushes the new item to SelectedItemChangedStream. Row views read
 * IsSelected on each bind to choose the title color and whether the indicator shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Controls;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Extensions;
using Optional.Collections;
using Xamarin.Forms.Platform.Android;
using AndroidX.RecyclerView.Widget;
using Font = Android.Graphics.Typeface;
using Object = Java.Lang.Object;

namespace Ralmetra.Droid.Player.Settings
{
    public class SubMenuSettingsAdapter : RecyclerView.Adapter
    {
        private readonly Font _itemFont;
        /// <summary>
        /// Receives the newly selected item after each tap that moves the selection; outside code
        /// sees it only through SelectedItemChangedStream, which hides OnNext.
        /// </summary>
        private readonly ISubject<ISelectableItem> _selectedItemChangedStream = new Subject<ISelectableItem>();

        private IList<ISelectableItem> _items = new List<ISelectableItem>();

        public SubMenuSettingsAdapter(Context context)
        {
            _itemFont = Font.CreateFromAsset(context.Assets, NativeFonts.Roboto);
        }

        public void SetItems(IEnumerable<ISelectableItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // ToList copies the sequence into a new list, so later changes to the caller's
            // collection are not seen here; nothing is notified, so the caller must redraw.
            _items = items.ToList();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView attaches the row itself; the parent is
            // passed so the row's layout parameters are resolved against it.
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.player_settings_sub_menu_optionitem, parent, attachToRoot: false);
            return new SubMenuOptionViewHolder(inflatedView, _itemFont);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var option = _items[position];

            var optionHolder = (SubMenuOptionViewHolder) holder;
            optionHolder.UpdateLayout(option);

            // A new listener is set on every bind and replaces the old one, so a recycled row
            // reports the position it was last bound to.
            holder.ItemView.SetOnClickListener(new SubMenuOptionClickListener(this, position));
        }

        public override int ItemCount => _items.Count;

        /// <summary>
        /// Index of the first item with IsSelected set, or 0 when none is selected or the list is
        /// empty; for items [a, b*, c] it yields 1.
        /// </summary>
        public int SelectedIndex => _items
            .Select((item, index) => (Item: item, Index: index))
            .FirstOrNone(x => x.Item.IsSelected)
            .Map(x => x.Index)
            .ValueOr(0);

        private Optional.Option<ISelectableItem> SelectedItem => _items
            .FirstOrNone(x => x.IsSelected);

        private void OnItemTapped(int position)
        {
            int previousIndex = SelectedIndex;

            // Tapping the row already reported as selected changes nothing and emits nothing.
            if (previousIndex == position)
            {
                return;
            }
            
            // The old item is cleared and its row refreshed before the new one is marked, so at
            // most one item stays selected; when none was selected, MatchSome does nothing.
            SelectedItem
                .MatchSome(selectedItem =>
                {
                    selectedItem.IsSelected = false;
                    NotifyItemChanged(previousIndex);
                });

            _items[position].IsSelected = true;
            NotifyItemChanged(position);

            // Emitted after both rows are refreshed, and only when the selection moved.
            _selectedItemChangedStream.OnNext(_items[position]);
        }

        public IObservable<ISelectableItem> SelectedItemChangedStream => _selectedItemChangedStream.AsObservable();

        public class SubMenuOptionViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _optionTitle;
            private readonly ImageView _isSelectedIndicator;
            

            /// <summary>
            /// Selected rows use the fixed green; other rows read the current app theme at each
            /// call, so a full rebind picks up a theme change.
            /// </summary>
            private static global::Android.Graphics.Color GetLabelColor(bool isSelected) =>
                isSelected
                    ? Constants.Colors.RalmetraGreen.ToAndroid()
                    : Theme.AppTheme.Current.SubMenuLabelTextColor.ToAndroid();

            /// <summary>
            /// Used by the Android runtime to wrap an existing Java object; the view fields stay
            /// null on this path.
            /// </summary>
            public SubMenuOptionViewHolder(
                IntPtr javaReference,
                global::Android.Runtime.JniHandleOwnership transfer
            ) : base(javaReference, transfer)
            {
            }

            public SubMenuOptionViewHolder(View itemView, Font titleFont) : base(itemView)
            {
                _optionTitle = itemView.FindViewById<TextView>(Resource.Id.sub_menu_option_title);
                _isSelectedIndicator = itemView.FindViewById<ImageView>(Resource.Id.sub_menu_option_selected);

                _optionTitle.SetTypeface(titleFont, global::Android.Graphics.TypefaceStyle.Normal);

                itemView.TouchableEffect();
            }

            public void UpdateLayout(ISelectableItem option)
            {
                if (option == null)
                {
                    throw new System.ArgumentNullException(nameof(option));
                }

                _optionTitle.Text = option.Title;
                _optionTitle.SetTextColor(GetLabelColor(option.IsSelected));

                _isSelectedIndicator.SetVisibility(() => option.IsSelected);
            }
        }

        /// <summary>
        /// Holds the adapter and the row position captured at bind time, and forwards each click to
        /// the adapter's private OnItemTapped.
        /// </summary>
        private class SubMenuOptionClickListener : Object, View.IOnClickListener
        {
            private readonly SubMenuSettingsAdapter _adapter;
            private readonly int _position;

            public SubMenuOptionClickListener(SubMenuSettingsAdapter adapter, int position)
            {
                _adapter = adapter;
                _position = position;
            }
            
            public SubMenuOptionClickListener(
                global::System.IntPtr handle,
                global::Android.Runtime.JniHandleOwnership transfer
            ) : base(handle, transfer)
            {
            }

            public void OnClick(View v)
            {
                _adapter.OnItemTapped(_position);
            }
        }
    }
}
