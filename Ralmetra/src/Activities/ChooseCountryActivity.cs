/*
 * Lets the user pick one of two fixed countries from a spinner and hands the choice back to the
 * activity that started this one. OnCreate loads the layout, hooks the accept button and binds a
 * CountriesAdapter to the same _countries list, so spinner positions follow that list's order. The
 * accept handler reads the selected CountryItem, stores its Country as an int extra, sets
 * Result.Ok and finishes. Back is ignored, so accepting is the only way this screen returns a
 * result.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Helpers;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Localization;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    [Activity(Name="ralmetra.activities.ChooseCountryActivity")]
    public class ChooseCountryActivity : BaseActivity
    {
        /// <summary>
        /// Key of the result extra; the value is the Country enum cast to int, so a receiver reads
        /// it as an int and casts it back.
        /// </summary>
        public const string ExtraSelectedCountry = "selected_country";

        /// <summary>
        /// The order here sets spinner positions: Germany is position 0 and Poland is position 1.
        /// The adapter keeps this same list instance rather than a copy.
        /// </summary>
        private readonly List<CountryItem> _countries = new List<CountryItem>
            {
                new CountryItem{Name =StringResources.CountryNameNotLocalizedGermany, Country = Country.Germany},
                new CountryItem{Name =StringResources.CountryNameNotLocalizedPoland, Country = Country.Poland}
            };

        private CountriesAdapter _countriesAdapter;

        /// <summary>
        /// Each access runs FindViewById again, so these view properties work only after
        /// SetContentView in OnCreate.
        /// </summary>
        private ImageButton AcceptButton
        {
            get { return FindViewById<ImageButton>(Resource.Id.button_accept); }
        }

        private Spinner CountriesSpinner
        {
            get { return FindViewById<Spinner>(Resource.Id.spiner_countries); }
        }

        private ViewGroup TopBar
        {
            get { return FindViewById<ViewGroup>(Resource.Id.topBar); }
        }

        /// <summary>
        /// All three login switches are false for this screen; BaseActivity is what reads them.
        /// </summary>
        protected override bool TryLoginWithPlay
        {
            get { return false; }
        }

        protected override bool TryLoginWithTalvoZo
        {
            get { return false; }
        }

        protected override bool TryLoginWithBralelor
        {
            get { return false; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_choosecountry);

            // This subscription is paired with the unsubscription in OnDestroy.
            AcceptButton.Click += AcceptButton_Click;

            _countriesAdapter = new CountriesAdapter(this, _countries);
            CountriesSpinner.Adapter = _countriesAdapter;
            SetTopBarBackground(TopBar);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            AcceptButton.Click -= AcceptButton_Click;
        }

        /// <summary>
        /// Base is not called, so pressing Back does nothing and the caller gets no result from
        /// Back.
        /// </summary>
        public override void OnBackPressed()
        {
            //Nie wychodzimy wcisnieciem BACK z tego activity.
        }

        private void AcceptButton_Click(object sender, System.EventArgs e)
        {
            Intent data = new Intent();
            // SelectedItem is the CountryItem returned by the adapter's GetItem. For example, if
            // Poland is at position 1, this stores (int)Country.Poland under ExtraSelectedCountry.
            data.PutExtra(ExtraSelectedCountry, (int)(CountriesSpinner.SelectedItem as CountryItem).Country);
            SetResult(Result.Ok, data);
            Finish();
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be returned from the adapter's GetItem,
        /// which must return a Java object.
        /// </summary>
        private class CountryItem : Java.Lang.Object
        {
            public string Name { get; set; }
            public Country Country { get; set; }
        }

        /// <summary>
        /// Serves count, items and ids from the shared list, and draws each entry's Name in
        /// DroidSerif, in black.
        /// </summary>
        private class CountriesAdapter : ArrayAdapter
        {
            private readonly Context _context;

            private readonly List<CountryItem> _items;

            public CountriesAdapter(Context context, List<CountryItem> objects) : base(context,
              global::Android.Resource.Layout.SimpleSpinnerDropDownItem, objects)
            {
                _context = context;
                _items = objects;
            }

            public override int Count
            {
                get { return _items.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return _items[position];
            }

            public override long GetItemId(int position)
            {
                // An item's id is simply its position in the list.
                return position;
            }

            private Typeface DefaultFont
            {
                // Fetched from TypefaceManager on every view that is built.
                get { return TypefaceManager.Get("DroidSerif.ttf"); }
            }

            /// <summary>
            /// Builds the closed-spinner view from SimpleSpinnerItem on every call without using
            /// convertView, and shows the item's Name.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = (_context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater).Inflate(
                  global::Android.Resource.Layout.SimpleSpinnerItem, parent, false);
                (view as TextView).Text = _items[position].Name;
                (view as TextView).SetTypeface(DefaultFont, TypefaceStyle.Normal);
                (view as TextView).SetTextColor(global::Android.Graphics.Color.Black);
                return view;
            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                // Same as GetView, but uses the drop-down row layout for the open list.
                View view = (_context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater).Inflate(
                  global::Android.Resource.Layout.SimpleSpinnerDropDownItem, parent, false);
                (view as TextView).Text = _items[position].Name;
                (view as TextView).SetTypeface(DefaultFont, TypefaceStyle.Normal);
                (view as TextView).SetTextColor(global::Android.Graphics.Color.Black);
                return view;
            }
        }
    }
}
