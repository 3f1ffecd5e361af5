/*
 * Binds a cross-platform Search control to an AndroidX SearchView, keeping the query text in step
 * in both directions and restyling the view's inner parts. CreatePlatformView builds an expanded
 * view, caches its plate, icons and text field as options, and sets their icons, margins, padding
 * and font. ConnectHandler then hooks the query events, pushes the current text, applies theme
 * colours and subscribes to later theme changes. Native edits flow back through
 * SetValueFromRenderer, while mapped Text changes reach the native view only when they differ from
 * its query, so a round trip stops after one step. DisconnectHandler sets a flag that blocks
 * further text pushes and ends the theme subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Theme;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Button = Google.Android.Material.Button.MaterialButton;
using Color = Microsoft.Maui.Graphics.Color;
using Font = Microsoft.Maui.Font;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Timer = System.Timers.Timer;

namespace Ralmetra.Droid.MauiHandlers;

using Search = Ralmetra.Controls.Search;

public class SearchHandler : ViewHandler<Search, SearchView>
{
    /// <summary>
    /// Splits the padding a small close icon needs evenly between its left and right sides.
    /// </summary>
    const double MidPointDivider = 2.0;
    
    public SearchHandler() : base(PropertyMapper)
    {
    }

    /// <summary>
    /// The mapper is built with no parent, so Text is the only property this handler maps.
    /// </summary>
    static readonly IPropertyMapper<Search, SearchHandler> PropertyMapper = new PropertyMapper<Search, SearchHandler>
    {
        [nameof(Search.Text)] = UpdateText
    };

    static void UpdateText(SearchHandler handler, Search searchControl)
    {
        handler.UpdateText();
    }

    /// <summary>
    /// Returns once disconnected, so a late Text change never writes into a detached view.
    /// </summary>
    void UpdateText()
    {
        if (_disconnected)
        {
            return;
        }
        
        // The lambda is lifted into an option and applied first to the virtual control and then to
        // the cached SearchView, so it runs only with both values.
        Option.Some<Func<Search, SearchView, Unit>>(ActionExtensions.ToFunc<Search, SearchView>((mauiControl, nativeControl) =>
            {
                if (mauiControl.Text == nativeControl.Query)
                {
                    return;
                }

                // Passing false sets the text without submitting it, so QueryTextSubmit does not
                // fire and the keyboard stays open.
                nativeControl.SetQuery(mauiControl.Text, false);
            }))
            .Apply(this.VirtualControl<Search, SearchView>())
            .Apply(_searchView);
    }

    /// <summary>
    /// Holds the single theme subscription, which DisconnectHandler disposes.
    /// </summary>
    private readonly SerialDisposable _themeChangedSubscription = new SerialDisposable();

    private IAppThemeProvider _appThemeProvider;

    /// <summary>
    /// Child views are kept as options, so any view that FindViewById cannot find simply skips its
    /// styling in CreatePlatformView and UpdateTheme.
    /// </summary>
    Option<SearchView> _searchView;
    Option<View> _searchPlate;
    Option<AppCompatImageView> _searchButton;
    Option<AppCompatImageView> _closeButton;
    Option<AutoCompleteTextView> _autoCompleteTv;
    private bool _disconnected = false;

    protected override SearchView CreatePlatformView()
    {
        var searchView = new SearchView(Context);
        // Turning off iconified mode keeps the text field expanded instead of collapsed to an
        // icon; ClearFocus stops it taking focus on creation, and the maximum width lets it
        // stretch across the space it is given.
        searchView.SetIconifiedByDefault(false);
        searchView.Iconified = false;
        searchView.ClearFocus();
        searchView.MaxWidth = int.MaxValue;
        // Resolved here because ConnectHandler, which runs after creation, reads its CurrentTheme.
        _appThemeProvider = IoCContainer.Instance.Resolve<IAppThemeProvider>();

        _searchPlate = ((View)searchView).FindViewById(Resource.Id.search_plate).SomeNotNull();

        _searchButton = ((View)searchView).FindViewById<AppCompatImageView>(Resource.Id.search_mag_icon).SomeNotNull();
        _searchButton.MatchSome(button =>
        {
            button.SetImageResource(Resource.Drawable.ic_search);
            // SetMargins takes pixels, so the right margin becomes 32 pixels while the other three
            // margins are kept.
            var marParamsOption = ((ViewGroup.MarginLayoutParams)((View)button).LayoutParameters).SomeNotNull();
            marParamsOption.MatchSome(marParams =>
            {
                marParams.SetMargins(marParams.LeftMargin, marParams.TopMargin,
                    32, marParams.BottomMargin);
            });
        });

        _closeButton = ((View)searchView).FindViewById<AppCompatImageView>(Resource.Id.search_close_btn).SomeNotNull();
        _closeButton.MatchSome(closeButton =>
        {
            closeButton.SetImageResource(Resource.Drawable.ic_close_small);
            // Runs after the new image is set, because the padding is derived from that drawable's
            // intrinsic width.
            UpdateCloseButtonPadding(closeButton);
        });

        _autoCompleteTv = ((View)searchView)
            .FindViewById<AutoCompleteTextView>(Resource.Id.search_src_text)
            .SomeNotNull();
        _autoCompleteTv.MatchSome(autoCompleteTv =>
        {
            autoCompleteTv.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, NativeFonts.Roboto);
            // Zeroes the left and bottom padding and keeps the top and right padding.
            autoCompleteTv.SetPadding(0, autoCompleteTv.PaddingTop, autoCompleteTv.PaddingRight, 0);
        });

        return searchView;
    }

    /// <summary>
    /// Pads an icon narrower than 48 out towards that width; for example, an intrinsic width of 24
    /// gives (48 − 24) / 2 = 12, converted with DpToPixels and added to both the left and right
    /// padding. A width of 0 or of 48 and above leaves the padding unchanged.
    /// </summary>
    static void UpdateCloseButtonPadding(ImageView closeButton)
    {
        var drawable = closeButton.Drawable.SomeNotNull();
        
        drawable.MatchSome(drawable =>
        {
            if (drawable.IntrinsicWidth > 0 && drawable.IntrinsicWidth < 48)
            {
                int padding = closeButton.Context.DpToPixels((48 - drawable.IntrinsicWidth) / MidPointDivider);
                closeButton.SetPadding(closeButton.PaddingLeft + padding,
                    closeButton.PaddingTop, 
                    closeButton.PaddingRight + padding,
                    closeButton.PaddingBottom);           
            }
        });
    }

    protected override void ConnectHandler(SearchView platformView)
    {
        base.ConnectHandler(platformView);

        // Cached for UpdateText and HideKeyboard, which both need the platform view.
        _searchView = platformView.SomeNotNull();

        platformView.QueryTextChange += OnQueryTextChange;
        platformView.QueryTextSubmit += OnQueryTextSubmit;

        // Called after the event hooks are attached, so the native view starts with the control's
        // current text.
        this.UpdateText();

        UpdateTheme();

        // StartWith seeds the current theme, DistinctUntilChanged drops repeats, and Skip(1)
        // discards that seed, so only a real change calls UpdateTheme. For example, with Light
        // current, the events Light then Dark trigger one update, for Dark.
        _themeChangedSubscription.Disposable = EventsHub.EventsStream<Microsoft.Maui.ApplicationModel.AppTheme>()
            .StartWith(_appThemeProvider.CurrentTheme)
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOnUI()
            .Subscribe(_ => UpdateTheme());
    }

    protected override void DisconnectHandler(SearchView platformView)
    {
        // Set before disposing, so UpdateText stops pushing as soon as teardown begins.
        _disconnected = true;
        _themeChangedSubscription.Dispose();       
        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// Reads colours from AppTheme.Current on each call, so it can be repeated after a theme
    /// change. The SrcIn filter recolours the plate background in the tint colour while keeping its
    /// alpha shape.
    /// </summary>
    void UpdateTheme()
    {
        var backgroundOption = _searchPlate.FlatMap(view => view.Background.SomeNotNull());
        backgroundOption.MatchSome(background =>
        {
            background.SetColorFilter(AppTheme.Current.ImageButtonTintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
        });
        
        _searchButton.MatchSome(button => { button.SetColorFilter(AppTheme.Current.ImageButtonTintColor.ToAndroid()); });
        _closeButton.MatchSome(button => { button.SetColorFilter(AppTheme.Current.ImageButtonTintColor.ToAndroid()); });
        _autoCompleteTv.MatchSome(autoCompleteTv =>
        {
            autoCompleteTv.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid());
        });
    }

    /// <summary>
    /// Writes the native text into the control's Text, which triggers UpdateText; there the texts
    /// are already equal, so the query is not set again.
    /// </summary>
    void OnQueryTextChange(object sender, SearchView.QueryTextChangeEventArgs eventArgs)
    {
        var element = this.VirtualControl<Search, SearchView>();
        element.Map(c => (Microsoft.Maui.Controls.IElementController)c)
            .MatchSome(elementController =>
            {
                elementController.SetValueFromRenderer(Search.TextProperty, eventArgs.NewText);
            });
    }

    /// <summary>
    /// Submitting only hides the keyboard and sends nothing to the control.
    /// </summary>
    void OnQueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs eventArgs)
    {
        HideKeyboard();
    }

    /// <summary>
    /// Needs both the input method service and the cached view's window token, and does nothing if
    /// either is missing.
    /// </summary>
    void HideKeyboard()
    {
        var manager = Context.SomeNotNull()
            .FlatMap(context => context.GetSystemService(Context.InputMethodService).SomeNotNull()
                .Map(m => (InputMethodManager)m));

        Option.Some<Func<InputMethodManager, IBinder, Unit>>(ActionExtensions.ToFunc<InputMethodManager, IBinder>((manager, binder) =>
                {
                    manager.HideSoftInputFromWindow(binder, 0);
                }))
            .Apply(manager)
            .Apply(
                this._searchView
                    .Map(c => c.WindowToken));
    }
}
