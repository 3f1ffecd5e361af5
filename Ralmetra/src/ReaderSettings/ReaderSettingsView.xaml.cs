/*
 * Reader-settings popup that restyles itself to the reader's viewer mode and sizes itself for the
 * screen. On appearing it subscribes to mode changes in the view model's Settings, applies the
 * small-iPhone and landscape sizing, and then notifies the base page and the view model.
 * Disappearing drops that subscription before notifying the view model. Each mode change swaps a
 * fixed set of named resources to day, night or sepia variants and passes the mode on to the
 * settings list view. BindingContext must be an IReaderSettingsViewModel before the page appears,
 * because both lifecycle overrides dereference ViewModel without a null check.
 */
using Ralmetra.Controls.Behavior.BasedOnOrientation;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Microsoft.Maui.Devices;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Ralmetra.Constants;
using Ralmetra.Controls.Behavior;
using Ralmetra.Controls.Effects;
using Ralmetra.Mobile.UI;
using Math = System.Math;
using Colors = Ralmetra.Constants.Colors;
using Ralmetra.Controls;
using Ralmetra.Mobile.IoC;
using Microsoft.Maui.Graphics;
using Ralmetra.Theme;
using Mopups.Animations;
using Optional;

namespace Ralmetra.ReaderSettings;

public partial class ReaderSettingsView : RalmetraPopupPage, IDisposable
{
    /// <summary>
    /// Null when BindingContext is any other type, in which case OnAppearing and OnDisappearing
    /// throw NullReferenceException.
    /// </summary>
    private IReaderSettingsViewModel? ViewModel => BindingContext as IReaderSettingsViewModel;

    /// <summary>
    /// Holds at most one subscription, and assigning a new one disposes the one it replaces.
    /// </summary>
    private readonly System.Reactive.Disposables.SerialDisposable _subscription = new();

    public ReaderSettingsView()
    {
        this.LogDebug("ctor() started");
        // Times only InitializeComponent, for the debug log.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        InitializeComponent();
        sw.Stop();
        this.LogDebug($"ctor() InitializeComponent finished in {sw.ElapsedMilliseconds} ms");
    }

    protected override void OnAppearing()
    {
        this.LogDebug("OnAppearing");
        // SerialDisposable disposes any earlier subscription when it is replaced, so appearing
        // again never stacks handlers. The current value is pushed first, so the popup takes the
        // mode it opens in, and later mode changes restyle it. The mode is re-read from Settings
        // rather than taken from the change event.
        _subscription.Disposable = ViewModel!.Settings
            .ObserveForChange(x => x.Mode, pushNow: true)
            .Select(_ => ViewModel.Settings.Mode)
            .Subscribe(OnReaderModeUpdated);
        if (OperatingSystem.IsIOS())
        {
            // Pixel width divided by density gives device-independent width; for example, 640 px
            // at density 2 gives 320, which equals IphoneSe1Width and so counts as small.
            var isSmallIos = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density <= IphoneSe1Width;
            if (isSmallIos)
            {
                CalculateDialogSizeForSe1();
            }
        }
        
        // Runs on every platform and on every appearing, so the landscape height follows the
        // current screen width.
        CalculateDialogLandscapeHeight();
        
        // The base page and then the view model are notified only after the subscription and
        // sizing are in place.
        base.OnAppearing();
        ViewModel!.OnAppearing();
    }

    private void OnReaderModeUpdated(ViewerMode mode)
    {
        // Every branch reassigns the same ten resource keys, so switching modes leaves no entry
        // from the previous mode behind.
        switch (mode)
        {
            case ViewerMode.DayMode:
                Resources["SectionValueColor"] = LightColors.ViewerLabelTextColor;
                Resources["SegmentBorderColor"] = LightColors.ViewerMenuBoxColor;
                Resources["PopupStyle"] = Resources["DayPopupStyle"];
                Resources["SectionLabelStyle"] = Resources["DaySectionLabelStyle"];
                Resources["SegmentLabelStyle"] = Resources["DaySegmentLabelStyle"];
                Resources["SliderStyle"] = Resources["DaySliderStyle"];
                Resources["BoxViewStyle"] = Resources["DayBoxViewStyle"];
                Resources["ImageExpandStyle"] = Resources["DayImageExpandStyle"];
                Resources["MenuImageButtonStyle"] = Resources["DayMenuImageButtonStyle"];
                Resources["TintedImageStyle"] = Resources["DayTintedImageStyle"];
                break;
            case ViewerMode.NightMode:
                Resources["SectionValueColor"] = DarkColors.ViewerLabelTextColor;
                Resources["SegmentBorderColor"] = DarkColors.ViewerMenuBoxColor;
                Resources["PopupStyle"] = Resources["NightPopupStyle"];
                Resources["SectionLabelStyle"] = Resources["NightSectionLabelStyle"];
                Resources["SegmentLabelStyle"] = Resources["NightSegmentLabelStyle"];
                Resources["SliderStyle"] = Resources["NightSliderStyle"];
                Resources["BoxViewStyle"] = Resources["NightBoxViewStyle"];
                Resources["ImageExpandStyle"] = Resources["NightImageExpandStyle"];
                Resources["MenuImageButtonStyle"] = Resources["NightMenuImageButtonStyle"];
                Resources["TintedImageStyle"] = Resources["NightTintedImageStyle"];
                break;
            case ViewerMode.SepiaMode:
                Resources["SectionValueColor"] = Colors.RalmetraLightGray;
                Resources["SegmentBorderColor"] = Colors.SepiaModeBorderColor;
                Resources["PopupStyle"] = Resources["SepiaPopupStyle"];
                Resources["SectionLabelStyle"] = Resources["SepiaSectionLabelStyle"];
                Resources["SegmentLabelStyle"] = Resources["SepiaSegmentLabelStyle"];
                Resources["SliderStyle"] = Resources["SepiaSliderStyle"];
                Resources["BoxViewStyle"] = Resources["SepiaBoxViewStyle"];
                Resources["ImageExpandStyle"] = Resources["SepiaImageExpandStyle"];
                Resources["MenuImageButtonStyle"] = Resources["SepiaMenuImageButtonStyle"];
                Resources["TintedImageStyle"] = Resources["SepiaTintedImageStyle"];
                break;
            // Modes not listed above fall back to the day styles, but the segment border here
            // takes the dark colour.
            default:
                Resources["SectionValueColor"] = LightColors.ViewerLabelTextColor;
                Resources["SegmentBorderColor"] = DarkColors.ViewerMenuBoxColor;
                Resources["PopupStyle"] = Resources["DayPopupStyle"];
                Resources["SectionLabelStyle"] = Resources["DaySectionLabelStyle"];
                Resources["SegmentLabelStyle"] = Resources["DaySegmentLabelStyle"];
                Resources["SliderStyle"] = Resources["DaySliderStyle"];
                Resources["BoxViewStyle"] = Resources["DayBoxViewStyle"];
                Resources["ImageExpandStyle"] = Resources["DayImageExpandStyle"];
                Resources["MenuImageButtonStyle"] = Resources["DayMenuImageButtonStyle"];
                Resources["TintedImageStyle"] = Resources["DayTintedImageStyle"];
                break;
        }

        // Night mode gets a dark gray backdrop, and every other mode gets semi-transparent black.
        var backgroundColor = mode == ViewerMode.NightMode ? Colors.RalmetraDarkGray70 : Colors.Black30Transparent;
        // On iOS the first mode applied sets the fade animation's target colour while that target
        // is still null. After that, the page background is set directly.
        if (OperatingSystem.IsIOS() && !PopupFadeAnimation.TargetBackgroundColor.SomeNotNull().HasValue)
        {
            // change on iOS for background color animation  (animation class must have HasBackgroundAnimation = true)
            PopupFadeAnimation.TargetBackgroundColor = backgroundColor;
        }
        else
        {
            BackgroundColor = backgroundColor;
        }
        // The list view restyles its own resources for the same mode.
        SettingsListView.UpdateResources(mode);
    }

    protected override void OnDisappearing()
    {
        this.LogDebug("OnDisappearing");
        // Swapping in Empty disposes the mode subscription, so nothing restyles while the popup is
        // hidden, and the next OnAppearing subscribes again.
        _subscription.Disposable = System.Reactive.Disposables.Disposable.Empty;
        ViewModel!.OnDisappearing();
        base.OnDisappearing();
    }

    protected override bool OnBackgroundClicked()
    {
        this.LogDebug("OnBackgroundClicked");
        // In Mopups, returning false keeps the popup open when its background is tapped.
        return false;
    }

    /// <summary>
    /// Upper bound on the dialog height in landscape.
    /// </summary>
    private const int DialogMaximumHeight = 505;
    private const int IphoneSe1Width = 320;

    /// <summary>
    /// Used only on iOS screens no wider than IphoneSe1Width, as the dialog width and the portrait
    /// height.
    /// </summary>
    private static readonly Size IphoneSe1DialogSize = new Size(296, 478);

    public void Dispose()
    {
        // Clears behaviors on the page and its named children and detaches binding contexts before
        // disposing the list view and tearing down the page.
        Behaviors.Clear();
        SettingsView.Behaviors.Clear();
        MainSettings.Behaviors.Clear();
        MainReaderSettingsView.BindingContext = null;
        SubSettings.Behaviors.Clear();
        SettingsListView.Dispose();
        SettingsListView.BindingContext = null;
        this.TearDown();
    }


    private void CalculateDialogLandscapeHeight()
    {
        // In landscape the screen width limits the dialog height. On iOS it subtracts the top
        // margin plus twice the bottom margin, and elsewhere twice the top margin; for example,
        // width 400 with an iOS margin of top 20 and bottom 10 gives 400 - (30 + 10) = 360.
        var dialogMaxWidth = LayoutInfo.Instance.ScreenWidth;
        dialogMaxWidth -= OperatingSystem.IsIOS()
            ? SettingsView.Margin.VerticalThickness + SettingsView.Margin.Bottom
            : 2 * SettingsView.Margin.Top;

        // Capped at 505, so the example's 360 is kept, while a result of 700 would become 505.
        HeightBehaviorView.OnLandscapeValue = Math.Min(dialogMaxWidth, DialogMaximumHeight);
    }

    private void CalculateDialogSizeForSe1()
    {
        // Overrides the width and the portrait height only; the landscape height still comes from
        // CalculateDialogLandscapeHeight.
        SettingsView.WidthRequest = IphoneSe1DialogSize.Width;
        HeightBehaviorView.OnPortraitValue = IphoneSe1DialogSize.Height;
    }
}
