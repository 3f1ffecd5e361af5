/*
 * Builds the sub-menu panel of the player settings: a title, a back button and a list of
 * selectable options drawn by SubMenuSettingsAdapter. Every constructor runs Init, which inflates
 * the layout, looks up the three views, wires the back button to BackButtonClickedStream and
 * attaches the adapter to the RecyclerView. Callers then set the title and the options. Option
 * taps surface through SelectedOptionChangedStream, which is the adapter's own stream.
 * UpdateAppTheme re-colors the header and rebinds all rows so that they read the current theme.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms.Platform.Android;
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Player.Settings
{
    public class SubMenuSettingsComponent : RelativeLayout
    {
        /// <summary>
        /// Views are held as Option because FindViewById may return null; SomeNotNull turns null
        /// into None, and each use goes through MatchSome, so a missing view is skipped.
        /// </summary>
        private Option<TextView> _title;
        private Option<DroidImageButton> _backButton;
        private Option<RecyclerView> _recycler;

        private readonly ISubject<Unit> _backButtonClickedStream = new Subject<Unit>();

        private SubMenuSettingsAdapter _adapter;
        private RecyclerView.LayoutManager _layoutManager;

        /// <summary>
        /// The Android runtime uses this constructor to wrap an existing Java object, and it runs
        /// Init as well.
        /// </summary>
        protected SubMenuSettingsComponent(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }

        public SubMenuSettingsComponent(Context context) : base(context)
        {
            Init();
        }

        public SubMenuSettingsComponent(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SubMenuSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
            Init();
        }

        public SubMenuSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }
        
        public void UpdateAppTheme() {
            UpdateAppThemeColors();
            // NotifyDataSetChanged rebinds every row, and each bind reads the current theme for
            // its label color.
            _adapter.NotifyDataSetChanged();
        }

         private void UpdateAppThemeColors()
         {
             _title.MatchSome(title =>
             {
                 title.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());
             });
             
             _backButton.MatchSome(backButton =>
             {
                 backButton.TintColor = AppTheme.Current.ImageButtonTintColor.ToFormsColor();
             });
         }

      private void Init() {
            // Passing this as root attaches the inflated children to this component, so the
            // FindViewById calls below can find them.
            Inflate(Context, Resource.Layout.player_settings_sub_menu, this);

            var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
            
            _title = FindViewById<TextView>(Resource.Id.sub_menu_title).SomeNotNull();
            _title.MatchSome(title =>
            {
                title.SetTypeface(typefaceManager.MontserratSemiBold, global::Android.Graphics.TypefaceStyle.Bold);
            });
            
            _backButton = FindViewById<DroidImageButton>(Resource.Id.player_bottom_menu_submenu_back_button).SomeNotNull();
            _backButton.MatchSome(backButton =>
            {
                backButton.Click += (sender, args) =>
                {
                    // Each click pushes Unit.Default, so subscribers learn only that the button
                    // was pressed.
                    _backButtonClickedStream.OnNext(Unit.Default);
                };
            });


            // The adapter is created even when the RecyclerView is missing, so
            // SelectedOptionChangedStream and SetMenuOptions still work without a list.
            _layoutManager = new LinearLayoutManager(Context);
            _adapter = new SubMenuSettingsAdapter(Context);
            
            _recycler = FindViewById<RecyclerView>(Resource.Id.sub_menu_recycler).SomeNotNull();
            _recycler.MatchSome(recycler =>
            {
                // HasFixedSize tells RecyclerView that item changes do not alter its own size, so
                // it can skip re-measuring on updates.
                recycler.HasFixedSize = true;
                recycler.OverScrollMode = OverScrollMode.Never;
                recycler.SetLayoutManager(_layoutManager);
                recycler.SetAdapter(_adapter);
            });

             // Theme colors are applied once here; a later theme change needs UpdateAppTheme.
             UpdateAppThemeColors();
        }

        public void SetMenuTitle(string title)
        {
            _title.MatchSome(t =>
            {
                t.Text = title;
            });
        }
        
        public IObservable<Unit> BackButtonClickedStream => _backButtonClickedStream.AsObservable();
        public IObservable<ISelectableItem> SelectedOptionChangedStream => _adapter.SelectedItemChangedStream;
        
        public void SetMenuOptions(IEnumerable<ISelectableItem> options)
        {
            if (options == null)
            {
                throw new System.ArgumentNullException(nameof(options));
            }
            
            // Items are replaced and NotifyDataSetChanged is called, so rows that are already drawn
            // are redrawn here.
            _adapter.SetItems(options);
            _adapter.NotifyDataSetChanged();

            _recycler.MatchSome(recycler =>
            {
                // Scrolls so the selected option is in view; SelectedIndex is 0 when nothing is
                // selected, so the list then starts at the top.
                recycler.ScrollToPosition(_adapter.SelectedIndex);
            });
        }
    }
}
