/*
 * Hosts the Search element in an AndroidX SearchView and keeps the two texts in step.
 * OnElementChanged builds and configures the native view, and UpdateText pushes the element's Text
 * into the query. The query-text listener writes typed text back through SetValueFromRenderer.
 * CreateNativeControl caches four inner views as options, and UpdateTheme tints them from
 * AppTheme.Current, once at attach and again whenever the app theme stream reports a new value.
 * That subscription lives in a SerialDisposable that Dispose releases once, and submitting a query
 * only hides the soft keyboard.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content.Resources;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Widget;
using FFImageLoading.Extensions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Controls;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Renderers;
using Ralmetra.Theme;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Xamarin.Forms.Platform.Android;
using OptionExtensions = Optional.OptionExtensions;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using ViewExtensions = Xamarin.Forms.Platform.Android.ViewExtensions;
using Microsoft.Maui.Controls;


namespace Ralmetra.Droid.Renderers
{
    using Search = Ralmetra.Controls.Search;

    /// <summary>
    /// Registers itself as the SearchView's query listener, so the same instance both renders the
    /// element and receives typed and submitted text.
    /// </summary>
    public class SearchRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<Search, SearchView>, SearchView.IOnQueryTextListener
    {
        private bool _isDisposed;

        private SearchView _searchView;

        /// <summary>
        /// The four inner views below are wrapped with SomeNotNull because each is looked up by a
        /// fixed numeric id and may be absent. Later uses go through MatchSome or FlatMap, which
        /// skip an empty option. All four are reassigned on each CreateNativeControl call.
        /// </summary>
        private Option<global::Android.Views.View> _searchPlate;

        private Option<AppCompatImageView> _searchButton;

        private Option<AppCompatImageView> _closeButton;

        private Option<AutoCompleteTextView> _autoCompleteTv;

        /// <inheritdoc />
        protected override SearchView CreateNativeControl()
        {
            var view = new SearchView(Context);

            _searchPlate = view.FindViewById(2131231322).SomeNotNull();
            _searchButton = view.FindViewById<AppCompatImageView>(2131231321).SomeNotNull();
            _searchButton.MatchSome(button =>
            {
                button.SetImageResource(2131165392);
                var iconMargins = (global::Android.Views.ViewGroup.MarginLayoutParams)button.LayoutParameters;
                // Only the right margin is replaced, with 32 in the layout's pixel units; the
                // other three margins are read back and kept.
                iconMargins.SetMargins(iconMargins.LeftMargin, iconMargins.TopMargin, 32, iconMargins.BottomMargin);
            });
            _closeButton = view.FindViewById<AppCompatImageView>(2131231318).SomeNotNull();
            _closeButton.MatchSome(closeButton =>
            {
                closeButton.SetImageResource(2131165378);
                // Padding is computed after the new image is set, because it is derived from that
                // drawable's intrinsic width.
                UpdateCloseButtonPadding(closeButton);
            });
            _autoCompleteTv = view.FindViewById<AutoCompleteTextView>(2131231323).SomeNotNull();
            _autoCompleteTv.MatchSome(autoCompleteTv =>
            {
                autoCompleteTv.Typeface = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, NativeFonts.Roboto);
                // Clears the left and bottom padding and keeps top and right; the typeface is
                // loaded from the app's assets by the NativeFonts.Roboto path.
                autoCompleteTv.SetPadding(0, autoCompleteTv.PaddingTop, autoCompleteTv.PaddingRight, 0);
            });

            return view;
        }

        /// <Docs>To be added.</Docs>
        /// <para tool="javadoc-to-mdoc">Execute the Dispose sequence and release reference to bridge. See Remarks.</para>
        /// <format type="text/html">[Android Documentation]</format>
        /// <since version="Xamarin.Android 1.0.61" />
        /// <remarks>
        /// <para tool="javadoc-to-mdoc">Dispose the bridge.</para>
        ///         <para>
        ///           In Xamarin Forms, all platform elements (<c>Android.Widget.Button</c> in this case) have a 
        ///           1:1 relationship with a Xamarin Forms element (<see cref="T:Xamarin.Forms.Button" />).
        ///           The <c>Dispose(bool)</c> method is called when a Xamarin Forms element is disposed,
        ///           and this needs to cascade to any child <c>Android.Views.View</c> elements.In custom renderer derived from
        ///           <see cref="T:Xamarin.Forms.Platform.Android.ViewRenderer`1" />, you should override
        ///         
        ///           <c>Dispose(true)</c>, and call Dispose on any held references at that time.
        ///           You should also set all references to null.
        ///         </para>
        ///         <para>
        ///           The overridden <c>Dispose(Boolean)</c> should also include this call to its base, to
        ///           ensure that lifecycle operations are properly forwarded.
        ///         </para>
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            // The flag makes the subscription disposal happen at most once even if Dispose(true)
            // is called again; base.Dispose runs on every call either way.
            if (!_isDisposed && disposing)
            {
                _isDisposed = true;

                _themeChangedSubscription.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override void OnElementChanged(ElementChangedEventArgs<Search> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            // A fresh SearchView is built for every new element. It is forced expanded (not
            // iconified) and then unfocused, so the field shows without starting with focus.
            _searchView = CreateNativeControl();
            _searchView.SetIconifiedByDefault(false);
            _searchView.Iconified = false;
            _searchView.ClearFocus();

            // The native control is set before the listener and the first updates, because
            // UpdateText reads and writes Control.
            SetNativeControl(_searchView);

            _searchView.SetOnQueryTextListener(this);

            // The initial text and theme are applied directly here; the subscription below drops
            // its seeded value so this first UpdateTheme is not repeated.
            UpdateText();
            UpdateTheme();

            Control.SomeNotNull().MatchSome(control =>
            {
                // The stream is seeded with the current UserAppTheme, repeats are dropped, and
                // Skip(1) removes the seed, so UpdateTheme runs only on a real change. With Dark
                // current, an incoming Dark is dropped and an incoming Light triggers one update.
                // Assigning to the SerialDisposable disposes any previous subscription.
                _themeChangedSubscription.Disposable = EventsHub.EventsStream<Microsoft.Maui.ApplicationModel.AppTheme>()
                    .StartWith(Application.Current.UserAppTheme)
                    .DistinctUntilChanged()
                    .Skip(1)
                    .ObserveOnUI()
                    .Subscribe(_ =>
                    {
                        UpdateTheme();
                    });
            });
        }

        /// <inheritdoc />
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }

            var propertyName = e.PropertyName;

            if (propertyName == nameof(Search.Text))
            {
                UpdateText();
            }
        }

        private void UpdateTheme()
        {
            global::Android.Views.View searchPlate = _searchView.FindViewById(2131231322);
            // The plate's background is tinted with SrcIn, which keeps the drawable's shape and
            // alpha but replaces its colour with the theme tint; a plate with no background is
            // skipped.
            var findDrawable = _searchPlate.FlatMap(view => view.Background.SomeNotNull());
            findDrawable.MatchSome(background =>
              {
                  background.SetColorFilter(AppTheme.Current.ImageButtonTintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
              });
            _searchButton.MatchSome(button => button.SetColorFilter(AppTheme.Current.ImageButtonTintColor.ToAndroid()));
            _closeButton.MatchSome(button => button.SetColorFilter(AppTheme.Current.ImageButtonTintColor.ToAndroid()));
            // The query text takes the theme's primary label colour, while the plate and both
            // buttons share the image-button tint.
            _autoCompleteTv.MatchSome(autoCompleteTv => autoCompleteTv.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()));
        }

        private static void UpdateCloseButtonPadding(ImageView closeButton)
        {
            closeButton.Drawable.SomeNotNull().MatchSome(drawable =>
            {
                // Only drawables narrower than 48 get extra horizontal padding, with half the gap
                // added on each side after DpToPixels conversion. A width of 24 yields 12 per
                // side, and 25 yields 11 because of integer division. A zero width, or one of 48
                // or more, is left unpadded.
                if (drawable.IntrinsicWidth > 0 && drawable.IntrinsicWidth < 48)
                {
                    var padding = ((48 - drawable.IntrinsicWidth) / 2).DpToPixels();
                    closeButton.SetPadding(closeButton.PaddingLeft + padding, closeButton.PaddingTop, closeButton.PaddingRight + padding, closeButton.PaddingBottom);
                }
            });
        }

        private void UpdateText()
        {
            // Returning early when the query already matches Text breaks the loop in which
            // SetQuery fires OnQueryTextChange, which writes Text back to the element and leads
            // here again.
            if (Control.Query == Element.Text)
            {
                return;
            }

            // The false argument sets the text without submitting it, so OnQueryTextSubmit is not
            // triggered.
            Control.SetQuery(Element.Text, false);
        }

        /// <inheritdoc />
        public bool OnQueryTextChange(string newText)
        {
            ((IElementController)Element).SetValueFromRenderer(Search.TextProperty, newText);

            // Each native text change is written to the element's Text through
            // SetValueFromRenderer just above; returning true tells the SearchView the change was
            // handled.
            return true;
        }

        /// <inheritdoc />
        public bool OnQueryTextSubmit(string query)
        {
            // Submitting only hides the keyboard; returning true marks the submit as handled, so
            // the SearchView does not run its own default action.
            HideKeyboard();

            return true;
        }

        private void HideKeyboard()
        {
            // Resolves the input method service as an option; a null Context or a null service
            // lookup leaves it empty, and the cast is never reached.
            var imm = Context.SomeNotNull()
                .FlatMap(context => context.GetSystemService("input_method").SomeNotNull()
                    .Map(m => (InputMethodManager)m));

            // The two-argument hide call is lifted into an option and applied, through Apply,
            // first to the manager and then to the control's window token.
            ActionExtensions.ToFunc<InputMethodManager, global::Android.OS.IBinder>(
                (manager, binder) =>
                {
                    manager.HideSoftInputFromWindow(binder, HideSoftInputFlags.None);
                })
                .Some()
                .Apply(imm)
                .Apply(Control.SomeNotNull().Map(c => c.WindowToken));
        }

        /// <summary>
        /// Created with the instance, so Dispose can release it even if no element was ever
        /// attached.
        /// </summary>
        private readonly SerialDisposable _themeChangedSubscription = new SerialDisposable();
    }
}
