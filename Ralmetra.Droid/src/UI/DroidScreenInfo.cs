/*
 * Reports Android screen geometry, system bar sizes, cutout padding, brightness and screen-off
 * timeout through one lazily created shared instance that reads the application context. Density
 * and the two navigation bar flags are read once in the constructor, while every other property is
 * computed afresh on each read. Once OnApplyWindowInsets has stored window insets, most bar and
 * padding getters take their values from those insets. Until then, or after null insets clear
 * them, they fall back to framework dimension resources and to comparing real with client display
 * size. Some results are in raw pixels and others are divided by PixelRatio into dp, so callers
 * must check each property's unit.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.UI;
using Optional;
using Optional.Unsafe;
using Xamarin.Essentials;
using Microsoft.Maui;
using Size = Microsoft.Maui.Graphics.Size;

namespace Ralmetra.Droid.UI
{
    using Settings = global::Android.Provider.Settings;
    public class DroidScreenInfo : IDroidScreenInfo
    {
        #region Public properties

        /// <summary>
        /// Created on first read by the Lazy field, so the application context must already exist
        /// when this is first touched.
        /// </summary>
        public static IDroidScreenInfo Instance => LazyInstance.Value;

        public double PixelRatio { get; }
        /// <summary>
        /// Raw pixels, not dp; StatusBarHeightDp gives the dp form.
        /// </summary>
        public double StatusBarHeight => GetStatusBarHeight(_context);
        public Option<double> Brightness { set => SetBrightness(value); }

        /// <summary>
        /// Guards the division when density reads as zero. Example: a 63 px bar at density 2.625
        /// gives 24 dp, and the cast truncates any fraction.
        /// </summary>
        public int StatusBarHeightDp =>
            Math.Abs(PixelRatio) < Tolerance
                ? DefaultStatusBarHeightDp
                : (int) (StatusBarHeight / PixelRatio);

        /// <summary>
        /// Like the landscape and side-bar getters below, this returns raw pixels, while
        /// CurrentBottomNavigationBarHeight and the paddings return dp.
        /// </summary>
        public double PortraitBottomNavigationBarHeight => GetPortraitBottomNavigationBarHeight(_context);
        public double LandscapeBottomNavigationBarHeight => GetLandscapeBottomNavigationBarHeight(_context);
        public double CurrentBottomNavigationBarHeight => GetCurrentBottomNavigationBarHeight();
        public double SideNavigationBarWidth => GetSideNavigationBarWidth(_context);
        public double LeftPadding => GetLeftPadding();
        public double RightPadding => GetRightPadding();
        public bool HasNavigationBar { get; }
        public bool IsNavigationBarOnBottom => GetIsNavigationBarOnBottom(_context);
        public bool IsNavigationBarOnLeft => GetIsNavigationBarOnLeft();
        public bool HasMovingNavigationBar { get; }
        public bool HasFullscreenSupport => true;
        public Size Size => GetDisplaySize();
        public Size ScaledSize => GetScaledSize();
        public Size ClientSize => GetClientDisplaySize();
        public Size ScaledClientSize => GetScaledClientSize();
        public Option<TimeSpan> ScreenOffTimeout => GetScreenOffTimeout();

        /// <summary>
        /// The smaller scaled side over 320, clamped to 1 to 2. Example: 411 dp gives about 1.28,
        /// 300 dp gives 1, and 800 dp is capped at 2.
        /// </summary>
        public double ContentFontScale => Math.Min(2d, Math.Max(1d, Math.Min(ScaledSize.Width, ScaledSize.Height) / SmallPhoneSizeDimension));
        public Thickness ContentPadding => GetContentPadding();
        public Thickness FlatButtonMargin => GetFlatButtonMargin();
        /// <summary>
        /// Cast to int and then widened to double, so it is always a whole number.
        /// </summary>
        public double DensityDpi => (int) _context.Resources.DisplayMetrics.DensityDpi;
        public int FlatButtonHeightDp => FlatButtonHeightDpAndroidL;
        public bool UseSystemPaddingInPopup => true;
        #endregion

        #region Non-public class members

        const double Tolerance = 0.00001d;
        const double BrightnessMinValue = 0.01d;
        const double SmallPhoneSizeDimension = 320d;
        const int TabletThresholdDp = 600;
        const double PixelRatioMultiplier = 24.0;

        const int DefaultStatusBarHeightDp = 24;

        const int FlatButtonHorizontalMarginAndroidL = 4;
        const int FlatButtonVerticalMarginAndroidL = 6;
        const int FlatButtonHeightDpAndroidL = 32;

        static readonly Lazy<IDroidScreenInfo> LazyInstance = new Lazy<IDroidScreenInfo>(() => new DroidScreenInfo());
        readonly Context _context;
        readonly IWindowManager _windowManager;
        /// <summary>
        /// None until OnApplyWindowInsets runs with non-null insets; while Some, it takes
        /// precedence over the resource-based fallbacks.
        /// </summary>
        Option<WindowInsets> _windowInsets;

        /// <summary>
        /// Private, so the only instance is the one built by LazyInstance.
        /// </summary>
        DroidScreenInfo()
        {
            _context = global::Android.App.Application.Context;
            _windowManager = _context.GetSystemService("window").JavaCast<IWindowManager>();
            // Stored once, so a density change after startup is not reflected in any dp conversion
            // here.
            PixelRatio = _context.Resources.DisplayMetrics.Density;
            // Both flags are fixed at construction and never re-read, unlike the position getters
            // that use them.
            HasNavigationBar = GetHasNavigationBar(_context);
            HasMovingNavigationBar = GetHasMovingNavigationBar(_context);
        }

        static Thickness GetFlatButtonMargin()
        {
            return new Thickness(
                FlatButtonHorizontalMarginAndroidL,
                FlatButtonVerticalMarginAndroidL);
        }

        /// <summary>
        /// Physical display size in pixels, including system bar areas; the fallback getters
        /// compare it with ClientSize to tell whether a bar takes space.
        /// </summary>
        Size GetDisplaySize()
        {
            var result = new global::Android.Graphics.Point();
            try
            {
                _windowManager.DefaultDisplay.GetRealSize(result);
            }
            catch (Java.Lang.NoSuchMethodError)
            {
                result.X = _windowManager.DefaultDisplay.Width;
                result.Y = _windowManager.DefaultDisplay.Height;
            }

            this.LogDebug($"GetDisplaySize result=({result.X},{result.Y})");

            return new Size(result.X, result.Y);
        }

        /// <summary>
        /// Pixel size of the app's usable area, which excludes system decorations; it prefers the
        /// current activity's window manager and falls back to the application one.
        /// </summary>
        Size GetClientDisplaySize()
        {
            var result = new global::Android.Graphics.Point();
            var currentActivity = Platform.CurrentActivity;
            var windowManager = currentActivity?.WindowManager ?? _windowManager;
            windowManager.DefaultDisplay.GetSize(result);
            this.LogDebug($"GetClientDisplaySize result=({result.X},{result.Y})");

            return new Size(result.X, result.Y);
        }

        /// <summary>
        /// The value is a percentage of 0 to 100. Example: 50 gives 0.5, 0 is raised to 0.01, and
        /// 150 is capped at 1. None writes -1, which hands brightness back to the system setting.
        /// Without a current activity nothing changes.
        /// </summary>
        void SetBrightness(Option<double> brightness)
        {
            var currentActivity = Platform.CurrentActivity;
            if (currentActivity == null)
                return;

            var window = currentActivity.Window;
            var windowAttrs = window.Attributes;
            brightness.Match(
                brightnessValue =>
                {
                    windowAttrs.ScreenBrightness =
                        (float) Math.Min(Math.Max(BrightnessMinValue, brightnessValue / 100), 1);
                },
                () => { windowAttrs.ScreenBrightness = -1; });

            // Assigning the attributes back to the window is what applies the new brightness;
            // editing the fetched copy alone has no effect.
            window.Attributes = windowAttrs;
        }

        /// <summary>
        /// Pixels from the top inset, or else the framework dimension, or else 24 dp worth of
        /// pixels. Example: density 3 with no resource gives 72.
        /// </summary>
        double GetStatusBarHeight(Context context)
        {
            return _windowInsets
                .Map(insets => (double) insets.SystemWindowInsetTop)
                .ValueOr(() =>
                {
                    var resourceId = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");

                    return resourceId > 0 ? context.Resources.GetDimensionPixelSize(resourceId) : PixelRatio * PixelRatioMultiplier;
                });
        }

        /// <summary>
        /// The stored bottom inset is used whatever the orientation. The fallback reports the
        /// framework height only when real and client heights differ, otherwise 0.
        /// </summary>
        double GetPortraitBottomNavigationBarHeight(Context context)
        {
            return _windowInsets
                .Map(insets => insets.SystemWindowInsetBottom)
                .ValueOr(() =>
                {
                    if (Math.Abs(Size.Height - ClientSize.Height) > Tolerance)
                    {
                        var resourceId = context.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");

                        if (resourceId > 0)
                        {
                            return context.Resources.GetDimensionPixelSize(resourceId);
                        }
                    }

                    return 0;
                });
        }

        /// <summary>
        /// Same scheme as the portrait getter, but the fallback reads the landscape dimension
        /// resource.
        /// </summary>
        double GetLandscapeBottomNavigationBarHeight(Context context)
        {
            double result = _windowInsets
                .Map(insets => insets.SystemWindowInsetBottom)
                .ValueOr(() =>
                {
                    if (Math.Abs(Size.Height - ClientSize.Height) > Tolerance)
                    {
                        var resourceId = context.Resources.GetIdentifier("navigation_bar_height_landscape", "dimen", "android");

                        if (resourceId > 0)
                        {
                            return context.Resources.GetDimensionPixelSize(resourceId);
                        }
                    }

                    return 0;
                });

            return result;
        }

        /// <summary>
        /// Returns dp. The fallback is nonzero only when a bar exists and sits at the bottom, and
        /// then it picks the portrait or landscape pixel height from the real display shape.
        /// </summary>
        double GetCurrentBottomNavigationBarHeight()
        {
            return _windowInsets
                .Map(insets => insets.SystemWindowInsetBottom / PixelRatio)
                .ValueOr(() =>
                {
                    if (HasNavigationBar && IsNavigationBarOnBottom)
                    {
                        var s = GetDisplaySize();
                        // Strictly less than, so a square display is treated as landscape.
                        bool isPortrait = s.Width < s.Height;

                        return isPortrait ? PortraitBottomNavigationBarHeight / PixelRatio : LandscapeBottomNavigationBarHeight / PixelRatio;
                    }

                    return 0;
                });
        }

        /// <summary>
        /// Pixels; with insets it reads the left or right inset according to the rotation, and
        /// without them it uses the framework width only when real and client widths differ.
        /// </summary>
        double GetSideNavigationBarWidth(Context context)
        {
            return _windowInsets
                .Map(wi => IsNavigationBarOnLeft ? wi.SystemWindowInsetLeft : wi.SystemWindowInsetRight)
                .ValueOr(() =>
                {
                    if (Math.Abs(Size.Width - ClientSize.Width) > Tolerance)
                    {
                        var resourceId = context.Resources.GetIdentifier("navigation_bar_width", "dimen", "android");

                        if (resourceId > 0)
                        {
                            return context.Resources.GetDimensionPixelSize(resourceId);
                        }
                    }

                    return 0;
                });
        }

        double GetLeftPadding()
        {
            // Below API 28 with a side bar on the right, a Galvorio notch takes the left edge, so
            // its height becomes the left padding unless the notch is hidden.
            if (HasNavigationBar
                && !IsNavigationBarOnBottom
                && !IsNavigationBarOnLeft
                && Build.VERSION.SdkInt < BuildVersionCodes.P
                && !DroidGalvorioUtils.Instance.IsHideNotchEnabled)
            {
                if (DroidGalvorioUtils.Instance.HasNotchInScreen.ValueOr(false))
                {
                    var notchSize = DroidGalvorioUtils.Instance.NotchSize;
                    return notchSize.Map(size => size.Height).ValueOr(0) / PixelRatio;
                }
            }

            // Insets give the left inset in dp; without them, the side bar width in dp counts only
            // when a navigation bar exists and sits on the left.
            return _windowInsets
                .Map(insets => insets.SystemWindowInsetLeft / PixelRatio)
                .ValueOr(() => (!HasNavigationBar || !IsNavigationBarOnLeft)
                    ? 0
                    : (SideNavigationBarWidth / PixelRatio));
        }

        /// <summary>
        /// Dp from the right inset; the fallback returns 0 when no navigation bar exists or it sits
        /// at the bottom.
        /// </summary>
        double GetRightPadding()
        {
            return _windowInsets
                .Map(insets => insets.SystemWindowInsetRight / PixelRatio)
                .ValueOr(() => (!HasNavigationBar || IsNavigationBarOnBottom)
                    ? 0
                    : (SideNavigationBarWidth / PixelRatio));
        }

        /// <summary>
        /// False when the framework resource cannot be found.
        /// </summary>
        bool GetHasNavigationBar(Context context)
        {
            bool hasNavigationBar = false;
            int id = context.Resources.GetIdentifier("config_showNavigationBar", "bool", "android");
            if (id > 0)
            {
                hasNavigationBar = context.Resources.GetBoolean(id);
            }

            return hasNavigationBar;
        }

        /// <summary>
        /// True for a non-square display whose smallest width is under 600 dp, meaning a phone
        /// whose bar moves to a side in landscape.
        /// </summary>
        bool GetHasMovingNavigationBar(Context context)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            Configuration config = context.Resources.Configuration;
            bool hasMovingNavigationBar = metrics.WidthPixels != metrics.HeightPixels
                                          && config.SmallestScreenWidthDp < DroidScreenInfo.TabletThresholdDp;

            return hasMovingNavigationBar;
        }

        /// <summary>
        /// Without a moving bar this is always true; with one, the bar is at the bottom only while
        /// the current metrics are taller than wide.
        /// </summary>
        bool GetIsNavigationBarOnBottom(Context context)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return !HasMovingNavigationBar || metrics.WidthPixels < metrics.HeightPixels;
        }

        /// <summary>
        /// Only the 270 degree rotation counts as left; every other rotation reports false.
        /// </summary>
        bool GetIsNavigationBarOnLeft()
        {
            var rotation = _windowManager.DefaultDisplay.Rotation;
            return rotation == SurfaceOrientation.Rotation270;
        }

        /// <summary>
        /// Converts the resource display metrics to dp through the context extension; missing
        /// metrics give 0 for both sides.
        /// </summary>
        Size GetScaledSize()
        {
            Context context = global::Android.App.Application.Context;
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return new Size
            {
                Height = context.PixelsToDp(metrics?.HeightPixels ?? 0), Width = context.PixelsToDp(metrics?.WidthPixels ?? 0)
            };
        }

        /// <summary>
        /// The client area from GetClientDisplaySize, converted to dp.
        /// </summary>
        Size GetScaledClientSize()
        {
            Size size = GetClientDisplaySize();
            Context context = global::Android.App.Application.Context;

            return new Size
            {
                Width = context.PixelsToDp(size.Width), Height = context.PixelsToDp(size.Height)
            };
        }

        /// <summary>
        /// The system setting is stored in milliseconds. A missing setting gives None quietly, and
        /// any other exception is logged and also gives None.
        /// </summary>
        Option<TimeSpan> GetScreenOffTimeout()
        {
            try
            {
                Context context = global::Android.App.Application.Context;
                int screenOffTimeout = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenOffTimeout);
                return Option.Some(TimeSpan.FromMilliseconds(screenOffTimeout));
            }
            catch (Settings.SettingNotFoundException)
            {
                return Option.None<TimeSpan>();
            }
            catch (System.Exception ex)
            {
                this.LogWarning("GetScreenOffTimeout", ex);
                return Option.None<TimeSpan>();
            }
        }

        /// <summary>
        /// Moves the notch height in dp to the edge it occupies: the top in portrait, and in
        /// landscape the right when the bar is on the left, otherwise the left. With hide-notch on,
        /// landscape padding stays zero; with no notch size, all sides are zero.
        /// </summary>
        Thickness GetContentPaddingForGalvorioOreo()
        {
            var result = DroidGalvorioUtils.Instance.NotchSize
                .Map(size => size.Height / PixelRatio)
                .Map(height =>
                {
                    var padding = default(Thickness);
                    Size size = GetDisplaySize();
                    bool isPortrait = size.Width < size.Height;
                    if (isPortrait)
                    {
                        padding.Top = height;
                    }
                    else
                    {
                        if (IsNavigationBarOnLeft && !DroidGalvorioUtils.Instance.IsHideNotchEnabled)
                        {
                            padding.Right = height;
                        }
                        else if (!DroidGalvorioUtils.Instance.IsHideNotchEnabled)
                        {
                            padding.Left = height;
                        }
                    }

                    return padding;
                });
            return result.ValueOrDefault();
        }

        /// <summary>
        /// Needs both stored insets and a non-null display cutout; when either is missing every
        /// side is zero.
        /// </summary>
        Thickness GetContentPaddingForPie()
        {
            var result = _windowInsets.FlatMap(insets =>
                Optional.OptionExtensions.SomeNotNull(insets.DisplayCutout)
                    .Map(displayCutout => new Thickness
                    {
                        Top = displayCutout.SafeInsetTop / PixelRatio,
                        Left = displayCutout.SafeInsetLeft / PixelRatio,
                        Right = displayCutout.SafeInsetRight / PixelRatio,
                        Bottom = displayCutout.SafeInsetBottom / PixelRatio
                    }));

            return result.ValueOrDefault();
        }

        Thickness GetContentPadding()
        {
            // API 28 and up report cutouts through insets. Older versions rely only on the Galvorio
            // notch query, and any other device gets zero padding.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                return GetContentPaddingForPie();
            }
            else if (Build.VERSION.SdkInt < BuildVersionCodes.P)
            {
                if (DroidGalvorioUtils.Instance.HasNotchInScreen.ValueOr(false))
                {
                    return GetContentPaddingForGalvorioOreo();
                }
            }

            return default;
        }

        #endregion

        /// <summary>
        /// Returns true when no insets were stored before, the new insets are null, or any of the
        /// four system window insets differ. Example: a stored bottom of 126 and a new bottom of 0
        /// gives true. The new insets always replace the stored ones, and null clears them so the
        /// fallbacks apply again.
        /// </summary>
        public bool OnApplyWindowInsets(WindowInsets insets)
        {
            var result = _windowInsets.Map(wi => insets == null
                                                 || wi.SystemWindowInsetBottom != insets.SystemWindowInsetBottom
                                                 || wi.SystemWindowInsetLeft != insets.SystemWindowInsetLeft
                                                 || wi.SystemWindowInsetRight != insets.SystemWindowInsetRight
                                                 || wi.SystemWindowInsetTop != insets.SystemWindowInsetTop)
                .ValueOr(true);

            _windowInsets = insets.SomeNotNull();

            return result;
        }
    }
}
